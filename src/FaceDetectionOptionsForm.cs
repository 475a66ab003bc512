/*
 * Lets the user set four face-crop margins, by typing into four spin boxes or by picking one of
 * three presets, and shows a live preview of a bundled sample face cropped with those margins. On
 * load the face is detected once in the sample bitmap and the sample is kept as a raster image. A
 * 100 ms timer then rebuilds the preview, but only when the _marginChanged flag shows that a
 * margin's text changed since the last redraw. That flag is set by the text-change handler and
 * cleared by the timer, both under a lock on _timer. An empty box reads as NoValue, and then the
 * preview shows the sample uncropped.
 */
#region /* Using directives */
using System;
using System.Drawing;
using System.Threading;

using System.Windows.Forms;
using System.ComponentModel;

using Leadtools.Drawing;
using Leadtools.ImageProcessing;
using Seagull.Controls.Properties;
using Seagull.Framework.Utility;
using Seagull.Framework.Controls;
#endregion

//*************************************************************************************************/

namespace Seagull.Controls
{
   //**************************************************************************************************/

   public class FaceDetectionOptionsForm : Seagull.Framework.Controls.FrameworkForm
   {
      
      #region Constructors

      //===============================================================================================/

      public FaceDetectionOptionsForm()
      {
         InitializeComponent();
         // Restores the window position saved under RegistryName; FormClosing writes it back under
         // the same key.
         WindowUtility.LoadPosition(this, RegistryName);
         // All four boxes share one handler, and TextChanged fires on each typed edit, including
         // clearing a box to empty.
         leftMarginUpDown.TextChanged += marginUpDown_TextChanged;
         rightMarginUpDown.TextChanged += marginUpDown_TextChanged;
         topMarginUpDown.TextChanged += marginUpDown_TextChanged;
         bottomMarginUpDown.TextChanged += marginUpDown_TextChanged;
      }

      //===============================================================================================/
      #endregion /* Constructors */

      #region Constants

      //===============================================================================================/

      public const Int32 NoValue = -1;

      private const String RegistryName = "Face Detection Options Dialog";

      //===============================================================================================/
      #endregion /* Constants */

      #region Protected Methods

      //===============================================================================================/

      protected override void Dispose(Boolean disposing)
      {
         // The preview bitmap and the sample image are released only on the disposing path,
         // together with the designer components.
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         if (disposing)
         {
            // The timer would otherwise go on ticking and hold the form; the sample and the last
            // preview are released with it.
            _timer.Dispose();
            // _sampleFace is still null if the form is disposed before Load has run.
            if (_sampleFace != null)
            {
               _sampleFace.Dispose();
            }
            // The picture box's image is the last preview that _timer_Tick built, and this form
            // owns it.
            if (pictureBox.Image != null)
            {
               pictureBox.Image.Dispose();
            }
         }

         base.Dispose(disposing);
      }
      //===============================================================================================/

      #endregion /* Protected Methods */

      #region InitializeComponent

