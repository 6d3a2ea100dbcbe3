/*
 * Holds the menu's rows and turns a tap into a message. CommandTapped sends a MenuMessage carrying
 * the tapped int through the default StrongReferenceMessenger, and any recipient registered for
 * MenuMessage handles it. MenuListViewModel holds each row's icon, text and action id.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;

namespace telbevo.ViewModels;

public class MenuViewModel : BaseSimpleViewModel
{
    public ICommand CommandTapped =>
        new Command<int>(x => StrongReferenceMessenger.Default.Send(new Models.MenuMessage(x)));

    private MenuListViewModel[] _MenuList = [];
    public MenuListViewModel[] MenuList
    {
        get => _MenuList;
        set => SetProperty(ref _MenuList, value);
    }
}

public class MenuListViewModel : BaseSimpleViewModel
{
    private string _Icon = string.Empty;
    public string Icon
    {
        get => _Icon;
        set => SetProperty(ref _Icon, value);
    }

    private string _Text = string.Empty;
    public string Text
    {
        get => _Text;
        set => SetProperty(ref _Text, value);
    }

    public int ActionId { get; set; }
}
