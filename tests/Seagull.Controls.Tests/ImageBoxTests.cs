/*
 * Checks ImageBox zooming by fit-to-window and mouse wheel, and the editing of its crop rectangle
 * by mouse drags, through a subclass that calls the protected mouse handlers directly instead of
 * sending window messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Seagull.Controls.Tests.TestSupport;

namespace Seagull.Controls.Tests
{
    public class ImageBoxTests
    {
        /// <summary>Hands mouse events to the box as the window would.</summary>
        class MouseImageBox : ImageBox
        {
            public void Wheel(int notches)
            {
                // A delta of 120 is one wheel notch, so notches scales it.
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 20, 20, notches * 120));
            }

            public void Drag(int fromX, int fromY, int toX, int toY)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, fromX, fromY, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
            }
        }

        static MouseImageBox ShownBox(Form form, int width, int height, Image image)
        {
            MouseImageBox box = new MouseImageBox();
            box.Size = new Size(width, height);
            form.Controls.Add(box);
            form.Show();
            box.AllowUpdate = true;
            box.ShowCropRectangle = true;
            box.Image = image;
            box.FitToWindow = true;
            return box;
        }

        [Fact]
        public void ZoomFitsTheWindowAndTheWheelKeepsItBetweenTheWholeImageAnd16()
        {
            using (Form form = new Form())
            {
                MouseImageBox box = ShownBox(form, 200, 100, Picture(400, 100, Blue));
                // A 400 by 100 image fitted into 200 by 100 takes the smaller ratio, 0.5.
                Assert.Equal(0.5m, box.ZoomFactor);
                int zoomEvents = 0;
                box.ZoomChangedByUser += delegate { zoomEvents++; };

                box.Wheel(1);
                // One notch moves 0.5 to 0.625, drops fit-to-window and raises ZoomChangedByUser
                // once.
                Assert.Equal(0.625m, box.ZoomFactor);
                Assert.False(box.FitToWindow);
                Assert.Equal(1, zoomEvents);

                box.Wheel(30);
                Assert.Equal(16m, box.ZoomFactor);

                box.Wheel(-60);
                Size client = box.ClientSize;
                // The lower bound is the whole-image fit computed from ClientSize, which can be
                // smaller than the 200 by 100 set as Size.
                Assert.Equal(Math.Min(client.Width / 400m, client.Height / 100m), box.ZoomFactor);

                box.FitToWindow = true;
                Assert.Equal(0.5m, box.ZoomFactor);
            }
        }

        [Fact]
        public void CropRectangleIsDrawnResizedAndMovedByTheMouseAndClippedAtTheEdge()
        {
            using (Form form = new Form())
            {
                MouseImageBox box = ShownBox(form, 200, 150, Picture(200, 150, Blue));
                Assert.Equal(1m, box.ZoomFactor);

                box.Drag(60, 50, 20, 20);
                Assert.Equal(new Rectangle(20, 20, 40, 30), box.CropRectangle);

                // The right edge, then the bottom-left corner, each stay a pixel from the other side.
                box.Drag(60, 35, 90, 35);
                // Grabbing at x 60 takes the right edge of the 20 to 60 span and moves it to 90,
                // widening to 70.
                Assert.Equal(new Rectangle(20, 20, 70, 30), box.CropRectangle);
                box.Drag(20, 50, 120, 10);
                // The left edge is dragged past the right edge at 90 and the bottom past the top
                // at 20; each is held one pixel short, giving 89, 20, 1, 1.
                Assert.Equal(new Rectangle(89, 20, 1, 1), box.CropRectangle);

                box.CropRectangle = new Rectangle(20, 20, 40, 30);
                box.Drag(40, 35, 190, 35);
                // A move from inside by 150 puts x at 170; the part past the image edge at 200 is
                // cut, so width 40 becomes 30 instead of the box sliding back.
                Assert.Equal(new Rectangle(170, 20, 30, 30), box.CropRectangle);

                // A click outside the crop rectangle clears it.
                box.Drag(100, 120, 100, 120);
                Assert.True(box.CropRectangle.IsEmpty);
            }
        }
    }
}
