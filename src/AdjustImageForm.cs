/*
 * A modal dialog that lets the user adjust brightness, contrast and saturation of an image, pick a
 * crop area and get back the rendered result. The image comes from the Image property, a file
 * chosen from the context menu, or an external editor, and is kept both as a GDI+ bitmap and as a
 * LEAD raster image. Slider handlers only record settings in the shared ImageAdjustmentData and
 * set _imageChanged; a timer started in Load then rebuilds the preview from an untouched copy of
 * the original. GetAdjustedImage uses the same color pipeline plus the crop rectangle for the
 * final image. SetAdjustmentData should be called before the form loads, because Load is where the
 * stored settings are copied into the sliders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Color;
using Seagull.Framework.Utility;
using Seagull.Framework.Controls;
using Leadtools.Drawing;

namespace Seagull.Controls
{
	/// <summary>
	/// This dialog gives the user the ability to modify the color characterists of a image as needed.
	/// For instance, brightness, contrast, saturation, etc.
	/// </summary>
	public class AdjustImageForm : FrameworkForm
	{
		/// <summary>
		/// Passed to WindowUtility.LoadPosition in the constructor and SavePosition on closing, so
		/// both use the same saved window position.
		/// </summary>
		private const string RegistryName = "Adjust Image Dialog";

		#region Private Members
		private System.ComponentModel.IContainer components;
		private ImageBox imageBox;
		private TrackBar trackBarContrast;
		private Label labelContrast;
		private Label textContrast;
		private Label textBrightness;
		private Label labelBrightness;
		private TrackBar trackBarBrightness;
		private Label textSaturation;
		private Label labelSaturation;
		private TrackBar trackBarSaturation;
		private Button buttonDetectFace;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem loadImageToolStripMenuItem;

		/// <summary>
		/// Unadjusted LEAD image; every preview and final render starts from a fresh copy of it, so
		/// adjustments never stack on top of each other.
		/// </summary>
		private RasterImage _originalImage;

		/// <summary>
		/// GDI+ copy of the same unadjusted image, returned by Image and used for face detection
		/// and external editing.
		/// </summary>
		private Bitmap _originalBitmap;

		private Timer _timer;
		/// <summary>
		/// Set by the sliders, SetAdjustmentData and LoadBitmap; the timer tick clears it after
		/// redrawing.
		/// </summary>
		private bool _imageChanged;
		private ImageAdjustmentData _imageAdjustmentData;
		private TableLayoutPanel mainTableLayoutPanel;
		private System.Windows.Forms.FlowLayoutPanel bottomFlowLayoutPanel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private ToolStripMenuItem fitInWindowToolStripMenuItem;
		private FlowLayoutPanel flowLayoutPanelButtons;
		private Button buttonEditImage;
		#endregion

		#region CleanUp

		protected override void Dispose(bool disposing)
		{
			// components owns the context menu and, once Load has run, the preview timer, so both
			// are released here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdjustImageForm));
			this.trackBarContrast = new System.Windows.Forms.TrackBar();
			this.labelContrast = new System.Windows.Forms.Label();
			this.textContrast = new System.Windows.Forms.Label();
			this.textBrightness = new System.Windows.Forms.Label();
			this.labelBrightness = new System.Windows.Forms.Label();
			this.trackBarBrightness = new System.Windows.Forms.TrackBar();
			this.textSaturation = new System.Windows.Forms.Label();
			this.labelSaturation = new System.Windows.Forms.Label();
			this.trackBarSaturation = new System.Windows.Forms.TrackBar();
			this.buttonDetectFace = new System.Windows.Forms.Button();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.loadImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fitInWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.bottomFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.imageBox = new Seagull.Controls.ImageBox();
			this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonEditImage = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSaturation)).BeginInit();
			this.contextMenuStrip1.SuspendLayout();
			this.mainTableLayoutPanel.SuspendLayout();
			this.bottomFlowLayoutPanel.SuspendLayout();
			this.flowLayoutPanelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// trackBarContrast
			// 
			resources.ApplyResources(this.trackBarContrast, "trackBarContrast");
			this.trackBarContrast.Maximum = 100;
			this.trackBarContrast.Minimum = -100;
			this.trackBarContrast.Name = "trackBarContrast";
			this.trackBarContrast.TickFrequency = 25;
			this.trackBarContrast.ValueChanged += new System.EventHandler(this.trackBarContrast_Scroll);
			// 
			// labelContrast
			// 
			resources.ApplyResources(this.labelContrast, "labelContrast");
			this.labelContrast.Name = "labelContrast";
			// 
			// textContrast
			// 
			resources.ApplyResources(this.textContrast, "textContrast");
			this.textContrast.Name = "textContrast";
			// 
			// textBrightness
			// 
			resources.ApplyResources(this.textBrightness, "textBrightness");
			this.textBrightness.Name = "textBrightness";
			// 
			// labelBrightness
			// 
			resources.ApplyResources(this.labelBrightness, "labelBrightness");
			this.labelBrightness.Name = "labelBrightness";
			// 
			// trackBarBrightness
			// 
			resources.ApplyResources(this.trackBarBrightness, "trackBarBrightness");
			this.trackBarBrightness.Maximum = 100;
			this.trackBarBrightness.Minimum = -100;
			this.trackBarBrightness.Name = "trackBarBrightness";
			this.trackBarBrightness.TickFrequency = 25;
			this.trackBarBrightness.ValueChanged += new System.EventHandler(this.trackBarBrightness_Scroll);
			// 
			// textSaturation
			// 
			resources.ApplyResources(this.textSaturation, "textSaturation");
			this.textSaturation.Name = "textSaturation";
			// 
			// labelSaturation
			// 
			resources.ApplyResources(this.labelSaturation, "labelSaturation");
			this.labelSaturation.Name = "labelSaturation";
			// 
			// trackBarSaturation
			// 
			resources.ApplyResources(this.trackBarSaturation, "trackBarSaturation");
			this.trackBarSaturation.Maximum = 100;
			this.trackBarSaturation.Minimum = -100;
			this.trackBarSaturation.Name = "trackBarSaturation";
			this.trackBarSaturation.TickFrequency = 25;
			this.trackBarSaturation.ValueChanged += new System.EventHandler(this.trackBarSaturation_Scroll);
			// 
			// buttonDetectFace
			// 
			resources.ApplyResources(this.buttonDetectFace, "buttonDetectFace");
			this.buttonDetectFace.Name = "buttonDetectFace";
			this.buttonDetectFace.UseVisualStyleBackColor = true;
			this.buttonDetectFace.Click += new System.EventHandler(this.buttonDetectFace_Click);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadImageToolStripMenuItem,
            this.fitInWindowToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			// 
			// loadImageToolStripMenuItem
			// 
			this.loadImageToolStripMenuItem.Name = "loadImageToolStripMenuItem";
			resources.ApplyResources(this.loadImageToolStripMenuItem, "loadImageToolStripMenuItem");
			this.loadImageToolStripMenuItem.Click += new System.EventHandler(this.loadImageToolStripMenuItem_Click);
			// 
			// fitInWindowToolStripMenuItem
			// 
			this.fitInWindowToolStripMenuItem.Name = "fitInWindowToolStripMenuItem";
			resources.ApplyResources(this.fitInWindowToolStripMenuItem, "fitInWindowToolStripMenuItem");
			this.fitInWindowToolStripMenuItem.Click += new System.EventHandler(this.fitInWindowToolStripMenuItem_Click);
			// 
			// mainTableLayoutPanel
			// 
			resources.ApplyResources(this.mainTableLayoutPanel, "mainTableLayoutPanel");
			this.mainTableLayoutPanel.Controls.Add(this.bottomFlowLayoutPanel, 0, 8);
			this.mainTableLayoutPanel.Controls.Add(this.labelBrightness, 1, 0);
			this.mainTableLayoutPanel.Controls.Add(this.trackBarBrightness, 1, 1);
			this.mainTableLayoutPanel.Controls.Add(this.textBrightness, 2, 1);
			this.mainTableLayoutPanel.Controls.Add(this.textSaturation, 2, 5);
			this.mainTableLayoutPanel.Controls.Add(this.labelContrast, 1, 2);
			this.mainTableLayoutPanel.Controls.Add(this.trackBarSaturation, 1, 5);
			this.mainTableLayoutPanel.Controls.Add(this.labelSaturation, 1, 4);
			this.mainTableLayoutPanel.Controls.Add(this.trackBarContrast, 1, 3);
			this.mainTableLayoutPanel.Controls.Add(this.textContrast, 2, 3);
			this.mainTableLayoutPanel.Controls.Add(this.imageBox, 0, 0);
			this.mainTableLayoutPanel.Controls.Add(this.flowLayoutPanelButtons, 1, 6);
			this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
			// 
			// bottomFlowLayoutPanel
			// 
			resources.ApplyResources(this.bottomFlowLayoutPanel, "bottomFlowLayoutPanel");
			this.mainTableLayoutPanel.SetColumnSpan(this.bottomFlowLayoutPanel, 4);
			this.bottomFlowLayoutPanel.Controls.Add(this.helpButton);
			this.bottomFlowLayoutPanel.Controls.Add(this.cancelButton);
			this.bottomFlowLayoutPanel.Controls.Add(this.okButton);
			this.bottomFlowLayoutPanel.Name = "bottomFlowLayoutPanel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// imageBox
			// 
			this.imageBox.AllowUpdate = false;
			resources.ApplyResources(this.imageBox, "imageBox");
			this.imageBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.imageBox.ContextMenuStrip = this.contextMenuStrip1;
			this.imageBox.CropRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
			this.imageBox.FitToWindow = false;
			this.imageBox.Image = null;
			this.imageBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			this.imageBox.Name = "imageBox";
			this.mainTableLayoutPanel.SetRowSpan(this.imageBox, 8);
			this.imageBox.ShowCropRectangle = true;
			this.imageBox.ZoomFactor = new decimal(new int[] {
            10,
            0,
            0,
            65536});
			// 
			// flowLayoutPanelButtons
			// 
			this.mainTableLayoutPanel.SetColumnSpan(this.flowLayoutPanelButtons, 2);
			this.flowLayoutPanelButtons.Controls.Add(this.buttonDetectFace);
			this.flowLayoutPanelButtons.Controls.Add(this.buttonEditImage);
			resources.ApplyResources(this.flowLayoutPanelButtons, "flowLayoutPanelButtons");
			this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
			// 
			// buttonEditImage
			// 
			resources.ApplyResources(this.buttonEditImage, "buttonEditImage");
			this.buttonEditImage.Name = "buttonEditImage";
			this.buttonEditImage.UseVisualStyleBackColor = true;
			this.buttonEditImage.Click += new System.EventHandler(this.buttonEditImage_Click);
			// 
			// AdjustImageForm
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.mainTableLayoutPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdjustImageForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.AdjustImageForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdjustImageForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.trackBarContrast)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarBrightness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarSaturation)).EndInit();
			this.contextMenuStrip1.ResumeLayout(false);
			this.mainTableLayoutPanel.ResumeLayout(false);
			this.mainTableLayoutPanel.PerformLayout();
			this.bottomFlowLayoutPanel.ResumeLayout(false);
			this.bottomFlowLayoutPanel.PerformLayout();
			this.flowLayoutPanelButtons.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Creates a new instance of adjust image form.
		/// </summary>
		public AdjustImageForm()
		{
			// Called before any LEAD image object is created by this form.
			UnlockSupport.UnlockLeadToolsImageSupport();

			_imageAdjustmentData = new ImageAdjustmentData();

			InitializeComponent();

			WindowUtility.LoadPosition(this, RegistryName);

			// Subscribed here, after InitializeComponent has created imageBox.
			this.imageBox.ZoomChangedByUser += new System.EventHandler(this.imageBox_ZoomChangedByUser);
		}

		#region Event Handlers

		/// <summary>
		/// - Restore values from when the form was opened before.
		/// - Create a timer to update the preview automatically.
		/// </summary>
		private void AdjustImageForm_Load(object sender, EventArgs e)
		{
			imageBox.AllowUpdate = false;

			// Stored values are ten times the slider scale, and integer division truncates: a
			// stored 255 gives slider 25, and the ValueChanged that follows writes back 250. A
			// stored 5 leaves the slider at 0, no event fires, and 5 is kept.
			this.trackBarBrightness.Value = _imageAdjustmentData.Brightness / 10;
			this.trackBarContrast.Value = _imageAdjustmentData.Contrast / 10;
			this.trackBarSaturation.Value = _imageAdjustmentData.Saturation / 10;

			this.textBrightness.Text = this.trackBarBrightness.Value.ToString();
			this.textContrast.Text = this.trackBarContrast.Value.ToString();
			this.textSaturation.Text = this.trackBarSaturation.Value.ToString();

			this.fitInWindowToolStripMenuItem.Checked = _imageAdjustmentData.FitToWindow;

			imageBox.AllowUpdate = true;

			// Slider changes only set a flag; the 50 ms timer folds bursts of changes into at most
			// one refresh per tick. It belongs to components, so disposing the form stops it.
			_timer = new Timer(components);
			_timer.Interval = 50;
			_timer.Tick += new EventHandler(_timer_Tick);
			_timer.Start();
		}

		private void AdjustImageForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stored under the same name the constructor reads from.
			WindowUtility.SavePosition(this, RegistryName);
		}

		/// <summary>
		/// Occurs when the color settings (brightness, contrast, etc.) are changed;
		/// </summary>
		private void _timer_Tick(object sender, EventArgs e)
		{
			if (_imageChanged)
			{
				RefreshImage();
				_imageChanged = false;
			}
		}
		#endregion //Event Handlers

		#region Properties
		/// <summary>
		/// Gets or sets the original image.
		/// </summary>
		public Image Image
		{
			get
			{
				// Returns the form's own copy, which LoadBitmap disposes when another image
				// replaces it.
				return _originalBitmap;
			}
			set
			{
				// LoadBitmap keeps its own copy, so this temporary one is disposed at once. No
				// refresh is done here; the preview appears on the next timer tick.
				using (Bitmap bitmap = new Bitmap(value))
				{
					LoadBitmap(bitmap);
				}
				// We assume the source image is not modified every time this is called.
				OriginalImageModified = false;
			}
		}

		/// <summary>
		/// Becomes true after loading from a file or after an external edit changes the file;
		/// setting Image resets it to false.
		/// </summary>
		public bool OriginalImageModified
		{
			get;
			private set;
		}

		/// <summary>
		/// True only while imageBox_ZoomChangedByUser runs; the fit-to-window menu handler checks
		/// it before writing to the image box.
		/// </summary>
		private bool Updating
		{
			get;
			set;
		}

		#endregion //Properties

		#region Private Methods

		/// <summary>
		/// Crop and zoom are read from the image box at call time; the returned object is the same
		/// instance the form goes on using, not a copy.
		/// </summary>
		public ImageAdjustmentData GetAdjustmentData()
		{
			_imageAdjustmentData.CropRectangle = this.imageBox.CropRectangle;
			_imageAdjustmentData.ZoomFactor = this.imageBox.ZoomFactor;	
			return _imageAdjustmentData;
		}

		/// <summary>
		/// Only the image box is updated here; the sliders take these values in Load, and the
		/// preview is redrawn on the next timer tick.
		/// </summary>
		public void SetAdjustmentData(ImageAdjustmentData imageAdjustmentData)
		{
			_imageAdjustmentData = imageAdjustmentData;
			imageBox.AllowUpdate = false;
			imageBox.CropRectangle = _imageAdjustmentData.CropRectangle;
			imageBox.ZoomFactor = _imageAdjustmentData.ZoomFactor;
			imageBox.FitToWindow = _imageAdjustmentData.FitToWindow;
			imageBox.AllowUpdate = true;
			this._imageChanged = true;
		}

		/// <summary>
		/// Performs the final rendering of the image characteristics
		/// </summary>
		/// <returns></returns>
		public Image GetAdjustedImage()
		{
			// Renders at the current settings from the original; returns null when no image has
			// been loaded.
			RasterImage image = ApplyColorCommands();
			if (image != null)
			{
				// Crop to the crop rectangle if one is set
				if (!imageBox.CropRectangle.IsEmpty)
				{
					CropCommand cropCommand = new CropCommand(new LeadRect(imageBox.CropRectangle.Left, imageBox.CropRectangle.Top, imageBox.CropRectangle.Width, imageBox.CropRectangle.Height));
					cropCommand.Run(image);
				}

				// Convert image to .Net bitmap and return it
				Image adjustedImage = RasterImageConverter.ConvertToImage(image, ConvertToImageOptions.None);
				// The caller owns the returned Image; the intermediate LEAD image is released
				// here.
				image.Dispose();
				return adjustedImage;
			}

			return null;
		}

		private void LoadBitmapFromPath(string imagePath)
		{
			try
			{
				// The using closes the file once LoadBitmap has copied it, which lets
				// buttonEditImage_Click delete it afterwards. Any failure is swallowed and the
				// current image stays.
				using (Bitmap bitmap = new Bitmap(imagePath))
				{
					LoadBitmap(bitmap);
				}
			}
			catch
			{
			}
		}

		private void LoadBitmap(Bitmap bitmap)
		{
			try
			{
				// Kept as a separate copy so the caller may dispose the bitmap it passed in. Any
				// failure is swallowed and leaves _imageChanged unset, so no refresh is queued. The
				// images replaced are released once both new ones exist.
				Bitmap replacedBitmap = this._originalBitmap;
				RasterImage replacedImage = this._originalImage;
				this._originalBitmap = new Bitmap(bitmap);
				this._originalImage = RasterImageConverter.ConvertFromImage(bitmap, ConvertFromImageOptions.None);
                this._imageChanged = true;
				if (replacedBitmap != null)
				{
					replacedBitmap.Dispose();
					replacedImage.Dispose();
				}
            }
            catch
            {
            }
        }

		private void RefreshImage()
		{
			// With no image loaded nothing is returned and the current preview stays.
			RasterImage image = ApplyColorCommands();
			if (image != null)
			{
				// The previous preview is disposed only after the image box holds the new one, so
				// the box never paints a disposed image.
				Image oldImage = imageBox.Image;
				imageBox.Image = RasterImageConverter.ConvertToImage(image, ConvertToImageOptions.None);
				image.Dispose();
				if (oldImage != null)
				{
					oldImage.Dispose();
				}
			}
		}

		private RasterImage ApplyColorCommands()
		{
			RasterImage image = null;

			if (_originalImage != null)
			{
				// All commands run on this copy, leaving _originalImage unchanged.
				image = new RasterImage(this._originalImage);

				// Each zero setting skips its command, so with all three at zero the result is a
				// plain copy.
				if (this._imageAdjustmentData.Contrast != 0)
				{
					ChangeContrastCommand changeContrastCommand = new ChangeContrastCommand();
					changeContrastCommand.Contrast = this._imageAdjustmentData.Contrast;
					changeContrastCommand.Run(image);
				}

				// Brightness travels as Intensity when saturation is non-zero, so only one of the
				// two commands runs. Example: Brightness 200, Saturation 0 runs
				// ChangeIntensityCommand with 200; Brightness 200, Saturation 300 runs one
				// hue/saturation/intensity command with both values.
				if (this._imageAdjustmentData.Saturation != 0)
				{
					ChangeHueSaturationIntensityCommand changeHueSaturationIntensityCommand = new ChangeHueSaturationIntensityCommand();
					changeHueSaturationIntensityCommand.Intensity = this._imageAdjustmentData.Brightness;
					changeHueSaturationIntensityCommand.Saturation = this._imageAdjustmentData.Saturation;
					changeHueSaturationIntensityCommand.Run(image);
				}
				else if (this._imageAdjustmentData.Brightness != 0)
				{
					ChangeIntensityCommand changeIntensityCommand = new ChangeIntensityCommand();
					changeIntensityCommand.Brightness = this._imageAdjustmentData.Brightness;
					changeIntensityCommand.Run(image);
				}
			}

			return image;
		}

		private void trackBarBrightness_Scroll(object sender, EventArgs e)
		{
			// Slider range -100..100 maps to stored -1000..1000, e.g. -35 becomes -350; the label
			// shows the slider value, and the redraw waits for the timer.
			_imageAdjustmentData.Brightness = this.trackBarBrightness.Value * 10;
			this.textBrightness.Text = this.trackBarBrightness.Value.ToString();
			_imageChanged = true;
		}

		private void trackBarContrast_Scroll(object sender, EventArgs e)
		{
			_imageAdjustmentData.Contrast = this.trackBarContrast.Value * 10;
			this.textContrast.Text = this.trackBarContrast.Value.ToString();
			_imageChanged = true;
		}

		private void trackBarSaturation_Scroll(object sender, EventArgs e)
		{
			_imageAdjustmentData.Saturation = this.trackBarSaturation.Value * 10;
			this.textSaturation.Text = this.trackBarSaturation.Value.ToString();
			_imageChanged = true;
		}

		private void buttonDetectFace_Click(object sender, EventArgs e)
		{
			Rectangle rect;
			// Margins come from the adjustment data; when no face is found the crop rectangle is
			// left as it was.
			if (ControlUtility.DetectFace(_originalBitmap, _imageAdjustmentData.FaceDetectionLeftMargin, _imageAdjustmentData.FaceDetectionRightMargin, 
				_imageAdjustmentData.FaceDetectionTopMargin, _imageAdjustmentData.FaceDetectionBottomMargin, out rect))
			{
				imageBox.CropRectangle = rect;
				imageBox.Focus();
			}
		}

		private void buttonEditImage_Click(object sender, EventArgs e)
		{
		   try
		   {
			   // The original bitmap goes to a temporary file, the external editor is waited on,
			   // and the image is reloaded only if the file was modified.
			   using (TempDirectory tempDirectory = new TempDirectory())
			   {
					string fileName = Path.Combine(tempDirectory.FullPath, "BarTender_ImageCapture.png");
					try
					{
						_originalBitmap.Save(fileName);

						EditDocumentResult result = ShellUtility.EditDocumentWithWaitDialog(this, fileName);

						if (result == EditDocumentResult.FileModified)
						{
							LoadBitmapFromPath(fileName); 
							OriginalImageModified = true;
						}
					}
					finally
					{
						// Runs whether or not editing succeeded; the outer catch swallows any
						// failure, leaving the current image.
						if (File.Exists(fileName))
						{
							File.Delete(fileName);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowTopic(this, "Managed\\AdjustImage.html");
		}

		#endregion //Private Methods

		private void loadImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// LoadBitmap keeps its own copy, so the file is released here.
					using (Bitmap bitmap = new Bitmap(openFileDialog.FileName))
					{
						LoadBitmap(bitmap);
					}
					// Unlike the other load paths, the preview is redrawn at once rather than on
					// the next timer tick.
					OriginalImageModified = true;
					RefreshImage();
					imageBox.Focus();
				}
				catch
				{
				}
			}
			openFileDialog.Dispose();
		}

		private void fitInWindowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The check mark is toggled by this handler itself, and the new state is stored before
			// it is applied to the image box.
			fitInWindowToolStripMenuItem.Checked = !fitInWindowToolStripMenuItem.Checked;
			_imageAdjustmentData.FitToWindow = this.fitInWindowToolStripMenuItem.Checked;

			if (!Updating)
			{
				this.imageBox.FitToWindow = _imageAdjustmentData.FitToWindow;
			}
		}

		private void imageBox_ZoomChangedByUser(object sender, EventArgs e)
		{
			// Guards fitInWindowToolStripMenuItem_Click from writing FitToWindow back to the image
			// box during this change.
			this.Updating = true;
			// A manual zoom replaces fit-to-window, so the check mark and the stored setting are
			// cleared without writing FitToWindow back to the image box.
			this.fitInWindowToolStripMenuItem.Checked = false;
			_imageAdjustmentData.FitToWindow = false;
			this.Updating = false;
		}
	}
}
