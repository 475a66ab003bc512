using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests drive Windows Forms controls on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seagull.Controls.Tests
{
    /// <summary>
    /// Pictures the tests draw, a message pump, and answers to the modal dialogs in the way.
    /// </summary>
    static class TestSupport
    {
        public static readonly Color Skin = Color.FromArgb(224, 172, 138);
        public static readonly Color Blue = Color.FromArgb(60, 90, 200);

        /// <summary>A new empty folder under the temp path.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "seagull-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A picture of the colour with skin-toned blocks (the faces) on it.</summary>
        public static Bitmap Picture(int width, int height, Color color, params Rectangle[] faces)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Brush skin = new SolidBrush(Skin))
            {
                graphics.Clear(color);
                foreach (Rectangle face in faces)
                {
                    graphics.FillRectangle(skin, face);
                }
            }
            return bitmap;
        }

        public static string SavePicture(string path, int width, int height, Color color, params Rectangle[] faces)
        {
            using (Bitmap bitmap = Picture(width, height, color, faces))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>The picture that ImageBase64 holds, or null.</summary>
        public static Bitmap Decode(string base64)
        {
            return base64 == null ? null : new Bitmap(new MemoryStream(Convert.FromBase64String(base64)));
        }

        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (DateTime.Now < end);
        }

        /// <summary>Pumps until the condition holds, for five seconds at most.</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Once a form that matches has been open for a second (a modal dialog or message box;
        /// Mono's file dialog deadlocks when answered while it still fills its list), hands it to
        /// the answer from a timer that ticks inside the dialog's own message loop.
        /// </summary>
        public static void Answer(Func<Form, bool> match, Action<Form> answer)
        {
            DateTime? seen = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                seen = form == null ? (DateTime?)null : seen ?? DateTime.Now;
                if (seen < DateTime.Now.AddSeconds(-1))
                {
                    timer.Stop();
                    timer.Dispose();
                    answer(form);
                }
            };
            timer.Start();
        }

        /// <summary>Answers the next message box with OK and returns a reader of its text.</summary>
        public static Func<string> AnswerMessageBox()
        {
            string text = null;
            Answer(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                // Mono's message box keeps its text in this field.
                text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.Close();
            });
            return () => text;
        }

        /// <summary>Picks the file in the next open-file dialog.</summary>
        public static void AnswerFileDialog(string path)
        {
            Answer(f => f.Modal && f.Text == "Open", f =>
            {
                f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>The toolbar button of the control's capture child.</summary>
        public static ToolStripButton Button(Control root, string name)
        {
            return (ToolStripButton)Find<ToolStrip>(root, "toolStrip").Items[name];
        }

        /// <summary>A shown form holding the control, so that BeginInvoke and painting work.</summary>
        public static Form Show(Control control)
        {
            Form form = new Form();
            form.ClientSize = new Size(300, 260);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Pump(50);
            return form;
        }
    }
}
