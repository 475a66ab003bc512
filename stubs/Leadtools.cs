// Stand-in for the outside imaging SDK (namespaces Leadtools, Leadtools.Drawing,
// Leadtools.ImageProcessing, Leadtools.ImageProcessing.Color). Instead of the real SDK it keeps a
// picture as 32bpp ARGB pixels in memory and does the crop and the colour changes with simple
// per-pixel arithmetic of its own. It reads no environment variable.

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Leadtools
{
    /// <summary>
    /// A picture held as 32bpp ARGB pixels, row by row.
    /// </summary>
    public class RasterImage : IDisposable
    {
        internal delegate void PixelFunction(ref int r, ref int g, ref int b);

        internal int Width;
        internal int Height;
        internal int[] Pixels;

        internal RasterImage(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        /// <summary>
        /// Makes an independent copy of the image.
        /// </summary>
        public RasterImage(RasterImage image)
            : this(image.Width, image.Height, (int[])image.Pixels.Clone())
        {
        }

        /// <summary>
        /// Releases the pixels; the image can't be used afterwards.
        /// </summary>
        public void Dispose()
        {
            Pixels = null;
        }

        // Runs the function on every pixel's colour channels, clamps them to 0..255 and keeps alpha.
        internal void Apply(PixelFunction function)
        {
            for (int i = 0; i < Pixels.Length; i++)
            {
                int pixel = Pixels[i];
                int r = (pixel >> 16) & 255;
                int g = (pixel >> 8) & 255;
                int b = pixel & 255;
                function(ref r, ref g, ref b);
                Pixels[i] = (pixel & unchecked((int)0xFF000000)) | (Clamp(r) << 16) | (Clamp(g) << 8) | Clamp(b);
            }
        }

        private static int Clamp(int value)
        {
            return value < 0 ? 0 : value > 255 ? 255 : value;
        }
    }

    public struct LeadRect
    {
        public LeadRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace Leadtools.Drawing
{
    public enum ConvertFromImageOptions
    {
        None
    }

    public enum ConvertToImageOptions
    {
        None
    }

    public static class RasterImageConverter
    {
        /// <summary>
        /// Copies the picture's pixels into a new RasterImage.
        /// </summary>
        public static RasterImage ConvertFromImage(Image image, ConvertFromImageOptions options)
        {
            // A Bitmap is read as it is: copying it by drawing rounds semi-transparent pixels
            // under libgdiplus. Other images are drawn onto a Bitmap first.
            Bitmap bitmap = image as Bitmap ?? new Bitmap(image);
            int width = bitmap.Width;
            int height = bitmap.Height;
            int[] pixels = new int[width * height];
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
            }
            bitmap.UnlockBits(data);
            if (bitmap != image)
            {
                bitmap.Dispose();
            }
            return new RasterImage(width, height, pixels);
        }

        /// <summary>
        /// Returns a new 32bpp ARGB Bitmap with the image's pixels.
        /// </summary>
        public static Image ConvertToImage(RasterImage image, ConvertToImageOptions options)
        {
            Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.Height; y++)
            {
                Marshal.Copy(image.Pixels, y * image.Width, data.Scan0 + y * data.Stride, image.Width);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}

namespace Leadtools.ImageProcessing
{
    public class CropCommand
    {
        private readonly LeadRect _rectangle;

        public CropCommand(LeadRect rectangle)
        {
            _rectangle = rectangle;
        }

        /// <summary>
        /// Keeps only the part of the rectangle that lies inside the image; throws
        /// InvalidOperationException when no part does.
        /// </summary>
        public void Run(RasterImage image)
        {
            Rectangle area = Rectangle.Intersect(
                new Rectangle(_rectangle.X, _rectangle.Y, _rectangle.Width, _rectangle.Height),
                new Rectangle(0, 0, image.Width, image.Height));
            if (area.Width <= 0 || area.Height <= 0)
            {
                throw new InvalidOperationException("The crop rectangle lies outside the image.");
            }

            int[] pixels = new int[area.Width * area.Height];
            for (int y = 0; y < area.Height; y++)
            {
                Array.Copy(image.Pixels, (area.Y + y) * image.Width + area.X, pixels, y * area.Width, area.Width);
            }
            image.Width = area.Width;
            image.Height = area.Height;
            image.Pixels = pixels;
        }
    }
}

namespace Leadtools.ImageProcessing.Color
{
    /// <summary>
    /// Adds 255 * Brightness / 1000 to every colour channel (Brightness -1000 to 1000).
    /// </summary>
    public class ChangeIntensityCommand
    {
        public int Brightness { get; set; }

        public void Run(RasterImage image)
        {
            int change = 255 * Brightness / 1000;
            image.Apply((ref int r, ref int g, ref int b) =>
            {
                r += change;
                g += change;
                b += change;
            });
        }
    }

    /// <summary>
    /// Moves every colour channel away from mid-grey (Contrast above 0) or toward it (below 0);
    /// -1000 gives flat mid-grey.
    /// </summary>
    public class ChangeContrastCommand
    {
        public int Contrast { get; set; }

        public void Run(RasterImage image)
        {
            double factor = Contrast < 0 ? 1 + Contrast / 1000.0 : 1 + Contrast / 250.0;
            image.Apply((ref int r, ref int g, ref int b) =>
            {
                r = (int)Math.Round(128 + (r - 128) * factor);
                g = (int)Math.Round(128 + (g - 128) * factor);
                b = (int)Math.Round(128 + (b - 128) * factor);
            });
        }
    }

    /// <summary>
    /// Scales every pixel's distance from its own grey by 1 + Saturation / 1000, then changes it
    /// by Intensity the way ChangeIntensityCommand does with Brightness.
    /// </summary>
    public class ChangeHueSaturationIntensityCommand
    {
        public int Saturation { get; set; }

        public int Intensity { get; set; }

        public void Run(RasterImage image)
        {
            double factor = 1 + Saturation / 1000.0;
            image.Apply((ref int r, ref int g, ref int b) =>
            {
                double grey = 0.299 * r + 0.587 * g + 0.114 * b;
                r = (int)Math.Round(grey + (r - grey) * factor);
                g = (int)Math.Round(grey + (g - grey) * factor);
                b = (int)Math.Round(grey + (b - grey) * factor);
            });
            new ChangeIntensityCommand { Brightness = Intensity }.Run(image);
        }
    }
}
