/*
 * Holds one selectable picker entry, with text, a selected flag and a second text value. Each
 * setter goes through SetProperty so bound views are notified, and the three values serialize to
 * JSON under the short names "a", "b" and "c".
 */
using System.Text.Json.Serialization;

namespace telbevo.ViewModels;

public class PickerItemViewModel : BaseSimpleViewModel
{
    [JsonIgnore]
    private string _Text = string.Empty;

    [JsonPropertyName("a")]
    public string Text
    {
        get => _Text;
        set => SetProperty(ref _Text, value);
    }

    [JsonIgnore]
    private bool _Selected = false;

    [JsonPropertyName("b")]
    public bool Selected
    {
        get => _Selected;
        set => SetProperty(ref _Selected, value);
    }

    [JsonIgnore]
    private string _TextOther = string.Empty;

    [JsonPropertyName("c")]
    public string TextOther
    {
        get => _TextOther;
        set => SetProperty(ref _TextOther, value);
    }
}
