/*
 * Base for list-style menu popups. The constructor gives each popup its own MenuViewModel as
 * binding context. A subclass fills ViewModel.MenuList and then calls GetCollectionViewMenu to
 * build the list. Each row shows the item's Icon and Text. Tapping the text runs CommandTapped
 * with the item's ActionId, which is sent as a MenuMessage on the default strong-reference
 * messenger.
 */
using telbevo.Services;
using telbevo.ViewModels;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System.Windows.Input;
using telbevo.Data;
using Microsoft.Maui;
using telbevo.Models;
using CommunityToolkit.Mvvm.Messaging;

namespace telbevo.ContentViews
{
    public abstract class BaseMenuPopup : Popup
    {
        protected readonly IThemeService _themeService;
        protected MenuViewModel ViewModel;

        protected BaseMenuPopup(IThemeService themeService)
        {
            _themeService = themeService;

            // The view model is created in the base constructor so that subclass constructors,
            // which run afterwards, can fill MenuList.
            ViewModel = new();
            BindingContext = ViewModel;
        }

        protected CollectionView GetCollectionViewMenu()
        {
            // ItemsSource reads MenuList at this call, so MenuList must already be set. The
            // binding applied after construction points ItemsSource at the same property.
            CollectionView view = new()
            {
                StyleClass = Constants.CLASS_Default,
                ItemsSource = ViewModel.MenuList,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label icon = new() { StyleClass = Constants.CLASS_MenuIcon };
                    icon.SetBinding(Label.TextProperty, nameof(MenuListViewModel.Icon));

                    Label text = new() { StyleClass = Constants.CLASS_Menu };
                    text.SetBinding(Label.TextProperty, nameof(MenuListViewModel.Text));

                    TapGestureRecognizer tap = new()
                    {
                        Command = CommandTapped
                    };
                    // Only the text label has the recognizer, so a tap on the icon or the
                    // separator sends nothing.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(MenuListViewModel.ActionId));
                    text.GestureRecognizers.Add(tap);

                    Microsoft.Maui.Controls.BoxView line = new() { StyleClass = Constants.CLASS_Default };
                    Grid.SetColumnSpan(line, 2);

                    Grid row = new() { StyleClass = Constants.CLASS_Menu };
                    row.Children.Add(icon);
                    row.Children.Add(text);
                    row.Children.Add(line);

                    return row;
                })
            };
            view.SetBinding(ItemsView.ItemsSourceProperty, nameof(ViewModel.MenuList));
            view.BindingContext = ViewModel;

            return view;
        }

        protected ICommand CommandTapped
        {
            get
            {
                return new Command<int>((x) =>
                {
                    // This command does not close the popup; it only broadcasts the id.
                    StrongReferenceMessenger.Default.Send(new MenuMessage(x));
                });
            }
        }
    }
}
