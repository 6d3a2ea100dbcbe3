using System.Windows.Input;
namespace telbevo.Extensions;

/// <summary>
/// Attached properties that run a command when an Entry gains focus.
/// </summary>
public static class EntryExtensions
{
    /// <summary>
    /// Setting the command hooks up the Focused handler through OnFocusedCommandChanged.
    /// </summary>
    public static readonly BindableProperty FocusedCommandProperty = BindableProperty.CreateAttached("FocusedCommand", typeof(ICommand), typeof(EntryExtensions), null, BindingMode.OneWay, null, OnFocusedCommandChanged);

    public static ICommand GetFocusedCommand(BindableObject view)
    {
        return (ICommand)view.GetValue(EntryExtensions.FocusedCommandProperty);
    }

    public static void SetFocusedCommand(BindableObject view, ICommand value)
    {
        view.SetValue(EntryExtensions.FocusedCommandProperty, value);
    }

    public static readonly BindableProperty FocusedCommandParameterProperty = BindableProperty.CreateAttached("FocusedCommandParameter", typeof(object), typeof(EntryExtensions), null);

    public static object GetFocusedCommandParameter(BindableObject view)
    {
        return view.GetValue(EntryExtensions.FocusedCommandParameterProperty);
    }

    public static void SetFocusedCommandParameter(BindableObject view, object value)
    {
        view.SetValue(EntryExtensions.FocusedCommandParameterProperty, value);
    }

    /// <summary>
    /// Has no effect on views that are not an Entry. The handler is added once, when the first
    /// command is set, as it reads the current command each time.
    /// </summary>
    private static void OnFocusedCommandChanged(BindableObject view, object oldValue, object newValue)
    {
        if (view is Entry entry && oldValue == null)
        {
            //register to the Focused event
            entry.Focused += (sender, args) =>
            {
                // The command and parameter are read when the Focused event fires, so values bound
                // later are still used.
                var command = GetFocusedCommand(view);
                if (command != null && command.CanExecute(GetFocusedCommandParameter(view)))
                {
                    command.Execute(GetFocusedCommandParameter(view));
                }
            };
        }
    }
}
