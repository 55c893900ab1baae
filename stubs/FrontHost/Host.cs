// Stand-in for the host program (the restaurant point of sale), which can't be had here: it
// serves PluginContext in memory and carries out FrontHost's commands as the host's calls into
// the plug-in. Messages, popups and printouts go to standard output, the log to standard error.
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FrontHost
{
    /// <summary>
    /// The host's services, with the host itself as the cashier (and waiter), the restaurant, the
    /// point of sale, the receipt printer and the operation contexts.
    /// </summary>
    public class Host : IOperationService, ILog, IIntegrationService, IRestaurant, IUser, ICredentials,
        IPointOfSale, IReceiptPrinter, IPaymentDataContext, INavigatingToPaymentScreenOperationContext
    {
        private readonly string dataPath;
        private readonly IViewManager view;
        private readonly Dictionary<IPaymentProcessor, PaymentType> paymentSystems = new Dictionary<IPaymentProcessor, PaymentType>();
        private readonly Dictionary<Guid, Order> orders = new Dictionary<Guid, Order>();

        public Host(string dataPath, IViewManager view)
        {
            this.dataPath = Directory.CreateDirectory(dataPath).FullName;
            this.view = view;
            PluginContext.Operations = this;
            PluginContext.Log = this;
            PluginContext.Integration = this;
            PluginContext.Notifications = new Notifications();
            New();
        }

        public Order Order { get; private set; }
        public Dictionary<string, Action<(IOrder Order, IOperationService Operations, IViewManager ViewManager)>> Buttons { get; } = new Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>>();
        public Guid Id { get; } = Guid.NewGuid();
        public Guid DepartmentId { get; } = Guid.NewGuid();

        #region Services

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentSystem, bool enableCashButton)
        {
            paymentSystems.Add(paymentSystem, new PaymentType(paymentSystem.PaymentSystemName));
            Console.WriteLine("[payment type] " + paymentSystem.PaymentSystemName);
            return new Disposable(() => paymentSystems.Remove(paymentSystem));
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder Order, IOperationService Operations, IViewManager ViewManager)> callback, string iconGeometry)
        {
            Buttons.Add(caption, callback);
            Console.WriteLine("[button] " + caption);
            return new Disposable(() => Buttons.Remove(caption));
        }

        public IEnumerable<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentSystem) =>
            paymentSystems.Where(system => system.Key == paymentSystem).Select(system => system.Value);

        public IOrder GetOrderById(Guid orderId) => orders[orderId];

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>
        /// Any PIN gives the host itself as credentials in this stub, whereas the host's
        /// AuthenticateByPin checks the PIN against its users and rejects one that matches none.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => this;

        /// <summary>
        /// The credentials are ignored here, and the queued changes run in the order they were
        /// added, whereas the host submits the session on behalf of the user the credentials
        /// identify.
        /// </summary>
        public void SubmitChanges(ICredentials credentials, IEditSession editSession) =>
            ((EditSession)editSession).Changes.ForEach(change => change());

        public void AddNotificationMessage(string message, string source) => Console.WriteLine($"[{source}] {message}");

        public void AddErrorMessage(string message, string source) => Console.WriteLine($"[{source} error] {message}");

        public IRestaurant GetHostRestaurant() => this;

        public void Error(string message) => Console.Error.WriteLine("ERROR " + message);

        public void Info(string message) => Console.Error.WriteLine("INFO " + message);

        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));

        public string GetDataStorageDirectoryPath() => dataPath;

        #endregion

        #region Commands

        public void New()
        {
            Order = new Order { Waiter = this };
            orders.Add(Order.Id, Order);
        }

        public void Add(string name, decimal price, decimal amount = 1, string size = null) =>
            Order.Items.Add(new Line(name, price, amount) { Size = size == null ? null : new Size(size) });

        public void AddModifier(string name, decimal price) => Order.Items.Last().Modifiers.Add(new Line(name, price));

        public void AddHalves(string first, decimal firstPrice, string second, decimal secondPrice) =>
            Order.Items.Add(new CompoundItem(new Line(first, firstPrice), new Line(second, secondPrice)));

        public void Void(int number) => Order.Items[number - 1].Deleted = true;

        public void Show()
        {
            Console.WriteLine($"Order {Order.Id}: {Order.Status}");
            for (int i = 0; i < Order.Items.Count; i++)
                Console.WriteLine($"  {i + 1}. {Order.Items[i]}");
            foreach (var payment in Order.Payments)
                Console.WriteLine($"  payment {payment.Type.Name}: {payment.Sum:0.00}");
        }

        public void Press(string caption)
        {
            if (Buttons.TryGetValue(caption, out var click))
                click((Order, this, view));
            else
                Console.WriteLine("No button " + caption);
        }

        public void ToPaymentScreen()
        {
            foreach (var handler in PluginContext.Notifications.NavigatingToPaymentScreen.ToArray())
                handler((Order, this, this, view, this));
        }

        public void PrintBill()
        {
            Console.WriteLine("Bill:");
            foreach (var print in PluginContext.Notifications.BillChequePrinting.ToArray())
                Console.WriteLine(print(Order.Id)?.AfterFooter);
        }

        public void AddPayment()
        {
            var system = paymentSystems.First();
            if (!Try(() => system.Key.CollectData(Order.Id, system.Value.Id, this, this, view, this)))
                return;
            var payment = new PaymentItem(system.Value, 0);
            Order.Payments.Add(payment);
            system.Key.OnPaymentAdded(Order, payment, this, this, this, view, this);
        }

        public void RemovePayment() => Order.Payments.RemoveAll(payment => ProcessorOf(payment) != null);

        /// <summary>Pays and closes the order, then prints the receipt; a closed order's receipt is printed again.</summary>
        public void Close()
        {
            if (Order.Status == OrderStatus.New)
            {
                foreach (var payment in Order.Payments.ToArray())
                    if (!Try(() => ProcessorOf(payment)?.Pay(payment.Sum, Order, payment, Guid.NewGuid(), this, this, this, this, view, this)))
                        return;
                Order.Status = OrderStatus.Closed;
            }
            Console.WriteLine("Receipt:");
            foreach (var print in PluginContext.Notifications.CashChequePrinting.ToArray())
                Console.WriteLine(print(Order.Id)?.AfterCheque);
        }

        public void Return()
        {
            if (Order.Status != OrderStatus.Closed)
            {
                Console.WriteLine("Only a closed order's payments are returned");
                return;
            }
            foreach (var payment in Order.Payments.ToArray())
                if (Try(() => ProcessorOf(payment)?.ReturnPayment(payment.Sum, Order.Id, payment.Type.Id, Guid.NewGuid(), this, this, this, view, this)))
                {
                    Order.Payments.Remove(payment);
                    Console.WriteLine($"Returned {payment.Type.Name}: {payment.Sum:0.00}");
                }
        }

        public void Delete()
        {
            Order.Status = OrderStatus.Deleted;
            var change = new EntityChangedEventArgs<IOrder>(EntityEventType.Updated, Order);
            foreach (var observer in PluginContext.Notifications.OrderChanged.ToArray())
                observer.OnNext(change);
        }

        #endregion

        private IPaymentProcessor ProcessorOf(PaymentItem payment) =>
            paymentSystems.FirstOrDefault(system => system.Value == payment.Type).Key;

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (PaymentActionFailedException e)
            {
                Console.WriteLine("Payment failed: " + e.Message);
                return false;
            }
        }

        /// <summary>Changes that reach the order on SubmitChanges.</summary>
        private class EditSession : IEditSession
        {
            public List<Action> Changes { get; } = new List<Action>();

            public IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType type, IOrder order)
            {
                var payment = new PaymentItem(type, sum);
                Changes.Add(() => ((Order)order).Payments.Add(payment));
                return payment;
            }

            public void ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, IPaymentItem paymentItem, IOrder order) =>
                Changes.Add(() => ((PaymentItem)paymentItem).Sum = sum);

            public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order) =>
                Changes.Add(() => ((Order)order).Payments.Remove((PaymentItem)paymentItem));
        }
    }
}
