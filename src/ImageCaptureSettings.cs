using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using Seagull.Drawing.Scanning;

namespace Seagull.Controls
{
    /// <summary>
    /// Represents the settings of the ImageCapture control.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "ImageCaptureSettings")]    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [Serializable()]
    public class ImageCaptureSettings : ICloneable
    {
        /// <summary>
        /// Default value of the <see cref="PreviewBorderStyle" />.
        /// </summary>
        public const BorderStyle DefaultBorderStyle = BorderStyle.Fixed3D;

        /// <summary>
        /// Default value of the <see cref="ButtonAlign" />.
        /// </summary>
        public const HorizontalAlignment DefaultButtonAlign = HorizontalAlignment.Center;

        /// <summary>
        /// Default value of the <see cref="ImageCaptureType" />.
        /// </summary>
        public const ImageCaptureType DefaultImageCaptureType = ImageCaptureType.ScannerOrCamera;

        /// <summary>
        /// Border style of the preview control.
        /// </summary>
        BorderStyle _borderStyle = ImageCaptureSettings.DefaultBorderStyle;

        /// <summary>
        /// Scanning settings.
        /// </summary>
        ScanningSettings _scanningSettings = new ScanningSettings();

        /// <summary>
        /// Face detection options.
        /// </summary>
        FaceDetectionOptions _faceDetectionOptions = FaceDetectionOptions.GetDefaultFaceDetectionOptions();

        /// <summary>
        /// Image capture type.
        /// </summary>
        private ImageCaptureType _imageCaptureType;

        /// <summary>
        /// Backcolor of the preview control.
        /// </summary>
        private XmlColor _previewBackColor;

        /// <summary>
        /// Loads absent settings with the default values.
        /// </summary>
        public void LoadDefault()
        {
            // Only missing values are filled in. A device is chosen only when DeviceId is empty,
            // and it stays unset if no scanner is found.
            _scanningSettings.Load();
            // DeviceId is also empty when DeviceUniqueId ends in a colon, as in "WIA:".
            if (string.IsNullOrEmpty(DeviceId))
            {
                ScanningEngine scanningEngine = new ScanningEngine();
                scanningEngine.EnumerateOnAnotherThread();

                var scanners = scanningEngine.Scanners;
                if (scanners.Count > 0)
                {
                    // Name and id are taken from the same scanner so that they stay consistent.
                    DeviceUniqueId = scanners[0].UniqueID;
                    DeviceName = scanners[0].Name;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCaptureSettings" /> class.
        /// </summary>
        public ImageCaptureSettings()
        {
            // With Auto set, the setter replaces this with the current SystemColors.Control value,
            // still flagged Auto. A new instance, and one loaded without a PreviewBackColor
            // element, both start with that color.
            this.PreviewBackColorXml = new XmlColor(true);
        }

        #region XML Serialization
        /// <summary>
        /// Loads the image capture settings from the XML string.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <returns>The obtained image capture settings.</returns>
        public static ImageCaptureSettings Deserialize(string xml)
        {
            // The serializer builds the object through the parameterless constructor, so elements
            // missing from the XML keep the constructor and field-initializer values. Invalid XML
            // makes it throw InvalidOperationException.
            XmlSerializer serializer = new XmlSerializer(typeof(ImageCaptureSettings));
            using (TextReader textReader = new StringReader(xml))
            {
                return (ImageCaptureSettings)serializer.Deserialize(textReader);
            }
        }

        /// <summary>
        /// Loads the image capture settings from the stream.
        /// </summary>
        /// <param name="stream">The stream from which to load.</param>
        /// <returns>The obtained image capture settings.</returns>
        public static ImageCaptureSettings Deserialize(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ImageCaptureSettings));
            // The stream is read from its current position and is left open; the caller owns it.
            return (ImageCaptureSettings)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Saves the image capture settings to the XML string.
        /// </summary>
        /// <param name="imageCaptureSettings">The image capture settings.</param>
        /// <returns>Serialized XML string.</returns>
        public static string Serialize(ImageCaptureSettings imageCaptureSettings)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ImageCaptureSettings));
            // A StringWriter reports UTF-16, so the XML declaration names utf-16. Text saved in
            // another encoding will not match its own declaration.
            TextWriter textWriter = new StringWriter();

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping an empty prefix to an empty namespace keeps the xsi and xsd namespace
            // declarations out of the output.
            ns.Add("", "");

            serializer.Serialize(textWriter, imageCaptureSettings, ns);

            return textWriter.ToString();
        }

