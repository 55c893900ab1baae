// Stand-in for the host program: its in-memory orders, items and payments, as the plug-in reads
// them through the SDK's interfaces.
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FrontHost
{
    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IUser Waiter { get; set; }
        public OrderStatus Status { get; set; }
        public List<OrderItem> Items { get; } = new List<OrderItem>();
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
    }

    public abstract class OrderItem : IOrderItem
    {
        public bool Deleted { get; set; }
        public IProductSize Size { get; set; }
        public decimal Amount { get; protected set; } = 1;
        public List<Line> Modifiers { get; } = new List<Line>();

        public override string ToString() => Name + string.Concat(Modifiers.Select(m => " + " + m)) + (Deleted ? " (deleted)" : "");

        protected abstract string Name { get; }
    }

    /// <summary>A priced product: an order item, a half of a compound item, or a modifier.</summary>
    public class Line : OrderItem, IOrderProductItem, IOrderCompoundItemComponent, IOrderModifierItem
    {
        public Line(string name, decimal price, decimal amount = 1)
        {
            Product = new Product(name);
            Price = price;
            Amount = amount;
        }

        public IProduct Product { get; }
        public decimal Price { get; }
        public decimal ResultSum => Price * Amount;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItemComponent.Modifiers => Modifiers;
        protected override string Name => $"{Product.Name}{(Size == null ? "" : " " + Size.Name)} {Amount} x {Price:0.00}";
    }

    /// <summary>An item of two halves; its modifiers are the common ones.</summary>
    public class CompoundItem : OrderItem, IOrderCompoundItem
    {
        public CompoundItem(Line primary, Line secondary)
        {
            PrimaryComponent = primary;
            SecondaryComponent = secondary;
        }

        public IOrderCompoundItemComponent PrimaryComponent { get; }
        public IOrderCompoundItemComponent SecondaryComponent { get; }
        public IReadOnlyList<IOrderModifierItem> CommonModifiers => Modifiers;
        protected override string Name => $"{PrimaryComponent} / {SecondaryComponent}";
    }

    public class Product : IProduct
    {
        private static int count;

        public Product(string name) => Name = name;

        public string Number { get; } = (++count).ToString();
        public string Name { get; }
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class Size : IProductSize
    {
        public Size(string name) => Name = name;

        public string Name { get; }
    }

    public class PaymentType : IPaymentType
    {
        public PaymentType(string name) => Name = name;

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
    }

    public class PaymentItem : IPaymentItem
    {
        public PaymentItem(IPaymentType type, decimal sum)
        {
            Type = type;
            Sum = sum;
        }

        public IPaymentType Type { get; }
        public decimal Sum { get; set; }
    }
}
