using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Seagull.Drawing.Scanning;

namespace Seagull.Controls
{
    /// <summary>
    /// Actual control that displays the UI for the Image Capture.
    /// </summary>
    public class ImageCaptureControl : UserControl
    {
        private string _imageBase64;
        private IImageCapture _iImageCapture;
        private IContainer components;
        private ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();
        private bool _designView = true;
        /// <summary>
        /// WM_DESTROY is sent when the window handle is destroyed.
        /// </summary>
        private const int WM_DESTROY = 0x0002;

        /// <summary>
        /// Constructor for the ImageCaptureControl class
        /// </summary>
        public ImageCaptureControl()
        {
            InitializeComponent();
            // A child is created straight away from the default settings, so _iImageCapture is set
            // from construction on.
            CreateCaptureControl();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCurrentControl();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DESTROY && !RecreatingHandle)
            {
                // The child, and any device it holds, is released as soon as the window goes away,
                // even if Dispose is never called; a handle that is only being recreated keeps it.
                // DisposeCurrentControl checks for null, so it is harmless when it runs again from
                // Dispose.
                DisposeCurrentControl();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Forces the image capture to draw the preview area as a picture, regardless if a device is selected in the ImageCaptureSettings.
        /// </summary>
        /// <remarks>The default value is true</remarks>
        public bool DesignView
        {
            get
            {
                return _designView;
            }
            set
            {
                _designView = value;
                _iImageCapture.DesignView = value;
            }
        }

        /// <summary>
        /// Gets or sets the ImageCaptureSettings.
        /// </summary>
        /// <value>The image capture settings.</value>
        public ImageCaptureSettings ImageCaptureSettings
        {
            get
            {
                return _imageCaptureSettings;
            }
            set
            {
                // The settings are stored first because CreateCaptureControl picks the child type
                // from _imageCaptureSettings. They are assigned again afterwards so that a child
                // that was kept also picks up the new device.
                _imageCaptureSettings = value;
                CreateCaptureControl();
                _iImageCapture.ImageCaptureSettings = value;
            }
        }

        /// <summary>
        /// Gets the final image base64 encoded string.
        /// </summary>
        public string ImageBase64
        {
            get
            {
                return _imageBase64;
            }
        }

        /// <summary>
        /// Gets or sets the default file path.  This path is used when prompting the user to load an existing image or saving a captured image.
        /// </summary>
        public string DefaultFilePath
        {
            get
            {
                if (_iImageCapture != null)
                {
                    return _iImageCapture.DefaultFilePath;
                }
                return null;
            }
            set
            {
                if (_iImageCapture != null)
                {
                    _iImageCapture.DefaultFilePath = value;
                }
            }
        }

        /// <summary>
        /// Indicates if the image capture control is in error state.
        /// </summary>
        public bool IsInErrorState
        {
            get
            {
                if (_iImageCapture == null)
                {
                    return false;
                }
                return _iImageCapture.IsInErrorState;
            }
        }

        private void DisposeCurrentControl()
        {
            if (_iImageCapture != null)
            {
                // The handler is detached so the disposed child holds no reference back to this
                // control.
                _iImageCapture.ImageCaptured -= _iImageCapture_ImageCaptured;
                this.Controls.Remove((UserControl)_iImageCapture);
                ((UserControl)_iImageCapture).Dispose();
                _iImageCapture = null;
            }
        }

        private void CreateCaptureControl()
        {
            UserControl userControl = null;
            // VideoCapture is used only when the type is ScannerOrCamera and the interface is
            // Video. Everything else uses ImageCapture. The child is replaced only when its type
            // must change.
            if (_imageCaptureSettings.ImageCaptureType == ImageCaptureType.ScannerOrCamera && _imageCaptureSettings.DeviceInterface == ScannerInfo.ScannerInterface.Video)
            {
                if (!(_iImageCapture is VideoCapture))
                {
                    userControl = new VideoCapture();
                }
            }
            else
            {
                if (!(_iImageCapture is ImageCapture))
                {
                    userControl = new ImageCapture();
                }
            }
            if (userControl != null)
            {
                this.SuspendLayout();
                DisposeCurrentControl();
                userControl.Dock = DockStyle.Fill;
                userControl.TabIndex = 0;
                userControl.Name = "captureControl";
                this.Controls.Add(userControl);
                _iImageCapture = (IImageCapture)userControl;
                // DesignView is set before the settings. Setting it to false is what creates the
                // device control, and the settings can only select a device once that control
                // exists.
                _iImageCapture.DesignView = _designView;
                _iImageCapture.ImageCaptureSettings = _imageCaptureSettings;
                _iImageCapture.ImageCaptured += _iImageCapture_ImageCaptured;

                // A hidden control is briefly made visible 20000 pixels off screen so the new
                // child gets laid out without the user seeing it. For example, a location of
                // (10,10) becomes (-19990,-19990) and is then restored.
                if (!this.Visible)
                {
                    Point location = this.Location;
                    location.Offset(-20000, -20000);
                    this.Location = location;
                    this.Visible = true;
                    this.ResumeLayout();
                    this.Visible = false;
                    location.Offset(20000, 20000);
                    this.Location = location;
                }
                else
                {
                    this.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Clears a captured image.
        /// </summary>
        public void ClearCapturedImage()
        {
            _iImageCapture.ClearCapturedImage();
        }


        /// <summary>
        /// Sets the capture type for images.
        /// </summary>
        /// <param name="imageCaptureType">The image capture capture method to use.</param>
        /// <param name="deviceName">Name of the device or the name of the video source, based on which image capture type is selected.</param>
        /// <param name="deviceUniqueId">The device's unique ID, or the video source's unique ID.</param>
        public void SetImageCaptureType(ImageCaptureType imageCaptureType, string deviceName, string deviceUniqueId)
        {
            // These are read before the new name, ID and type are stored, so the check below
            // compares against the previous interface and type.
            ScannerInfo.ScannerInterface existingDeviceInterface = _imageCaptureSettings.DeviceInterface;
            ImageCaptureType existingImageCaptureType = _imageCaptureSettings.ImageCaptureType;
            _imageCaptureSettings.DeviceName = deviceName;
            _imageCaptureSettings.DeviceUniqueId = deviceUniqueId;
            _imageCaptureSettings.ImageCaptureType = imageCaptureType;
            // The child is rebuilt only when switching into or out of a ScannerOrCamera device on
            // the Video interface. For example, Video to Video keeps the current child, while Video
            // to any other interface, or to FileBrowser, replaces it. A kept child is handed the
            // settings again, so that it picks up the new device and capture type.
            if ((imageCaptureType == ImageCaptureType.ScannerOrCamera && _imageCaptureSettings.DeviceInterface == ScannerInfo.ScannerInterface.Video) ^
                (existingImageCaptureType == ImageCaptureType.ScannerOrCamera && existingDeviceInterface == ScannerInfo.ScannerInterface.Video))
            {
                CreateCaptureControl();
            }
            else
            {
                _iImageCapture.ImageCaptureSettings = _imageCaptureSettings;
            }
        }

        private void _iImageCapture_ImageCaptured(object sender, ImageCapturedEventArgs e)
        {
            //If an image is captured, convert the file to a bae64 string and save it to _imageBase64
            if (e.ImagePath != null)
            {
                // The file must be read now, because VideoCapture deletes it as soon as this
                // handler returns. From VideoCapture the encoded bytes are a BMP.
                using (FileStream f = new FileStream(e.ImagePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[f.Length];
                    f.Read(buffer, 0, (Int32)f.Length);
                    _imageBase64 = Convert.ToBase64String(buffer);
                }
            }
            else
            {
                _imageBase64 = null;
            }
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageCaptureControl));
            this.SuspendLayout();
            // 
            // ImageCaptureControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Name = "ImageCaptureControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        #endregion
    }
}
