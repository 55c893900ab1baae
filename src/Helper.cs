/*
 * Turns an order's items into the list of Item positions that the Valleto requests take, with
 * money converted to integer hundredths. Each position carries the article number, product id,
 * name with the size appended, unit price, quantity, a discounted unit price derived from the
 * result sum, and a list of modifiers built the same way.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.CalraLix
{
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

                // A product item becomes exactly one position.
                if (item is IOrderProductItem)
                {
                    var product = item as IOrderProductItem;

                    // Prices are multiplied by 100 and truncated to int, so 12.345 becomes 1234.
                    // The name gains the size after a space: "Pizza" in size "L" becomes "Pizza
                    // L", and without a size the name stays as is and size is null.
                    // discountedPrice is a unit price: ResultSum 250.00 with Amount 2 gives 12500,
                    // and ResultSum 100 with Amount 3 gives 3333.
                    var position = new Item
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

                    // Modifiers get no size, and their modifiers list stays null; their prices
                    // follow the same hundredths rule, using their own amount.
                    foreach (var modifier in product.AssignedModifiers)
                    {
                        position.modifiers.Add(new Item
                        {
                            art = modifier.Product.Number.ToString(),
                            name = modifier.Product.Name,
                            id = modifier.Product.Id.ToString(),
                            price = (int)(modifier.Price * 100),
                            quantity = modifier.Amount,
                            discountedPrice = (int)((modifier.ResultSum * 100) / modifier.Amount)
                        });
                    }

                    positions.Add(position);
                }

                // Checked separately from the product branch; each present component of a compound
                // item becomes its own position.
                if (item is IOrderCompoundItem)
                {
                    var compound = item as IOrderCompoundItem;

                    if (compound.PrimaryComponent != null)
                    {
                        // Components take the compound item's size and Amount but their own price
                        // and result sum. The discounted price divides the component's result sum
                        // by the compound amount, so 300.00 over an amount of 3 gives 10000.
                        var position = new Item
                        {
                            art = compound.PrimaryComponent.Product.Number.ToString(),
                            size = compound.Size?.Name,
                            name = compound.PrimaryComponent.Product.Name + (compound.Size == null ? "" : " " + compound.Size.Name),
                            id = compound.PrimaryComponent.Product.Id.ToString(),
                            price = (int)(compound.PrimaryComponent.Price * 100),
                            quantity = compound.Amount,
                            discountedPrice = (int)((compound.PrimaryComponent.ResultSum * 100) / compound.Amount),
                            modifiers = new List<Item>()
                        };

                        // The primary component's own modifiers come first, followed by the common
                        // modifiers.
                        foreach (var modifier in compound.PrimaryComponent.Modifiers)
                        {
                            position.modifiers.Add(new Item
                            {
                                art = modifier.Product.Number.ToString(),
                                name = modifier.Product.Name,
                                id = modifier.Product.Id.ToString(),
                                price = (int)(modifier.Price * 100),
                                quantity = modifier.Amount,
                                discountedPrice = (int)((modifier.ResultSum * 100) / modifier.Amount)
                            });
                        }

                        foreach (var modifier in compound.CommonModifiers)
                        {
                            position.modifiers.Add(new Item
                            {
                                art = modifier.Product.Number.ToString(),
                                name = modifier.Product.Name,
                                id = modifier.Product.Id.ToString(),
                                price = (int)(modifier.Price * 100),
                                quantity = modifier.Amount,
                                discountedPrice = (int)((modifier.ResultSum * 100) / modifier.Amount)
                            });
                        }

                        positions.Add(position);
                    }

                    // The secondary position repeats the compound's size and amount but carries
                    // only its own modifiers.
                    if (compound.SecondaryComponent != null)
                    {
                        var position = new Item
                        {
                            art = compound.SecondaryComponent.Product.Number.ToString(),
                            size = compound.Size?.Name,
                            name = compound.SecondaryComponent.Product.Name + (compound.Size == null ? "" : " " + compound.Size.Name),
                            id = compound.SecondaryComponent.Product.Id.ToString(),
                            price = (int)(compound.SecondaryComponent.Price * 100),
                            quantity = compound.Amount,
                            discountedPrice = (int)((compound.SecondaryComponent.ResultSum * 100) / compound.Amount),
                            modifiers = new List<Item>()
                        };

                        foreach (var modifier in compound.SecondaryComponent.Modifiers)
                        {
                            position.modifiers.Add(new Item
                            {
                                art = modifier.Product.Number.ToString(),
                                name = modifier.Product.Name,
                                id = modifier.Product.Id.ToString(),
                                price = (int)(modifier.Price * 100),
                                quantity = modifier.Amount,
                                discountedPrice = (int)((modifier.ResultSum * 100) / modifier.Amount)
                            });
                        }

                        positions.Add(position);
                    }
                }

            }

            // Positions keep the order of the items, with a compound item's primary component
            // before its secondary one.
            return positions;
        }
    }
}
