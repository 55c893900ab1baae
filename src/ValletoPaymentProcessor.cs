/*
 * Plugs a bonus payment type into the front's payment flow. CollectData runs the CalraLix button
 * flow and requires it to leave stored data for the order. OnPaymentAdded reads that data to set
 * the payment amounts from the precheck's bonus charge. Pay then, for phone-type data, sends and
 * verifies a confirmation code before calling BonusPay, and ReturnPayment posts a refund and drops
 * the stored data when it succeeds. Silent payment is declined, and the emergency-cancel,
 * silent-pay and orderless-return hooks do nothing.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.CalraLix
{
    /// <summary>
    /// Payment type that spends loyalty bonuses; relies on per-order data stored in
    /// CalraLix.Storage by the button flow.
    /// </summary>
    public class ValletoPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public string PaymentSystemKey => "Valleto";

        public string PaymentSystemName => "Valleto";

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Declines silent payment for every sum and order.
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The button flow gets the order, the operations service and the view manager as one
            // tuple.
            CalraLix.ValletoButtonClick((PluginContext.Operations.GetOrderById(orderId), PluginContext.Operations, viewManager));
            // If the flow leaves no stored entry for the order, the payment is aborted here.
            if (CalraLix.Storage.GetData(orderId) == null)
                throw new PaymentActionFailedException("Операция отменена");
        }

        public void Dispose()
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                var data = CalraLix.Storage.GetData(order.Id);
                if (data == null)
                    throw new PaymentActionFailedException("Операция отменена");
                // Without withdrawal the payment is set to zero; with it, charge 350 gives 3.50,
                // which is passed as all three amounts.
                if (!data.withdraw)
                    CalraLix.SetType(paymentItem.Type, order.Id, 0, 0, 0, operationService);
                else
                    CalraLix.SetType(paymentItem.Type, order.Id, (decimal)data.response.bonuses.charge / 100, (decimal)data.response.bonuses.charge / 100, (decimal)data.response.bonuses.charge / 100, operationService);
            }
            catch(Exception ex)
            {
                // Every failure, including the PaymentActionFailedException thrown above and a
                // null response or bonuses, ends here and falls back to zero amounts instead of
                // reaching the host.
                PluginContext.Log.Error(ex.ToString());
                CalraLix.SetType(paymentItem.Type, order.Id, 0, 0, 0, operationService);
            }
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Depends on CollectData having ensured that an entry exists for this order.
            var data = CalraLix.Storage.GetData(order.Id);
            Response res = null;
            // Only phone-type data needs code verification; any other type goes straight to
            // BonusPay.
            if (data.type == "phone")
            {
                res = Valleto.SendCode(data.session.session_id);
                // A failed send aborts the payment before the cashier is asked for a code.
                CheckResponse(res, data);

                // Repeats until the server accepts a code or the cashier gives up.
                while (true)
                {
                    var codeRes = viewManager.ShowExtendedInputDialog("Введите код", "", new ExtendedInputDialogSettings {
                        EnableNumericString = true,
                        TabTitleNumericString = "Код из смс",
                    }) as StringInputDialogResult;
                    string code = codeRes?.Result;
                    // A closed dialog, a result of another type or an empty entry all cancel the
                    // payment.
                    if (string.IsNullOrEmpty(code))
                        throw new PaymentActionFailedException("Операция отменена");
                    res = Valleto.VerifyCode(data.session.session_id, code);
                    if (res != null && res?.code == "OK")
                        break;
                    // Choice 0 resends the code and asks again, choice 1 asks again without
                    // resending, and -1 or any other value aborts with the server's client
                    // message.
                    switch(viewManager.ShowChooserPopup("Ошибка\r\n" + res?.client_message, new List<string> { "Отправить код повторно", "Ввести заново" }))
                    {
                        case 0: 
                            res = Valleto.SendCode(data.session.session_id);
                            CheckResponse(res, data);
                            break;
                        case 1:
                            continue;
                        default:
                        case -1:
                            throw new PaymentActionFailedException(res?.client_message ?? "Ошибка");
                    }
                }
            }

            // Spends the bonuses against the precheck id kept in the stored response.
            res = Valleto.BonusPay(data.response.id, data.session.session_id);
            CheckResponse(res, data);
            // Writes the stored order data to disk after a successful bonus payment.
            CalraLix.Storage.Save();
        }

        /// <summary>
        /// Fails on a null reply or any code other than "OK"; for example, a null message with
        /// client_message "X" gives the default text, a line break, then "X".
        /// </summary>
        private void CheckResponse(Response response, ValletoData data)
        {
            if (response == null || response?.code != "OK")
                throw new PaymentActionFailedException((response?.message ?? "Ошибка списания бонусов") + "\r\n" + response?.client_message);
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Requires an order id, and refunds against the order's current positions as built by
            // Helper.GetPositions.
            var res = Valleto.Cancel(CalraLix.Storage.GetData(orderId.Value).response.id, Helper.GetPositions(PluginContext.Operations.GetOrderById(orderId.Value)));
            if (res == null || res?.code != "OK")
                throw new PaymentActionFailedException((res?.message ?? "Ошибка возврата"));
            else
                CalraLix.Storage.RemoveData(orderId.Value);
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }
    }
}
