using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Seagull.Controls.Tests.TestSupport;

namespace Seagull.Controls.Tests
{
    public class DialogTests
    {
        [Fact]
        public void AdjustOkReplacesTheCaptureAndCancelChangesNothing()
        {
            string folder = NewFolder();
            SavePicture(Path.Combine(folder, "grey.png"), 60, 40, Color.FromArgb(100, 100, 100));
            Environment.SetEnvironmentVariable("SCANNER_IMAGES", folder);
            ImageCaptureControl control = new ImageCaptureControl();
            using (Form form = Show(control))
            {
                ToolStripButton adjust = Button(control, "adjustToolStripButton");
                // Adjust stays hidden until a picture has been captured.
                Assert.False(adjust.Available);
                Button(control, "captureToolStripButton").PerformClick();
                PumpUntil(() => control.ImageBase64 != null);
                Assert.True(adjust.Available);

                Answer(f => f is AdjustImageForm, f =>
                {
                    Find<TrackBar>(f, "trackBarBrightness").Value = 50;
                    // Crops the 60 by 40 scan to 30 by 20, which the accepted result must match.
                    Find<ImageBox>(f, "imageBox").CropRectangle = new Rectangle(10, 5, 30, 20);
                    ((Button)f.AcceptButton).PerformClick();
                });
                adjust.PerformClick();
                string adjusted = control.ImageBase64;
                using (Bitmap picture = Decode(adjusted))
                {
                    Assert.Equal(new Size(30, 20), picture.Size);
                    // Brightness slider 50 turns the grey level 100 into 227.
                    Assert.Equal(Color.FromArgb(227, 227, 227).ToArgb(), picture.GetPixel(15, 10).ToArgb());
                }

                Answer(f => f is AdjustImageForm, f =>
                {
                    Find<TrackBar>(f, "trackBarBrightness").Value = -50;
                    ((Button)f.CancelButton).PerformClick();
                });
                adjust.PerformClick();
                // Cancel leaves the Base64 text identical even though the slider was moved.
                Assert.Equal(adjusted, control.ImageBase64);

                // The external editor replaces the picture; the kept adjustments apply to it.
                string edited = SavePicture(Path.Combine(folder, "edited.png"), 60, 40, Color.FromArgb(0, 0, 100));
                // The editor command is taken from IMAGE_EDITOR; here it is a cp command naming
                // the blue picture.
                Environment.SetEnvironmentVariable("IMAGE_EDITOR", "cp " + edited);
                Answer(f => f is AdjustImageForm, f =>
                {
                    Find<Button>(f, "buttonEditImage").PerformClick();
                    ((Button)f.AcceptButton).PerformClick();
                });
                adjust.PerformClick();
                using (Bitmap picture = Decode(control.ImageBase64))
                {
                    Assert.Equal(new Size(30, 20), picture.Size);
                    // Crop and brightness were kept from the accepted adjustment: the size is
                    // still 30 by 20, and each channel rises by 127 as the grey did, 0 to 127 and
                    // 100 to 227.
                    Assert.Equal(Color.FromArgb(127, 127, 227).ToArgb(), picture.GetPixel(15, 10).ToArgb());
                }

                // A loaded picture becomes the original: a later Adjust starts from it.
                string loaded = SavePicture(Path.Combine(folder, "loaded.png"), 60, 40, Color.FromArgb(0, 100, 0));
                Answer(f => f is AdjustImageForm, f =>
                {
                    // Registered before the menu click so the open dialog it raises is answered
                    // with the green picture.
                    AnswerFileDialog(loaded);
                    Find<ImageBox>(f, "imageBox").ContextMenuStrip.Items["loadImageToolStripMenuItem"].PerformClick();
                    ((Button)f.AcceptButton).PerformClick();
                });
                adjust.PerformClick();
                Answer(f => f is AdjustImageForm, f => ((Button)f.AcceptButton).PerformClick());
                adjust.PerformClick();
                using (Bitmap picture = Decode(control.ImageBase64))
                {
                    // After a second plain Accept the green still reads 127, 227, 127, so the
                    // adjustment was applied once to the loaded original and not again to the
                    // earlier result.
                    Assert.Equal(Color.FromArgb(127, 227, 127).ToArgb(), picture.GetPixel(15, 10).ToArgb());
                }
            }
        }

