/*
 * Pairs a media item view model with an int code for the change to apply.
 */
using telbevo.ViewModels;

namespace telbevo.Models;

public class MediaChangerModel
{
    public int              ChangerAction   {   get; set;   }
    public MediaItemViewModel
                            MediaItem       {   get; set;   } = new();
}
