// Stand-in for the outside document-library assembly (namespaces Seagull.Librarian and
// Seagull.Librarian.LocationSetup), which can't be had here. There is no document vault: files
// are picked with the standard open-file dialog and every file is already on the local file
// system. It reads no environment variable of its own (paths may name any, as %VAR%).

using System;
using System.IO;
using System.Windows.Forms;

namespace Seagull.Librarian
{
    /// <summary>Picks a file with a standard OpenFileDialog.</summary>
    public class FileDialog
    {
        private string _filter;

        public string DefaultExt { get; set; }

        /// <summary>Kept for the callers; there is no vault here, so it has no effect.</summary>
        public bool ShowVault { get; set; }

        public string FileName { get; set; }

        public bool CheckFileExists { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>Offers the picture types System.Drawing reads, and all files.</summary>
        public void UseOpenImageFilter()
        {
            _filter = "Pictures (*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.tif;*.tiff"
                + "|All files (*.*)|*.*";
        }

        /// <summary>Shows the dialog; FileName is the picked file afterwards.</summary>
        public DialogResult Open()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.DefaultExt = DefaultExt;
                dialog.CheckFileExists = CheckFileExists;
                dialog.InitialDirectory = InitialDirectory;
                dialog.FileName = FileName;
                dialog.Filter = _filter;
                DialogResult result = dialog.ShowDialog();
                FileName = dialog.FileName;
                return result;
            }
        }
    }

    /// <summary>Maps picked files to the file system; every file here already is on it.</summary>
    public class RepositoryClientSupport : IDisposable
    {
        public string GetFileSystemPath(string fileName)
        {
            return Path.GetFullPath(fileName);
        }

        public static string GetDirectoryName(string fileName)
        {
            return Path.GetDirectoryName(Path.GetFullPath(fileName));
        }

        public void Dispose()
        {
        }
    }
}

namespace Seagull.Librarian.LocationSetup
{
    public class LocationResolution
    {
        /// <summary>The path with %VAR% environment variables expanded, as a full path (a
        /// relative one is taken from the current folder).</summary>
        public string GetFullPath(string path)
        {
            return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path));
        }
    }
}
