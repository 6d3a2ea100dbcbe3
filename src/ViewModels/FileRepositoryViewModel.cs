/*
 * Holds the file repository page list and the folder to go back to. Of GoBackId and
 * GoBackFolderName, only the name raises change notifications for the view.
 */
using System.Collections.ObjectModel;

namespace telbevo.ViewModels;

public class FileRepositoryViewModel : BaseViewModel
{
    private const string TITLEVIEW_Title = "File Repository";

    private ObservableCollection<FileRepositoryPageListModel> _List = [];
    public ObservableCollection<FileRepositoryPageListModel> List
    {
        get => _List;
        set => SetProperty(ref _List, value);
    }

    public FileRepositoryViewModel()
    {
        TitleViewTitle = TITLEVIEW_Title;
        RequiresBackArrow = true;
    }

    /// <summary>
    /// Plain auto-property, so changing it does not update bound views.
    /// </summary>
    public int GoBackId { get; set; }

    private string _GoBackFolderName = string.Empty;
    public string GoBackFolderName
    {
        get => _GoBackFolderName;
        set => SetProperty(ref _GoBackFolderName, value);
    }
}
