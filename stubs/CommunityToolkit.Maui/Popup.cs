// Stand-in for CommunityToolkit.Maui's Popup: shown over the page without navigating (as a dialog
// is on the phone), until it is closed.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public class PopupClosedEventArgs(object? result) : EventArgs
    {
        public object? Result { get; } = result;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : Element
    {
        public View? Content { get; set; }
        public Size Size { get; set; }
        public Color? Color { get; set; }
        public Microsoft.Maui.Primitives.LayoutAlignment VerticalOptions { get; set; } = Microsoft.Maui.Primitives.LayoutAlignment.Center;
        public Microsoft.Maui.Primitives.LayoutAlignment HorizontalOptions { get; set; } = Microsoft.Maui.Primitives.LayoutAlignment.Center;

        public event EventHandler<PopupClosedEventArgs>? Closed;

        public void Close(object? result = null)
        {
            if (PopupExtensions.Shown.Remove(this))
                Closed?.Invoke(this, new PopupClosedEventArgs(result));
        }
    }

    public static class PopupExtensions
    {
        /// <summary>The popups on screen, the top one last; the phone's screen draws them over the page.</summary>
        public static List<Popup> Shown { get; } = new();

        public static void ShowPopup(this Page page, Popup popup)
        {
            if (popup.Content != null)
                popup.Content.Parent = popup;
            Shown.Add(popup);
        }
    }
}
