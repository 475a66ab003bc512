// Part of the stand-ins: the scanner and camera stand-ins both treat each picture in a folder named
// by an environment variable as one device.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs
{
    internal static class ImageFolder
    {
        private static readonly string[] Extensions = { ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".tif", ".tiff" };

        /// <summary>
        /// The picture files in the folder that the variable names, in ordinal file-name order;
        /// none without the variable or the folder.
        /// </summary>
        public static IEnumerable<string> Files(string variable)
        {
            string folder = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(folder)
                .Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal);
        }
    }
}