      //===============================================================================================/

      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FaceDetectionOptionsForm));
         this.mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.bottomFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
         this.helpButton = new System.Windows.Forms.Button();
         this.cancelButton = new System.Windows.Forms.Button();
         this.okButton = new System.Windows.Forms.Button();
         this.presetsGroupBox = new System.Windows.Forms.GroupBox();
         this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
         this.passportButton = new System.Windows.Forms.Button();
         this.iDCardSmallButton = new System.Windows.Forms.Button();
         this.iDCardLargeButton = new System.Windows.Forms.Button();
         this.marginsGroupBox = new System.Windows.Forms.GroupBox();
         this.marginsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
         this.bottomPercentLabel = new System.Windows.Forms.Label();
         this.leftMarginLabel = new System.Windows.Forms.Label();
         this.topPercentLabel = new System.Windows.Forms.Label();
         this.rigthMarginLabel = new System.Windows.Forms.Label();
         this.rightPercentLabel = new System.Windows.Forms.Label();
         this.topMarginLabel = new System.Windows.Forms.Label();
         this.bottomMarginUpDown = new Seagull.Framework.Controls.NumericUpDownEx();
         this.leftPercentLabel = new System.Windows.Forms.Label();
         this.bottomMarginLabel = new System.Windows.Forms.Label();
         this.topMarginUpDown = new Seagull.Framework.Controls.NumericUpDownEx();
         this.leftMarginUpDown = new Seagull.Framework.Controls.NumericUpDownEx();
         this.rightMarginUpDown = new Seagull.Framework.Controls.NumericUpDownEx();
         this.previewGroupBox = new System.Windows.Forms.GroupBox();
         this.pictureBox = new System.Windows.Forms.PictureBox();
         this.mainTableLayoutPanel.SuspendLayout();
         this.bottomFlowLayoutPanel.SuspendLayout();
         this.presetsGroupBox.SuspendLayout();
         this.tableLayoutPanel1.SuspendLayout();
         this.marginsGroupBox.SuspendLayout();
         this.marginsTableLayoutPanel.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.bottomMarginUpDown)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.topMarginUpDown)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.leftMarginUpDown)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.rightMarginUpDown)).BeginInit();
         this.previewGroupBox.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
         this.SuspendLayout();
         // 
         // mainTableLayoutPanel
         // 
         resources.ApplyResources(this.mainTableLayoutPanel, "mainTableLayoutPanel");
         this.mainTableLayoutPanel.Controls.Add(this.bottomFlowLayoutPanel, 0, 4);
         this.mainTableLayoutPanel.Controls.Add(this.presetsGroupBox, 0, 1);
         this.mainTableLayoutPanel.Controls.Add(this.marginsGroupBox, 0, 0);
         this.mainTableLayoutPanel.Controls.Add(this.previewGroupBox, 1, 0);
         this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
         // 
         // bottomFlowLayoutPanel
         // 
         resources.ApplyResources(this.bottomFlowLayoutPanel, "bottomFlowLayoutPanel");
         this.mainTableLayoutPanel.SetColumnSpan(this.bottomFlowLayoutPanel, 2);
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
         // presetsGroupBox
         // 
         this.presetsGroupBox.Controls.Add(this.tableLayoutPanel1);
         resources.ApplyResources(this.presetsGroupBox, "presetsGroupBox");
         this.presetsGroupBox.Name = "presetsGroupBox";
         this.presetsGroupBox.TabStop = false;
         // 
         // tableLayoutPanel1
         // 
         resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
         this.tableLayoutPanel1.Controls.Add(this.passportButton, 0, 0);
         this.tableLayoutPanel1.Controls.Add(this.iDCardSmallButton, 0, 1);
         this.tableLayoutPanel1.Controls.Add(this.iDCardLargeButton, 0, 2);
         this.tableLayoutPanel1.Name = "tableLayoutPanel1";
         // 
         // passportButton
         // 
         resources.ApplyResources(this.passportButton, "passportButton");
         this.passportButton.Name = "passportButton";
         this.passportButton.UseVisualStyleBackColor = true;
         this.passportButton.Click += new System.EventHandler(this.passportButton_Click);
         // 
         // iDCardSmallButton
         // 
         resources.ApplyResources(this.iDCardSmallButton, "iDCardSmallButton");
         this.iDCardSmallButton.Name = "iDCardSmallButton";
         this.iDCardSmallButton.UseVisualStyleBackColor = true;
         this.iDCardSmallButton.Click += new System.EventHandler(this.iDCardSmallButton_Click);
         // 
         // iDCardLargeButton
         // 
         resources.ApplyResources(this.iDCardLargeButton, "iDCardLargeButton");
         this.iDCardLargeButton.Name = "iDCardLargeButton";
         this.iDCardLargeButton.UseVisualStyleBackColor = true;
         this.iDCardLargeButton.Click += new System.EventHandler(this.iDCardLargeButton_Click);
         // 
         // marginsGroupBox
         // 
         this.marginsGroupBox.Controls.Add(this.marginsTableLayoutPanel);
         resources.ApplyResources(this.marginsGroupBox, "marginsGroupBox");
         this.marginsGroupBox.Name = "marginsGroupBox";
         this.marginsGroupBox.TabStop = false;
         // 
         // marginsTableLayoutPanel
         // 
         resources.ApplyResources(this.marginsTableLayoutPanel, "marginsTableLayoutPanel");
         this.marginsTableLayoutPanel.Controls.Add(this.bottomPercentLabel, 2, 3);
         this.marginsTableLayoutPanel.Controls.Add(this.leftMarginLabel, 0, 0);
         this.marginsTableLayoutPanel.Controls.Add(this.topPercentLabel, 2, 2);
         this.marginsTableLayoutPanel.Controls.Add(this.rigthMarginLabel, 0, 1);
         this.marginsTableLayoutPanel.Controls.Add(this.rightPercentLabel, 2, 1);
         this.marginsTableLayoutPanel.Controls.Add(this.topMarginLabel, 0, 2);
         this.marginsTableLayoutPanel.Controls.Add(this.bottomMarginUpDown, 1, 3);
         this.marginsTableLayoutPanel.Controls.Add(this.leftPercentLabel, 2, 0);
         this.marginsTableLayoutPanel.Controls.Add(this.bottomMarginLabel, 0, 3);
         this.marginsTableLayoutPanel.Controls.Add(this.topMarginUpDown, 1, 2);
         this.marginsTableLayoutPanel.Controls.Add(this.leftMarginUpDown, 1, 0);
         this.marginsTableLayoutPanel.Controls.Add(this.rightMarginUpDown, 1, 1);
         this.marginsTableLayoutPanel.Name = "marginsTableLayoutPanel";
         // 
         // bottomPercentLabel
         // 
         resources.ApplyResources(this.bottomPercentLabel, "bottomPercentLabel");
         this.bottomPercentLabel.Name = "bottomPercentLabel";
         // 
         // leftMarginLabel
         // 
         resources.ApplyResources(this.leftMarginLabel, "leftMarginLabel");
         this.leftMarginLabel.Name = "leftMarginLabel";
         // 
         // topPercentLabel
         // 
         resources.ApplyResources(this.topPercentLabel, "topPercentLabel");
         this.topPercentLabel.Name = "topPercentLabel";
         // 
         // rigthMarginLabel
         // 
         resources.ApplyResources(this.rigthMarginLabel, "rigthMarginLabel");
         this.rigthMarginLabel.Name = "rigthMarginLabel";
         // 
         // rightPercentLabel
         // 
         resources.ApplyResources(this.rightPercentLabel, "rightPercentLabel");
         this.rightPercentLabel.Name = "rightPercentLabel";
         // 
         // topMarginLabel
         // 
         resources.ApplyResources(this.topMarginLabel, "topMarginLabel");
         this.topMarginLabel.Name = "topMarginLabel";
         // 
         // bottomMarginUpDown
         // 
         this.bottomMarginUpDown.AllowEmpty = true;
         resources.ApplyResources(this.bottomMarginUpDown, "bottomMarginUpDown");
         this.bottomMarginUpDown.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
         this.bottomMarginUpDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.bottomMarginUpDown.Name = "bottomMarginUpDown";
         // 
         // leftPercentLabel
         // 
         resources.ApplyResources(this.leftPercentLabel, "leftPercentLabel");
         this.leftPercentLabel.Name = "leftPercentLabel";
         // 
         // bottomMarginLabel
         // 
         resources.ApplyResources(this.bottomMarginLabel, "bottomMarginLabel");
         this.bottomMarginLabel.Name = "bottomMarginLabel";
         // 
         // topMarginUpDown
         // 
         this.topMarginUpDown.AllowEmpty = true;
         resources.ApplyResources(this.topMarginUpDown, "topMarginUpDown");
         this.topMarginUpDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.topMarginUpDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.topMarginUpDown.Name = "topMarginUpDown";
         // 
         // leftMarginUpDown
         // 
         this.leftMarginUpDown.AllowEmpty = true;
         resources.ApplyResources(this.leftMarginUpDown, "leftMarginUpDown");
         this.leftMarginUpDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.leftMarginUpDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.leftMarginUpDown.Name = "leftMarginUpDown";
         // 
         // rightMarginUpDown
         // 
         this.rightMarginUpDown.AllowEmpty = true;
         resources.ApplyResources(this.rightMarginUpDown, "rightMarginUpDown");
         this.rightMarginUpDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
         this.rightMarginUpDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
         this.rightMarginUpDown.Name = "rightMarginUpDown";
         // 
         // previewGroupBox
         // 
         this.previewGroupBox.Controls.Add(this.pictureBox);
         resources.ApplyResources(this.previewGroupBox, "previewGroupBox");
         this.previewGroupBox.Name = "previewGroupBox";
         this.mainTableLayoutPanel.SetRowSpan(this.previewGroupBox, 3);
         this.previewGroupBox.TabStop = false;
         // 
         // pictureBox
         // 
         resources.ApplyResources(this.pictureBox, "pictureBox");
         this.pictureBox.Name = "pictureBox";
         this.pictureBox.TabStop = false;
         // 
         // FaceDetectionOptionsForm
         // 
         this.AcceptButton = this.okButton;
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.cancelButton;
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
         this.Controls.Add(this.mainTableLayoutPanel);
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FaceDetectionOptionsForm";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.Load += new System.EventHandler(this.FaceDetectionOptionsForm_Load);
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FaceDetectionOptionsForm_FormClosing);
         this.mainTableLayoutPanel.ResumeLayout(false);
         this.mainTableLayoutPanel.PerformLayout();
         this.bottomFlowLayoutPanel.ResumeLayout(false);
         this.bottomFlowLayoutPanel.PerformLayout();
         this.presetsGroupBox.ResumeLayout(false);
         this.tableLayoutPanel1.ResumeLayout(false);
         this.marginsGroupBox.ResumeLayout(false);
         this.marginsTableLayoutPanel.ResumeLayout(false);
         this.marginsTableLayoutPanel.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.bottomMarginUpDown)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.topMarginUpDown)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.leftMarginUpDown)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.rightMarginUpDown)).EndInit();
         this.previewGroupBox.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
         this.ResumeLayout(false);
      }

      #endregion

      #region Member Variables

      /// <summary>
      /// A Windows Forms timer raises Tick on the UI thread. It also serves as the lock object for
      /// the margin properties and _marginChanged.
      /// </summary>
      System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

      /// <summary>
      /// Dirty flag for the preview; Load sets it so the first tick draws.
      /// </summary>
      bool _marginChanged;

      /// <summary>
      /// Face bounds found in the unscaled sample; if it is empty, no crop is applied.
      /// </summary>
      private System.Drawing.Rectangle _faceRectangle;
      /// <summary>
      /// Kept unmodified for the form's lifetime; each redraw builds a new image from it.
      /// </summary>
      private Leadtools.RasterImage _sampleFace;

      #endregion

      #region Public Properties

      //===============================================================================================/

      public Int32 LeftMargin
      {
         // An empty box gives NoValue; otherwise the decimal Value is cast to Int32, which drops
         // any fraction (12.7 becomes 12).
         get
         {
            if (leftMarginUpDown.IsEmpty())
            {
               return NoValue;
            }
            else
            {
               return (Int32)leftMarginUpDown.Value;
            }
         }
         set
         {
            // C# locks are reentrant on the same thread, so if setting Value raises TextChanged,
            // the nested lock in marginUpDown_TextChanged does not deadlock.
            lock (_timer)
            {
               if (value == NoValue)
               {
                  leftMarginUpDown.Empty();
               }
               else
               {
                  // A NumericUpDown throws ArgumentOutOfRangeException when Value is outside
                  // Minimum..Maximum, so values must stay within 0–100, or 0–300 for the bottom
                  // box.
                  leftMarginUpDown.Value = value;
               }
            }
         }
      }
      //_______________________________________________________________________________________________/

      public Int32 RightMargin
      {
         get
         {
            if (rightMarginUpDown.IsEmpty())
            {
               return NoValue;
            }
            else
            {
               return (Int32)rightMarginUpDown.Value;
            }
         }
         set
         {
            lock (_timer)
            {
               if (value == NoValue)
               {
                  rightMarginUpDown.Empty();
               }
               else
               {
                  rightMarginUpDown.Value = value;
               }
            }
         }
      }
      //_______________________________________________________________________________________________/

      public Int32 TopMargin
      {
         get
         {
            if (topMarginUpDown.IsEmpty())
            {
               return NoValue;
            }
            else
            {
               return (Int32)topMarginUpDown.Value;
            }
         }
         set
         {
            lock (_timer)
            {
               if (value == NoValue)
               {
                  topMarginUpDown.Empty();
               }
               else
               {
                  topMarginUpDown.Value = value;
               }
            }
         }
      }
      //_______________________________________________________________________________________________/

      public Int32 BottomMargin
      {
         get
         {
            if (bottomMarginUpDown.IsEmpty())
            {
               return NoValue;
            }
            else
            {
               return (Int32)bottomMarginUpDown.Value;
            }
         }
         set
         {
            lock (_timer)
            {
               if (value == NoValue)
               {
                  bottomMarginUpDown.Empty();
               }
               else
               {
                  bottomMarginUpDown.Value = value;
               }
            }
         }
      }
      //_______________________________________________________________________________________________/

      #endregion /* Properties */

      #region Private Methods

      //===============================================================================================/

      private void FaceDetectionOptionsForm_Load(object sender, EventArgs e)
      {
         // The using block disposes the bitmap once detection and conversion are done.
         using (Bitmap sampleFaceBitmap = Seagull.Controls.Properties.Resources.SampleFace)
         {
            // Called with zeros for its four numeric arguments. The user's margins are applied
            // later, on each tick, through AdjustFaceRectangle.
            ControlUtility.DetectFace(sampleFaceBitmap, 0, 0, 0, 0, out _faceRectangle);
            _sampleFace = RasterImageConverter.ConvertFromImage(sampleFaceBitmap, ConvertFromImageOptions.None);
         }

         // At 100 ms, several edits within one interval produce a single redraw.
         _timer.Interval = 100;
         _timer.Tick += new System.EventHandler(_timer_Tick);
         _timer.Start();
         // Forces the first tick to draw a preview even though no text has changed yet.
         _marginChanged = true;
      }
      //_______________________________________________________________________________________________/

      private void FaceDetectionOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
      {
         WindowUtility.SavePosition(this, RegistryName);
      }
      //_______________________________________________________________________________________________/

      private void SetMargins(FaceDetectionOptions faceDetectionOptions)
      {
         // Each assignment goes through the property setter, so a preset value of NoValue empties
         // that box.
         LeftMargin = faceDetectionOptions.LeftMargin;
         RightMargin = faceDetectionOptions.RightMargin;
         TopMargin = faceDetectionOptions.TopMargin;
         BottomMargin = faceDetectionOptions.BottomMargin;
      }

      //===============================================================================================/
      #endregion

      #region Event Handlers

      //===============================================================================================/

      private void _timer_Tick(object sender, EventArgs e)
      {
         // Nothing is drawn before Load has created the sample or while no margin has changed.
         if (_marginChanged && _sampleFace != null)
         {
            // The crop runs on this new image, which is disposed after display, leaving
            // _sampleFace intact for later ticks.
            Leadtools.RasterImage image = new Leadtools.RasterImage(_sampleFace);

            if (!_faceRectangle.IsEmpty)
            {
               Int32 leftMargin;
               Int32 rightMargin;
               Int32 topMargin;
               Int32 bottomMargin;
               // All four values are read and the flag is cleared under one lock, so an edit that
               // arrives after this point sets the flag again and gets its own redraw.
               lock (_timer)
               {
                  leftMargin = LeftMargin;
                  rightMargin = RightMargin;
                  topMargin = TopMargin;
                  bottomMargin = BottomMargin;
                  _marginChanged = false;
               }

               // If any box is empty, the uncropped sample is shown.
               if (leftMargin != NoValue &&
                  rightMargin != NoValue &&
                  topMargin != NoValue &&
                  bottomMargin != NoValue)
               {
                  Rectangle rectangle = ControlUtility.AdjustFaceRectangle(_faceRectangle, leftMargin, rightMargin, topMargin, bottomMargin);
                  // The System.Drawing rectangle is rebuilt as a LeadRect from its left, top,
                  // width and height.
                  CropCommand cropCommand = new CropCommand(
                     new Leadtools.LeadRect(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height));
                  cropCommand.Run(image);

               }
            }

            // The new bitmap is assigned before the old one is disposed, so the picture box never
            // holds a disposed image; the intermediate raster image is freed at once.
            Image oldImage = pictureBox.Image;
            pictureBox.Image = RasterImageConverter.ConvertToImage(image, ConvertToImageOptions.None);
            image.Dispose();
            if (oldImage != null)
            {
               oldImage.Dispose();
            }
         }
      }
      //_______________________________________________________________________________________________/

      private void marginUpDown_TextChanged(object sender, EventArgs e)
      {
         // The same lock as the timer's read, so this write cannot slip between the tick reading
         // the margins and clearing the flag.
         lock (_timer)
         {
            _marginChanged = true;
         }
      }
      //_______________________________________________________________________________________________/

      private void passportButton_Click(object sender, EventArgs e)
      {
         // Each preset button loads fixed margins from FaceDetectionOptions into all four boxes;
         // the resulting text changes then trigger a redraw.
         SetMargins(FaceDetectionOptions.GetPasportFaceDetectionOptions());
      }
      //_______________________________________________________________________________________________/

      private void iDCardSmallButton_Click(object sender, EventArgs e)
      {
         SetMargins(FaceDetectionOptions.GetSmallIdCardFaceDetectionOptions());
      }

      //_______________________________________________________________________________________________/

      private void iDCardLargeButton_Click(object sender, EventArgs e)
      {
         // The large ID card preset works the same way as the passport and small ID card buttons.
         SetMargins(FaceDetectionOptions.GetLargeIdCardFaceDetectionOptions());
      }

      private void helpButton_Click(object sender, EventArgs e)
      {
         // Opens the help topic for this dialog, relative to the application's help location.
         HelpUtility.ShowTopic(this, @"Managed\FaceDetectionOptions.html");
      }

      //===============================================================================================/
      #endregion

      #region Image Controls

      private System.Windows.Forms.TableLayoutPanel mainTableLayoutPanel;
      private System.Windows.Forms.Label leftMarginLabel;
      private System.Windows.Forms.Label rigthMarginLabel;
      private System.Windows.Forms.Label topMarginLabel;
      private System.Windows.Forms.Label bottomMarginLabel;
      private System.Windows.Forms.FlowLayoutPanel bottomFlowLayoutPanel;
      private System.Windows.Forms.Button helpButton;
      private System.Windows.Forms.Button cancelButton;
      private System.Windows.Forms.Button okButton;
      /// <summary>
      /// The four margin boxes allow an empty state (AllowEmpty). Bottom accepts 0–300, and the
      /// other three accept 0–100.
      /// </summary>
      private NumericUpDownEx bottomMarginUpDown;
      private NumericUpDownEx topMarginUpDown;
      private NumericUpDownEx rightMarginUpDown;
      private NumericUpDownEx leftMarginUpDown;
      private System.Windows.Forms.Label bottomPercentLabel;
      private System.Windows.Forms.Label topPercentLabel;
      private System.Windows.Forms.Label rightPercentLabel;
      private System.Windows.Forms.Label leftPercentLabel;
      private System.Windows.Forms.GroupBox marginsGroupBox;
      private System.Windows.Forms.TableLayoutPanel marginsTableLayoutPanel;
      private System.Windows.Forms.PictureBox pictureBox;
      private System.Windows.Forms.GroupBox presetsGroupBox;
      private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
      private System.Windows.Forms.Button passportButton;
      private System.Windows.Forms.Button iDCardSmallButton;
      private System.Windows.Forms.Button iDCardLargeButton;
      private System.Windows.Forms.GroupBox previewGroupBox;
      private System.ComponentModel.IContainer components;

      //===============================================================================================/
      #endregion /* Image Controls */

   }
}
