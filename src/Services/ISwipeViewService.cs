/*
 * Wraps a view in a SwipeView with a single delete command.
 */
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace telbevo.Services
{
    public interface ISwipeViewService
    {
        SwipeView CreateSingleDeleteSwipeView(View content, ICommand commandDelete);
    }
}
