/*
 * Describes one media item: its file and thumbnail names, its index, raw JSON line text, type and
 * source codes, and the Border that shows it. The names and index raise change notifications.
 */
using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using telbevo.Models;
using Border = Microsoft.Maui.Controls.Border;

namespace telbevo.ViewModels;

public class MediaItemViewModel : BaseSimpleViewModel
{
    private string _Filename = string.Empty;
    public string Filename
    {
        get => _Filename;
        set => SetProperty(ref _Filename, value);
    }

    private string _FilenameThumb = string.Empty;
    public string FilenameThumb
    {
        get => _FilenameThumb;
        set => SetProperty(ref _FilenameThumb, value);
    }

    private int _MediaIndex;

    public string JsonLines { get; set; } = string.Empty;

    public int MediaIndex
    {
        get => _MediaIndex;
        set => SetProperty(ref _MediaIndex, value);
    }

    /// <summary>
    /// JsonIgnore keeps the live Border out of System.Text.Json, so the item serializes without its
    /// view.
    /// </summary>
    [JsonIgnore]
    public Border BorderMedia { get; set; }

    public int MediaType { get; set; }

    public int MediaSource { get; set; }
}
