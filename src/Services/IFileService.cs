/*
 * File helpers covering the personal folder path, full-path building, path and file checks, and
 * deletion. They also produce random file names from a cso number and an int file type, save
 * images (quality defaults to 0.9), and move files asynchronously with a bool result.
 */
using Microsoft.Maui.Graphics;
using System.IO;
using System.Threading.Tasks;

namespace telbevo.Services
{
    public interface IFileService
    {
        string GetFullPathPersonalFolder { get; }
        string GetFullPath(string file);
        bool CheckPath(string path);
        void DeletePath(string path);
        string GetRandomFilename(int cso, int fileType);
        bool CheckFile(string file);
        void DeleteFilename(string filename);
        Task SaveImageAsync(Microsoft.Maui.Graphics.IImage image, string filename, ImageFormat imageFormat, float quality = 0.9F);
        Task<string> SaveImageFromDrawingViewAsync(Stream stream, int cso);
        Task<bool> MoveFileAsync(string sourcePath, string destinationPath);
    }
}
