/*
 * Builds a read-only display row for one file-system entry; the constructor sets the name, icon,
 * size, type label and last-write time once, from the path and flags it is given. Folders get no
 * size and a Folder label. Files read their size from disk and are labelled Restore File when
 * flagged as the target. An I/O failure leaves the affected text empty instead of throwing.
 */
using System.IO;


namespace SelmeZa.UI.Controls.FilePicker.ViewModel
{
    public class FileSystemItemViewModel
    {
        public string FullPath { get; }
        public string Name { get; }
        public bool IsDirectory { get;  }
        public bool IsTargetFile { get;  }
        public Icon Icon { get; }
        public string SizeDisplay { get; }
        public string TypeDisplay { get; }
        public string ModifiedDisplay { get; }

        public FileSystemItemViewModel(string fullPath, bool isDirectory, bool isTargetFile = false)
        {
            FullPath = fullPath;
            Name = Path.GetFileName(fullPath);
            IsDirectory = isDirectory;
            IsTargetFile = isTargetFile;

            if (isDirectory)
            {
                Icon = Icon.Folder;
                SizeDisplay = "";
                TypeDisplay = "Folder";
            }
            else
            {
                Icon = Icon.File;
                
                // Get file size
                SizeDisplay = GetFileSizeDisplay(fullPath);
                
                // File type display
                TypeDisplay = isTargetFile ? "Restore File" : "File";
            }
            
            // Get modified time for both files and directories
            try
            {
                // The cast gives both branches one FileSystemInfo type, so a single LastWriteTime
                // read serves files and folders.
                var fileInfo = isDirectory ? (FileSystemInfo)new DirectoryInfo(fullPath) : new FileInfo(fullPath);
                ModifiedDisplay = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm");
            }
            catch
            {
                ModifiedDisplay = "";
            }
        }

        private string GetFileSizeDisplay(string filePath)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                // Reading Length on a file that no longer exists would throw, so a file removed
                // since listing yields an empty size instead.
                if (!fileInfo.Exists)
                    return string.Empty;
                
                return SelmeZa.Common.SizeHelper.ByteSizeToString(fileInfo.Length, 0);
            }
            catch
            {
                return string.Empty;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
    
}
