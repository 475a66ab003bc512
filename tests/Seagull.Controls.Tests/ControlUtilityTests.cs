/*
 * Checks ControlUtility's drawing suspension on a shown panel, its growth of a face rectangle by
 * percentage margins, and its face detection on generated pictures whose face rectangles are
 * known, so every expected rectangle can be traced by hand.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Seagull.Controls.Tests.TestSupport;

namespace Seagull.Controls.Tests
{
    public class ControlUtilityTests
    {
        [Fact]
        public void EndDrawRepaintsTheShownControlOnce()
        {
            Panel panel = new Panel();
            int paints = 0;
            panel.Paint += delegate { paints++; };
            using (Form form = Show(panel))
            {
                Pump(100);
                // Pumping lets the paints of first showing through, so the count is reset here to
                // hold only the repaint that EndDraw causes.
                paints = 0;
                ControlUtility.BeginDraw(panel);
                panel.Invalidate();
                ControlUtility.EndDraw(panel);
                Assert.Equal(1, paints);
            }
        }

        [Fact]
        public void FaceRectangleGrowsByMarginsThatArePercentsOfItsWidth()
        {
            // Margins go left, right, top, bottom: 20 percent of the width 100 moves x from 50 to
            // 30 and widens the rectangle to 120.
            Assert.Equal(new Rectangle(30, 10, 120, 200), ControlUtility.AdjustFaceRectangle(new Rectangle(50, 10, 100, 200), 20, 0, 0, 0));
            // 15 percent of 90 is 13 pixels after truncation; top and bottom use the width too.
            Assert.Equal(new Rectangle(37, 28, 116, 171), ControlUtility.AdjustFaceRectangle(new Rectangle(50, 50, 90, 140), 15, 15, 25, 10));
            Assert.Equal(new Rectangle(0, 0, 10, 10), ControlUtility.AdjustFaceRectangle(new Rectangle(0, 0, 10, 10), 0, 0, 0, 0));
        }

        [Fact]
        public void DetectFaceKeepsTheTallestFaceOrLeavesThePictureWhole()
        {
            using (Bitmap faces = Picture(200, 200, Blue, new Rectangle(10, 10, 40, 50), new Rectangle(100, 20, 40, 90), new Rectangle(150, 120, 40, 60)))
            {
                Rectangle rectangle;
                Image face;
                Assert.True(ControlUtility.DetectFace(faces, 10, 10, 0, 0, out rectangle, out face));
                // Of face heights 50, 90 and 60 the 90 wins; 10 percent of its width 40 is 4 per
                // side, so x is 100 - 4 = 96 and the width 48.
                Assert.Equal(new Rectangle(96, 20, 48, 90), rectangle);
                Assert.Equal(new Size(48, 90), face.Size);
                Assert.NotSame(faces, face);
            }

            // On equal heights the earliest face is kept.
            using (Bitmap twins = Picture(200, 100, Blue, new Rectangle(10, 10, 40, 60), new Rectangle(100, 20, 40, 60)))
            {
                Rectangle rectangle;
                Assert.True(ControlUtility.DetectFace(twins, 0, 0, 0, 0, out rectangle));
                Assert.Equal(new Rectangle(10, 10, 40, 60), rectangle);
            }

            using (Bitmap plain = Picture(100, 100, Blue))
            {
                Rectangle rectangle;
                Image face;
                Assert.False(ControlUtility.DetectFace(plain, 10, 10, 10, 10, out rectangle, out face));
                // With no face the out image is the input object itself, not a copy, and the
                // rectangle is empty.
                Assert.Same(plain, face);
                Assert.True(rectangle.IsEmpty);
            }
        }
    }
}