        [Fact]
        public void SlidersAreStoredTimesTenAndChangeThePictureInTheirDirection()
        {
            using (AdjustImageForm form = new AdjustImageForm())
            {
                // Pixel 80, 70 lies outside the face at 20, 10, 40, 50, so it samples the 100,
                // 150, 60 background.
                form.Image = Picture(100, 80, Color.FromArgb(100, 150, 60), new Rectangle(20, 10, 40, 50));
                ImageAdjustmentData data = new ImageAdjustmentData();
                // Margins here are left, top, right, bottom: 10 percent on each side of the 40
                // wide face gives the 16, 10, 48, 50 crop checked below.
                data.Reset(new FaceDetectionOptions(10, 0, 10, 0));
                form.SetAdjustmentData(data);
                form.Show();
                TrackBar brightness = Find<TrackBar>(form, "trackBarBrightness");
                TrackBar contrast = Find<TrackBar>(form, "trackBarContrast");
                TrackBar saturation = Find<TrackBar>(form, "trackBarSaturation");
                ImageBox imageBox = Find<ImageBox>(form, "imageBox");
                PumpUntil(() => imageBox.Image != null);
                Image preview = imageBox.Image;

                contrast.Value = 25;
                Assert.Equal(250, form.GetAdjustmentData().Contrast);
                // The preview that a refresh replaces is released.
                PumpUntil(() => imageBox.Image != preview);
                // Width of a disposed Bitmap throws ArgumentException, which shows the old preview
                // was disposed once replaced.
                Assert.Throws<ArgumentException>(() => preview.Width);
                Color pixel = ((Bitmap)form.GetAdjustedImage()).GetPixel(80, 70);
                // Raised contrast pushes each channel away from the middle: red 100 and blue 60
                // fall, green 150 rises.
                Assert.True(pixel.R < 100 && pixel.G > 150 && pixel.B < 60);

                contrast.Value = 0;
                saturation.Value = -100;
                pixel = ((Bitmap)form.GetAdjustedImage()).GetPixel(80, 70);
                Assert.True(pixel.R == pixel.G && pixel.G == pixel.B);

                // With saturation set, brightness goes in as its intensity.
                brightness.Value = 20;
                // Read from data, not from GetAdjustmentData, which shows the form writes into the
                // very object handed to SetAdjustmentData.
                Assert.Equal(200, data.Brightness);
                Assert.True(((Bitmap)form.GetAdjustedImage()).GetPixel(80, 70).R > pixel.R);

                imageBox.ContextMenuStrip.Items["fitInWindowToolStripMenuItem"].PerformClick();
                // The menu item turns fit-to-window off on both the box and the adjustment data.
                Assert.False(imageBox.FitToWindow);
                Assert.False(data.FitToWindow);

                Find<Button>(form, "buttonDetectFace").PerformClick();
                Assert.Equal(new Rectangle(16, 10, 48, 50), form.GetAdjustmentData().CropRectangle);
                Assert.Equal(new Size(48, 50), form.GetAdjustedImage().Size);

                // Disposing the form stops its preview timer.
                form.Dispose();
                Assert.False(PreviewTimer(form).Enabled);
            }
        }

        /// <summary>
        /// Reads the private _timer field by reflection; if that field is renamed, GetField returns
        /// null and this throws NullReferenceException.
        /// </summary>
        static Timer PreviewTimer(Form form)
        {
            return (Timer)form.GetType().GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void FaceOptionsPresetsSetTheMarginsAndThePreviewCropsTheSampleFace()
        {
            using (FaceDetectionOptionsForm form = new FaceDetectionOptionsForm())
            {
                form.Show();
                PictureBox preview = Find<PictureBox>(form, "pictureBox");

                // The sample face is 100 wide: 30 and 40 percent give 30 and 40 pixels.
                Find<Button>(form, "iDCardLargeButton").PerformClick();
                // Percentages of the sample face's width 100: 30 percent is 30 pixels on each
                // side, giving the preview width 100 + 30 + 30 = 160.
                Assert.Equal(new[] { 30, 30, 40, 40 }, new[] { form.LeftMargin, form.RightMargin, form.TopMargin, form.BottomMargin });
                // The preview is redrawn later, not within the click, so the test waits for it.
                PumpUntil(() => preview.Image != null && preview.Image.Width == 160);
                Assert.Equal(new Size(160, 210), preview.Image.Size);

                Find<Button>(form, "passportButton").PerformClick();
                Assert.Equal(new[] { 65, 65, 55, 75 }, new[] { form.LeftMargin, form.RightMargin, form.TopMargin, form.BottomMargin });
                Find<Button>(form, "iDCardSmallButton").PerformClick();
                Assert.Equal(new[] { 45, 45, 65, 70 }, new[] { form.LeftMargin, form.RightMargin, form.TopMargin, form.BottomMargin });
                PumpUntil(() => preview.Image.Width == 190);
                // Width is 100 + 45 + 45 = 190; the height stops at 240, the full height of the
                // sample shown when no top margin is set.
                Assert.Equal(new Size(190, 240), preview.Image.Size);

                // An emptied field reads NoValue, and the preview shows the whole sample.
                Find<Control>(form, "topMarginUpDown").Text = "";
                form.ValidateChildren();
                // ValidateChildren commits the emptied text, which reads back as NoValue.
                Assert.Equal(FaceDetectionOptionsForm.NoValue, form.TopMargin);
                PumpUntil(() => preview.Image.Width == 200);
                Assert.Equal(new Size(200, 240), preview.Image.Size);
                form.TopMargin = 65;
                Assert.Equal(65, form.TopMargin);

                Func<string> message = AnswerMessageBox();
                Find<Button>(form, "helpButton").PerformClick();
                Assert.Contains("FaceDetectionOptions.html", message());
                form.Close();
                Assert.False(PreviewTimer(form).Enabled);
            }
        }
    }
}
