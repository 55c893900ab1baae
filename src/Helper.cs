using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.CalraLix
{
    /// <summary>
    /// Builds the line list sent to the loyalty service from the order.
    /// </summary>
    public static class Helper
    {

      
        /// <summary>
        /// Skips deleted items. A product item gives one line; a compound item gives one line per
        /// present component, each with its own modifiers; the common modifiers, priced once for the
        /// whole item, go with the primary component only.
        /// </summary>
        public static List<Item> GetPositions(IOrder order)
        {
            var positions = new List<Item>();

            foreach (var item in order.Items.Where(a => a.Deleted == false))
            {

                if (item is IOrderProductItem)
                {
                    var product = item as IOrderProductItem;

                    var products = new Item
                    {
                        art = product.Product.Number.ToString(),
                        size = product.Size?.Name,
                        name = product.Product.Name + (product.Size == null ? "" : " " + product.Size.Name),
                        id = product.Product.Id.ToString(),
                        price = (int)(product.Price * 100),
                        quantity = product.Amount,
                        discountedPrice = (int)((product.ResultSum * 100) / product.Amount),
                        modifiers = new List<Item>()
                    };

                    foreach (var modifiear in product.AssignedModifiers)
                    {
                        products.modifiers.Add(new Item
                        {
                            art = modifiear.Product.Number.ToString(),
                            name = modifiear.Product.Name,
                            id = modifiear.Product.Id.ToString(),
                            price = (int)(modifiear.Price * 100),
                            quantity = modifiear.Amount,
                            discountedPrice = (int)((modifiear.ResultSum * 100) / modifiear.Amount)
                        });
                    }

                    positions.Add(products);
                }

                if (item is IOrderCompoundItem)
                {
                    var compund = item as IOrderCompoundItem;

                    if (compund.PrimaryComponent != null)
                    {
                        var products = new Item
                        {
                            art = compund.PrimaryComponent.Product.Number.ToString(),
                            size = compund.Size?.Name,
                            name = compund.PrimaryComponent.Product.Name + (compund.Size == null ? "" : " " + compund.Size.Name),
                            id = compund.PrimaryComponent.Product.Id.ToString(),
                            price = (int)(compund.PrimaryComponent.Price * 100),
                            quantity = compund.Amount,
                            discountedPrice = (int)((compund.PrimaryComponent.ResultSum * 100) / compund.Amount),
                            modifiers = new List<Item>()
                        };

                        foreach (var item2 in compund.PrimaryComponent.Modifiers)
                        {
                            products.modifiers.Add(new Item
                            {
                                art = item2.Product.Number.ToString(),
                                name = item2.Product.Name,
                                id = item2.Product.Id.ToString(),
                                price = (int)(item2.Price * 100),
                                quantity = item2.Amount,
                                discountedPrice = (int)((item2.ResultSum * 100) / item2.Amount)
                            });
                        }

                        foreach (var item2 in compund.CommonModifiers)
                        {
                            products.modifiers.Add(new Item
                            {
                                art = item2.Product.Number.ToString(),
                                name = item2.Product.Name,
                                id = item2.Product.Id.ToString(),
                                price = (int)(item2.Price * 100),
                                quantity = item2.Amount,
                                discountedPrice = (int)((item2.ResultSum * 100) / item2.Amount)
                            });
                        }

                        positions.Add(products);
                    }

                    if (compund.SecondaryComponent != null)
                    {
                        var products = new Item
                        {
                            art = compund.SecondaryComponent.Product.Number.ToString(),
                            size = compund.Size?.Name,
                            name = compund.SecondaryComponent.Product.Name + (compund.Size == null ? "" : " " + compund.Size.Name),
                            id = compund.SecondaryComponent.Product.Id.ToString(),
                            price = (int)(compund.SecondaryComponent.Price * 100),
                            quantity = compund.Amount,
                            discountedPrice = (int)((compund.SecondaryComponent.ResultSum * 100) / compund.Amount),
                            modifiers = new List<Item>()
                        };

                        foreach (var item2 in compund.SecondaryComponent.Modifiers)
                        {
                            products.modifiers.Add(new Item
                            {
                                art = item2.Product.Number.ToString(),
                                name = item2.Product.Name,
                                id = item2.Product.Id.ToString(),
                                price = (int)(item2.Price * 100),
                                quantity = item2.Amount,
                                discountedPrice = (int)((item2.ResultSum * 100) / item2.Amount)
                            });
                        }

                        positions.Add(products);
                    }
                }

            }

            return positions;
        }
    }
}
