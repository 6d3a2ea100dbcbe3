namespace telbevo.ViewModels;

/// <summary>
/// One entry of the file repository: a folder when FileExt is empty (FileId 0), otherwise a file
/// inside FolderId.
/// </summary>
public class FileRepositoryPageListModel
{
    public int      FileId          {   get; set;   }
    public int      FolderId        {   get; set;   }
    public int      FolderParentId  {   get; set;   }
    public string   Name            {   get; set;   } = string.Empty;
    public string   FileExt         {   get; set;   } = string.Empty;
    public string   FileSize        {   get; set;   } = string.Empty;
}
