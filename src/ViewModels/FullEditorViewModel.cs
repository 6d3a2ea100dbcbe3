/*
 * Holds state for a full editor page: original text, report binding text, a Border left out of
 * JSON, and a binding context.
 */
using Microsoft.Maui.Controls;
using System.Text.Json.Serialization;

namespace telbevo.ViewModels;

public class FullEditorViewModel : BaseViewModel
{
    public string OriginalText { get; set; } = string.Empty;
    public string ReportBindingText { get; set; } = string.Empty;
    public FullEditorViewModel()
    {
        RequiresBackArrow = true;
    }

    [JsonIgnore]
    public Border View { get; set; }

    public object BindingContext { get; set; }
}
