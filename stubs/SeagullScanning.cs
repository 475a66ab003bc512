// Stand-in for the maker's scanning library (namespace Seagull.Drawing.Scanning) and the scanners.
// Neither can be had here, so each image file (.bmp .png .jpg .jpeg .gif .tif .tiff) in the folder
// named by the environment variable SCANNER_IMAGES is one scanner, and scanning it copies its picture
// to a temp file. The saved scanning settings are read from a registry key of the stand-in's own.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Seagull.Drawing.Scanning
{
    /// <summary>
    /// A scanner: one image file of the SCANNER_IMAGES folder.
    /// </summary>
    public class ScannerInfo
    {
        public enum ScannerInterface
        {
            WIA,
            TWAIN,
            Video,
            StillImage
        }

        internal ScannerInfo(string path)
        {
            FilePath = path;
            UniqueID = "WIA:" + Path.GetFileName(path);
            Name = Path.GetFileNameWithoutExtension(path);
        }

        internal string FilePath { get; }

        public string UniqueID { get; }

        public string Name { get; }
    }

    /// <summary>
    /// Lists the scanners.
    /// </summary>
    public class ScanningEngine
    {
        public List<ScannerInfo> Scanners { get; } = new List<ScannerInfo>();

        /// <summary>
        /// Lists the scanners on a worker thread and returns when the list is complete.
        /// </summary>
        public void EnumerateOnAnotherThread()
        {
            Thread thread = new Thread(Enumerate);
            thread.Start();
            thread.Join();
        }

        void Enumerate()
        {
            Scanners.Clear();
            Scanners.AddRange(Stubs.ImageFolder.Files("SCANNER_IMAGES").Select(f => new ScannerInfo(f)));
        }
    }

    /// <summary>
    /// The chosen scanner, filled from the saved scanning settings.
    /// </summary>
    [Serializable]
    public class ScanningSettings
    {
        const string KeyName = @"Software\Seagull.Controls Stubs\Scanning";

        public string DeviceName { get; set; }

        public string DeviceUniqueId { get; set; }

        /// <summary>
        /// Fills each empty value from the saved settings; a set value is left alone.
        /// </summary>
        public void Load()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                if (key == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(DeviceName))
                {
                    DeviceName = key.GetValue("DeviceName") as string ?? DeviceName;
                }
                if (string.IsNullOrEmpty(DeviceUniqueId))
                {
                    DeviceUniqueId = key.GetValue("DeviceUniqueId") as string ?? DeviceUniqueId;
                }
            }
        }
    }

    /// <summary>
    /// Scans with a scanner.
    /// </summary>
    public static class ScanningSession
    {
        /// <summary>
        /// Scans one page: a copy of the scanner's picture in a new temp file.
        /// </summary>
        public static ScanResult Acquire(IWin32Window owner, string deviceUniqueId)
        {
            ScanResult result = new ScanResult();
            ScanningEngine engine = new ScanningEngine();
            engine.EnumerateOnAnotherThread();
            ScannerInfo scanner = engine.Scanners.FirstOrDefault(
                s => string.Equals(s.UniqueID, deviceUniqueId, StringComparison.OrdinalIgnoreCase));
            if (scanner == null)
            {
                result.DialogResult = DialogResult.Abort;
                result.Exception = new InvalidDeviceException("No scanner has the id '" + deviceUniqueId + "'.");
                return result;
            }

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(scanner.FilePath));
            File.Copy(scanner.FilePath, file);
            result.Files.Add(file);
            result.DialogResult = DialogResult.OK;
            return result;
        }
    }

    /// <summary>
    /// The outcome of a scan.
    /// </summary>
    public class ScanResult
    {
        public DialogResult DialogResult { get; internal set; }

        public List<string> Files { get; } = new List<string>();

        public Exception Exception { get; internal set; }

        /// <summary>
        /// Deletes the files of the scan.
        /// </summary>
        public void DeleteFiles()
        {
            foreach (string file in Files)
            {
                File.Delete(file);
            }
        }
    }

    public class InvalidDeviceException : Exception
    {
        public InvalidDeviceException(string message)
            : base(message)
        {
        }
    }
}
