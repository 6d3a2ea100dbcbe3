/*
 * Validates and decorates the question cards of a form. CheckRegularValidation walks a list of
 * field descriptors, reads each card's input from fixed child positions, and marks failures
 * through ApplyFailedValidationOnView, which tints the card and adds a styled message label.
 * ResetValidationOnView removes both marks, and ApplyMultipleButtonsSelectedVisual calls it after
 * a choice. The check runs on the main thread, and a background caller blocks until it finishes.
 * GetCurrentObjectAndPropertyInfo is separate: it resolves a dotted path with list indexes by
 * reflection.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services;

/// <summary>
/// Checks the question borders that ElementService builds (Border > VerticalStackLayout [question
/// label, views...]) and marks the failed ones. Views are only changed on the main thread.
/// </summary>

public class ValidationService : IValidationService
{
    private readonly IThemeService _themeService;
    /// <summary>
    /// Style class that tags the message labels this service adds, so RemoveMessage finds and
    /// removes only those labels.
    /// </summary>
    private static readonly string[] CLASS_ValidationMessage = ["ValidationMessage"];
    private static readonly Regex REGEX_Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public ValidationService(IThemeService themeService)
    {
        _themeService = themeService;
    }

    /// <summary>
    /// Marks the border light pink and, with a message, shows it under the question.
    /// </summary>
    public void ApplyFailedValidationOnView(View view, string message = "")
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            view.BackgroundColor = Colors.LightPink;

            // An empty message only tints the card; otherwise the old message is removed first, so
            // repeated failures never stack labels.
            if (message.Length > 0 && GetStack(view) is VerticalStackLayout stack)
            {
                RemoveMessage(stack);
                stack.Add(new Label { StyleClass = CLASS_ValidationMessage, Text = message, TextColor = _themeService.GetValidationTextErrorColor });
            }
        });
    }

    public void ResetValidationOnView(View view)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Clears the background only while it is still the failure pink, so any other colour
            // the card was given stays; ClearValue restores the styled or default colour instead
            // of setting one.
            if (view.BackgroundColor == Colors.LightPink)
            {
                view.ClearValue(VisualElement.BackgroundColorProperty);
            }

            if (GetStack(view) is VerticalStackLayout stack)
            {
                RemoveMessage(stack);
            }
        });
    }

    /// <summary>
    /// Checks every visible required field, marks the ones that fail and returns whether all
    /// passed. Fields that are hidden, or inside a hidden section, are not required.
    /// </summary>
    public bool CheckRegularValidation(List<RegularValidationModel> validationViewList, BaseViewModel viewModel)
    {
        bool Check()
        {
            bool allValid = true;

            foreach (var model in validationViewList)
            {
                // Hidden fields count as valid, and so does a view that is not a Border wrapping a
                // VerticalStackLayout.
                if (!IsShown(model.View) || GetStack(model.View) is not VerticalStackLayout stack)
                {
                    continue;
                }

                string message = string.Empty;
                // Children[0] is the question label, so inputs sit at index 1, and the Media item
                // list and the Signature preview sit at index 2; a child of another type yields
                // null or false and fails. Media example: 2 items with MinimumItemRequired 3 gives
                // 2 >= 3, false. Unknown kinds pass.
                bool valid = model.RegularValidation switch
                {
                    EnumRegularValidations.Entry => !string.IsNullOrWhiteSpace((stack.Children[1] as InputView)?.Text),
                    EnumRegularValidations.EntryEmail => IsEmail((stack.Children[1] as InputView)?.Text),
                    EnumRegularValidations.EntryPicker or EnumRegularValidations.Editor => !string.IsNullOrWhiteSpace((stack.Children[1] as Label)?.Text),
                    EnumRegularValidations.Media => (stack.Children[2] as FlexLayout)?.Children.Count >= model.MinimumItemRequired,
                    EnumRegularValidations.DateRange => IsDateRangeInOrder(stack, out message),
                    EnumRegularValidations.MultipleButtons => stack.Children[1] is FlexLayout flex && flex.Children.OfType<Border>().Any(IsSelected),
                    EnumRegularValidations.Signature => stack.Children[2] is VisualElement preview && preview.IsVisible,
                    EnumRegularValidations.ButtonCount => GetCount(stack.Children[1]) > 0,
                    EnumRegularValidations.NativePicker => (stack.Children[1] as Picker)?.SelectedItem != null,
                    _ => true
                };

                if (!valid)
                {
                    // The message is non-empty only for a reversed date range, so every other
                    // failure just tints the card.
                    ApplyFailedValidationOnView(model.View, message);
                    // The loop continues after a failure, so every failing field is marked in one
                    // pass, not just the first.
                    allValid = false;
                }
            }

            return allValid;
        }

        // Off the main thread the caller waits for the result of Check run there, because it reads
        // and marks live views; on the main thread it runs directly.
        return MainThread.IsMainThread ? Check() : MainThread.InvokeOnMainThreadAsync(Check).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Highlights the button whose text is the selected one and clears the others.
    /// </summary>
    public void ApplyMultipleButtonsSelectedVisual(FlexLayout flex, string selectedText)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (var border in flex.Children.OfType<Border>())
            {
                // Matching is by visible text, and an unmatched or empty selectedText leaves every
                // button transparent, which IsSelected reads as unselected.
                border.BackgroundColor = GetText(border.Content) == selectedText ? _themeService.GetPickerSelectedColor : Colors.Transparent;
            }

            // The flex sits in the stack, which sits in the question Border, so two Parent steps
            // reach the card whose failure mark a selection clears.
            if (flex.Parent?.Parent is View question)
            {
                ResetValidationOnView(question);
            }
        });
    }

    public bool ValidateEmail(View view)
    {
        // Requires a label and an input child before reading index 1, and only answers: the view
        // is never marked.
        return GetStack(view) is VerticalStackLayout stack && stack.Children.Count > 1 && IsEmail((stack.Children[1] as InputView)?.Text);
    }

    /// <summary>
    /// Resolves a binding path such as "ReportData.JobDetails[2].SystemOnline" against the view
    /// model: the object that owns the last property, and that property (null when not found).
    /// </summary>
    public (object, PropertyInfo) GetCurrentObjectAndPropertyInfo(string propertyName, BaseViewModel viewModel)
    {
        object current = viewModel;
        string[] parts = propertyName.Split('.');

        // Stops one part short so the last part is looked up as a property, not read; a null along
        // the way ends the walk with both results null. Example: "A.B[2].C" reads A, then item 2
        // of B, and returns that item with property C.
        for (int i = 0; i < parts.Length - 1 && current != null; i++)
        {
            current = GetPathValue(current, parts[i]);
        }

        return (current, current?.GetType().GetProperty(parts[^1]));
    }

    static object GetPathValue(object source, string part)
    {
        int bracket = part.IndexOf('[');
        string name = bracket < 0 ? part : part[..bracket];
        object value = source.GetType().GetProperty(name)?.GetValue(source);

        // An index outside the list gives null, while a bracket on a value that is not an IList,
        // or a non-numeric index, keeps the whole property value. The index text is read from
        // after '[' to one character before the end.
        if (bracket >= 0 && value is System.Collections.IList list && int.TryParse(part[(bracket + 1)..^1], out int index))
        {
            value = index >= 0 && index < list.Count ? list[index] : null;
        }

        return value;
    }

    static VerticalStackLayout GetStack(View view) => (view as Border)?.Content as VerticalStackLayout;

    static void RemoveMessage(VerticalStackLayout stack)
    {
        // ToList copies the matches first, since removing from Children while enumerating it would
        // break the enumeration.
        foreach (var label in stack.Children.OfType<Label>().Where(x => x.StyleClass?.Contains(CLASS_ValidationMessage[0]) == true).ToList())
        {
            stack.Remove(label);
        }
    }

    static bool IsShown(Element element)
    {
        // Walks every ancestor, so a field inside any hidden container counts as not shown.
        for (Element e = element; e != null; e = e.Parent)
        {
            if (e is VisualElement visual && !visual.IsVisible)
                return false;
        }
        return true;
    }

    static bool IsEmail(string text) => text != null && REGEX_Email.IsMatch(text.Trim());

    /// <summary>
    /// Any background except null or Transparent counts as selected, matching how
    /// ApplyMultipleButtonsSelectedVisual paints the buttons.
    /// </summary>
    static bool IsSelected(Border border) => border.BackgroundColor != null && border.BackgroundColor != Colors.Transparent;

    static bool IsDateRangeInOrder(VerticalStackLayout stack, out string message)
    {
        var pickers = stack.Children.OfType<DatePicker>().ToArray();
        // With fewer than two pickers there is nothing to compare and the range passes; equal
        // dates pass too, and only the first two pickers are compared.
        bool inOrder = pickers.Length < 2 || pickers[1].Date >= pickers[0].Date;
        message = inOrder ? string.Empty : Constants.VALIDATION_SDatesReversed;
        return inOrder;
    }

    static int GetCount(IView view)
    {
        string text = GetText((view as Border)?.Content);
        // Reads leading digits only: "3 photos" gives 3, while "photos 3", empty text or an
        // overflowing number gives 0, which fails ButtonCount.
        return int.TryParse(new string(text.TakeWhile(char.IsDigit).ToArray()), out int count) ? count : 0;
    }

    /// <summary>
    /// Formatted labels join and trim their spans' text, plain labels give their text, and anything
    /// else, null included, gives an empty string.
    /// </summary>
    static string GetText(IView view) => view switch
    {
        Label { FormattedText: not null } label => string.Concat(label.FormattedText.Spans.Select(x => x.Text)).Trim(),
        Label label => label.Text ?? string.Empty,
        _ => string.Empty
    };
}
