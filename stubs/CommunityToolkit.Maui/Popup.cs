// Stand-in for CommunityToolkit.Maui's Popup: shown as a modal page holding the popup's content.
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

        internal ContentPage? Host { get; set; }

        public void Close(object? result = null)
        {
            var host = Host;
            if (host == null)
                return;
            Host = null;
            if (host.Navigation.ModalStack.Contains(host))
                host.Navigation.PopModalAsync(false);
            Closed?.Invoke(this, new PopupClosedEventArgs(result));
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup)
        {
            var host = new PopupPage(popup)
            {
                Content = popup.Content,
                BackgroundColor = popup.Color,
                BindingContext = popup.BindingContext
            };
            if (popup.Size.Width > 0)
                host.WidthRequest = popup.Size.Width;
            popup.Host = host;
            page.Navigation.PushModalAsync(host, false);
        }

        /// <summary>The modal page that shows a popup; leaving it (back) closes the popup.</summary>
        sealed class PopupPage(Popup popup) : ContentPage
        {
            protected override bool OnBackButtonPressed()
            {
                popup.Close();
                return true;
            }
        }
    }
}
