/*
 * A test fixture that runs the CalraLix plug-in inside a Host, against an in-process Server seeded
 * with a card guest and a phone guest, and captures console output for assertions. The Cashier
 * answers the plug-in's dialogs from one queue, so a test must queue answers in the order the
 * plug-in asks. Console.Out and the settings are process-wide, which is why test parallelization
 * is turned off.
 */
using FrontHost;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ValletoServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.CalraLix.Tests
{
    /// <summary>
    /// FrontHost's host with the plug-in, joined as FrontHost joins them, and the service stand-in
    /// in-process on a loopback port; standard output is kept for the assertions.
    /// </summary>
    public sealed class Front : IDisposable
    {
        public const string Url = "http://127.0.0.1:5091/qring-iiko/";
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly Server server;

        public Front(string dataPath = null)
        {
            // Output is redirected first, so text written while the server, host and plug-in are
            // being built is captured too.
            Console.SetOut(output);
            server = new Server(Url, new List<Guest> { Card, Phone });
            // The server address is written to the settings before the plug-in is constructed.
            Properties.Settings.Default["server"] = Url;
            // Without a dataPath, each fixture gets its own new temp directory.
            Host = new Host(dataPath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), Cashier);
            Plugin = new CalraLix();
        }

        public Cashier Cashier { get; } = new Cashier();
        public Guest Card { get; } = new Guest { card = "1001", balance = 30000 };
        public Guest Phone { get; } = new Guest { phone = "+79000000002", balance = 10000 };
        public Host Host { get; }
        public CalraLix Plugin { get; set; }
        public string Output => output.ToString();
        public ValletoData Data => CalraLix.Storage.GetData(Host.Order.Id);
        /// <summary>
        /// RightToLeft returns the last match: for output "code 1234 … code 5678" this gives
        /// "5678". It gives an empty string when there is no match.
        /// </summary>
        public string LastSmsCode => Regex.Match(Output, @"code (\d{4})", RegexOptions.RightToLeft).Groups[1].Value;

        /// <summary>Identifies the card guest with the VALLETO button; choice 1 earns, 2 spends.</summary>
        public void Identify(int choice)
        {
            // Both answers are queued before the press: the barcode dialog takes the card number,
            // and the chooser takes the choice.
            Cashier.Answer(new BarcodeInputDialogResult(Card.card), choice);
            Host.Press("VALLETO");
        }

        public void Dispose()
        {
            Plugin.Dispose();
            server.Dispose();
            Console.SetOut(console);
        }
    }

    /// <summary>
    /// The cashier's answers in turn: a dialog result (or a function giving the typed text), yes
    /// or no, a chooser index.
    /// </summary>
    public sealed class Cashier : IViewManager
    {
        /// <summary>
        /// Dequeue throws if a test queued too few answers. The casts throw if the next answer has
        /// the wrong type.
        /// </summary>
        private readonly Queue<object> answers = new Queue<object>();

        public void Answer(params object[] next)
        {
            foreach (var answer in next)
                answers.Enqueue(answer);
        }

        public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
        {
            var answer = answers.Dequeue();
            // A Func<string> is evaluated only when the dialog opens, so it can read a code sent
            // earlier, such as () => front.LastSmsCode.
            return answer is Func<string> typed ? new StringInputDialogResult(typed()) : (IInputDialogResult)answer;
        }

        public bool ShowYesNoPopup(string title, string message)
        {
            Console.WriteLine(message);
            return (bool)answers.Dequeue();
        }

        public void ShowOkPopup(string title, string message) => Console.WriteLine(message);

        public int ShowChooserPopup(string title, IList<string> list, int selectedIndex = -1, ButtonWidth buttonWidth = default)
        {
            Console.WriteLine(title);
            return (int)answers.Dequeue();
        }
    }
}
