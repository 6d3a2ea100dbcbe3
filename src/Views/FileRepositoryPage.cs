/*
 * Shows a file repository from the server as a browsable folder tree and opens its files from a
 * local cache. BuildContentAsync fetches one flat listing into ALL_FileRepoItems, prunes stale
 * cached files and fills ViewModel.List with the root's entries. Folder taps and the header's
 * go-back tap call OpenFolderByIdAsync, which refilters that same array without another request.
 * File taps download into repo/<FolderId> on first open and pass the file to the system launcher.
 * Busy state is checked at the start of each tap and cleared by UpdateFileRepositoryListViewAsync
 * or at the end of the file command.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Services;
using telbevo.ViewModels;
using static telbevo.Data.Constants;

#nullable disable
namespace telbevo.Views;

public class FileRepositoryPage : BasePage<FileRepositoryViewModel>
{
  private readonly IFileService _fileService;
  private readonly IJsonService _jsonService;
  private readonly IRestService _restService;
  private static readonly string[] CLASS_FileRepo = ["FileRepo"];
  private static readonly string[] CLASS_FileRepoHeader = ["FileRepoHeader"];
  private static readonly string[] CLASS_FileRepoFolderIcon = ["FileRepoFolderIcon"];
  private static readonly string[] CLASS_FileRepoFolderText = ["FileRepoFolderText"];
  private static readonly string[] CLASS_FileRepoFileIcon = ["FileRepoFileIcon"];
  private static readonly string[] CLASS_FileRepoFileText = ["FileRepoFileText"];
  private static readonly string[] CLASS_FileRepoFileSize = ["FileRepoFileSize"];
  private static readonly string[] CLASS_FileRepoGoBackFolderIcon = ["FileRepoGoBackFolderIcon"];
  private static readonly string[] CLASS_FileRepoGoBackFolderText = ["FileRepoGoBackFolderText"];
  /// <summary>
  /// Flat listing of every file and folder. An entry with FileId &gt; 0 is a file inside folder
  /// FolderId; one with FileId == 0 is a folder whose own id is FolderId and whose parent is
  /// FolderParentId. It starts empty rather than null, so the Length check in
  /// UpdateFileRepositoryListViewAsync holds before any fetch and after a failed one.
  /// </summary>
  private FileRepositoryPageListModel[] ALL_FileRepoItems;
  private const string LoaderMsgFetching = "Fetching files...";
  private const string LoaderMsgOpening = "Opening file...";
  private const string LoaderMsgOpeningFolder = "Opening folder...";
  private const string LoaderMsgNothingFound = "Nothing found.";
  private const string ERROR_FetchingFile = "Error fetching file";
  private const string FOLDER_FileRepo = "repo";
  private ICommand FileTappedCommand
  {
    get
    {
      return new Command<FileRepositoryPageListModel>(async model =>
      {
        // A tap while busy is dropped. BusyHelper.IsNotBusyNow at the end of this command runs on
        // the cached path, the downloaded path and a failed download alike.
        if (BusyHelper.IsBusy())
          return;
        await this.ShowStatusAsync(LoaderMsgOpening);
        this.GetAndCreateDirectoryIfNotFound();
        // The file is cached per folder, at repo/<FolderId>/<name><ext>, where the first-load
        // clean-up looks for it.
        string destinationFilePath = Directory.CreateDirectory(this._fileService.GetFullPath(Path.Combine(FOLDER_FileRepo, model.FolderId.ToString()))).FullName;
        string path = Path.Combine(destinationFilePath, model.Name + model.FileExt);
        // A cached copy is opened without a download.
        if (this._fileService.CheckPath(path))
        {
          await this.OpenFileAsync(path);
        }
        else
        {
          await this.ShowStatusAsync(LoaderMsgFetching);
          // The download runs off the UI thread and reports failure as false instead of throwing,
          // so the error popup and the open step below stay on this path.
          if (!await Task.Run(async () =>
          {
            bool downloaded = true;
            try
            {
              using Stream source = await this._restService.GetFileStreamAsync($"{ApiCsoReport}GetFileInRepo/{model.FileId}", true);
              // File.Create truncates an existing file. A failed copy deletes its partial file, so
              // a later tap downloads it again.
              using (FileStream destination = File.Create(path))
                await source.CopyToAsync(destination);
            }
            catch
            {
              downloaded = false;
              this._fileService.DeletePath(path);
            }
            return downloaded;
          }))
          {
            await this.UpdateStatusPopupForDismisalAsync(ERROR_FetchingFile);
          }
          else
          {
            await this.ShowStatusAsync(LoaderMsgOpening);
            await this.OpenFileAsync(path);
          }
        }
        BusyHelper.IsNotBusyNow();
      });
    }
  }

  private ICommand FolderTappedCommand
  {
    get
    {
      return new Command<FileRepositoryPageListModel>(async model =>
      {
        if (BusyHelper.IsBusy())
          return;
        // OpenFolderByIdAsync does not clear busy itself; UpdateFileRepositoryListViewAsync clears
        // it once the list is refilled.
        await this.OpenFolderByIdAsync(model);
      });
    }
  }

  private ICommand GoBackFolderTappedCommand
  {
    get
    {
      return new Command<FileRepositoryViewModel>(async x =>
      {
        if (BusyHelper.IsBusy())
          return;
        // Looks up the folder entry for GoBackId, the parent of the folder now shown.
        // SingleOrDefault gives null when no folder entry has that id, and OpenFolderByIdAsync
        // then loads root 0 and clears the header; it throws if two folder entries share the id.
        await this.OpenFolderByIdAsync(this.ALL_FileRepoItems.SingleOrDefault(b => b.FolderId == this.ViewModel.GoBackId && b.FileId == 0));
      });
    }
  }

  public FileRepositoryPage(
    IFileService fileService,
    IJsonService jsonService,
    IRestService restService,
    IThemeService themeService)
    : base(themeService)
  {
    this._fileService = fileService;
    this._jsonService = jsonService;
    this._restService = restService;
    this.ALL_FileRepoItems = Array.Empty<FileRepositoryPageListModel>();
  }

  protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
  {
    // Emptied before each build so rows from an earlier visit do not show while the new listing is
    // fetched.
    this.ViewModel.List.Clear();
    return Task.CompletedTask;
  }

  protected override async Task BuildContentAsync()
  {
    await this.ShowStatusAsync(LoaderMsgFetching);
    // Fetch and filtering run on a worker thread. A non-success status or any exception leaves
    // ALL_FileRepoItems as it was, and the list update below still runs and reports the result.
    await Task.Run(async () =>
    {
      string directoryPath = this.GetAndCreateDirectoryIfNotFound();
      try
      {
        HttpResponseMessage response = await this._restService.GetResponseAsync("CsoReport/GetFilesInRepoV2", true);
        if (response.IsSuccessStatusCode)
        {
          string objStr = await response.Content.ReadAsStringAsync();
          this.ALL_FileRepoItems = this._jsonService.TryDeserializeArray<FileRepositoryPageListModel>(objStr);
        }
      }
      catch
      {
      }
      // firstLoad true makes this call prune the cache under directoryPath and show folder 0, the
      // root.
      await this.UpdateFileRepositoryListViewAsync(directoryPath, 0, true);
    });
    DataTemplate fileTemplate = new DataTemplate(() =>
    {
      Label iconLabel = new Label() { StyleClass = CLASS_FileRepoFileIcon };
      Label nameLabel = new Label() { StyleClass = CLASS_FileRepoFileText };
      nameLabel.SetBinding(Label.TextProperty, "Name");
      Label sizeLabel = new Label() { StyleClass = CLASS_FileRepoFileSize };
      sizeLabel.SetBinding(Label.TextProperty, "FileSize");
      BoxView divider = new BoxView() { StyleClass = Constants.CLASS_Default };
      Grid.SetColumnSpan(divider, 3);
      TapGestureRecognizer tapGesture = new TapGestureRecognizer()
      {
        Command = this.FileTappedCommand
      };
      // Binding the parameter to the item itself hands the tapped FileRepositoryPageListModel to
      // FileTappedCommand.
      tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
      Grid grid = new Grid() { StyleClass = CLASS_FileRepo };
      grid.Children.Add(iconLabel);
      grid.Children.Add(nameLabel);
      grid.Children.Add(sizeLabel);
      grid.Children.Add(divider);
      grid.GestureRecognizers.Add(tapGesture);
      return grid;
    });
    DataTemplate folderTemplate = new DataTemplate(() =>
    {
      Label iconLabel = new Label() { StyleClass = CLASS_FileRepoFolderIcon };
      Label nameLabel = new Label() { StyleClass = CLASS_FileRepoFolderText };
      nameLabel.SetBinding(Label.TextProperty, "Name");
      Label secondIconLabel = new Label() { StyleClass = CLASS_FileRepoFolderIcon };
      BoxView divider = new BoxView() { StyleClass = Constants.CLASS_Default };
      Grid.SetColumnSpan(divider, 3);
      TapGestureRecognizer tapGesture = new TapGestureRecognizer()
      {
        Command = this.FolderTappedCommand
      };
      tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
      Grid grid = new Grid() { StyleClass = CLASS_FileRepo };
      grid.Children.Add(iconLabel);
      grid.Children.Add(nameLabel);
      grid.Children.Add(secondIconLabel);
      grid.Children.Add(divider);
      grid.GestureRecognizers.Add(tapGesture);
      return grid;
    });
    Label goBackIconLabel = new Label()
    {
      StyleClass = CLASS_FileRepoGoBackFolderIcon
    };
    Label goBackTextLabel = new Label()
    {
      StyleClass = CLASS_FileRepoGoBackFolderText
    };
    goBackTextLabel.SetBinding(Label.TextProperty, "GoBackFolderName");
    TapGestureRecognizer goBackGesture = new TapGestureRecognizer()
    {
      Command = this.GoBackFolderTappedCommand
    };
    goBackGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
    Grid header = new Grid()
    {
      StyleClass = CLASS_FileRepoHeader,
      BackgroundColor = Colors.DarkSlateGray
    };
    header.Children.Add(goBackIconLabel);
    header.Children.Add(goBackTextLabel);
    header.GestureRecognizers.Add(goBackGesture);
    // Visibility is bound to GoBackFolderName, which OpenFolderByIdAsync sets to the open folder's
    // name and which is cleared at the root, on an empty result and on leaving the page.
    header.SetBinding(VisualElement.IsVisibleProperty, "GoBackFolderName", converter: new TrueIfStringIsNotEmptyConverter());
    CollectionView collectionView = new CollectionView()
    {
      StyleClass = Constants.CLASS_Default,
      ItemsSource = this.ViewModel.List,
      ItemTemplate = new FileRepoDataTemplateSelector()
      {
        FileTemplate = fileTemplate,
        FolderTemplate = folderTemplate
      }
    };
    // The binding to List, beyond the first ItemsSource value, lets the view follow the new
    // collections assigned to ViewModel.List when a folder changes and when the page is left.
    collectionView.SetBinding(ItemsView.ItemsSourceProperty, "List");
    collectionView.BindingContext = this.ViewModel;
    Grid layout = new Grid()
    {
      RowDefinitions = {
        new RowDefinition() { Height = GridLength.Auto },
        new RowDefinition() { Height = GridLength.Star }
      }
    };
    layout.Children.Add(header);
    layout.Children.Add(collectionView);
    layout.SetRow(collectionView, 1);
    await this.AddContentAsync(layout);
    await this.UpdateStatusPopupForDismisalAsync("");
  }

  protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
  {
    base.OnNavigatedFrom(args);
    // Resets the list and header name so the next visit starts at the root with the header hidden.
    this.ViewModel.List = new ObservableCollection<FileRepositoryPageListModel>();
    this.ViewModel.GoBackFolderName = string.Empty;
  }

  /// <summary>
  /// Returns the full path of the repo cache root, creating it when absent; the first-load prune
  /// and the per-folder cache paths both sit under it.
  /// </summary>
  private string GetAndCreateDirectoryIfNotFound()
  {
    string path = this._fileService.GetFullPath(FOLDER_FileRepo);
    if (!Directory.Exists(path))
      Directory.CreateDirectory(path);
    return path;
  }

  private async Task OpenFileAsync(string fullPath)
  {
    // Launcher needs the main thread. The status popup is dismissed after the launch request, not
    // after the viewer closes; a file no app can open says so.
    try
    {
      await MainThread.InvokeOnMainThreadAsync(async () => await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(fullPath) }));
    }
    catch
    {
      await this.UpdateStatusPopupForDismisalAsync("Unable to open file");
      return;
    }
    await this.UpdateStatusPopupForDismisalAsync("");
  }

  private async Task OpenFolderByIdAsync(FileRepositoryPageListModel model)
  {
    // The header gets the opened folder's name and GoBackId its parent. Example: opening folder 7
    // whose FolderParentId is 3 shows folder 7's name; a header tap then opens folder 3.
    int loadFolderId;
    await this.ShowStatusAsync(LoaderMsgOpeningFolder);
    if (model != null)
    {
      this.ViewModel.GoBackId = model.FolderParentId;
      this.ViewModel.GoBackFolderName = model.Name;
      loadFolderId = model.FolderId;
    }
    else
    {
      this.ViewModel.GoBackId = 0;
      this.ViewModel.GoBackFolderName = string.Empty;
      loadFolderId = 0;
    }
    // An empty directoryPath is harmless here because firstLoad false skips the cache scan that
    // uses it.
    await Task.Run(async () => await this.UpdateFileRepositoryListViewAsync(string.Empty, loadFolderId, false));
  }

  private async Task UpdateFileRepositoryListViewAsync(
    string directoryPath,
    int folderId,
    bool firstLoad)
  {
    bool isEmpty = false;
    // An empty listing skips both the prune and the filter, so a failed fetch deletes no cached
    // files.
    if (this.ALL_FileRepoItems.Length != 0)
    {
      if (firstLoad)
      {
        // Deletes each cached file under repo whose path does not end with
        // <FolderId>/<Name><FileExt> of some file entry. Example: repo/5/report.pdf stays only
        // while an entry has FolderId 5, Name report and FileExt .pdf. A file that cannot be
        // deleted is left in place.
        string[] cachedFiles = Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories);
        for (int index = 0; index < cachedFiles.Length; ++index)
        {
          if (!this.ALL_FileRepoItems.Any(x => x.FileId > 0 && cachedFiles[index].EndsWith(Path.Combine(x.FolderId.ToString(), x.Name + x.FileExt), StringComparison.Ordinal)))
          {
            try
            {
              File.Delete(cachedFiles[index]);
            }
            catch
            {
            }
          }
        }
      }
      // && binds tighter than ||: files whose FolderId is the shown folder, plus folder entries
      // whose FolderParentId is the shown folder. For folderId 0 that gives root files and
      // top-level folders.
      List<FileRepositoryPageListModel> list = this.ALL_FileRepoItems.Where(x => x.FolderId == folderId && x.FileId > 0 || x.FolderParentId == folderId && x.FileId == 0).ToList();
      this.ViewModel.List = new ObservableCollection<FileRepositoryPageListModel>(list);
      isEmpty = list.Count == 0;
    }
    else
      isEmpty = true;
    // An empty folder resets the go-back state, hiding the header, and the popup shows the
    // nothing-found message.
    if (isEmpty)
    {
      this.ViewModel.GoBackId = 0;
      this.ViewModel.GoBackFolderName = string.Empty;
    }
    await this.UpdateStatusPopupForDismisalAsync(isEmpty ? LoaderMsgNothingFound : string.Empty);
    // Clears busy for the folder commands and the first load, which do not clear it themselves.
    BusyHelper.IsNotBusyNow();
  }

  private class FileRepoDataTemplateSelector : DataTemplateSelector
  {
    public DataTemplate FileTemplate { get; set; }

    public DataTemplate FolderTemplate { get; set; }

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
      // A non-empty FileExt selects the file template; a null or empty FileExt selects the folder
      // template, and any other item type gets no template.
      return item is FileRepositoryPageListModel model ? (model.FileExt?.Length > 0 ? this.FileTemplate : this.FolderTemplate) : null;
    }
  }
}
