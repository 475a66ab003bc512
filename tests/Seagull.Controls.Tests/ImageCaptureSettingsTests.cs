/*
 * Checks ImageCaptureSettings' XML round trip through a string and a stream, its deep clone, when
 * face margins are written, the preset margins, how DeviceUniqueId splits into a device id and
 * interface, and the automatic preview colour with its equality rules.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Seagull.Drawing.Scanning;
using Xunit;

namespace Seagull.Controls.Tests
{
    public class ImageCaptureSettingsTests
    {
        static ImageCaptureSettings FullSettings(bool enableFaceDetection)
        {
            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.DeviceName = "Desk scanner";
            settings.DeviceUniqueId = "TWAIN:desk";
            settings.ImageCaptureType = ImageCaptureType.FileBrowser;
            // Kept as written: the comparison is exact, so reading back does not expand %HOME%.
            settings.FilePath = "%HOME%/pictures";
            settings.PreviewBackColor = Color.FromArgb(255, 10, 20, 30);
            settings.PreviewBorderStyle = BorderStyle.FixedSingle;
            settings.EnableFaceDetection = enableFaceDetection;
            settings.FaceDetectionOptions = new FaceDetectionOptions(1, 2, 3, 4);
            return settings;
        }

        static void AssertEqual(ImageCaptureSettings expected, ImageCaptureSettings actual)
        {
            Assert.Equal(expected.DeviceName, actual.DeviceName);
            Assert.Equal(expected.DeviceUniqueId, actual.DeviceUniqueId);
            Assert.Equal(expected.ImageCaptureType, actual.ImageCaptureType);
            Assert.Equal(expected.FilePath, actual.FilePath);
            // Compared as XmlColor so the automatic flag is checked along with the colour.
            Assert.Equal(expected.PreviewBackColorXml, actual.PreviewBackColorXml);
            Assert.Equal(expected.PreviewBorderStyle, actual.PreviewBorderStyle);
            Assert.Equal(expected.EnableFaceDetection, actual.EnableFaceDetection);
            Assert.Equal(expected.FaceDetectionOptions.LeftMargin, actual.FaceDetectionOptions.LeftMargin);
            Assert.Equal(expected.FaceDetectionOptions.TopMargin, actual.FaceDetectionOptions.TopMargin);
            Assert.Equal(expected.FaceDetectionOptions.RightMargin, actual.FaceDetectionOptions.RightMargin);
            Assert.Equal(expected.FaceDetectionOptions.BottomMargin, actual.FaceDetectionOptions.BottomMargin);
        }

        [Fact]
        public void SettingsReadBackEqualFromStringAndStreamAndCloneSharesNoOptions()
        {
            ImageCaptureSettings settings = FullSettings(true);
            // Serialize with one argument returns an XML string and Deserialize reads it back.
            AssertEqual(settings, ImageCaptureSettings.Deserialize(ImageCaptureSettings.Serialize(settings)));

            using (MemoryStream stream = new MemoryStream())
            {
                ImageCaptureSettings.Serialize(settings, stream);
                // The stream is rewound after writing so Deserialize reads from the start.
                stream.Position = 0;
                AssertEqual(settings, ImageCaptureSettings.Deserialize(stream));
            }

            ImageCaptureSettings clone = (ImageCaptureSettings)settings.Clone();
            AssertEqual(settings, clone);
            // The clone holds its own options object, so changing its margins leaves the source
            // untouched.
            Assert.NotSame(settings.FaceDetectionOptions, clone.FaceDetectionOptions);
        }

        [Fact]
        public void FaceDetectionOptionsAreWrittenOnlyWithFaceDetectionEnabled()
        {
            // Margins appear as elements named after the properties.
            Assert.Contains("<LeftMargin>1</LeftMargin>", ImageCaptureSettings.Serialize(FullSettings(true)));

            string xml = ImageCaptureSettings.Serialize(FullSettings(false));
            // With detection off the options element is left out entirely.
            Assert.DoesNotContain("FaceDetectionOptions", xml);
            FaceDetectionOptions options = ImageCaptureSettings.Deserialize(xml).FaceDetectionOptions;
            // Reading back then fills the options with defaults of 45 left and 70 bottom, the
            // small ID card figures.
            Assert.Equal(45, options.LeftMargin);
            Assert.Equal(70, options.BottomMargin);
        }

        [Fact]
        public void FaceDetectionPresetsHoldTheirMargins()
        {
            FaceDetectionOptions passport = FaceDetectionOptions.GetPasportFaceDetectionOptions();
            FaceDetectionOptions small = FaceDetectionOptions.GetSmallIdCardFaceDetectionOptions();
            FaceDetectionOptions large = FaceDetectionOptions.GetLargeIdCardFaceDetectionOptions();
            // Order here is left, top, right, bottom.
            Assert.Equal(new[] { 65, 55, 65, 75 }, new[] { passport.LeftMargin, passport.TopMargin, passport.RightMargin, passport.BottomMargin });
            Assert.Equal(new[] { 45, 65, 45, 70 }, new[] { small.LeftMargin, small.TopMargin, small.RightMargin, small.BottomMargin });
            Assert.Equal(new[] { 30, 40, 30, 40 }, new[] { large.LeftMargin, large.TopMargin, large.RightMargin, large.BottomMargin });

            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.FaceDetectionOptions = null;
            // Setting null gives the defaults back, top 65, again as in the small ID card preset.
            Assert.Equal(65, settings.FaceDetectionOptions.TopMargin);
        }

        /// <summary>
        /// Split at the first colon only: the tail is the id even when the head is unknown, as with
        /// lower-case video, and the interface then falls back to WIA; with no colon the whole text
        /// is the id, and an empty id gives null.
        /// </summary>
        [Theory]
        [InlineData("WIA:abc", "abc", ScannerInfo.ScannerInterface.WIA)]
        [InlineData("TWAIN:a:b", "a:b", ScannerInfo.ScannerInterface.TWAIN)]
        [InlineData("Video:face.png", "face.png", ScannerInfo.ScannerInterface.Video)]
        [InlineData("StillImage:cam", "cam", ScannerInfo.ScannerInterface.StillImage)]
        [InlineData("video:face.png", "face.png", ScannerInfo.ScannerInterface.WIA)]
        [InlineData("WIA:", "", ScannerInfo.ScannerInterface.WIA)]
        [InlineData("noprefix", "noprefix", ScannerInfo.ScannerInterface.WIA)]
        [InlineData("", null, ScannerInfo.ScannerInterface.WIA)]
        public void DeviceIdAndInterfaceComeFromTheUniqueId(string uniqueId, string deviceId, ScannerInfo.ScannerInterface deviceInterface)
        {
            ImageCaptureSettings settings = new ImageCaptureSettings();
            settings.DeviceUniqueId = uniqueId;
            Assert.Equal(deviceId, settings.DeviceId);
            Assert.Equal(deviceInterface, settings.DeviceInterface);
        }

        [Fact]
        public void AutoPreviewColorIsTheControlColorAndTakesPartInEquality()
        {
            ImageCaptureSettings settings = new ImageCaptureSettings();
            Assert.True(settings.PreviewBackColorXml.Auto);
            // Auto means the preview shows SystemColors.Control.
            Assert.Equal(SystemColors.Control.ToArgb(), settings.PreviewBackColor.ToArgb());

            XmlColor auto = ImageCaptureSettings.Deserialize(ImageCaptureSettings.Serialize(settings)).PreviewBackColorXml;
            Assert.True(auto.Auto);
            // The auto flag survives the XML round trip and counts in equality.
            Assert.Equal(settings.PreviewBackColorXml, auto);

            XmlColor plain = new XmlColor(SystemColors.Control);
            // The same colour without the auto flag is unequal by both == and Equals.
            Assert.True(plain != auto);
            Assert.False(plain.Equals(auto));
            // The one-argument constructor leaves auto off, like passing false.
            Assert.True(plain == new XmlColor(SystemColors.Control, false));
            Assert.Equal(plain.GetHashCode(), new XmlColor(SystemColors.Control).GetHashCode());
            // Equals does not treat an XmlColor as equal to the Color it holds.
            Assert.False(plain.Equals(SystemColors.Control));
        }
    }
}
