/*
 * Defines a contract for image-capture controls: capture settings, preview border, default file
 * path, error state with the last exception, an ImageCaptured event, and a way to clear the
 * captured image.
 */
using System;

using System.Windows.Forms;

using Seagull.Drawing.Scanning;
using System.Xml.Serialization;

namespace Seagull.Controls
{
	interface IImageCapture
	{
		bool DesignView { get; set; }

		ImageCaptureSettings ImageCaptureSettings { get; set; }

		BorderStyle PreviewBorderStyle { get; set; }

		string DefaultFilePath { get; set; }

		bool IsInErrorState { get; }

		Exception LastException { get; }

		event EventHandler<ImageCapturedEventArgs> ImageCaptured;

		void ClearCapturedImage();
	}
}
