/*
 * Lets a user take a still picture from a video device, optionally crop it to a detected face,
 * adjust it, and hand it to listeners as a temporary bitmap file. The control shows either a
 * picture box or a video control in its table panel. DesignView and the capture button choose
 * which one, and the video control is only built when first needed. The capture button's text
 * doubles as the state: in the capture state a click grabs a frame and shows it, and in the redo
 * state a click discards it and resumes the live preview. Each capture, redo or accepted
 * adjustment raises ImageCaptured, and failures in source selection or capture are stored so that
 * IsInErrorState can report them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Leadtools;
using Leadtools.ImageProcessing.Color;
using Leadtools.Multimedia;
using Seagull.Drawing.Scanning;
using Seagull.Librarian;

namespace Seagull.Controls
{
    /// <summary>
    /// The VideoCapture class allows the user to capture an picture image by using a video device like a webcam.
    /// </summary>
    public class VideoCapture : UserControl, IImageCapture
    {
        private IContainer components;
        private TableLayoutPanel mainTableLayoutPanel;
        private ToolStrip toolStrip;
        private ToolStripButton captureToolStripButton;
        private ToolStripButton adjustToolStripButton;
        private ToolStripSeparator adjustToolStripSeparator;
        /// <summary>
        /// This is the image handed to listeners; it is either the same object as _originalImage or
        /// a separate face-cropped or adjusted copy, and DisposeImages and the adjust handler rely
        /// on that to avoid disposing one object twice.
        /// </summary>
        private Image _capturedImage;
        private Image _originalImage;
        /// <summary>
        /// Replaced wholesale by the ImageCaptureSettings setter; PreviewBorderStyle writes into
        /// whichever instance is current, so a caller holding that object sees the change.
        /// </summary>
        private ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();
        private bool _designView;
        private PictureBox _pictureCapture = new PictureBox();
        /// <summary>
        /// Reset on every capture-button click and replaced by the adjust dialog's result, so
        /// adjustments carry over only between adjust dialogs of the same capture.
        /// </summary>
        private ImageAdjustmentData _imageAdjustmentData = new ImageAdjustmentData();
        /// <summary>
        /// Created only when DesignView is first set to false and kept until Dispose; every helper
        /// that touches it checks for null first, and it stays null if creation fails.
        /// </summary>
        private AxVideoCapture _axVideoCapture;
        /// <summary>
        /// Set when source selection or a capture click throws, and cleared only when new settings
        /// are assigned; IsInErrorState is derived from it.
        /// </summary>
        private Exception _lastException;

        /// <summary>
        /// Constructor for the VideoCapture class
        /// </summary>
        public VideoCapture()
        {
            InitializeComponent();
            captureToolStripButton.Dock = DockStyle.Fill;
            captureToolStripButton.Text = Properties.Resources.IdsCapture;
            adjustToolStripSeparator.Available = false;
            adjustToolStripButton.Available = false;
            // Starting in design view puts the picture box in the panel, so no video control
            // exists until DesignView is set to false.
            DesignView = true;
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoCapture));
            this.mainTableLayoutPanel = new TableLayoutPanel();
            this.toolStrip = new ToolStrip();
            this.captureToolStripButton = new ToolStripButton();
            this.adjustToolStripSeparator = new ToolStripSeparator();
            this.adjustToolStripButton = new ToolStripButton();
            this.mainTableLayoutPanel.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainTableLayoutPanel
            // 
            resources.ApplyResources(this.mainTableLayoutPanel, "mainTableLayoutPanel");
            this.mainTableLayoutPanel.Controls.Add(this.toolStrip, 0, 1);
            this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new ToolStripItem[] {
                this.captureToolStripButton,
                this.adjustToolStripSeparator,
                this.adjustToolStripButton});
            this.toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.Name = "toolStrip";
            // 
            // captureToolStripButton
            // 
            this.captureToolStripButton.Image = Properties.Resources.CaptureImage;
            resources.ApplyResources(this.captureToolStripButton, "captureToolStripButton");
            this.captureToolStripButton.Name = "captureToolStripButton";
            this.captureToolStripButton.Padding = new Padding(2, 2, 2, 3);
            this.captureToolStripButton.Click += new EventHandler(this.captureToolStripButton_Click);
            // 
            // adjustToolStripSeparator
            // 
            this.adjustToolStripSeparator.Margin = new Padding(0, 0, 2, 0);
            this.adjustToolStripSeparator.Name = "adjustToolStripSeparator";
            resources.ApplyResources(this.adjustToolStripSeparator, "adjustToolStripSeparator");
            // 
            // adjustToolStripButton
            // 
            this.adjustToolStripButton.Image = Properties.Resources.AdjustImage;
            resources.ApplyResources(this.adjustToolStripButton, "adjustToolStripButton");
            this.adjustToolStripButton.Name = "adjustToolStripButton";
            this.adjustToolStripButton.Padding = new Padding(2, 2, 2, 3);
            this.adjustToolStripButton.Click += new EventHandler(this.adjustToolStripButton_Click);
            // 
            // VideoCapture
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.mainTableLayoutPanel);
            this.Name = "VideoCapture";
            resources.ApplyResources(this, "$this");
            this.mainTableLayoutPanel.ResumeLayout(false);
            this.mainTableLayoutPanel.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Builds the video control once and applies the current colour, border and device. The
        /// DesignView setter has already stored false when it calls this, so a matching device also
        /// starts its preview here. A failure is only traced, which leaves the field null.
        /// </summary>
        private void CreateAxVideoCapture()
        {
            if (_axVideoCapture == null)
            {
                try
                {
                    _axVideoCapture = new AxVideoCapture();
                    _axVideoCapture.Dock = DockStyle.Fill;
                    _axVideoCapture.TabIndex = 1;
                    _axVideoCapture.Name = "_axVideoCapture";
                    SetAxVideoCaptureBackColor(_imageCaptureSettings.PreviewBackColor);
                    SetAxVideoCaptureBorderStyle(PreviewBorderStyle);
                    SetAxVideoCaptureVideoSource(_imageCaptureSettings.DeviceId, null);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The images go first, then the video control is disposed and cleared so that
                // later calls skip it.
                DisposeImages();
                if (_axVideoCapture != null)
                {
                    _axVideoCapture.Dispose();
                    _axVideoCapture = null;
                }
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes both images once each, even when they are the same object: if they are aliased,
        /// the original reference is cleared before the second check, so a frame taken without face
        /// detection is disposed once.
        /// </summary>
        private void DisposeImages()
        {
            if (_capturedImage != null)
            {
                _capturedImage.Dispose();
                //If the capture image is the original image, don't dispose of the original image in the next statement
                if (_capturedImage == _originalImage)
                {
                    _originalImage = null;
                }
                _capturedImage = null;
            }
            if (_originalImage != null)
            {
                _originalImage.Dispose();
                _originalImage = null;
            }
        }

        /// <summary>
        /// Event raised when a picture image has been captured.
        /// </summary>
        [Description("Event raised when a picture image has been captured.")]
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;

        /// <summary>
        /// Writes the captured image to a uniquely named temporary bitmap, raises ImageCaptured
        /// with its path, then deletes the file, so a subscriber must read the file before its
        /// handler returns. With no captured image, as after a redo, the path is null, which
        /// listeners can treat as a cleared result.
        /// </summary>
        private void OnImageCaptured()
        {
            // Nothing is saved when no one is subscribed.
            if (ImageCaptured != null)
            {
                string imagePath = null;
                try
                {
                    if (_capturedImage != null)
                    {
                        // The random name loses its extension and gains .bmp, so for example
                        // "k3j2x9ab.q1w" becomes "k3j2x9ab.bmp" in the temp folder.
                        imagePath = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".bmp";
                        imagePath = Path.Combine(Path.GetTempPath(), imagePath);
                        _capturedImage.Save(imagePath, ImageFormat.Bmp);
                    }
                    ImageCaptured(this, new ImageCapturedEventArgs(imagePath));
                }
                finally
                {
                    // The finally block removes the file even if a handler throws; a failed delete
                    // is swallowed so that it does not replace the handler's own exception.
                    try { if (imagePath != null) File.Delete(imagePath); } catch { }
                }
            }
        }

        /// <summary>
        /// Forces the video capture to draw the preview area as a picture, regardless if a device is selected in the ImageCaptureSettings.
        /// </summary>
        /// <remarks>The default value is true</remarks>
        [Browsable(false)]
        public bool DesignView
        {
            get
            {
                return _designView;
            }
            set
            {
                _designView = value;
                // In design view the picture box replaces the video control and the capture button
                // is enabled.
                if (value)
                {
                    mainTableLayoutPanel.SuspendLayout();
                    mainTableLayoutPanel.Controls.Remove(_axVideoCapture);
                    mainTableLayoutPanel.Controls.Add(_pictureCapture);
                    _pictureCapture.Dock = DockStyle.Fill;
                    captureToolStripButton.Enabled = true;
                    mainTableLayoutPanel.ResumeLayout();
                }
                else
                {
                    mainTableLayoutPanel.SuspendLayout();
                    // The video control is created on first use and placed in cell 0,0, above the
                    // tool strip in row 1.
                    CreateAxVideoCapture();
                    mainTableLayoutPanel.Controls.Remove(_pictureCapture);
                    mainTableLayoutPanel.Controls.Add(_axVideoCapture, 0, 0);
                    // This runs after creation, so the button is enabled again only by a later
                    // selection of a valid device, such as the one the ImageCaptureSettings setter
                    // performs.
                    captureToolStripButton.Enabled = false;
                    mainTableLayoutPanel.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ImageCaptureSettings.
        /// </summary>
        /// <value>The image capture settings.</value>
        [Browsable(false)]
        public ImageCaptureSettings ImageCaptureSettings
        {
            get
            {
                return _imageCaptureSettings;
            }
            set
            {
                // Clearing the stored error first means IsInErrorState afterwards reflects only
                // this selection.
                _lastException = null;
                _imageCaptureSettings = value;
                // The device is matched by name only, since no friendly name is passed; the
                // preview colour and border are then applied to both the picture box and the video
                // control.
                SetAxVideoCaptureVideoSource(_imageCaptureSettings.DeviceId, null);
                _pictureCapture.BackColor = _imageCaptureSettings.PreviewBackColor;
                SetAxVideoCaptureBackColor(_imageCaptureSettings.PreviewBackColor);
                _pictureCapture.BorderStyle = _imageCaptureSettings.PreviewBorderStyle;
                SetAxVideoCaptureBorderStyle(_imageCaptureSettings.PreviewBorderStyle);
            }
        }

        /// <summary>
        /// Gets or sets the default file path.  This path is used when prompting the user to load an existing image or saving a captured image.
        /// </summary>
        [Browsable(false)]
        public string DefaultFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the image capture control is in error state.
        /// </summary>
        [Browsable(false)]
        public bool IsInErrorState
        {
            get
            {
                return LastException != null;
            }
        }

        /// <summary>
        /// Gets the exception that was last raised (if IsInErrorState is true).
        /// </summary>
        [Browsable(false)]
        public Exception LastException
        {
            get
            {
                return _lastException;
            }
        }

        /// <summary>
        /// Gets or sets the border style of the preview area.
        /// </summary>
        [Description("The border style of the preview area.")]
        [DefaultValue(BorderStyle.Fixed3D)]
        [Category("Appearance")]
        public BorderStyle PreviewBorderStyle
        {
            get
            {
                return _imageCaptureSettings.PreviewBorderStyle;
            }
            set
            {
                // Stored in the settings object so that the getter, and any video control created
                // later, use the same style.
                _imageCaptureSettings.PreviewBorderStyle = value;
                SetAxVideoCaptureBorderStyle(value);
                _pictureCapture.BorderStyle = value;
            }
        }

        /// <summary>
        /// Clears a captured image.
        /// </summary>
        public void ClearCapturedImage()
        {
            // The button shows the redo text only while a captured image is displayed, so
            // simulating a click there discards the image and returns to the live preview; in the
            // capture state nothing happens.
            if (captureToolStripButton.Text != Properties.Resources.IdsCapture)
            {
                captureToolStripButton_Click(null, null);
            }
        }

        private void SetAxVideoCaptureBackColor(Color color)
        {
            if (_axVideoCapture != null)
            {
                _axVideoCapture.AxCaptureCtrl.BackColor = color;
            }
        }

        private void SetAxVideoCaptureBorderStyle(BorderStyle borderStyle)
        {
            if (_axVideoCapture != null)
            {
                _axVideoCapture.BorderStyle = borderStyle;
            }
        }

        /// <summary>
        /// Selects a device by index, where -1 means none; an index outside -1 to Count-1 changes
        /// nothing. The preview is stopped before the selection changes and restarted only outside
        /// design view and only for a real device, which also decides whether the capture button is
        /// enabled.
        /// </summary>
        private void SetAxVideoCaptureVideoSource(int videoSource)
        {
            if (_axVideoCapture != null)
            {
                try
                {
                    if (videoSource >= -1 && videoSource < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count)
                    {
                        _axVideoCapture.AxCaptureCtrl.Preview = false;
                        _axVideoCapture.AxCaptureCtrl.VideoDevices.Selection = videoSource;
                        if (!DesignView)
                        {
                            if (videoSource > -1)
                            {
                                _axVideoCapture.AxCaptureCtrl.Preview = true;
                                _axVideoCapture.AxCaptureCtrl.StartCapture((CaptureMode)6);
                                captureToolStripButton.Enabled = true;
                            }
                            else
                            {
                                captureToolStripButton.Enabled = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are recorded for IsInErrorState instead of being thrown, so the
                    // caller still goes on to apply its remaining settings.
                    _lastException = ex;
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Turns a device name into an index by comparing Name case-insensitively, falling back to
        /// FriendlyName when no name matched. With null or unmatched names the index stays -1,
        /// which clears the selection. Both callers in this class pass null for the friendly name.
        /// </summary>
        private void SetAxVideoCaptureVideoSource(string videoSourceName, string friendlyName)
        {
            if (_axVideoCapture != null)
            {
                int videoSource = -1;
                if (videoSourceName != null)
                {
                    for (int i = 0; i < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count; i++)
                    {
                        // The loop does not stop at a match, so with duplicates the last one wins:
                        // devices named "Cam", "Other", "cam" give index 2.
                        if (string.Compare(_axVideoCapture.AxCaptureCtrl.VideoDevices[i].Name, videoSourceName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            videoSource = i;
                        }
                    }
                }
                if (videoSource == -1 && friendlyName != null)
                {
                    for (int i = 0; i < _axVideoCapture.AxCaptureCtrl.VideoDevices.Count; i++)
                    {
                        if (string.Compare(_axVideoCapture.AxCaptureCtrl.VideoDevices[i].FriendlyName, friendlyName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            videoSource = i;
                        }
                    }
                }
                SetAxVideoCaptureVideoSource(videoSource);
            }
        }

        /// <summary>
        /// Chooses capture or redo from the button text. The adjustment data is reset on both
        /// paths, which restores the face-detection margins from the current settings.
        /// </summary>
        private void captureToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                _imageAdjustmentData.Reset(_imageCaptureSettings.FaceDetectionOptions);
                if (captureToolStripButton.Text == Properties.Resources.IdsCapture)
                {
                    _originalImage = _axVideoCapture.AxCaptureCtrl.CaptureImage();
                    if (this.ImageCaptureSettings.EnableFaceDetection)
                    {
                        Rectangle faceRectangle;
                        // Face detection works on a Bitmap copy of the frame. It returns the face
                        // rectangle, kept as the starting crop for the adjust dialog, and a
                        // cropped image that becomes _capturedImage, separate from the original.
                        ControlUtility.DetectFace(new Bitmap(_originalImage), 
                            this._imageAdjustmentData.FaceDetectionLeftMargin, this._imageAdjustmentData.FaceDetectionRightMargin,
                            this._imageAdjustmentData.FaceDetectionTopMargin, this._imageAdjustmentData.FaceDetectionBottomMargin,
                            out faceRectangle, out _capturedImage);
                        this._imageAdjustmentData.CropRectangle = faceRectangle;
                    }
                    else
                    {
                        // Without face detection both fields refer to one object, which
                        // DisposeImages and the adjust handler check for.
                        _capturedImage = _originalImage;
                    }
                    _pictureCapture.Image = _capturedImage;
                    _pictureCapture.SizeMode = PictureBoxSizeMode.Zoom;
                    mainTableLayoutPanel.SuspendLayout();
                    mainTableLayoutPanel.Controls.Remove(_axVideoCapture);
                    mainTableLayoutPanel.Controls.Add(_pictureCapture);
                    _pictureCapture.Dock = DockStyle.Fill;
                    mainTableLayoutPanel.ResumeLayout();
                    // From here on the button text marks the redo state that ClearCapturedImage
                    // and the next click test.
                    captureToolStripButton.Text = Properties.Resources.IdsRedo;
                    adjustToolStripSeparator.Available = true;
                    adjustToolStripButton.Available = true;
                    // The live preview stays stopped while the still image is shown; the redo
                    // branch restarts it.
                    _axVideoCapture.AxCaptureCtrl.Preview = false;
                    OnImageCaptured();
                }
                else
                {
                    _axVideoCapture.AxCaptureCtrl.Preview = true;
                    mainTableLayoutPanel.SuspendLayout();
                    mainTableLayoutPanel.Controls.Remove(_pictureCapture);
                    mainTableLayoutPanel.Controls.Add(_axVideoCapture);
                    _axVideoCapture.Dock = DockStyle.Fill;
                    captureToolStripButton.Text = Properties.Resources.IdsCapture;
                    adjustToolStripSeparator.Available = false;
                    adjustToolStripButton.Available = false;
                    mainTableLayoutPanel.ResumeLayout();
                    // The picture box releases the image before DisposeImages disposes it, so it
                    // is not left holding a disposed image.
                    _pictureCapture.Image = null;
                    DisposeImages();
                    // With both images gone, the event carries a null path.
                    OnImageCaptured();
                }
            }
            catch (Exception ex)
            {
                // A failure in either branch is recorded and reported to the user in a message box
                // rather than thrown out of the click handler.
                _lastException = ex;
                MessageBox.Show(Properties.Resources.IdsImageCaptureFailed, Properties.Resources.IdsImageCapture, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the adjust dialog on the original frame with a copy of the adjustment data, so
        /// cancelling leaves the stored data untouched. On OK the adjusted image replaces the
        /// captured one and listeners are notified.
        /// </summary>
        private void adjustToolStripButton_Click(object sender, EventArgs e)
        {
            AdjustImageForm f = new AdjustImageForm();
            f.Image = _originalImage;
            f.SetAdjustmentData((ImageAdjustmentData)_imageAdjustmentData.Clone());
            if (f.ShowDialog(this) == DialogResult.OK)
            {
                // The old captured image is disposed only when it is a separate copy; when it is
                // the same object as the original, the dialog was given that object.
                if (_capturedImage != null && _capturedImage != _originalImage)
                {
                    _capturedImage.Dispose();
                }
                _capturedImage = f.GetAdjustedImage();
                if (f.OriginalImageModified)
                {
                    // The dialog's image is kept as the new original only when the dialog reports
                    // having changed it.
                    _originalImage = f.Image;
                }
                _pictureCapture.Image = _capturedImage;
                OnImageCaptured();
                // Stored so that the next adjust dialog for this capture starts from these values.
                _imageAdjustmentData = f.GetAdjustmentData();
            }
            f.Dispose();
        }
    }

    /// <summary>
    /// Holds the adjustment values passed between a capture and the adjust dialog: colour levels,
    /// crop, zoom and the face-detection margins.
    /// </summary>
    public class ImageAdjustmentData : ICloneable
    {
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int Saturation { get; set; }
        public Rectangle CropRectangle { get; set; }
        public decimal ZoomFactor { get; set; }
        public bool FitToWindow { get; set; }
        public int FaceDetectionLeftMargin { get; set; }
        public int FaceDetectionRightMargin { get; set; }
        public int FaceDetectionTopMargin { get; set; }
        public int FaceDetectionBottomMargin { get; set; }
        /// <summary>
        /// Returns to neutral values: zero brightness, contrast and saturation, an empty crop, zoom
        /// 1 with fit to window, and margins copied from the given options.
        /// </summary>
        public void Reset(FaceDetectionOptions faceDetectionOptions)
        {
            this.Brightness = 0;
            this.Contrast = 0;
            this.Saturation = 0;
            this.CropRectangle = new Rectangle();
            this.ZoomFactor = 1.0m;
            this.FitToWindow = true;
            this.FaceDetectionLeftMargin = faceDetectionOptions.LeftMargin;
            this.FaceDetectionRightMargin = faceDetectionOptions.RightMargin;
            this.FaceDetectionTopMargin = faceDetectionOptions.TopMargin;
            this.FaceDetectionBottomMargin = faceDetectionOptions.BottomMargin;
        }
        #region ICloneable Members

        /// <summary>
        /// Every property is a value type, Rectangle included, so this field-by-field copy shares
        /// no state with the source.
        /// </summary>
        public object Clone()
        {
            ImageAdjustmentData data = new ImageAdjustmentData();
            data.Brightness = this.Brightness;
            data.Contrast = this.Contrast;
            data.Saturation = this.Saturation;
            data.CropRectangle = this.CropRectangle;
            data.ZoomFactor = this.ZoomFactor;
            data.FitToWindow = this.FitToWindow;
            data.FaceDetectionLeftMargin= this.FaceDetectionLeftMargin;
            data.FaceDetectionRightMargin = this.FaceDetectionRightMargin;
            data.FaceDetectionTopMargin = this.FaceDetectionTopMargin;
            data.FaceDetectionBottomMargin = this.FaceDetectionBottomMargin;
            return data;
        }

        #endregion
    }
}
