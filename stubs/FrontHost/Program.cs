// Stand-in for the host program, and the start: creates the plug-in as the host does (past the
// host's own licence check, which this stand-in has not) and reads commands from standard input.
using Resto.Front.Api.CalraLix;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FrontHost
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Host(Path.Combine(Environment.CurrentDirectory, "data"), new ConsoleViewManager());
            using (new CalraLix())
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        Run(host, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error: " + e);
                    }
                }
            }
            Console.WriteLine("Plug-in disposed");
        }

        private static void Run(Host host, string[] args)
        {
            decimal Number(int i) => decimal.Parse(args[i], CultureInfo.InvariantCulture);
            switch (args.FirstOrDefault())
            {
                case null: break;
                case "add": host.Add(args[1], Number(2), args.Length > 3 ? Number(3) : 1, args.ElementAtOrDefault(4)); break;
                case "mod": host.AddModifier(args[1], Number(2)); break;
                case "half": host.AddHalves(args[1], Number(2), args[3], Number(4)); break;
                case "void": host.Void(int.Parse(args[1])); break;
                case "show": host.Show(); break;
                case "button": host.Press(string.Join(" ", args.Skip(1))); break;
                case "payscreen": host.ToPaymentScreen(); break;
                case "bill": host.PrintBill(); break;
                case "addpay": host.AddPayment(); break;
                case "unpay": host.RemovePayment(); break;
                case "close": host.Close(); break;
                case "return": host.Return(); break;
                case "delete": host.Delete(); break;
                case "new": host.New(); break;
                default: Console.WriteLine("Unknown command " + args[0]); break;
            }
        }

        /// <summary>The cashier at the console: each dialog reads one line, and an empty line cancels.</summary>
        private class ConsoleViewManager : IViewManager
        {
            private static string Ask(string title, string prompt)
            {
                Console.WriteLine($"[{title}] {prompt}");
                return Console.ReadLine()?.Trim() ?? "";
            }

            public IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings)
            {
                // Of the settings, only EnableNumericString is read. With it off, a barcode, a
                // card track or a phone number is accepted whatever EnableBarcode,
                // EnableCardSlider and EnablePhone say, and the tab titles and subtitle are never
                // shown; the host's dialog offers only the inputs the settings enable.
                var line = Ask(title, settings.EnableNumericString ? "number:" : "card, ;track or +phone:");
                if (line == "")
                    return null;
                if (settings.EnableNumericString)
                    return new StringInputDialogResult(line);
                if (line.StartsWith("+"))
                    return new PhoneInputDialogResult(line);
                if (line.StartsWith(";"))
                    return new CardInputDialogResult(line.Trim(';', '?'));
                return new BarcodeInputDialogResult(line);
            }

            public bool ShowYesNoPopup(string title, string message) => Ask(title, message + " (y/n)") == "y";

            public void ShowOkPopup(string title, string message) => Console.WriteLine($"[{title}] {message}");

            public int ShowChooserPopup(string title, IList<string> list, int selectedIndex = -1, ButtonWidth buttonWidth = default)
            {
                var prompt = title + string.Concat(list.Select((option, i) => $"\n  {i + 1}) {option}"));
                return int.TryParse(Ask("Choose", prompt), out var number) && number >= 1 && number <= list.Count ? number - 1 : -1;
            }
        }
    }
}
