/*
 * Connects the front terminal's orders to the Valleto bonus service. A button on the order screen
 * identifies the guest and requests a precheck. The payment screen then turns the chosen action
 * into a plugin payment or an accrual notice. Cash cheque printing settles the bonus operation and
 * prints the service's receipt lines. All handlers share one static Storage of per-order
 * ValletoData records, keyed by order id and saved after changes, and the expected sequence is
 * button click, payment screen, then cash cheque. Deleting an order that holds no plugin payment
 * cancels the operation with the service and drops its record.
 */
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Resto.Front.Api.CalraLix
{
    [PluginLicenseModuleId(21050718)]
    public class CalraLix : IFrontPlugin, IDisposable, IObserver<EntityChangedEventArgs<IOrder>>
    {
        public static string PluginName = "CalraLix";
        #region Constructors

        public CalraLix()
        {
            // Every registration below is pushed here so Dispose can undo them in reverse order.
            subscriptions = new Stack<IDisposable>();

            // One static store shared by all handlers, including the static button callback.
            Storage = new ListStorage<ValletoData>("data.json");

            try
            {
                paymentProcessor = new ValletoPaymentProcessor();

                // Registers the processor that PaymentType later looks up, with the cash button
                // turned off.
                subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(paymentProcessor, enableCashButton: false));

                subscriptions.Push(PluginContext.Operations.AddButtonToOrderEditScreen("VALLETO", ValletoButtonClick, "M14.7,8.7c-3.8,0-6.9,3-6.9,6.8s3.1,6.8,6.9,6.8s6.9-3,6.9-6.8S18.5,8.7,14.7,8.7z M4.5,15.5 c0-5.5,4.6-10,10.2-10c5.7,0,10.2,4.5,10.2,10c0,5.5-4.6,10-10.2,10C9.1,25.5,4.5,21,4.5,15.5z M26.1,7.4c0.5-0.8,1.5-1,2.3-0.6 c3,1.7,5.1,5,5.1,8.7c0,3.7-2.1,6.9-5.1,8.7c-0.8,0.4-1.8,0.2-2.3-0.6c-0.4-0.8-0.2-1.7,0.6-2.2c2.1-1.2,3.5-3.4,3.5-5.9 c0-2.5-1.4-4.7-3.5-5.9C26,9.2,25.7,8.2,26.1,7.4z"));
                subscriptions.Push(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(NavigatingToPaymentScreen)); 
                subscriptions.Push(PluginContext.Notifications.CashChequePrinting.Subscribe(CashChequePrinting));
                subscriptions.Push(PluginContext.Notifications.BillChequePrinting.Subscribe(BillChequePrinting));
                // The plugin observes order changes itself through OnNext.
                subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(this)); 



            }
            catch (Exception e)
            {
                // A failure during registration logs the full exception and asks the host to shut
                // the plugin down with the exception message.
                PluginContext.Log.Error(e.ToString());
                PluginContext.Shutdown(e.Message);
            }

        }

        public static ListStorage<ValletoData> Storage { get; set; }
        #endregion

        /// <summary>
        /// Looked up again on every access: the first active payment type bound to the registered
        /// processor, or null when there is none.
        /// </summary>
        public static IPaymentType PaymentType => PluginContext.Operations
            .GetActivePaymentTypes(paymentProcessor)?
            .FirstOrDefault();

        #region Private fields

        private Stack<IDisposable> subscriptions;

        /// <summary>
        /// Static so the static PaymentType property can reach it.
        /// </summary>
        private static ValletoPaymentProcessor paymentProcessor;
        #endregion

        #region IFrontPlugin Members
        /// <summary>
        /// Adds a bonus block after the bill footer, or nothing (null) for orders with no stored
        /// record. Bonus amounts come from the service in hundredths, so a total of 12345 prints as
        /// 123.45.
        /// </summary>
        public BillCheque BillChequePrinting(Guid guid)
        {
            ValletoData order = Storage.GetData(guid);

            if (order == null)
                return null;

            XElement afterFooter = new XElement("doc");

            afterFooter.Add(new XElement("line", "*"));
            afterFooter.Add(new XElement("center", "VALLETO БОНУС"));
            afterFooter.Add(new XElement("left", "Узнайте больше в мобильном приложении Valleto"));
            afterFooter.Add(new XElement("np"));

            afterFooter.Add(new XElement("pair",
                new XAttribute("left", "Ваш баланс:"),
                new XAttribute("right", ((decimal)order.response.bonuses.total / 100).ToString("0.00"))
                ));

            // Shows the amount written off when the guest chose to spend bonuses, otherwise the
            // amount that will be accrued.
            if (order.withdraw)
            {
                afterFooter.Add(new XElement("pair",
                    new XAttribute("left", "Списано:"),
                    new XAttribute("right", ((decimal)order.response.bonuses.charge / 100).ToString("0.00"))
                    ));
            }
            else 
            {
                afterFooter.Add(new XElement("pair",
                    new XAttribute("left", "Будет начислено:"),
                    new XAttribute("right", ((decimal)order.response.bonuses.accrual / 100).ToString("0.00"))
                    ));
            }

            afterFooter.Add(new XElement("line", "*"));

            return new BillCheque
            {
                AfterFooter = afterFooter
            };
        }
        /// <summary>
        /// Static callback for the VALLETO button. With no record for the order it identifies the
        /// guest and requests a precheck; with a record it only refreshes the precheck. Either way
        /// it then lets the cashier pick an action, which is kept in the record.
        /// </summary>
        public static void ValletoButtonClick((IOrder Order, IOperationService Operations, IViewManager ViewManager) ctx)
        {
            try
            {
                ValletoData order = Storage.GetData(ctx.Order.Id);
                List<Item> positions = Helper.GetPositions(ctx.Order);
                if (order == null)
                {
                    AuthorizeResponse resp;
                    // Repeats input until authorization answers OK; cancelling the dialog, giving
                    // empty input or declining a retry leaves without creating a record.
                    while (true)
                    {
                        var card = ctx.ViewManager.ShowExtendedInputDialog("Прочитай или введите карту", "",
                             new ExtendedInputDialogSettings
                             {
                                 EnableBarcode = true,
                                 EnableCardSlider = true,
                                 TabTitleBarcode = "Номер карты",
                                 EnablePhone = true,
                                 TabTitlePhone = "Номер телефона"
                             });

                        if (card == null) return;

                        // A barcode or card swipe gives a card number; the phone tab gives a
                        // phone.
                        var cardNumber = (card as BarcodeInputDialogResult)?.Barcode ?? (card as CardInputDialogResult)?.Track2;
                        var phone = (card as PhoneInputDialogResult)?.PhoneNumber;

                        if (string.IsNullOrEmpty(cardNumber) && string.IsNullOrEmpty(phone)) return;


                        // The type sent to the service is "phone" when a phone was entered and
                        // "code" otherwise; Authorize gets the card number, or the phone when
                        // there is no card number.
                        order = new ValletoData
                        {
                            orderId = ctx.Order.Id,
                            card = cardNumber,
                            phone = phone,
                            type = string.IsNullOrEmpty(phone) ? "code" : "phone",

                        };

                        resp = Valleto.Authorize(order.type, order.card ?? order.phone);

                        if (resp != null && resp?.code == "OK")
                            break;
                        else
                            if (!ctx.ViewManager.ShowYesNoPopup("Ошибка", $"Ошибка поиска гостя\r\n{resp?.client_message}Повторить ввод?"))
                        {
                            return;
                        }
                    }

                    // The authorization response is kept as the session; its session_id is passed
                    // to every later precheck, pay and bonus-cancel call.
                    order.session = resp;

                    if (!String.IsNullOrEmpty(order.session.client_message))
                    PluginContext.Operations
                        .AddNotificationMessage(order.session.client_message, PluginName);


                    // Positions come from Helper.GetPositions, with prices in hundredths, together
                    // with the waiter id and the configured workplace.
                    PrecheckResponse precheck = Valleto.Precheck(
                        order.session.session_id,
                        ctx.Order.Id,
                        ctx.Order.Waiter?.Id,
                        Properties.Settings.Default.workplace,
                        positions);

                    // On failure nothing has been stored yet, so the next click asks for the guest
                    // again.
                    if (precheck == null || precheck?.code != "OK")
                    {
                        ctx.ViewManager.ShowOkPopup("Ошибка", $"Ошибка поиска гостя\r\n{precheck?.client_message}");
                        return;
                    }

                    order.response = precheck;

                    // The record is stored only after both authorization and precheck succeeded.
                    Storage.AddData(order);
                }
                else {

                    // For an existing record the precheck is repeated with the current positions,
                    // since the order may have changed since the last one.
                    PrecheckResponse precheck = Valleto.Precheck(
                        order.session.session_id,
                        ctx.Order.Id,
                        ctx.Order.Waiter?.Id,
                        Properties.Settings.Default.workplace,
                        positions);

                    if (precheck == null || precheck?.code != "OK")
                    {
                        ctx.ViewManager.ShowOkPopup("Ошибка", $"{precheck?.message ?? "Ошибка\r\n" + precheck?.client_message}");
                        // A failed refresh drops the record, so the next click starts again from
                        // guest input.
                        Storage.RemoveData(ctx.Order.Id);
                        return;
                    }

                    order.response = precheck;
                }

                

                // The options come from GetActions in a fixed order; a result of -1 leaves the
                // record as it is.
                int choice = ctx.ViewManager.ShowChooserPopup(
                    $"Общий баланс: {(decimal)order.response.bonuses.total / 100}\r\nМожно списать: {(decimal)order.response.bonuses.charge / 100}\r\nМожно начислить: {(decimal)order.response.bonuses.accrual / 100}\r\n{order.response.client_message}\r\nВыберите действие:",
                    GetActions(order.response.bonuses),
                    -1, ButtonWidth.Double);

                if (choice == -1) return;

                // Index 0 resets the guest by removing the record; 1 selects accrual; 2, listed
                // only when something can be written off, selects withdrawal.
                if (choice == 0) 
                {
                    Storage.RemoveData(ctx.Order.Id);
                    return;
                }

                if (choice == 1)
                {
                    order.withdraw = false;
                }

                if (choice == 2)
                {
                    order.withdraw = true;
                }
            }
            finally 
            {
                // Runs on every exit path, including the early returns and after a record is
                // removed, so storage changes are written.
                Storage.Save();
            }
        }

        /// <summary>
        /// Before payment the precheck is refreshed against the current order, and the choice made
        /// in the dialog is applied to the plugin's payment item.
        /// </summary>
        private void NavigatingToPaymentScreen((IOrder Order, IPointOfSale PointOfSale, IOperationService Operations, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext Context) ctx)
        {

            ValletoData order = Storage.GetData(ctx.Order.Id);

            if (order != null)
            {

                order.response = 
                    Valleto.Precheck(order.session.session_id, ctx.Order.Id, ctx.Order.Waiter?.Id, Properties.Settings.Default.workplace, Helper.GetPositions(ctx.Order));

                // On failure the record is removed and the payment items are left untouched.
                if (order.response == null || order.response?.code != "OK")
                {

                    ctx.ViewManager.ShowOkPopup("Ошибка", $"{order.response?.message ?? "Ошибка"}");
                    Storage.RemoveData(ctx.Order.Id);
                    return;
                }

                Storage.Save();

                if (order.withdraw)
                {
                    // Withdrawal sets the chargeable amount as a plugin payment with min and max
                    // equal to it, so the sum is fixed; for example, charge 5000 gives exactly
                    // 50.00.
                    SetType(PaymentType,
                        ctx.Order.Id,
                        (decimal)(order.response.bonuses.charge) / 100,
                        (decimal)(order.response.bonuses.charge) / 100,
                        (decimal)(order.response.bonuses.charge) / 100,
                        ctx.Operations
                        );
                }
                else
                {
                    // With accrual the cashier is told the amount, and a zero sum makes SetType
                    // delete any plugin payment left from an earlier withdrawal choice.
                    PluginContext.Operations
                        .AddNotificationMessage("Valleto. Будут начислены бонусы: " + ((decimal)(order.response.bonuses.accrual) / 100).ToString(), PluginName);
                    SetType(PaymentType, ctx.Order.Id, 0, 0, 0, ctx.Operations);
                }
            }
        }

        /// <summary>
        /// Settles the bonus operation with the service when the cash cheque prints and appends the
        /// service's receipt rows. Returns null when there is no record or the record was already
        /// processed.
        /// </summary>
        private CashCheque CashChequePrinting(Guid orderId)
        {
            ValletoData order = Storage.GetData(orderId);

            if (order != null)
            {

                var nativeOrder = PluginContext.Operations.GetOrderById(orderId);

                // A processed order is not paid again when the cheque is reprinted.
                if (order.processed == true) return null;

                if (order.withdraw)
                {

                    // If the plugin payment was removed before closing, the bonus withdrawal is
                    // cancelled with the service and the record switches to accrual before Pay.
                    if (nativeOrder.Payments.FirstOrDefault(a => a.Type.Id == PaymentType.Id) == null)
                    {

                        Valleto.CancelBonusPay(order.response.id, order.session.session_id);
                        order.withdraw = false;
                    }
                }

                Response pay = Valleto.Pay(order.response.id, order.session.session_id);
                // A failed or unanswered settlement leaves the order unprocessed, so a reprint
                // settles it again.
                if (pay == null || pay.code != "OK") return null;
                // Marked and saved right after a successful Pay, before the cheque text is built.
                order.processed = true;
                Storage.Save();

                XElement afterCheque = new XElement("doc");

                afterCheque.Add(new XElement("line", "*"));
                foreach (var item in pay.receipt_rows)
                {
                    // Row types other than center, left and pair are skipped.
                    switch (item.type)
                    {
                        case "center":
                            afterCheque.Add(new XElement("center", item.text));
                            break;
                        case "left":
                            afterCheque.Add(new XElement("left", item.text));
                            break;
                        case "pair":
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", item.left),
                                new XAttribute("right", item.right)));
                            break;
                    }
                }
                afterCheque.Add(new XElement("line", "*"));

                return new CashCheque
                {
                    AfterCheque = new XElement("center", afterCheque)
                };
            }

            return null;
        }

        #endregion IFrontPlugin Members
        #region Static helper methods
        /// <summary>
        /// Brings the order's payment of the given type to sum. An existing item is deleted when
        /// sum is 0 and otherwise resized within min and max; a missing item is added only for a
        /// non-zero sum. Changes go through one edit session submitted with PIN credentials, and
        /// with no item and a zero sum nothing is submitted.
        /// </summary>
        public static void SetType(IPaymentType type, Guid orderId, decimal sum, decimal min, decimal max, IOperationService operations)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);

            var session = operations.CreateEditSession();
            var payment = order.Payments.FirstOrDefault(a => a.Type.Id == type.Id);

            if (payment != null)
            {
                if (sum == 0)
                {
                    PluginContext.Log.InfoFormat("Delete type {0}", payment.Type.Name);
                    session.DeletePaymentItem(payment, order);
                }
                else
                {
                    PluginContext.Log.InfoFormat("Change type {0}", payment.Type.Name);
                    session.ChangePaymentItemSum(sum, min, max, payment, order);
                }

                operations.SubmitChanges(operations.AuthenticateByPin("PIN_PLACEHOLDER"), session);
            }
            else
            {
                if (sum != 0)
                {
                    PluginContext.Log.InfoFormat("add type {0}", type.Name);
                    var paymentAdd = session.AddPaymentItem(sum, null, type, order);
                    // The new item is resized right after adding so that it gets the min and max
                    // limits.
                    session.ChangePaymentItemSum(sum, min, max, paymentAdd, order);
                    operations.SubmitChanges(operations.AuthenticateByPin("PIN_PLACEHOLDER"), session);
                }
            }
        }

        /// <summary>
        /// The list order fixes the indexes ValletoButtonClick checks.
        /// </summary>
        public static IList<string> GetActions(Bonuses bonuses)
        {
            var chooser = new List<string>();
            chooser.Add("Сбросить клиента");
            chooser.Add("Начислить");

            // Write-off is offered only when charge is above zero, so with charge 0 the list has
            // two entries and index 2 cannot be chosen.
            if (bonuses.charge > 0)
                chooser.Add("Списать");

            return chooser;
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            // Pops in reverse order of registration, so the OrderChanged subscription is disposed
            // first and the payment system registration last.
            while (subscriptions.Count > 0)
            {
                subscriptions.Pop().Dispose();
            }
        }

        /// <summary>
        /// Acts only on an update that marks an order Deleted, and only when the order has a stored
        /// record.
        /// </summary>
        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            if (value.EventType == EntityEventType.Updated)
                if (value.Entity.Status == OrderStatus.Deleted)
                {
                    ValletoData order = Storage.GetData(value.Entity.Id);

                    if (order != null)
                    {
                        // With no plugin payment on the order, the service operation is cancelled
                        // using the order's positions, and a failed cancel keeps the record.
                        // Orders that still hold a plugin payment keep their record.
                        if (value.Entity.Payments.FirstOrDefault(a => a.Type.Id == PaymentType.Id) == null)
                        {
                            Response cancel = Valleto.Cancel(order.response.id, Helper.GetPositions(PluginContext.Operations.GetOrderById(value.Entity.Id)));
                            if (cancel == null || cancel.code != "OK")
                            {
                                return;
                            }

                            Storage.RemoveData(value.Entity.Id);
                        }

                    }
                }
        }

        /// <summary>
        /// Errors and completion of the order stream are ignored.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
        #endregion
    }
}
