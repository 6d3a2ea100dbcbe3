/*
 * Maps file names to paths inside the user's documents folder, and checks, deletes, saves and
 * copies files there. GetFullPath is the shared step: CheckFile, DeleteFilename and both save
 * methods resolve names through it, so every file they touch sits directly in that folder. Most
 * methods catch every exception and report failure as false or an empty path instead of throwing.
 * SaveImageAsync differs and lets I/O errors reach its caller.
 */
using telbevo.Data;

namespace telbevo.Services;

public class FileService : IFileService
{
    #region 
    public string GetFullPathPersonalFolder
    {
    	get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
    }
    /// <summary>
    /// Returns the documents folder joined with the given name, creating the folder first if it is
    /// absent. Any failure yields an empty string, which later File.Exists checks treat as a
    /// missing file.
    /// </summary>
    public string GetFullPath(string file)
    {
        string path;

        try
        {
            path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            path = Path.Combine(path, file);
        }
        catch
        {
            path = string.Empty;
        }

        return path;
    }
    public bool CheckPath(string path)
    {
        return File.Exists(path);
    }
    public void DeletePath(string path)
    {
        if (!string.IsNullOrEmpty(path))
        {
           
            try
            {
			    if (File.Exists(path))
			    {
				    File.Delete(path);
			    }
            }
            catch
            {
            }
			
        }
    }
    /// <summary>
    /// For cso 42 and engineer 7 this builds 42_7_ followed by 32 hex digits and the extension. The
    /// engineer id falls back to 0 when unset, and any file type other than Jpg gets the PNG
    /// extension.
    /// </summary>
    public string GetRandomFilename(int cso, int fileType)
	{
		string extension = (fileType == EnumFileTypes.Jpg) ? Constants.StringExtJPG : Constants.StringExtPNG;

		return $"{cso}_{Preferences.Get(Constants.PREF_EngineerId, 0)}_{Guid.NewGuid():N}{extension}";
	}
	#endregion
			
	#region Check and delete
	public bool CheckFile(string file)
	{
		bool fileExist = false;
			
		try
		{
			string fullPath = GetFullPath(file);
			fileExist = CheckPath(fullPath);
		}
		catch
		{
		}
			
		return fileExist;
	}
	public void DeleteFilename(string filename)
	{
		// A null name throws here, before the try block.
		if (filename.Length > 0)
        {
			string path = GetFullPath(filename);
				
			try
			{
                if (File.Exists(path))
                {
                   File.Delete(path);
                }
			}
			catch
			{
			}
				
		}
    }
	#endregion
	
	#region Save and copy
	public async Task SaveImageAsync(Microsoft.Maui.Graphics.IImage image, string filename, Microsoft.Maui.Graphics.ImageFormat imageFormat, float quality = 0.9f)
	{
		string path = GetFullPath(filename);

        using (FileStream fileStream = new FileStream(path, FileMode.Create))
        {
            await image.SaveAsync(fileStream, imageFormat, quality);
        }
	}
	
	public async Task<string> SaveImageFromDrawingViewAsync(Stream stream, int cso)
	{
	    string filePath = GetFullPath(GetRandomFilename(cso, EnumFileTypes.Png));
	    
	    try
        { 
            using (FileStream fileStream = File.Create(filePath))
            {
			    await stream.CopyToAsync(fileStream); 
            }
        }
        catch
        { 
            filePath = string.Empty; 
        }

	    return filePath;
	}
	/// <summary>
	/// Copies the source into a new destination file and leaves the source in place. CreateNew
	/// fails if the destination already exists, which returns false.
	/// </summary>
	public async Task<bool> MoveFileAsync(string sourcePath, string destinationPath)
	{
	    bool success = true;

	    try
        { 
            using (FileStream fileStreamSource = new FileStream(sourcePath, FileMode.Open))
            {
                using (FileStream fileStreamDestination = new FileStream(destinationPath, FileMode.CreateNew))
                {
			        await fileStreamSource.CopyToAsync(fileStreamDestination);
                }
            }
        }
        catch
        { 
            success = false;
        }

	    return success;
	}
	#endregion
}
