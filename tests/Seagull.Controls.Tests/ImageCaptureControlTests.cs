using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static Seagull.Controls.Tests.TestSupport;

namespace Seagull.Controls.Tests
{
    public class ImageCaptureControlTests
    {
        [Fact]
        public void PickedPictureEndsAsImageBase64AndAFileThatIsNoPictureClearsIt()
        {
            string folder = NewFolder();
            string picture = SavePicture(Path.Combine(folder, "picked.png"), 40, 30, Color.Red);
            string text = Path.Combine(folder, "notes.txt");
            File.WriteAllText(text, "no picture");

            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.ImageCaptureType = ImageCaptureType.FileBrowser;
            ImageCaptureControl control = new ImageCaptureControl();
            control.ImageCaptureSettings = settings;
            control.DefaultFilePath = folder;
            using (Form form = Show(control))
            {
                ToolStripButton select = Button(control, "captureToolStripButton");
                // FileBrowser relabels the capture button as a picker.
                Assert.Equal("Select ...", select.Text);

                // The file dialog's answer is registered before the click that opens it.
                AnswerFileDialog(picture);
                select.PerformClick();
                PumpUntil(() => control.ImageBase64 != null);
                using (Bitmap captured = Decode(control.ImageBase64))
                {
                    Assert.Equal(new Size(40, 30), captured.Size);
                    Assert.Equal(Color.Red.ToArgb(), captured.GetPixel(20, 15).ToArgb());
                }

                AnswerFileDialog(text);
                select.PerformClick();
                // A file that is not a picture sets ImageBase64 back to null instead of keeping
                // the earlier red picture.
                PumpUntil(() => control.ImageBase64 == null);
                Assert.Null(control.ImageBase64);
            }
        }

        [Fact]
        public void DefaultScannerIsScannedAndAnUnknownDeviceGivesTheInvalidDeviceMessage()
        {
            string folder = NewFolder();
            SavePicture(Path.Combine(folder, "a.png"), 30, 20, Color.Green);
            SavePicture(Path.Combine(folder, "b.png"), 50, 40, Color.Yellow);
            Environment.SetEnvironmentVariable("SCANNER_IMAGES", folder);

            ImageCaptureSettings settings = new ImageCaptureSettings();
            ImageCaptureControl control = new ImageCaptureControl();
            control.ImageCaptureSettings = settings;
            using (Form form = Show(control))
            {
                Button(control, "captureToolStripButton").PerformClick();
                PumpUntil(() => control.ImageBase64 != null);
                // With no device set the control chooses a.png and writes its id, WIA: plus the
                // file name, back into the same settings object.
                Assert.Equal("WIA:a.png", settings.DeviceUniqueId);
                using (Bitmap scanned = Decode(control.ImageBase64))
                {
                    Assert.Equal(new Size(30, 20), scanned.Size);
                    Assert.Equal(Color.Green.ToArgb(), scanned.GetPixel(5, 5).ToArgb());
                }
            }

            settings = new ImageCaptureSettings();
            settings.DeviceUniqueId = "WIA:missing.png";
            control = new ImageCaptureControl();
            control.ImageCaptureSettings = settings;
            using (Form form = Show(control))
            {
                Func<string> message = AnswerMessageBox();
                Button(control, "captureToolStripButton").PerformClick();
                PumpUntil(() => message() != null);
                // The id matches no file in the folder, and the control answers with this fixed
                // text and no picture.
                Assert.Equal("Cannot capture image from that device!", message());
                Assert.Null(control.ImageBase64);
            }
        }

        [Fact]
        public void NoScannerAtAllGivesTheDeviceNotSelectedMessage()
        {
            Environment.SetEnvironmentVariable("SCANNER_IMAGES", NewFolder());
            ImageCaptureControl control = new ImageCaptureControl();
            using (Form form = Show(control))
            {
                Func<string> message = AnswerMessageBox();
                Button(control, "captureToolStripButton").PerformClick();
                PumpUntil(() => message() != null);
                Assert.StartsWith("Image Capture", message());
                Assert.EndsWith("Device Not Selected", message());
                // Finding no scanner, the control stores no device id.
                Assert.Null(control.ImageCaptureSettings.DeviceUniqueId);
            }
        }

