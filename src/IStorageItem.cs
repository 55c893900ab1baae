/*
 * Marks records that ListStorage files under and finds by order id.
 */
using System;

namespace Resto.Front.Api.CalraLix
{
    public interface IStorageItem
    {
        Guid orderId { get; set; }
    }
}
