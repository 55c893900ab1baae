// Stand-in for the host's plug-in SDK (Resto.Front.Api), written from CalraLix's calls only:
// the plug-in's entry points and the services that the host (stubs/FrontHost) sets.
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static Notifications Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }

        /// <summary>
        /// This stub only writes the reason to standard output and the plug-in keeps running,
        /// whereas the host's PluginContext.Shutdown stops the plug-in.
        /// </summary>
        public static void Shutdown(string reason) => Console.WriteLine("Shutdown: " + reason);
    }

    public interface IOperationService
    {
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentSystem, bool enableCashButton);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder Order, IOperationService Operations, IViewManager ViewManager)> callback, string iconGeometry);
        IEnumerable<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentSystem);
        IOrder GetOrderById(Guid orderId);
        IEditSession CreateEditSession();
        ICredentials AuthenticateByPin(string pin);
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);
        IRestaurant GetHostRestaurant();
    }

    public interface ILog
    {
        void Error(string message);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    /// <summary>The host's notifications; the host calls every subscriber of each.</summary>
    public class Notifications
    {
        public Subscribers<Action<(IOrder Order, IPointOfSale PointOfSale, IOperationService Operations, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext Context)>> NavigatingToPaymentScreen { get; } = new Subscribers<Action<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>>();
        public Subscribers<Func<Guid, CashCheque>> CashChequePrinting { get; } = new Subscribers<Func<Guid, CashCheque>>();
        public Subscribers<Func<Guid, BillCheque>> BillChequePrinting { get; } = new Subscribers<Func<Guid, BillCheque>>();
        public Subscribers<IObserver<EntityChangedEventArgs<IOrder>>> OrderChanged { get; } = new Subscribers<IObserver<EntityChangedEventArgs<IOrder>>>();
    }

    public class Subscribers<T> : List<T>
    {
        public IDisposable Subscribe(T subscriber)
        {
            Add(subscriber);
            return new Disposable(() => Remove(subscriber));
        }
    }

    public sealed class Disposable : IDisposable
    {
        private Action onDispose;

        public Disposable(Action onDispose) => this.onDispose = onDispose;

        public void Dispose()
        {
            onDispose?.Invoke();
            onDispose = null;
        }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext { }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType type, IOrder order);
        void ChangePaymentItemSum(decimal sum, decimal? minSum, decimal? maxSum, IPaymentItem paymentItem, IOrder order);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order);
    }
}
