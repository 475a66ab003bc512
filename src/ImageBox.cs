using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Seagull.Controls
{
	/// <summary>
	/// Class deriving from <see cref="UserControl"/> to view images and select a portion of the image.
	/// </summary>
	/// <remarks>Provides crop functionality and movable/resizable rectangle.</remarks>
	/// <version version="1.2">Initial revision.</version>
	public class ImageBox : UserControl
	{
		/// <summary>
		/// Mouse wheel delta of one wheel notch.
		/// </summary>
		private const int WHEEL_DELTA = 120;

        /// <summary>
        /// Standard implementation of <see cref="ISite.Container"/> to enable nested
        /// controls at design time; container keeps track of components and
        /// provides ability to remove them as a group.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
		/// Image that is currently being viewed.
		/// </summary>
		private Image _image;

		/// <summary>
		/// Value indicating whether the crop rectangle is shown.
		/// </summary>
		private bool _showCropRectangle;

		/// <summary>
		/// Crop rectangle in image coordinates.
		/// </summary>
		private Rectangle _cropRectangle;

		/// <summary>
		/// Value indicating whether the image is fitted into the client area.
		/// </summary>
		private bool _fitToWindow;

		/// <summary>
		/// Current zoom factor.
		/// </summary>
		private decimal _zoomFactor = 1.0M;

		/// <summary>
		/// Interpolation mode used to draw the image.
		/// </summary>
		private InterpolationMode _interpolationMode = InterpolationMode.NearestNeighbor;

		/// <summary>
		/// Value indicating whether painting is allowed.
		/// </summary>
		private bool _allowPaint = true;

		/// <summary>
		/// Mouse operation currently in progress.
		/// </summary>
		private MouseOperation _mouseOperation;

		/// <summary>
		/// Image position where the current mouse operation started.
		/// </summary>
		private Point _startCrop;

		/// <summary>
		/// Image position where the current mouse operation is now.
		/// </summary>
		private Point _endCrop;

		/// <summary>
		/// Crop rectangle at the start of the current mouse operation.
		/// </summary>
		private Rectangle _oldCrop;

		#region Zoom Effect
		/// <summary>
		/// Image zoom has been changed by the user.
		/// </summary>
        public event EventHandler ZoomChangedByUser;
        #endregion

        #region Mouse Operation Enumeration
        /// <summary>
		/// Enumerates possible operations that may be performed by mouse binded to the image box control.
		/// </summary>
		[Flags]
		private enum MouseOperation
		{
			/// <summary>None.</summary>
			None = 0,
			/// <summary>Top size.</summary>
			SizeTop = 1,
			/// <summary>Bottom size.</summary>
			SizeBottom = 2,
			/// <summary>Left size.</summary>
			SizeLeft = 4,
			/// <summary>Right size.</summary>
			SizeRight = 8,
			/// <summary>TopLeft size.</summary>
			SizeTopLeft = SizeTop | SizeLeft,
			/// <summary>TopRight size.</summary>
			SizeTopRight = SizeTop | SizeRight,
			/// <summary>BottomLeft size.</summary>
			SizeBottomLeft = SizeBottom | SizeLeft,
			/// <summary>BottomRight size.</summary>
			SizeBottomRight = SizeBottom | SizeRight,
			/// <summary>Move.</summary>
			Move = 0x10,
			/// <summary>Draw new rectangle.</summary>
			DrawRectangle = 0x20,
		};
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageBox"/> class.
		/// </summary>
		public ImageBox()
		{
			InitializeComponent();
		}
		#endregion


        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ImageBox";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ImageBox_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ImageBox_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ImageBox_MouseDown);
            this.Resize += new System.EventHandler(this.ImageBox_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ImageBox_MouseUp);
            this.ResumeLayout(false);

        }
        #endregion
        
		#region Properties
		/// <summary>
		/// True if an update should be redrawn;false otherwise.
		/// </summary>
		public bool AllowUpdate
		{
			get;
			set;
        }

		/// <summary>
		/// Gets or sets image to be displayed.
		/// </summary>
		public Image Image
		{
			get
			{
				return _image;
			}

			set
			{
				_image = value;
				// When updates are allowed, a new image has its zoom clamped again for its own
				// size. A null image leaves the zoom and the scroll range as they were.
				_Update();
			}
		}

		/// <summary>
		/// Gets or sets image zoom level.
		/// </summary>
		public decimal ZoomFactor
		{
			get
			{
				return _zoomFactor;
			}

			set
			{
				_zoomFactor = value;
				_Update();
			}
		}

		/// <summary>
		/// Gets or sets interpolation mode.
		/// </summary>
		public InterpolationMode InterpolationMode
		{
			get
			{
				return _interpolationMode;
			}

			set
			{
				_interpolationMode = value;
				_Update();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether crop rectangle should be shown.
		/// </summary>
		public bool ShowCropRectangle
		{
			get
			{
				return _showCropRectangle;
			}

			set
			{
				_showCropRectangle = value;
				_Update();
			}
		}
        
		/// <summary>
		/// Gets or sets a rectangle to be drawn on the picture.
		/// </summary>
		public Rectangle CropRectangle
		{
			get
			{
				return _cropRectangle;
			}

			set
			{
				_cropRectangle = value;
				_Update();
			}
		}

		/// <summary>
		/// Gets or sets automatically fitting the image into the client area of the picture box.
		/// </summary>
		public bool FitToWindow
		{
			get
			{
				return _fitToWindow;
			}

			set
			{
				// Turning fitting off keeps the current zoom and scroll range until the next
				// recalculation. Turning it on refits at once.
				if (_fitToWindow != value)
				{
					_fitToWindow = value;
					if (_fitToWindow)
					{
						_Update();
					}
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Raises the <see cref="ZoomChangedByUser"/> event.
		/// </summary>
		private void OnZoomChangedByUser()
		{
			// Handlers receive null, not EventArgs.Empty, as the event arguments.
			if (ZoomChangedByUser != null)
			{
				ZoomChangedByUser(this, null);
			}
		}

		/// <summary>
		/// Recalculates image to client rectangle ratio.
		/// </summary>
		private void _RecalculateZoom()
		{
			// Calculate image to client rectangle ratio
			if (_image != null)
			{
				if (_fitToWindow)
			    {
				    // The scroll range is cleared first so the scroll bars go away and the ratios
				    // below use the full client area.
				    AutoScrollMinSize = new Size(0, 0);
                }
						
				// An 800x600 client and a 1600x900 image give r1 0.5 and r2 0.667. The smaller,
				// 0.5, shows the whole image.
				decimal r1 = (decimal)ClientRectangle.Width / _image.Width;
			    decimal r2 = (decimal)ClientRectangle.Height / _image.Height;
				if (_fitToWindow)
				{
					    _zoomFactor = Math.Min(r1, r2);
				}
				else
				{
					// Outside fit mode the zoom stays between the whole-image ratio and 16. The
					// cap wins when both apply, so a 100x100 image in a 2000x2000 client gets 16,
					// not 20.
					_zoomFactor = Math.Max(_zoomFactor, Math.Min(r1, r2));
					_zoomFactor = Math.Min(_zoomFactor, 16.0M);
					AutoScrollMinSize = new Size(ZoomMul(_image.Width), ZoomMul(_image.Height));
				}
			}
		}
		
		/// <summary>
		/// Updates display information.
		/// </summary>
		private void _Update()
		{
            // AllowUpdate defaults to false, so until a caller sets it the property setters only
            // store values. Resize and the mouse wheel recalculate regardless.
            if (AllowUpdate)
            {
                // Painting is held off while the zoom and scroll range change, so no frame shows
                // half-updated values. EndDraw repaints once.
                BeginDraw();
                _RecalculateZoom();
                EndDraw();
            }
		}
		
		/// <summary>
		/// Zoom multiplication.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The obtained value.</returns>
		private int ZoomMul(int value)
		{
			// Convert.ToInt32 rounds decimal halves to even. At zoom 1.5, 3 maps to 4 (from 4.5)
			// and 5 maps to 8 (from 7.5).
			return Convert.ToInt32(value * _zoomFactor);
		}

		/// <summary>
		/// Zoom division.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The obtained value.</returns>
		private int ZoomDiv(int value)
		{
			// The zoom must be non-zero here, since decimal division by zero throws
			// DivideByZeroException.
			return Convert.ToInt32(value / _zoomFactor);
		}

		/// <summary>
		/// Converts point in image to point in view.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>The converted point.</returns>
		private Point ImageToView(Point point)
		{
			return new Point(
				AutoScrollPosition.X + ZoomMul(point.X),
				AutoScrollPosition.Y + ZoomMul(point.Y));
		}

		/// <summary>
		/// Converts size to zoomed size.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <returns>The converted size.</returns>
		private Size ImageToView(Size size)
		{
			return new Size(
				ZoomMul(size.Width),
				ZoomMul(size.Height));
		}

		/// <summary>
		/// Converts rectangle to zoomed rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns>The converted rectangle.</returns>
		private Rectangle ImageToView(Rectangle rect)
		{
			return new Rectangle(
				ImageToView(rect.Location),
				ImageToView(rect.Size));
		}

		/// <summary>
		/// Converts point in view to point in image.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <returns>The converted point.</returns>
		private Point ViewToImage(Point point)
		{
			if (Image != null)
			{
				int x = ZoomDiv(point.X - AutoScrollPosition.X);
				int y = ZoomDiv(point.Y - AutoScrollPosition.Y);

				// Points are clamped into the image, so a drag past an edge reports the edge
				// pixel: on a 640-wide image any X beyond it becomes 639. With no image every
				// point maps to (0,0).
				x = Math.Max(0, Math.Min(x, Image.Width - 1));
				y = Math.Max(0, Math.Min(y, Image.Height - 1));

				return new Point(x, y);
			}

			return Point.Empty;
		}
		
		/// <summary>
		/// Converts zoomed size to actual size.
		/// </summary>
		/// <param name="size">The zoomed size.</param>
		/// <returns>The converted size.</returns>
		private Size ViewToImage(Size size)
		{
			return new Size(
				ZoomDiv(size.Width),
				ZoomDiv(size.Height));
		}

		/// <summary>
		/// Converts zoomed rectangle to actual rectangle.
		/// </summary>
		/// <param name="rect">The zoomed rectangle.</param>
		/// <returns>The converted rectangle.</returns>
		private Rectangle ViewToImage(Rectangle rect)
		{
			return new Rectangle(
				ViewToImage(rect.Location),
				ViewToImage(rect.Size));
		}
        #endregion
		#region Event Handlers
		/// <summary>
		/// Handles image drawing.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ImageBox_Paint(object sender, PaintEventArgs e)
		{
		    if (_image != null && _allowPaint)
			{
				Rectangle outer = ClientRectangle;
			
				Rectangle inner = new Rectangle();
				// Source rectangle in image pixels. At zoom 2, scroll (-100,-40) and a 400x300
				// client it is (50,20,200,150), stretched over the whole client.
				inner.X = ZoomDiv(-AutoScrollPosition.X);
				inner.Y = ZoomDiv(-AutoScrollPosition.Y);
				inner.Width = ZoomDiv(outer.Width);
				inner.Height = ZoomDiv(outer.Height);

				e.Graphics.InterpolationMode = InterpolationMode;
				e.Graphics.DrawImage(_image, outer, inner, GraphicsUnit.Pixel);

			    if (ShowCropRectangle)
			    {
			        if (!CropRectangle.IsEmpty)
			        {
			            // Darken the area outside the crop rectangle and outline it
			            Rectangle cropViewRectangle = ImageToView(CropRectangle);

			            Brush brush = new SolidBrush(Color.FromArgb(128, Color.Black));
			            
                        GraphicsPath clipPath = new GraphicsPath();
                        clipPath.AddRectangle(new Rectangle(0, 0, ZoomMul(_image.Width), ZoomMul(_image.Height)));
                        // FillPath uses the alternate fill mode by default, so the crop rectangle
                        // becomes a hole and only the image area around it is darkened.
                        clipPath.AddRectangle(cropViewRectangle);

                        e.Graphics.FillPath(brush, clipPath);

                        Pen pen = new Pen(Color.GreenYellow, 1);
			            pen.DashStyle = DashStyle.Custom;
                        pen.DashPattern = new float[] { 3.0F, 3.0F };

                        e.Graphics.DrawRectangle(pen, cropViewRectangle);
                        pen.Dispose();
                        clipPath.Dispose();
                        brush.Dispose();
			        }
			    }
			}
		}
		
        /// <summary>
		/// Handles control resizing.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ImageBox_Resize(object sender, EventArgs e)
		{
            BeginDraw();
			_RecalculateZoom();
		    EndDraw();
		}

		/// <summary>
		/// Handles mouse wheel zooming of the control.
		/// </summary>
		/// <param name="e">Mouse event arguments.</param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
            BeginDraw();
            // The image pixel under the pointer before zooming. The scroll correction below keeps
            // it under the pointer.
            Point imagePosBefore = ViewToImage(e.Location);
			// One notch (delta 120) multiplies the zoom by 1.25 and one notch back by 0.8; a half
			// notch of 60 multiplies it by about 1.118. Two notches in from 1.0 give 1.5625.
			_zoomFactor *= (decimal) Math.Pow(1.25, (double) e.Delta / WHEEL_DELTA);
            // Set through the field so the FitToWindow setter does not refit. Any wheel zoom
            // leaves fit mode.
            _fitToWindow = false;
			_RecalculateZoom();
			// Raised before the scroll position is corrected, and raised even when clamping left
			// the zoom unchanged.
			OnZoomChangedByUser();
			Point imagePosAfter = ViewToImage(e.Location);
			int dx = ZoomMul(imagePosAfter.X - imagePosBefore.X);
			int dy = ZoomMul(imagePosAfter.Y - imagePosBefore.Y);
			// The AutoScrollPosition setter takes positive offsets while the getter returns
			// negative ones, hence the negation.
			AutoScrollPosition = new Point(-AutoScrollPosition.X - dx, -AutoScrollPosition.Y - dy);
		    EndDraw();
        }
        #endregion

		#region Mouse Operations
		/// <summary>
		/// Determines what mouse operation is applied with the current mouse event args.
		/// </summary>
		/// <param name="clickPos">The click position.</param>
		/// <returns>The obtained mouse operation.</returns>
		private MouseOperation DetectMouseOperation(Point clickPos)
		{
			MouseOperation mouseOperation = MouseOperation.None;
			if (ShowCropRectangle)
			{
				// Flag currently drawn rectangle edge size
				Rectangle selectionRectInteractionArea;
				if (CropRectangle.IsEmpty == false)
				{
					// Currently drawn rectangle includes edge interaction area
					selectionRectInteractionArea = ImageToView(CropRectangle);
					// The edge band is 3 view pixels on each side of the outline. A crop shown at
					// (100,100,50,40) has an outer area of (97,97,56,46) and a move area of
					// (103,103,44,34). A crop 6 view pixels or less across has no move area and
					// can only be resized.
					selectionRectInteractionArea.Inflate(+3, +3);

					// Currently drawn rectangle doesn't includes edge interaction area
					Rectangle selectionRect = ImageToView(CropRectangle);
					selectionRect.Inflate(-3, -3);

					// Check current mouse position
					if (selectionRect.Contains(clickPos))
					{
						mouseOperation = MouseOperation.Move;
					}
					else if (selectionRectInteractionArea.Contains(clickPos))
					{
						// Left and right bands are tested first. Within them, a point up to 2
						// pixels inside the move area's top or bottom still counts as a corner.
						if (clickPos.X <= selectionRect.Left)
						{
							if (clickPos.Y <= selectionRect.Top + 2)
							{
								mouseOperation = MouseOperation.SizeTopLeft;
							}
							else if (clickPos.Y >= selectionRect.Bottom - 2)
							{
								mouseOperation = MouseOperation.SizeBottomLeft;
							}
							else
							{
								mouseOperation = MouseOperation.SizeLeft;
							}
						}
						else if (clickPos.X >= selectionRect.Right)
						{
							if (clickPos.Y <= selectionRect.Top + 2)
							{
								mouseOperation = MouseOperation.SizeTopRight;
							}
							else if (clickPos.Y >= selectionRect.Bottom - 2)
							{
								mouseOperation = MouseOperation.SizeBottomRight;
							}
							else
							{
								mouseOperation = MouseOperation.SizeRight;
							}
						}
						else if (clickPos.Y <= selectionRect.Top)
						{
							mouseOperation = MouseOperation.SizeTop;
						}
						else
						{
							mouseOperation = MouseOperation.SizeBottom;
						}
					}
				}
				if (mouseOperation == MouseOperation.None)
				{
					mouseOperation = MouseOperation.DrawRectangle;
				}
			}

			return mouseOperation;
		}

		/// <summary>
		/// Sets cursor icon with the given mouse operation.
		/// </summary>
		/// <param name="mouseOperation">The mouse operation.</param>
		private void SetMouseOperationCursor(MouseOperation mouseOperation)
		{
			switch (mouseOperation)
			{
				case MouseOperation.SizeTop:
				case MouseOperation.SizeBottom:
					Cursor.Current = Cursors.SizeNS;
					break;
				case MouseOperation.SizeLeft:
				case MouseOperation.SizeRight:
					Cursor.Current = Cursors.SizeWE;
					break;
				case MouseOperation.SizeTopLeft:
				case MouseOperation.SizeBottomRight:
					Cursor.Current = Cursors.SizeNWSE;
					break;
				case MouseOperation.SizeBottomLeft:
				case MouseOperation.SizeTopRight:
					Cursor.Current = Cursors.SizeNESW;
					break;
				case MouseOperation.Move:
					Cursor.Current = Cursors.SizeAll;
					break;
				case MouseOperation.DrawRectangle:
					Cursor.Current = Cursors.Cross;
					break;
				default:
					Cursor.Current = Cursors.Default;
					break;
			}
		}

		/// <summary>
		/// Occurs when the mouse pointer is over the control and a mouse button is pressed.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event args.</param>
		private void ImageBox_MouseDown(object sender, MouseEventArgs e)
		{
			// Only the left button starts an operation, but releasing any button ends it.
			if (e.Button == MouseButtons.Left)
			{
				_mouseOperation = DetectMouseOperation(e.Location);
				Point imagePos = ViewToImage(e.Location);
				if (_mouseOperation == MouseOperation.DrawRectangle)
				{
					_startCrop = imagePos;
					_endCrop = imagePos;
				}
				else if (_mouseOperation == MouseOperation.Move)
				{
					_startCrop = imagePos;
				}

				// Every move is computed from this snapshot rather than from the already changed
				// rectangle, so rounding and clipping do not build up.
				_oldCrop = CropRectangle;
				SetMouseOperationCursor(_mouseOperation);
			}
		}

		/// <summary>
		/// Occurs when the mouse pointer is moved over the crop area.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event args.</param>
		private void ImageBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (_mouseOperation == MouseOperation.None)
			{
				MouseOperation mouseOperation = DetectMouseOperation( e.Location );
				SetMouseOperationCursor(mouseOperation);
			}
			else if (_mouseOperation == MouseOperation.DrawRectangle)
			{
				_endCrop = ViewToImage(e.Location);
				Rectangle newCrop = new Rectangle();
				newCrop.X = Math.Min(_startCrop.X, _endCrop.X);
				newCrop.Y = Math.Min(_startCrop.Y, _endCrop.Y);
				newCrop.Width = Math.Abs(_startCrop.X - _endCrop.X);
				newCrop.Height = Math.Abs(_startCrop.Y - _endCrop.Y);
				CropRectangle = newCrop;
			}
			else if (_mouseOperation == MouseOperation.Move)
			{
				_endCrop = ViewToImage(e.Location);
				Size dragOffset = new Size(_endCrop.X - _startCrop.X, _endCrop.Y - _startCrop.Y);
				Rectangle newCrop = _oldCrop;
				newCrop.Location += dragOffset;
				// Clipping shrinks the rectangle at an image edge instead of stopping it. Because
				// the offset applies to the snapshot, moving back restores the size. A crop at X
				// 80 with width 20 on a 100-wide image, moved by 10, becomes X 90 with width 10.
				newCrop.Intersect(new Rectangle(new Point(), _image.Size));
				CropRectangle = newCrop;
			}
			else
			{
				Point imagePos = ViewToImage( e.Location );
				int top = _oldCrop.Top;
				int left = _oldCrop.Left;
				int bottom = _oldCrop.Bottom;
				int right = _oldCrop.Right;
				// A corner sets one horizontal and one vertical flag. Each moving edge stays at
				// least one pixel from the snapshot's opposite edge: with Left 10 and Right 50,
				// dragging the left edge to 70 gives Left 49 and width 1.
				if ((_mouseOperation & MouseOperation.SizeLeft) != 0)
				{
					left = Math.Min(imagePos.X, _oldCrop.Right - 1);
				}
				else if ((_mouseOperation & MouseOperation.SizeRight) != 0)
				{
					right = Math.Max(imagePos.X, _oldCrop.Left + 1);
				}

				if ((_mouseOperation & MouseOperation.SizeTop) != 0)
				{
					top = Math.Min(imagePos.Y, _oldCrop.Bottom - 1);
				}
				else if ((_mouseOperation & MouseOperation.SizeBottom) != 0)
				{
					bottom = Math.Max(imagePos.Y, _oldCrop.Top + 1);
				}

				CropRectangle = Rectangle.FromLTRB(left, top, right, bottom);
			}
		}

		/// <summary>
		/// Occurs when the mouse pointer is over the crop area and a mouse button is released.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event args.</param>
		private void ImageBox_MouseUp(object sender, MouseEventArgs e)
		{
			if (_mouseOperation == MouseOperation.DrawRectangle)
			{
				_endCrop = ViewToImage(e.Location);
				// A click, or a drag that ends where it began, clears the crop rectangle.
				if (_startCrop == _endCrop)
				{
					CropRectangle = Rectangle.Empty;
				}
			}

			_mouseOperation = MouseOperation.None;
			Cursor.Current = Cursors.Default;
		}
		#endregion
		/// <summary>
		/// Disables painting.
		/// </summary>
		private void BeginDraw()
		{
            _allowPaint = false;
        }

		/// <summary>
		/// Enables painting.
		/// </summary>
		private void EndDraw()
		{
            _allowPaint = true;
            Refresh();
        }
    }
}
