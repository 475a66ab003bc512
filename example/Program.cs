/*
 * Runs one window that hosts the capture control. It loads settings from the XML file named by the
 * first argument when that file exists, and uses defaults otherwise. The options button copies the
 * four face detection margins into a dialog, writes the accepted values back into the settings and
 * hands the settings to the control again. On closing, the settings are saved to the first path,
 * and the control's base64 image is decoded and written as raw bytes to the second path. The byte
 * count and the error state are then printed.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Seagull.Controls;

namespace Example
{
    /// <summary>
    /// The library's start: one form with an ImageCaptureControl and a button for the face
    /// detection options. Usage: Example.exe [settings.xml] [image-file]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Both arguments are optional; a missing one stays null, which turns saving that item
            // off in the close handler.
            string settingsPath = args.Length > 0 ? args[0] : null;
            string imagePath = args.Length > 1 ? args[1] : null;

            // A path naming no existing file still gets defaults here, and the close handler then
            // creates that file.
            ImageCaptureSettings settings = settingsPath != null && File.Exists(settingsPath)
                ? ImageCaptureSettings.Deserialize(File.ReadAllText(settingsPath))
                : new ImageCaptureSettings();

            Application.EnableVisualStyles();

            ImageCaptureControl control = new ImageCaptureControl();
            control.DesignView = false;
            control.ImageCaptureSettings = settings;
            control.DefaultFilePath = Environment.CurrentDirectory;
            control.Dock = DockStyle.Fill;

            Button optionsButton = new Button();
            optionsButton.Text = "Face Detection Options...";
            optionsButton.Dock = DockStyle.Bottom;
            optionsButton.Click += delegate
            {
                using (FaceDetectionOptionsForm dialog = new FaceDetectionOptionsForm())
                {
                    FaceDetectionOptions options = settings.FaceDetectionOptions;
                    dialog.LeftMargin = options.LeftMargin;
                    dialog.RightMargin = options.RightMargin;
                    dialog.TopMargin = options.TopMargin;
                    dialog.BottomMargin = options.BottomMargin;
                    // Any result other than OK leaves the settings untouched.
                    if (dialog.ShowDialog(control) == DialogResult.OK)
                    {
                        // A field left empty (NoValue) keeps the margin the settings had.
                        options.LeftMargin = MarginOrKept(dialog.LeftMargin, options.LeftMargin);
                        options.RightMargin = MarginOrKept(dialog.RightMargin, options.RightMargin);
                        options.TopMargin = MarginOrKept(dialog.TopMargin, options.TopMargin);
                        options.BottomMargin = MarginOrKept(dialog.BottomMargin, options.BottomMargin);
                        control.ImageCaptureSettings = settings;
                    }
                }
            };

            Form form = new Form();
            form.Text = "Seagull.Controls Example";
            form.ClientSize = new System.Drawing.Size(400, 320);
            form.Controls.Add(control);
            form.Controls.Add(optionsButton);
            form.FormClosed += delegate
            {
                // Saved whenever a settings path was given, whether or not the margins changed.
                if (settingsPath != null)
                {
                    // Serialize declares UTF-16, so the file is written in that encoding.
                    File.WriteAllText(settingsPath, ImageCaptureSettings.Serialize(settings), Encoding.Unicode);
                }
                // Stays 0 when no image path was given or the control holds no image.
                int written = 0;
                if (imagePath != null && control.ImageBase64 != null)
                {
                    byte[] bytes = Convert.FromBase64String(control.ImageBase64);
                    File.WriteAllBytes(imagePath, bytes);
                    written = bytes.Length;
                }
                Console.WriteLine("IsInErrorState: {0}, bytes written: {1}", control.IsInErrorState, written);
            };

            Application.Run(form);
        }

        static int MarginOrKept(int margin, int kept)
        {
            // With kept 10, a NoValue field returns 10; any other margin, say 25, returns 25.
            return margin == FaceDetectionOptionsForm.NoValue ? kept : margin;
        }
    }
}
