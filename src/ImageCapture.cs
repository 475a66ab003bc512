/*
 * A WinForms user control that lets the user pick an image file or acquire one from a scanner or
 * camera, shows it in a preview box and reports it to listeners. A capture click is deferred
 * through BeginInvoke into CaptureImage, which resolves a file or scan result and passes it to
 * OnNewImage. That method converts the input to a temporary PNG, loads it as the original bitmap
 * and, when face detection is on, crops it into the captured image. The adjust button opens a
 * dialog on the original and replaces the captured image with the dialog's result. After each new
 * or adjusted image, OnImageCaptured writes a BMP copy to a temp file and raises ImageCaptured
 * with that file's path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Seagull.Controls.Properties;
using Seagull.Framework.Utility;
using Seagull.Librarian;
using Seagull.Librarian.LocationSetup;
using Seagull.Drawing.Scanning;
using Bitmap = System.Drawing.Bitmap;
using FileDialog = Seagull.Librarian.FileDialog;

namespace Seagull.Controls
{
    public class ImageCapture : UserControl, IImageCapture
    {
        #region Fields
        #region Constants
        private const string RegistryPath = @"Software\Seagull Scientific\BarTender";
        private const string BtSettingsPath = @"Software\Seagull Scientific\BarTender\Settings";
        #endregion
        /// <summary>
        /// The image shown in the preview and sent to listeners. Without face detection it is the
        /// very same object as _originalImage, so disposal code must check for that before
        /// disposing either one.
        /// </summary>
        private Image _capturedImage;
        private ImageCaptureSettings _imageCaptureSettings = new ImageCaptureSettings();
        /// <summary>
        /// Crop rectangle and face margins for the current picture. A clone of it is handed to the
        /// adjust dialog, and it is reset for every new image.
        /// </summary>
        private ImageAdjustmentData _imageAdjustmentData = new ImageAdjustmentData();
        /// <summary>
        /// The full, unadjusted bitmap loaded from the temp PNG, which the adjust dialog works
        /// from.
        /// </summary>
        private Image _originalImage;
        /// <summary>
        /// The temp PNG behind _originalImage. A bitmap loaded from a file keeps that file locked,
        /// so it is deleted only after the bitmap is disposed.
        /// </summary>
        private string _originalImageFileName;
        /// <summary>
        /// Set by Error and cleared whenever new settings are assigned.
        /// </summary>
        private Exception _lastException;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanelMain;
        private PictureBox pictureBoxPreview;
        private ToolStrip toolStrip;
        private ToolStripButton captureToolStripButton;
        private ToolStripSeparator adjustToolStripSeparator;
        private ToolStripButton adjustToolStripButton;
        #endregion
        #region Constructors
        /// <summary>
        /// The adjust button and its separator stay hidden until an image has been captured. The
        /// capture button's label follows the default settings.
        /// </summary>
        public ImageCapture()
        {
            InitializeComponent();
            captureToolStripButton.Dock = DockStyle.Fill;
            adjustToolStripSeparator.Available = false;
            adjustToolStripButton.Available = false;
            SetCaptureText();
        }
        #endregion
        #region Events
        [Description("Event raised when a picture image has been captured.")]
        public event EventHandler<ImageCapturedEventArgs> ImageCaptured;
        #endregion
        #region Properties
        [Browsable(false)]
        public bool DesignView
        {
            get { return false; }
            set { }
        }

        [Browsable(false)]
        public Image Image
        {
            get { return pictureBoxPreview.Image; }
            set { pictureBoxPreview.Image = value; }
        }

        [Browsable(false)]
        public ImageCaptureSettings ImageCaptureSettings
        {
            get { return _imageCaptureSettings; }
            // Assigning new settings clears any recorded error and copies the preview colours,
            // border and button label from the new object.
            set
            {
                _lastException = null;
                _imageCaptureSettings = value;
                pictureBoxPreview.BackColor = _imageCaptureSettings.PreviewBackColor;
                pictureBoxPreview.BorderStyle = _imageCaptureSettings.PreviewBorderStyle;
                SetCaptureText();
            }
        }

        [Browsable(false)]
        public string DefaultFilePath { get; set; }

        [Browsable(false)]
        public bool IsInErrorState
        {
            get { return false; }
        }

        [Browsable(false)]
        private string CurrentFilePath { get; set; }

        [Browsable(false)]
        public Exception LastException
        {
            get { return _lastException; }
        }

        [Category("Appearance"),
        DefaultValue(BorderStyle.Fixed3D),
        Description("The border style of the preview area.")]
        public BorderStyle PreviewBorderStyle
        {
            get { return pictureBoxPreview.BorderStyle; }
            // Writes to the settings and the preview together, so a later ImageCaptureSettings
            // assignment does not revert the border.
            set
            {
                _imageCaptureSettings.PreviewBorderStyle = value;
                pictureBoxPreview.BorderStyle = value;
            }
        }
        #endregion
        #region Methods
        #region Protected Methods
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the held bitmaps and deletes the temp PNG before the base class
                // disposes the child controls.
                DisposeImages();
                if (components != null) { components.Dispose(); }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Private Methods
        private void Error(string prefix, Exception ex)
        {
            _lastException = ex;
            MessageBox.Show(Resources.IdsImageCaptureFailed,
                Resources.IdsImageCapture, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Trace.WriteLine(ex.Message);
        }

        private void OnImageCaptured()
        {
            // With no subscribers, nothing is cloned or written.
            if (ImageCaptured != null)
            {
                string fileName = null;
                try
                {
                    if (_capturedImage != null)
                    {
                        // cloned image since we may dispose of it
                        using (Image image = (Image)_capturedImage.Clone())
                        {
                            // save image to a temp file to avoid cross thread issues when within the event handler
                            string file = Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".bmp";
                            // GetRandomFileName returns a name with its own extension. That
                            // extension is dropped, so the file gets a random stem and a ".bmp"
                            // ending.
                            fileName = Path.Combine(Path.GetTempPath(), file);
                            image.Save(fileName, ImageFormat.Bmp);
                            // Handlers must read the file before they return, because the finally
                            // block deletes it right afterwards.
                            ImageCaptured(this, new ImageCapturedEventArgs(fileName));
                        }
                    }
                    else
                    {
                        // A null captured image (for example, after a failed conversion) is still
                        // reported, with a null path, so listeners can clear their copy.
                        ImageCaptured(this, new ImageCapturedEventArgs(null));
                    }
                }
                catch (Exception ex)
                {
                    Error("OnImageCaptured: ", ex);
                }
                finally
                {
                    try
                    {
                        // Deletion errors are ignored so that cleanup never raises out of the
                        // event path.
                        if (fileName != null) { File.Delete(fileName); }
                    }
                    catch { }
                }
            }
        }
        #endregion
        #region Public Methods
        protected virtual void OnImageCaptured(ImageCapturedEventArgs e)
        {
            if (ImageCaptured != null)
            {
                ImageCaptured(this, e);
            }
        }
        /// <summary>
        /// Only the preview is cleared. The held bitmaps and temp PNG remain until the next new
        /// image or disposal.
        /// </summary>
        public void ClearCapturedImage()
        {
            Image = null;
        }
        #endregion
        #endregion

        private delegate void InvokeDelegate();

        void CaptureImage()
        {
            // Scanner or camera path. With no device id, the default device is loaded once, and
            // the method stops with a message if there is still none.
            if (ImageCaptureSettings.ImageCaptureType == ImageCaptureType.ScannerOrCamera)
            {
                if (string.IsNullOrEmpty(ImageCaptureSettings.DeviceUniqueId))
                {
                    ImageCaptureSettings.LoadDefault();

                    if (string.IsNullOrEmpty(ImageCaptureSettings.DeviceUniqueId))
                    {
                        MessageBox.Show(Resources.IdsImageCaptureDeviceNotSelected,
                            Resources.IdsImageCapture, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }

                ScanResult result = ScanningSession.Acquire(this, ImageCaptureSettings.DeviceUniqueId);
                if (result.DialogResult == DialogResult.OK)
                {
                    // Only the first scanned file is used. The scan files can be deleted at once,
                    // because OnNewImage has already copied the content into its own temp PNG.
                    if (result.Files.Count >= 1)
                    {
                        string previewFile = result.Files[0];
                        OnNewImage(previewFile);
                        OnImageCaptured();
                    }
                    result.DeleteFiles();
                }
                else
                {
                    // A failed or cancelled acquisition shows a message only for an invalid
                    // device. Other results end silently.
                    if (result.Exception is InvalidDeviceException)
                    {
                        MessageBox.Show(Resources.IdsInvalidImageCaptureDevice,
                            Resources.IdsImageCapture, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            else
            {
                FileDialog fileDialog = new FileDialog();
                fileDialog.DefaultExt = "jpg";
                fileDialog.ShowVault = true;
                fileDialog.FileName = string.Empty;
                fileDialog.CheckFileExists = true;
                fileDialog.UseOpenImageFilter();
                // The initial folder is the folder of the last chosen file, then DefaultFilePath
                // when the settings give no path, and otherwise the settings path resolved to a
                // full path.
                if (!string.IsNullOrEmpty(CurrentFilePath))
                {
                    fileDialog.InitialDirectory = CurrentFilePath;
                }
                else if (string.IsNullOrEmpty(ImageCaptureSettings.FilePath))
                {
                    fileDialog.InitialDirectory = DefaultFilePath;
                }
                else
                {
                    fileDialog.InitialDirectory =
                        new LocationResolution().GetFullPath(ImageCaptureSettings.FilePath);
                }

                if (fileDialog.Open() == DialogResult.OK)
                {
                    try
                    {
                        OnNewImage(fileDialog.FileName);
                        OnImageCaptured();
                        // The folder is remembered only after the image has loaded and been
                        // reported, so the next dialog opens there.
                        CurrentFilePath = RepositoryClientSupport.GetDirectoryName(fileDialog.FileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The adjust controls are shown only while a captured image exists, so adjustments
            // never open on a missing original.
            if (_capturedImage != null)
            {
                adjustToolStripSeparator.Available = true;
                adjustToolStripButton.Available = true;
            }
            else
            {
                adjustToolStripSeparator.Available = false;
                adjustToolStripButton.Available = false;
            }
        }

        void DisposeImages()
        {
            if (_capturedImage != null)
            {
                _capturedImage.Dispose();
                // When the captured image and the original are the same object, it has just been
                // disposed. The original reference is dropped so it is not disposed a second time.
                if (ReferenceEquals(_capturedImage, _originalImage))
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
            if (_originalImageFileName != null)
            {
                try
                {
                    // The file is deleted after the bitmap is disposed, because the bitmap held a
                    // lock on it until then.
                    File.Delete(_originalImageFileName);
                }
                catch { }
                _originalImageFileName = null;
            }
        }

        void OnNewImage(string fileName)
        {
            // The previous images and their temp PNG are released before loading, and the
            // adjustment data is reset so crop and margins from the last picture are not reused.
            // The preview lets go of its image first, so it never paints a disposed one.
            pictureBoxPreview.Image = null;
            DisposeImages();
            _imageAdjustmentData.Reset(_imageCaptureSettings.FaceDetectionOptions);

            try
            {
                // A fresh GUID name keeps each load in its own temp file, separate from the file
                // the user chose.
                string tempFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                using (RepositoryClientSupport repository = new RepositoryClientSupport())
                {
                    string filePath = repository.GetFileSystemPath(fileName);
                    // If conversion fails, no bitmap is loaded and _capturedImage stays null, so
                    // the preview ends up empty.
                    if (ImageUtility.ConvertImageFileToPNG(filePath, tempFileName, 0, 0))
                    {
                        Bitmap bitmap = new Bitmap(tempFileName);
                        _originalImage = bitmap;
                        _originalImageFileName = tempFileName; // delete when cleanup

                        if (ImageCaptureSettings.EnableFaceDetection)
                        {
                            Rectangle cropRectangle;
                            // Face detection creates a separate cropped image and stores the crop
                            // it chose in the adjustment data, where the adjust dialog starts from
                            // it.
                            ControlUtility.DetectFace(bitmap,
                                _imageAdjustmentData.FaceDetectionLeftMargin, _imageAdjustmentData.FaceDetectionRightMargin,
                                _imageAdjustmentData.FaceDetectionTopMargin, _imageAdjustmentData.FaceDetectionBottomMargin,
                                out cropRectangle, out _capturedImage);
                            _imageAdjustmentData.CropRectangle = cropRectangle;
                        }
                        else
                        {
                            _capturedImage = _originalImage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error("OnNewImage: ", ex);
            }
            // Runs even after an error, so the preview always shows the current state, which may
            // be null.
            pictureBoxPreview.Image = _capturedImage;
        }

        void SetCaptureText()
        {
            // File browser mode labels the button "select". Every other capture type labels it
            // "capture".
            if (_imageCaptureSettings.ImageCaptureType == ImageCaptureType.FileBrowser)
            {
                captureToolStripButton.Text = Resources.IdsSelect_;
                captureToolStripButton.ToolTipText = Resources.IdsSelect_;
            }
            else
            {
                captureToolStripButton.Text = Resources.IdsCapture_;
                captureToolStripButton.ToolTipText = Resources.IdsCapture_;
            }
        }

        private void captureToolStripButton_Click(object sender, EventArgs e)
        {
            // crashes Capture One and Nikon 3100 if I don't use BeginInvoke
            BeginInvoke(new InvokeDelegate(CaptureImage));
        }

        private void adjustToolStripButton_Click(object sender, EventArgs e)
        {
            AdjustImageForm dialog = new AdjustImageForm();
            dialog.Image = _originalImage;
            // The dialog gets a clone, so cancelling leaves the stored adjustment data untouched.
            dialog.SetAdjustmentData((ImageAdjustmentData)_imageAdjustmentData.Clone());
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // replace capture image
                if ((_capturedImage != null) && !ReferenceEquals(_capturedImage, _originalImage))
                {
                    _capturedImage.Dispose();
                }
                _capturedImage = dialog.GetAdjustedImage();
                if (dialog.OriginalImageModified)
                {
                    // The dialog may have modified the original itself, and that version becomes
                    // the base for later adjustments.
                    _originalImage = dialog.Image;
                }
                pictureBoxPreview.Image = _capturedImage;

                OnImageCaptured();
                // The dialog's final settings are kept, so the next adjustment starts from where
                // this one left off.
                _imageAdjustmentData = dialog.GetAdjustmentData();
            }
            dialog.Dispose();
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer layout: a table holds the preview above a toolstrip. Sizes and texts come from
        /// the resource file, and both button click handlers are wired up here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageCapture));
            tableLayoutPanelMain = new TableLayoutPanel();
            pictureBoxPreview = new PictureBox();
            toolStrip = new ToolStrip();
            captureToolStripButton = new ToolStripButton();
            adjustToolStripSeparator = new ToolStripSeparator();
            adjustToolStripButton = new ToolStripButton();
            tableLayoutPanelMain.SuspendLayout();
            ((ISupportInitialize)pictureBoxPreview).BeginInit();
            toolStrip.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanelMain
            // 
            resources.ApplyResources(tableLayoutPanelMain, "tableLayoutPanelMain");
            tableLayoutPanelMain.Controls.Add(pictureBoxPreview, 0, 0);
            tableLayoutPanelMain.Controls.Add(toolStrip, 0, 1);
            tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            // 
            // pictureBoxPreview
            // 
            pictureBoxPreview.BackColor = SystemColors.ControlDark;
            pictureBoxPreview.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(pictureBoxPreview, "pictureBoxPreview");
            pictureBoxPreview.Name = "pictureBoxPreview";
            pictureBoxPreview.TabStop = false;
            // 
            // toolStrip
            // 
            toolStrip.CanOverflow = false;
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.Items.AddRange(new ToolStripItem[] {
                captureToolStripButton,
                adjustToolStripSeparator,
                adjustToolStripButton});
            toolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(toolStrip, "toolStrip");
            toolStrip.Name = "toolStrip";
            // 
            // captureToolStripButton
            // 
            captureToolStripButton.Image = Resources.CaptureImage;
            resources.ApplyResources(captureToolStripButton, "captureToolStripButton");
            captureToolStripButton.Name = "captureToolStripButton";
            captureToolStripButton.Padding = new Padding(2, 2, 2, 3);
            captureToolStripButton.Click += new EventHandler(captureToolStripButton_Click);
            // 
            // adjustToolStripSeparator
            // 
            adjustToolStripSeparator.Name = "adjustToolStripSeparator";
            resources.ApplyResources(adjustToolStripSeparator, "adjustToolStripSeparator");
            // 
            // adjustToolStripButton
            // 
            adjustToolStripButton.Image = Resources.AdjustImage;
            resources.ApplyResources(adjustToolStripButton, "adjustToolStripButton");
            adjustToolStripButton.Name = "adjustToolStripButton";
            adjustToolStripButton.Padding = new Padding(2, 2, 2, 3);
            adjustToolStripButton.Click += new EventHandler(adjustToolStripButton_Click);
            // 
            // ImageCapture
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(tableLayoutPanelMain);
            Name = "ImageCapture";
            resources.ApplyResources(this, "$this");
            tableLayoutPanelMain.ResumeLayout(false);
            tableLayoutPanelMain.PerformLayout();
            ((ISupportInitialize)pictureBoxPreview).EndInit();
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            ResumeLayout(false);
        }
        #endregion
    }
}
