// Stand-in for the outside face detector (namespace Intel.OpenCV). It is NOT a real face
// detector: every 4-connected region of skin-toned pixels (a simple RGB rule) that covers at
// least 1% of the picture counts as a face, reported by its bounding rectangle. It reads no
// environment variable.

using System;
using System.Collections.Generic;
using System.Drawing;

namespace Intel.OpenCV
{
    public class FaceDetector
    {
        /// <summary>
        /// Finds the skin-toned regions of the bitmap, in row-major order of their first pixel, and
        /// returns how many there are. A null bitmap gives 0 and an empty array.
        /// </summary>
        public int Detect(Bitmap bitmap, out Rectangle[] faces)
        {
            List<Rectangle> found = new List<Rectangle>();
            if (bitmap != null)
            {
                // The imaging stand-in reads the pixels as 32bpp ARGB.
                Leadtools.RasterImage image = Leadtools.Drawing.RasterImageConverter.ConvertFromImage(bitmap, Leadtools.Drawing.ConvertFromImageOptions.None);
                int width = image.Width;
                int height = image.Height;
                int[] pixels = image.Pixels;

                bool[] skin = new bool[pixels.Length];
                for (int i = 0; i < pixels.Length; i++)
                {
                    skin[i] = IsSkin((pixels[i] >> 16) & 255, (pixels[i] >> 8) & 255, pixels[i] & 255);
                }

                Stack<int> stack = new Stack<int>();
                for (int start = 0; start < skin.Length; start++)
                {
                    if (!skin[start])
                    {
                        continue;
                    }

                    // Clears each pixel as it is taken, so every region is counted once.
                    skin[start] = false;
                    stack.Push(start);
                    int count = 0;
                    int left = width, top = height, right = -1, bottom = -1;
                    while (stack.Count > 0)
                    {
                        int index = stack.Pop();
                        int x = index % width;
                        int y = index / width;
                        count++;
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                        Visit(skin, stack, x > 0, index - 1);
                        Visit(skin, stack, x < width - 1, index + 1);
                        Visit(skin, stack, y > 0, index - width);
                        Visit(skin, stack, y < height - 1, index + width);
                    }

                    if (count * 100L >= pixels.Length)
                    {
                        found.Add(new Rectangle(left, top, right - left + 1, bottom - top + 1));
                    }
                }
            }

            faces = found.ToArray();
            return faces.Length;
        }

        private static void Visit(bool[] skin, Stack<int> stack, bool inside, int index)
        {
            if (inside && skin[index])
            {
                skin[index] = false;
                stack.Push(index);
            }
        }

        private static bool IsSkin(int r, int g, int b)
        {
            int max = Math.Max(r, Math.Max(g, b));
            int min = Math.Min(r, Math.Min(g, b));
            return r > 95 && g > 40 && b > 20 && max - min > 15 && Math.Abs(r - g) > 15 && r > g && r > b;
        }
    }
}
