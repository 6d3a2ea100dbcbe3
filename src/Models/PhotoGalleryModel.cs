using Microsoft.Maui.Controls;
namespace telbevo.Models;

/// <summary>
/// Links a media type code to the FlexLayout that shows its thumbnails.
/// </summary>
public class PhotoGalleryModel
{
    public int          MediaType   {   get; set;   }
    public FlexLayout   FlexLayout  {   get; set;   } = new();
}
