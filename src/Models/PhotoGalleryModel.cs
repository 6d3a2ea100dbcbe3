using Microsoft.Maui.Controls;
namespace telbevo.Models;

/// <summary>
/// Links a media type code, and the job it belongs to (-1 for none), to the FlexLayout that shows
/// its thumbnails.
/// </summary>
public class PhotoGalleryModel
{
    public int          MediaType   {   get; set;   }
    public int          MediaIndex  {   get; set;   } = -1;
    public FlexLayout   FlexLayout  {   get; set;   } = new();
}
