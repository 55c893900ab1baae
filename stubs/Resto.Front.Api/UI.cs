// Stand-in for the host's plug-in SDK (Resto.Front.Api): the dialogs and popups that CalraLix
// shows, written from its calls only. The host (stubs/FrontHost) answers them.
using Resto.Front.Api.Data.View;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.View
{
    public class ExtendedInputDialogSettings
    {
        public bool EnableBarcode { get; set; }
        public bool EnableCardSlider { get; set; }
        public string TabTitleBarcode { get; set; }
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
        public bool EnableNumericString { get; set; }
        public string TabTitleNumericString { get; set; }
    }

    public interface IInputDialogResult { }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode) => Barcode = barcode;
        public string Barcode { get; }
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public CardInputDialogResult(string track2) => Track2 = track2;
        public string Track2 { get; }
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public PhoneInputDialogResult(string phoneNumber) => PhoneNumber = phoneNumber;
        public string PhoneNumber { get; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result) => Result = result;
        public string Result { get; }
    }

    public enum ButtonWidth { Double }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Null when the dialog is cancelled.</summary>
        IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);
        bool ShowYesNoPopup(string title, string message);
        void ShowOkPopup(string title, string message);
        /// <summary>The chosen index, or -1 when dismissed.</summary>
        int ShowChooserPopup(string title, IList<string> list, int selectedIndex = -1, ButtonWidth buttonWidth = default);
    }
}