        [Fact]
        public void CameraCaptureGivesTheFrameAndRedoOrClearMakesItNullAgain()
        {
            string folder = NewFolder();
            SavePicture(Path.Combine(folder, "first.png"), 30, 20, Color.Green);
            SavePicture(Path.Combine(folder, "second.png"), 64, 48, Color.Blue);
            Environment.SetEnvironmentVariable("CAMERA_IMAGES", folder);

            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.DeviceUniqueId = "Video:second.png";
            ImageCaptureControl control = new ImageCaptureControl();
            control.DesignView = false;
            control.ImageCaptureSettings = settings;
            using (Form form = Show(control))
            {
                // A new border recreates the window handle under Mono; the child must stay.
                control.BorderStyle = BorderStyle.FixedSingle;
                // Capture is enabled because second.png in the camera folder matches the id.
                ToolStripButton capture = Button(control, "captureToolStripButton");
                Assert.True(capture.Enabled);
                Assert.Equal("Capture...", capture.Text);

                capture.PerformClick();
                // Camera captures are complete when the click returns, and the button then toggles
                // between capturing and clearing.
                Assert.Equal("Redo...", capture.Text);
                Assert.False(control.IsInErrorState);
                using (Bitmap still = Decode(control.ImageBase64))
                {
                    // second.png, 64 by 48 and blue, is the frame chosen by the Video: id.
                    Assert.Equal(new Size(64, 48), still.Size);
                    Assert.Equal(Color.Blue.ToArgb(), still.GetPixel(10, 10).ToArgb());
                }

                capture.PerformClick();
                Assert.Equal("Capture...", capture.Text);
                // The Redo click clears the picture instead of capturing a new one.
                Assert.Null(control.ImageBase64);

                // A third click captures again, and ClearCapturedImage clears it the same way Redo
                // did.
                capture.PerformClick();
                Assert.NotNull(control.ImageBase64);
                control.ClearCapturedImage();
                Assert.Null(control.ImageBase64);
            }
        }

        [Fact]
        public void CameraThatMatchesNoDeviceLeavesCaptureDisabled()
        {
            Environment.SetEnvironmentVariable("CAMERA_IMAGES", NewFolder());
            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.DeviceUniqueId = "Video:none.png";
            ImageCaptureControl control = new ImageCaptureControl();
            control.DesignView = false;
            control.ImageCaptureSettings = settings;
            using (Form form = Show(control))
            {
                // No file in the camera folder matches none.png, so capturing stays disabled.
                Assert.False(Button(control, "captureToolStripButton").Enabled);
            }
        }

        [Fact]
        public void FaceDetectionCropsToTheTallestFaceGrownByTheMarginsOrKeepsTheWholePicture()
        {
            string folder = NewFolder();
            // The taller face is 60 wide: margins of 10, 20, 30 and 40 percent of that width.
            SavePicture(Path.Combine(folder, "faces.png"), 300, 260, Blue,
                new Rectangle(20, 30, 50, 70), new Rectangle(150, 60, 60, 110));
            SavePicture(Path.Combine(folder, "plain.png"), 80, 50, Blue);
            Environment.SetEnvironmentVariable("SCANNER_IMAGES", folder);

            ImageCaptureSettings settings = new ImageCaptureSettings();
            // Face detection is switched on, so every scan is cropped to the tallest face grown by
            // the margins.
            settings.EnableFaceDetection = true;
            // Margins go left, top, right, bottom, unlike AdjustFaceRectangle's left, right, top,
            // bottom.
            settings.FaceDetectionOptions = new FaceDetectionOptions(10, 30, 20, 40);
            ImageCaptureControl control = new ImageCaptureControl();
            control.ImageCaptureSettings = settings;
            using (Form form = Show(control))
            {
                ToolStripButton capture = Button(control, "captureToolStripButton");
                // The device is changed on the settings after they were given to the control, and
                // the capture still uses it, so the control reads the shared object.
                settings.DeviceUniqueId = "WIA:faces.png";
                capture.PerformClick();
                PumpUntil(() => control.ImageBase64 != null);
                using (Bitmap face = Decode(control.ImageBase64))
                {
                    // X 150 - 6, Y 60 - 18, width 60 + 6 + 12, height 110 + 18 + 24.
                    Assert.Equal(new Size(78, 152), face.Size);
                    Assert.Equal(Blue.ToArgb(), face.GetPixel(2, 2).ToArgb());
                    // The face begins at 150 - 144 = 6 across and 60 - 42 = 18 down in the crop,
                    // so 2, 2 is margin and 8, 20 is face.
                    Assert.Equal(Skin.ToArgb(), face.GetPixel(8, 20).ToArgb());
                }

                settings.DeviceUniqueId = "WIA:plain.png";
                capture.PerformClick();
                // Waits on the width because the earlier 78 wide face stays in ImageBase64 until
                // the new scan lands.
                PumpUntil(() => Decode(control.ImageBase64).Width == 80);
                Assert.Equal(new Size(80, 50), Decode(control.ImageBase64).Size);
            }
        }

