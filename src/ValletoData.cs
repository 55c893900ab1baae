/*
 * Per-order record kept in the shared storage: the guest's authorization session, the latest
 * precheck, the chosen withdrawal flag and whether payment was settled.
 */
using System;

namespace Resto.Front.Api.CalraLix
{
    public class ValletoData : IStorageItem
    {
        public Guid orderId { get; set; }

        public bool withdraw { get; set; }
        public PrecheckResponse response { get; set; }
        public string card { get; set; }
        public bool processed { get; set; }
        public string phone { get; set; }
        public string type { get; set; }
        public AuthorizeResponse session { get; set; }
    }
}
