using System;

namespace Seagull.Controls
{
    /// <summary>
    /// Class for providing the ImageCaptured event args.
    /// </summary>
    public class ImageCapturedEventArgs : EventArgs
    {
        /// <summary>
        /// Image path.
        /// </summary>
        string _imagePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCapturedEventArgs" /> class.
        /// </summary>
        /// <param name="imagePath">The path of the image.</param>
        public ImageCapturedEventArgs(string imagePath)
        {
            // The path is stored as given. Null or empty values are not rejected, and no check is
            // made that the file exists.
            _imagePath = imagePath;
        }

        /// <summary>
        /// Gets the path of the captured image.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
        }
    }
}
