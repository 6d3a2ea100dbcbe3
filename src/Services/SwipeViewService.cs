using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace telbevo.Services;

/// <summary>
/// Helper class in creating SwipeView; main purpose of this class is to invoke SetBinding in SwipeItems
/// </summary>

public class SwipeViewService : ISwipeViewService
{
    private readonly IThemeService _themeService;
    private const string STRING_Delete = "Delete";
    private const string STRING_DeleteIcon = "icon_delete.png";

    public SwipeViewService(IThemeService themeService)
    {
        _themeService = themeService;
    }

    /// <summary>
    /// Page used in this function will only have one Delete SwipeItem
    /// </summary>

    public SwipeView CreateSingleDeleteSwipeView(View content, ICommand commandDelete)
    {
        SwipeItem itemDelete = new SwipeItem { Text = STRING_Delete, IconImageSource = STRING_DeleteIcon, BackgroundColor = Colors.LightPink, Command = commandDelete };
        // Binds the parameter to the row's BindingContext, so the delete command receives the item
        // shown in that row.
        itemDelete.SetBinding(SwipeItem.CommandParameterProperty, ".");
        content.BackgroundColor = _themeService.GetSwipeContentBackgroundColor;

        // The delete action appears when the row is swiped from the left edge.
        SwipeView swipeView = new SwipeView { LeftItems = new SwipeItems(new[] { itemDelete }), Content = content };

        return swipeView;
    }
}
