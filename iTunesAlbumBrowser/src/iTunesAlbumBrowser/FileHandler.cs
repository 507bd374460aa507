using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace iTunesAlbumBrowser
{
    /// <summary>
    /// Moves and deletes the library's music files.
    /// </summary>
    public static class FileHandler
    {
        public static void MoveRenameFile(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Move(from, to);
        }

        public static void DeleteFile(string path)
        {
            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
