/*
 * Drives the plugin through a simulated front host and cashier and checks its effects on the
 * order, the printed output, stored guest data and card balances. Each test sets up the order,
 * queues cashier answers with Cashier.Answer, then triggers an event such as a button press, the
 * payment screen, a bill, a close, a delete or a return. Card balances are counted in hundredths,
 * while printed sums are in whole units. Switching the "server" setting to OtherUrl, or to an
 * unused port, sends later calls to a service that refuses them or never answers.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValletoServer;
using Xunit;

namespace Resto.Front.Api.CalraLix.Tests
{
    public class PluginTests
    {
        private const string OtherUrl = "http://127.0.0.1:5092/qring-iiko/";

        /// <summary>
        /// Adds up the handlers on four notification lists, so registering and unregistering can be
        /// checked with a single number.
        /// </summary>
        private static int Subscribers(Notifications notifications) => notifications.NavigatingToPaymentScreen.Count
            + notifications.CashChequePrinting.Count + notifications.BillChequePrinting.Count + notifications.OrderChanged.Count;

        [Fact]
        public void StartRegistersEverythingStopRemovesItAndDataOutlivesRestart()
        {
            // A fresh folder for each run keeps stored guest data from leaking in from other
            // tests, and lets the data be read back after the plugin restarts.
            var dataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (var front = new Front(dataPath))
            {
                Assert.Equal("Valleto", CalraLix.PaymentType.Name);
                Assert.Contains("VALLETO", front.Host.Buttons.Keys);
                // The total is 4 while the plugin is running and 0 after Dispose, so Dispose must
                // take off every handler it added.
                Assert.Equal(4, Subscribers(PluginContext.Notifications));
                CalraLix.Storage.AddData(new ValletoData { orderId = front.Host.Order.Id });

                front.Plugin.Dispose();
                Assert.Null(CalraLix.PaymentType);
                Assert.Empty(front.Host.Buttons);
                Assert.Equal(0, Subscribers(PluginContext.Notifications));

                // A new plugin over the same data path finds the record stored before Dispose, so
                // stored data survives a restart.
                front.Plugin = new CalraLix();
                Assert.NotNull(front.Data);
            }
        }

        [Fact]
        public void FailedRegistrationIsLoggedAndShutsDown()
        {
            using (var front = new Front())
            {
                // A second instance starting while the first is registered logs a shutdown and
                // then leaves the first instance's four handlers in place.
                using (new CalraLix())
                    Assert.Contains("Shutdown: ", front.Output);
                Assert.Equal(4, Subscribers(PluginContext.Notifications));
            }
        }

        [Fact]
        public void FirstPressIdentifiesGuestAndStoresChoice()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400, 2);
                front.Host.AddModifier("Cheese", 50);
                front.Identify(2);
                Assert.True(front.Data.withdraw);
                // The plugin shows the balance it received and the amounts the guest can spend and
                // earn on a 2 × 400 order with a 50 modifier.
                Assert.Contains("Общий баланс: 300\r\nМожно списать: 300\r\nМожно начислить: 42.5", front.Output);
            }
        }

        [Fact]
        public void UnknownGuestAsksAgainAndCancelStoresNothing()
        {
            using (var front = new Front())
            {
                front.Host.Add("Tea", 100);
                // Card "999" belongs to no guest, so the press reports that and stores nothing. An
                // empty barcode later is treated the same way.
                front.Cashier.Answer(new BarcodeInputDialogResult("999"), true, null);
                front.Host.Press("VALLETO");
                Assert.Contains("Гость не найден", front.Output);
                Assert.Null(front.Data);

                front.Cashier.Answer(new BarcodeInputDialogResult(""));
                front.Host.Press("VALLETO");
                Assert.Null(front.Data);
            }
        }

        [Fact]
        public void PressAgainRefreshesAmountsChangesChoiceAndResets()
        {
            using (var front = new Front())
            {
                front.Host.Add("Tea", 100);
                front.Identify(1);
                front.Host.Add("Cake", 300);
                // On a repeated press the choice is answered again: 2 keeps spending, and 0 clears
                // the stored data. The accrual shown refreshes for the new 400 total as 2000
                // hundredths.
                front.Cashier.Answer(2);
                front.Host.Press("VALLETO");
                Assert.True(front.Data.withdraw);
                Assert.Equal(2000, front.Data.response.bonuses.accrual);

                front.Cashier.Answer(0);
                front.Host.Press("VALLETO");
                Assert.Null(front.Data);
            }
        }

        [Fact]
        public void RefusedPrecheckForgetsGuest()
        {
            // The second server has no guests, so once the setting points at it the precheck is
            // refused with a missing session and the guest is forgotten.
            using (var front = new Front())
            using (new Server(OtherUrl, new List<Guest>()))
            {
                front.Host.Add("Tea", 100);
                front.Identify(1);
                Properties.Settings.Default["server"] = OtherUrl;
                front.Host.Press("VALLETO");
                Assert.Contains("Сессия не найдена", front.Output);
                Assert.Null(front.Data);
            }
        }

        [Fact]
        public void PaymentScreenPutsSpendOnOrderAndEarnTakesItOff()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400);
                front.Identify(2);
                front.Host.ToPaymentScreen();
                // Spending puts one payment on the order for 200 of 400. When Tea is added the
                // same payment grows to 250 and no second payment is created.
                Assert.Equal(200m, front.Host.Order.Payments.Single().Sum);
                front.Host.Add("Tea", 100);
                front.Host.ToPaymentScreen();
                Assert.Equal(250m, front.Host.Order.Payments.Single().Sum);

                // Answer 1 switches to earning. The next payment-screen pass then takes the bonus
                // payment off and shows what will be earned instead.
                front.Cashier.Answer(1);
                front.Host.Press("VALLETO");
                front.Host.ToPaymentScreen();
                Assert.Empty(front.Host.Order.Payments);
                Assert.Contains("Будут начислены бонусы: 25", front.Output);
            }
        }

        [Fact]
        public void BillShowsBalanceWithSpentOrEarned()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400);
                front.Identify(2);
                front.Host.PrintBill();
                // Printed sums have two decimals, and the bill line changes with the choice: spent
                // 200.00 when spending, to be earned 20.00 when earning.
                Assert.Contains("<pair left=\"Ваш баланс:\" right=\"300.00\" />", front.Output);
                Assert.Contains("<pair left=\"Списано:\" right=\"200.00\" />", front.Output);

                front.Cashier.Answer(1);
                front.Host.Press("VALLETO");
                front.Host.PrintBill();
                Assert.Contains("<pair left=\"Будет начислено:\" right=\"20.00\" />", front.Output);
            }
        }

        [Fact]
        public void BonusPaymentIdentifiesSetsSumAndSpends()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400);
                // A null answer to identification cancels the payment and leaves no payment on the
                // order.
                front.Cashier.Answer((object)null);
                front.Host.AddPayment();
                Assert.Contains("Payment failed: Операция отменена", front.Output);
                Assert.Empty(front.Host.Order.Payments);

                front.Cashier.Answer(new BarcodeInputDialogResult(front.Card.card), 2);
                front.Host.AddPayment();
                Assert.Equal(200m, front.Host.Order.Payments.Single().Sum);
                front.Host.Close();
                Assert.Equal(OrderStatus.Closed, front.Host.Order.Status);
                // Closing spends 200.00, which leaves 10000 hundredths on the card.
                Assert.Equal(10000, front.Card.balance);
            }
        }

        [Fact]
        public void PhoneGuestConfirmsSmsCodeAfterWrongOneOrCancels()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400);
                front.Cashier.Answer(new PhoneInputDialogResult(front.Phone.phone), 2);
                front.Host.AddPayment();

                // An empty SMS code keeps the order from closing. On the next close a wrong code
                // is rejected, and the real code read from LastSmsCode lets it close.
                front.Cashier.Answer((Func<string>)(() => ""));
                front.Host.Close();
                Assert.Equal(OrderStatus.New, front.Host.Order.Status);

                front.Cashier.Answer((Func<string>)(() => "wrong"), 1, (Func<string>)(() => front.LastSmsCode));
                front.Host.Close();
                Assert.Contains("Неверный код", front.Output);
                Assert.Equal(OrderStatus.Closed, front.Host.Order.Status);
                Assert.Equal(0, front.Phone.balance);
            }
        }

        [Fact]
        public void ReceiptCancelsRemovedSpendSettlesOnceAndPrintsRows()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 400);
                front.Identify(2);
                front.Host.ToPaymentScreen();
                // The spend was made before the payment came off the order.
                Valleto.BonusPay(front.Data.response.id, front.Data.session.session_id);
                front.Host.RemovePayment();
                front.Host.Close();
                // The spend was made and then the payment was removed, so closing cancels the
                // spend and credits the earning: 30000 + 2000 = 32000.
                Assert.Equal(32000, front.Card.balance);
                Assert.Contains("<pair left=\"Начислено:\" right=\"20.00\" />", front.Output);

                // Only output printed after this point is checked, so the second close must not
                // settle or print the loyalty rows again.
                var printed = front.Output.Length;
                front.Host.Close();
                Assert.Equal(32000, front.Card.balance);
                Assert.DoesNotContain("VALLETO", front.Output.Substring(printed));

                // A settlement left unanswered is made by the next print.
                front.Host.New();
                front.Host.Add("Tea", 100);
                front.Identify(1);
                // Nothing listens on port 5093, so this close leaves the settlement unanswered,
                // and the close after it with the real server completes it.
                Properties.Settings.Default["server"] = "http://127.0.0.1:5093/";
                front.Host.Close();
                Properties.Settings.Default["server"] = Front.Url;
                front.Host.Close();
                // The Tea order earns 500 hundredths on top of 32000.
                Assert.Equal(32500, front.Card.balance);
            }
        }

        [Fact]
        public void DeletedOrderIsRefundedAndForgottenUnlessRefused()
        {
            using (var front = new Front())
            using (new Server(OtherUrl, new List<Guest>()))
            {
                front.Host.Add("Pizza", 400);
                front.Identify(1);
                // Deleting the order refunds it and forgets the guest. When the server refuses, as
                // in the second order, the data is kept.
                front.Host.Delete();
                Assert.Null(front.Data);

                front.Host.New();
                front.Host.Add("Tea", 100);
                front.Identify(1);
                Properties.Settings.Default["server"] = OtherUrl;
                front.Host.Delete();
                Assert.NotNull(front.Data);
            }
        }

        [Fact]
        public void ReturnedPaymentIsRefundedUnlessRefused()
        {
            using (var front = new Front())
            using (new Server(OtherUrl, new List<Guest>()))
            {
                front.Host.Add("Pizza", 400);
                front.Identify(2);
                front.Host.ToPaymentScreen();
                front.Host.Close();
                Assert.Equal(10000, front.Card.balance);

                Properties.Settings.Default["server"] = OtherUrl;
                // The refusing server does not know the cheque, so the return fails and the bonus
                // payment stays on the order.
                front.Host.Return();
                Assert.Contains("Payment failed: Чек не найден", front.Output);
                Assert.Single(front.Host.Order.Payments);

                Properties.Settings.Default["server"] = Front.Url;
                front.Host.Return();
                // The real server takes the return: 200.00 comes back, giving 10000 + 20000 =
                // 30000, and the payment and stored data are cleared.
                Assert.Equal(30000, front.Card.balance);
                Assert.Empty(front.Host.Order.Payments);
                Assert.Null(front.Data);
            }
        }
    }
}