        /// <summary>
        /// Saves the image capture settings to the stream.
        /// </summary>
        /// <param name="imageCaptureSettings">The image capture settings.</param>
        /// <param name="stream">The stream to which to save.</param>
        public static void Serialize(ImageCaptureSettings imageCaptureSettings, Stream stream)
        {           
            XmlSerializer serializer = new XmlSerializer(typeof(ImageCaptureSettings));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            // Written at the stream's current position; the stream is left open for the caller.
            serializer.Serialize(stream, imageCaptureSettings, ns);
        }
        #endregion  
        #region Properties
        /// <summary>
        /// Device identifier
        /// </summary>
        [XmlIgnore]
        public string DeviceId
        {
            get
            {
                if (!string.IsNullOrEmpty(DeviceUniqueId))
                {
                    // Returns the text after the first colon: "WIA:abc" gives "abc" and
                    // "TWAIN:a:b" gives "a:b". Without a colon, IndexOf returns -1 and the whole
                    // string comes back.
                    return DeviceUniqueId.Substring(DeviceUniqueId.IndexOf(':') + 1);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Device interface, retrieved from DeviceUniqueId
        /// </summary>
        [XmlIgnore]
        public ScannerInfo.ScannerInterface DeviceInterface
        {
            get
            {
                if (!string.IsNullOrEmpty(DeviceUniqueId))
                {
                    // The text before the first colon is compared, case-sensitively, with the enum
                    // member names.
                    string scannerInterface = DeviceUniqueId.Substring(0, Math.Max(0, DeviceUniqueId.IndexOf(':')));
                    if (scannerInterface == ScannerInfo.ScannerInterface.WIA.ToString())
                    {
                        return ScannerInfo.ScannerInterface.WIA;
                    }
                    if (scannerInterface == ScannerInfo.ScannerInterface.TWAIN.ToString())
                    {
                        return ScannerInfo.ScannerInterface.TWAIN;
                    }
                    if (scannerInterface == ScannerInfo.ScannerInterface.Video.ToString())
                    {
                        return ScannerInfo.ScannerInterface.Video;
                    }
                    if (scannerInterface == ScannerInfo.ScannerInterface.StillImage.ToString())
                    {
                        return ScannerInfo.ScannerInterface.StillImage;
                    }
                }

                // An empty id or an unrecognised prefix falls back to WIA.
                return ScannerInfo.ScannerInterface.WIA;
            }
        }

        /// <summary>
        /// Gets or sets the DeviceName.
        /// </summary>
        [XmlElement("DeviceName")]
        public string DeviceName
        {
            get
            {
                // Name and id live in the scanning settings object that LoadDefault loads, not in
                // fields of this class.
                return _scanningSettings.DeviceName;
            }
            set
            {
                _scanningSettings.DeviceName = value;
            }
        }

        /// <summary>
        /// Gets or sets the DeviceUniqueId.
        /// </summary>
        [XmlElement("DeviceUniqueId")]
        public string DeviceUniqueId
        {
            get
            {
                return _scanningSettings.DeviceUniqueId;
            }
            set
            {
                _scanningSettings.DeviceUniqueId = value;
            }
        }

        /// <summary>
        /// Gets or sets the ImageCaptureType.
        /// </summary>
        /// <value>The type of the image capture.</value>
        [XmlElement("ImageCaptureType")]
        public ImageCaptureType ImageCaptureType
        {
            get
            {
                return _imageCaptureType;
            }
            set
            {
                _imageCaptureType = value;
            }
        }

        /// <summary>
        /// Gets or sets the FilePath.
        /// </summary>
        [XmlElement("FilePath")]
        public string FilePath
        {
            get;
            set;
        }       

        /// <summary>
        /// Gets or sets the PreviewBackColor.
        /// </summary>
        [XmlIgnore]
        public Color PreviewBackColor
        {
            get
            {
                // Converting to Color drops the Auto flag and gives an unnamed ARGB color, so the
                // result never equals SystemColors.Control under == even when the channels match.
                // Assigning any Color clears Auto.
                return _previewBackColor;
            }
            set
            {
                _previewBackColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the PreviewBackColor which is Xml serializable.
        /// </summary>
        [XmlElement("PreviewBackColor")]
        public XmlColor PreviewBackColorXml
        {
            get
            {
                return _previewBackColor;
            }
            set
            {
                // With Auto set, the stored channels are ignored and the system control color is
                // read instead. That color is taken only when this setter runs, not updated
                // afterwards.
                if (value.Auto)
                {
                    _previewBackColor = new XmlColor(SystemColors.Control, true);
                }
                else
                {
                    _previewBackColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PreviewBorderStyle.
        /// </summary>
        [XmlElement("PreviewBorderStyle")]
        public BorderStyle PreviewBorderStyle
        {
            get
            {
                return _borderStyle;
            }
            set
            {
                _borderStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether face detection is enabled.
        /// </summary>
        [XmlElement("EnableFaceDetection")]
        public bool EnableFaceDetection
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the face detection options.
        /// </summary>
        [XmlElement("FaceDetectionOptions")]
        public FaceDetectionOptions FaceDetectionOptions
        {
            get
            {
                return _faceDetectionOptions;
            }

            set
            {
                // Null resets to the defaults, so the getter never returns null.
                if (value != null)
                {
                    _faceDetectionOptions = value;
                }
                else
                {
                    _faceDetectionOptions = FaceDetectionOptions.GetDefaultFaceDetectionOptions();
                }
            }
        }

        /// <summary>
        /// Specifies whether <see cref="FaceDetectionOptions"/> should be serialized.
        /// </summary>
        [XmlIgnore()]
        public bool FaceDetectionOptionsSpecified
        {
            get
            {
                // This follows XmlSerializer's Specified convention: the options element is
                // written only while EnableFaceDetection is true. With detection off, saved
                // options are dropped and a reload gives the defaults.
                return EnableFaceDetection;
            }
            // The setter is left empty so that the serializer's report of the element on read does
            // not change EnableFaceDetection. The options themselves are still read.
            set
            {
            }
        }
        #endregion
        #region Methods
        #region ICloneable Members
        /// <summary>
        /// Clones the settings.
        /// </summary>
        /// <returns>The cloned object.</returns>
        public object Clone()
        {
            ImageCaptureSettings settings = new ImageCaptureSettings();
            // Copying through the XML property keeps Auto along with the channels.
            settings.PreviewBackColorXml = PreviewBackColorXml;
            settings.PreviewBorderStyle = PreviewBorderStyle;
            settings.ImageCaptureType = ImageCaptureType;
            settings.DeviceName = DeviceName;
            settings.DeviceUniqueId = DeviceUniqueId;
            settings.FilePath = FilePath;
            settings.EnableFaceDetection = EnableFaceDetection;
            // A copy is made so that the two instances never share one options object.
            settings.FaceDetectionOptions = (FaceDetectionOptions)FaceDetectionOptions.Clone();

            return settings;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Represents serializable color.
    /// </summary>
    [Serializable()]        
    public struct XmlColor
    {
        #region Private Members
        byte _a;
        byte _r;
        byte _g;
        byte _b;
        bool _auto;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlColor"/> struct.
        /// </summary>
        /// <param name="color">The color.</param>
        public XmlColor(Color color)
        {
            _a = color.A;
            _r = color.R;
            _g = color.G;
            _b = color.B;
            _auto = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlColor"/> struct.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <param name="auto">If true, the value of the color is automatically assigned.</param>
        public XmlColor(Color color, bool auto)
            : this(color)
        {
            // Chaining to the color constructor assigns every field first, so the Auto setter may
            // then be called.
            Auto = auto;
        }        
        
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlColor"/> struct.
        /// </summary>
        /// <param name="auto">If true, the value of the color is automatically assigned.</param>
        public XmlColor(bool auto)
        {
            // Assigning this zeroes every field, which C# requires before a struct constructor may
            // call the Auto setter. The channels stay 0.
            this = new XmlColor();
            Auto = auto;
        }
        #endregion
        #region Operators
        /// <summary>
        /// Casts color instance to <see cref="Color" /> struct.
        /// </summary>
        /// <param name="xmlColor">Color instance to cast.</param>
        public static implicit operator Color(XmlColor xmlColor)
        {
            // Auto is not carried over, and the result is an unnamed color built from the
            // channels.
            return Color.FromArgb(xmlColor.A, xmlColor.R, xmlColor.G, xmlColor.B);
        }

        /// <summary>
        /// Casts <see cref="Color" /> struct to <see cref="XmlColor" /> instance.
        /// </summary>
        /// <param name="color">Color instance to cast.</param>
        public static implicit operator XmlColor(Color color)
        {
            // The result always has Auto false.
            return new XmlColor(color);
        }

        /// <summary>
        /// Check if instances are equal.
        /// </summary>
        /// <param name="l">Instance to check.</param>
        /// <param name="r">Instance to check.</param>
        /// <returns>True if instances are equal; False otherwise.</returns>
        public static bool operator ==(XmlColor l, XmlColor r)
        {
            // Auto takes part in equality, so the same channels with different Auto values are
            // unequal.
            return l.A == r.A && l.R == r.R && l.G == r.G && l.B == r.B && l.Auto == r.Auto;
        }

        /// <summary>
        /// Check if instances are not equal.
        /// </summary>
        /// <param name="l">Instance to check.</param>
        /// <param name="r">Instance to check.</param>
        /// <returns>True if instances are not equal; False otherwise.</returns>
        public static bool operator !=(XmlColor l, XmlColor r)
        {
            return !(l == r);
        }

        /// <summary>
        /// Check if the specified instance is equal to the current one.
        /// <param name="obj">The instance to check.</param>
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is XmlColor && this == (XmlColor)obj;
        }

        /// <summary>
        /// Returns a hash code for the current instance.
        /// </summary>
        /// <returns>
        /// A hash code for the current instance.
        /// </returns>
        public override int GetHashCode()
        {
            // A byte hashes to its own value, so equal channels cancel under XOR: (A 255, R 10, G
            // 10, B 0) hashes like (255, 0, 0, 0). Equal instances still hash equal.
            return A.GetHashCode() ^
                                R.GetHashCode() ^
                                G.GetHashCode() ^
                                B.GetHashCode() ^
                                this.Auto.GetHashCode();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the alpha channel.
        /// </summary>
        [XmlElement("A")]
        public byte A { get { return _a; } set { _a = value; } }

        /// <summary>
        /// Gets or sets the red channel.
        /// </summary>
        [XmlElement("R")]
        public byte R { get { return _r; } set { _r = value; } }

        /// <summary>
        /// Gets or sets the green channel.
        /// </summary>
        [XmlElement("G")]
        public byte G { get { return _g; } set { _g = value; } }

        /// <summary>
        /// Gets or sets the blue channel.
        /// </summary>
        [XmlElement("B")]
        public byte B { get { return _b; } set { _b = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether color is automatically assigned.
        /// </summary>
        [XmlElement("Auto")]
        public bool Auto { get { return _auto; } set { _auto = value; } }
        #endregion
    }

    /// <summary>
    /// Represents face detection options.
    /// </summary>
    [DebuggerStepThrough()]
    [Serializable()]    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FaceDetectionOptions : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FaceDetectionOptions" /> class.
        /// </summary>
        public FaceDetectionOptions()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FaceDetectionOptions" /> class.
        /// </summary>
        /// <param name="leftMargin">The left margin.</param>
        /// <param name="topMargin">The top margin.</param>
        /// <param name="rightMargin">The right margin.</param>
        /// <param name="bottomMargin">The bottom margin.</param>
        public FaceDetectionOptions(int leftMargin, int topMargin, int rightMargin, int bottomMargin)
        {
            // Margins are stored as given, with no range check.
            LeftMargin = leftMargin;
            TopMargin = topMargin;
            RightMargin = rightMargin;
            BottomMargin = bottomMargin;
        }

        /// <summary>
        /// Gets the default face detection options.
        /// </summary>
        /// <returns>The default face detection options instance.</returns>
        public static FaceDetectionOptions GetDefaultFaceDetectionOptions()
        {
            // Returns a new instance on every call, so callers may change it freely. The values
            // match the small ID card options.
            return new FaceDetectionOptions(45, 65, 45, 70);
        }

        /// <summary>
        /// Gets the face detection options for the passport photo.
        /// </summary>
        /// <returns></returns>
        public static FaceDetectionOptions GetPasportFaceDetectionOptions()
        {
            return new FaceDetectionOptions(65, 55, 65, 75);
        }

        /// <summary>
        /// Gets the face detection options for the small ID card.
        /// </summary>
        /// <returns></returns>
        public static FaceDetectionOptions GetSmallIdCardFaceDetectionOptions()
        {
            return new FaceDetectionOptions(45, 65, 45, 70);
        }

        /// <summary>
        /// Gets the face detection options for the large ID card.
        /// </summary>
        /// <returns></returns>
        public static FaceDetectionOptions GetLargeIdCardFaceDetectionOptions()
        {
            return new FaceDetectionOptions(30, 40, 30, 40);
        }

        /// <summary>
        /// Gets or sets the left margin.
        /// </summary>
        [XmlElement("LeftMargin")]
        public int LeftMargin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the top margin.
        /// </summary>
        [XmlElement("TopMargin")]
        public int TopMargin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the right margin.
        /// </summary>
        [XmlElement("RightMargin")]
        public int RightMargin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the bottom margin.
        /// </summary>
        [XmlElement("BottomMargin")]
        public int BottomMargin
        {
            get;
            set;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The margins are plain ints, so the copy shares nothing with the original.
            FaceDetectionOptions cloned = new FaceDetectionOptions(LeftMargin, TopMargin, RightMargin, BottomMargin);

            return cloned;
        }

        #endregion
    }
}
