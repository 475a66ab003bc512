// Stand-in for the outside framework library (namespaces Seagull.Framework.Controls and
// Seagull.Framework.Utility), which can't be had here. It gives small working replacements:
// window positions are kept in the current user's registry under a key of this stand-in's own,
// help only names the requested topic in a message box, and images are edited with the external
// program named by the environment variable IMAGE_EDITOR (a program, optionally followed by
// arguments separated by spaces; the file's path is passed as the last argument).

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Seagull.Framework.Controls
{
    /// <summary>Base form of the library's dialogs; a plain Form.</summary>
    public class FrameworkForm : Form
    {
    }

    /// <summary>A NumericUpDown whose field may be left empty when AllowEmpty is set.</summary>
    public class NumericUpDownEx : NumericUpDown
    {
        public bool AllowEmpty { get; set; }

        /// <summary>Setting Value also shows the number when the field is empty, even if the
        /// value is unchanged.</summary>
        public new decimal Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
                if (IsEmpty())
                {
                    UpdateEditText();
                }
            }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(Text);
        }

        public void Empty()
        {
            Text = string.Empty;
        }

        // Both the validation and the focus loss would otherwise put the last Value back into an
        // empty field.
        protected override void ValidateEditText()
        {
            if (AllowEmpty && IsEmpty())
            {
                UserEdit = false;
            }
            else
            {
                base.ValidateEditText();
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (AllowEmpty && IsEmpty())
            {
                UserEdit = false;
            }
            base.OnLostFocus(e);
        }

        // Mono's UpdateEditText leaves ChangingText set when the text it sets is unchanged, as it
        // is when Value is read between two keys; the next key would then not count as a user
        // edit and its digit would be lost from Value.
        protected override void UpdateEditText()
        {
            base.UpdateEditText();
            ChangingText = false;
        }
    }
}

namespace Seagull.Framework.Utility
{
    /// <summary>Keeps a form's location and size between openings.</summary>
    public static class WindowUtility
    {
        private const string KeyName = @"Software\Seagull.Controls Stubs\Window Positions\";

        public static void LoadPosition(Form form, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName + name))
            {
                if (key == null)
                {
                    return;
                }
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle((int)key.GetValue("Left"), (int)key.GetValue("Top"),
                    (int)key.GetValue("Width"), (int)key.GetValue("Height"));
            }
        }

        public static void SavePosition(Form form, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName + name))
            {
                key.SetValue("Left", form.Left);
                key.SetValue("Top", form.Top);
                key.SetValue("Width", form.Width);
                key.SetValue("Height", form.Height);
            }
        }
    }

    /// <summary>The host's help can't be had; this names the requested topic.</summary>
    public static class HelpUtility
    {
        public static void ShowTopic(IWin32Window owner, string topic)
        {
            MessageBox.Show(owner, "Help is not available. Requested topic: " + topic, "Help");
        }
    }

    public enum EditDocumentResult
    {
        FileModified,
        FileNotModified
    }

    public static class ShellUtility
    {
        /// <summary>Opens the file in the editor named by IMAGE_EDITOR and waits until it exits,
        /// showing the wait cursor. Throws InvalidOperationException when IMAGE_EDITOR is not set.
        /// </summary>
        public static EditDocumentResult EditDocumentWithWaitDialog(IWin32Window owner, string fileName)
        {
            string command = Environment.GetEnvironmentVariable("IMAGE_EDITOR");
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new InvalidOperationException("IMAGE_EDITOR names no image editor.");
            }
            string[] parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string arguments = string.Join(" ", parts.Skip(1).Concat(new[] { "\"" + fileName + "\"" }));

            byte[] oldContents = File.ReadAllBytes(fileName);
            DateTime oldWriteTime = File.GetLastWriteTimeUtc(fileName);

            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(parts[0], arguments);
                startInfo.UseShellExecute = false;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            finally
            {
                Cursor.Current = oldCursor;
            }

            bool modified = File.GetLastWriteTimeUtc(fileName) != oldWriteTime
                || !File.ReadAllBytes(fileName).SequenceEqual(oldContents);
            return modified ? EditDocumentResult.FileModified : EditDocumentResult.FileNotModified;
        }
    }

    /// <summary>A new empty folder under the temporary path, deleted with its contents on
    /// Dispose.</summary>
    public class TempDirectory : IDisposable
    {
        public TempDirectory()
        {
            FullPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(FullPath);
        }

        public string FullPath { get; private set; }

        public void Dispose()
        {
            if (Directory.Exists(FullPath))
            {
                Directory.Delete(FullPath, true);
            }
        }
    }

    public static class ImageUtility
    {
        /// <summary>Writes the picture in source to destination as PNG; false when source can't
        /// be read as a picture. This stand-in always keeps the picture's size: width and height
        /// are ignored (the only caller passes 0, 0).</summary>
        public static bool ConvertImageFileToPNG(string source, string destination, int width, int height)
        {
            Image image;
            try
            {
                // Read into memory so that the source file is not kept locked.
                image = Image.FromStream(new MemoryStream(File.ReadAllBytes(source)));
            }
            catch (Exception)
            {
                return false;
            }
            using (image)
            {
                image.Save(destination, ImageFormat.Png);
            }
            return true;
        }
    }
}
