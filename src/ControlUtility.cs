/*
 * Static WinForms helpers: BeginDraw and EndDraw bracket a batch of control updates by switching
 * WM_SETREDRAW off and on, and the DetectFace overloads pick the tallest detected face in a
 * bitmap, enlarge its box by percentage margins through AdjustFaceRectangle, and optionally crop
 * that region using LEADTOOLS.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

using Leadtools;
using Leadtools.Drawing;
using Leadtools.ImageProcessing;
using Intel.OpenCV;

namespace Seagull.Controls
{
	public class ControlUtility
	{
		private const int WM_SETREDRAW = 11; 

		[DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

		public static void BeginDraw(Control control)
		{
			if (control != null && control.Handle != IntPtr.Zero)
			{
				// A wParam of 0 suspends repainting, so every BeginDraw needs a matching EndDraw
				// or the control stays frozen.
				SendMessage(control.Handle, WM_SETREDRAW, 0, 0);
			}
		}

		public static void EndDraw(Control control)
		{
			if (control != null && control.Handle != IntPtr.Zero)
			{
				SendMessage(control.Handle, WM_SETREDRAW, 1, 0);
			}

			if (control != null)
			{
				// Refresh is needed because changes made while redraw was off were never painted.
				control.Refresh();
			}
		}

		public static bool DetectFace(Bitmap bitmap, 
			int leftMargin, int rightMargin, int topMargin, int bottomMargin,
			out Rectangle faceRectangle, out Image faceImage)
		{
			// If no face is found, the caller gets the original bitmap back unchanged.
			faceImage = bitmap;

			if (DetectFace(bitmap, leftMargin, rightMargin, topMargin, bottomMargin, out faceRectangle))
			{
				// Cropping runs on a converted RasterImage, which is disposed after being turned
				// back into a new Image.
				RasterImage image = RasterImageConverter.ConvertFromImage(bitmap, ConvertFromImageOptions.None);
				CropCommand command = new CropCommand(new LeadRect(faceRectangle.Left, faceRectangle.Top, faceRectangle.Width, faceRectangle.Height));
				command.Run(image);

				faceImage = RasterImageConverter.ConvertToImage(image, ConvertToImageOptions.None);
				image.Dispose();

				return true;
			}

			return false;
		}

		public static bool DetectFace(Bitmap bitmap, 
			int leftMargin, int rightMargin, int topMargin, int bottomMargin,
			out Rectangle rectangle)
		{
			FaceDetector faceDetector = new FaceDetector();
			Rectangle[] faceRectangles;

			if (bitmap != null && faceDetector.Detect(bitmap, out faceRectangles) > 0)
			{
				int index = 0;

				if (faceRectangles.Length > 1)
				{
					// Keeps the tallest rectangle; when heights are equal, the earliest one wins.
					for (int i = 1; i < faceRectangles.Length; i++)
					{
						if (faceRectangles[index].Height < faceRectangles[i].Height)
						{
							index = i;
						}
					}
				}

				rectangle = AdjustFaceRectangle(faceRectangles[index], leftMargin, rightMargin, topMargin, bottomMargin);

				return true;
			}
			else
			{
				// An empty rectangle is returned when the bitmap is null or no face is found.
				rectangle = new Rectangle();

				return false;
			}
		}

		public static Rectangle AdjustFaceRectangle(Rectangle faceRectangle,
			int leftMargin, int rightMargin, int topMargin, int bottomMargin)
		{
			// Each margin is a percentage of the face width, truncated by integer division; for
			// example, width 80 with leftMargin 25 moves X left by 20 and adds 20 to Width.
			int leftMarginValue = faceRectangle.Width * leftMargin / 100;
			int rightMarginValue = faceRectangle.Width * rightMargin / 100;
			int topMarginValue = faceRectangle.Width * topMargin / 100;
			int bottomMarginValue = faceRectangle.Width * bottomMargin / 100;

			faceRectangle.X -= leftMarginValue;
			faceRectangle.Width += leftMarginValue + rightMarginValue;
			faceRectangle.Y -= topMarginValue;
			faceRectangle.Height += topMarginValue + bottomMarginValue;

			return faceRectangle;
		}
	}
}