        [Fact]
        public void ChildIsReplacedOnlyWhenTheVideoInterfaceIsEnteredOrLeft()
        {
            string folder = NewFolder();
            SavePicture(Path.Combine(folder, "one.png"), 30, 20, Color.Green);
            SavePicture(Path.Combine(folder, "two.png"), 64, 48, Color.Blue);
            Environment.SetEnvironmentVariable("CAMERA_IMAGES", folder);
            ImageCaptureControl control = new ImageCaptureControl();
            control.DesignView = false;
            control.DefaultFilePath = "/tmp";
            // Before any settings the single child is the scanner control.
            Control scanner = control.Controls[0];
            Assert.IsType<ImageCapture>(scanner);

            // A kept child takes the new type and device: its button is relabelled.
            control.SetImageCaptureType(ImageCaptureType.FileBrowser, "file", "");
            Assert.Same(scanner, control.Controls[0]);
            Assert.Equal("/tmp", control.DefaultFilePath);
            Assert.Equal("Select ...", Button(control, "captureToolStripButton").Text);
            control.SetImageCaptureType(ImageCaptureType.ScannerOrCamera, "second", "WIA:second.png");
            // The scanner child's label has a space before the dots and the camera's has none, so
            // the exact texts tell the children apart.
            Assert.Equal("Capture ...", Button(control, "captureToolStripButton").Text);

            // A Video id takes the camera child only with the ScannerOrCamera type.
            control.SetImageCaptureType(ImageCaptureType.FileBrowser, "camera", "Video:one.png");
            Assert.Same(scanner, control.Controls[0]);
            // Only a Video: id together with ScannerOrCamera swaps in the camera child.
            control.SetImageCaptureType(ImageCaptureType.ScannerOrCamera, "camera", "Video:one.png");
            Control camera = control.Controls[0];
            Assert.IsType<VideoCapture>(camera);

            // Naming another camera keeps the same camera child.
            control.SetImageCaptureType(ImageCaptureType.ScannerOrCamera, "camera 2", "Video:two.png");
            Assert.Same(camera, control.Controls[0]);
            Button(control, "captureToolStripButton").PerformClick();
            // two.png is blue, so the capture came from the newly named device without a new
            // child.
            using (Bitmap still = Decode(control.ImageBase64))
            {
                Assert.Equal(Color.Blue.ToArgb(), still.GetPixel(10, 10).ToArgb());
            }

            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.DeviceUniqueId = "TWAIN:scanner";
            control.ImageCaptureSettings = settings;
            // A TWAIN id swaps back to a scanner child, disposes the camera and leaves exactly one
            // child.
            Assert.IsType<ImageCapture>(control.Controls[0]);
            Assert.Single(control.Controls);
            Assert.True(camera.IsDisposed);
            // The swap leaves the control out of its error state.
            Assert.False(control.IsInErrorState);
        }
    }
}
