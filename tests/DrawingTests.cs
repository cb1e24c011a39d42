/*
 * xUnit tests for the drawables. They cover a control painting a collection into a bitmap, hit
 * testing through a nested collection, DistortedDrawable redrawing and invalidating, viewport and
 * wrapping offsets, the sizes of the repeater and scaled drawables, and a form that lists threads.
 * Pixel checks compare ToArgb values, because Color equality also compares names, so Color.Red
 * would not equal the same colour read back from a bitmap.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics;
using Xunit;

namespace WifiGraph.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Builds a filled rectangle of one colour at the given bounds for the tests below.
        /// </summary>
        static RectangleDrawable Box(Color color, Rectangle bounds)
        {
            RectangleDrawable box = new RectangleDrawable();
            box.BackColor = color;
            box.Bounds = bounds;
            return box;
        }

        [Fact]
        public void DrawableControlPaintsItsCollection()
        {
            DrawableCollection2 collection = new DrawableCollection2();
            collection.Add(Box(Color.Red, new Rectangle(0, 0, 20, 20)));
            collection.Add(Box(Color.Blue, new Rectangle(30, 10, 20, 20)));
            using (DrawableControl control = new DrawableControl())
            using (Bitmap bitmap = new Bitmap(60, 40))
            {
                control.BackColor = Color.White;
                control.Bounds = new Rectangle(0, 0, 60, 40);
                control.Target = collection;
                control.DrawToBitmap(bitmap, new Rectangle(0, 0, 60, 40));

                // Each box paints its colour inside its bounds, and (25,35) lies outside both
                // boxes, so it keeps the control's white background.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(40, 20).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(25, 35).ToArgb());
                // The collection's bounds are the union of its children: red (0,0,20,20) and blue
                // (30,10,20,20) give (0,0,50,30).
                Assert.Equal(new Rectangle(0, 0, 50, 30), collection.Bounds);

                // Growing after a paint redraws the whole target into the new buffer.
                control.Bounds = new Rectangle(0, 0, 70, 40);
                using (Bitmap grown = new Bitmap(70, 40))
                {
                    // After the control grows to 70 wide, the red box still shows in the new
                    // bitmap.
                    control.DrawToBitmap(grown, new Rectangle(0, 0, 70, 40));
                    Assert.Equal(Color.Red.ToArgb(), grown.GetPixel(5, 5).ToArgb());
                }
            }

            // A nested collection is hit in its own coordinates.
            DrawableCollection2 outer = new DrawableCollection2();
            DrawableCollection2 nested = new DrawableCollection2();
            RectangleDrawable inner = Box(Color.Green, new Rectangle(0, 0, 10, 10));
            nested.Add(inner);
            nested.Location = new Point(100, 50);
            outer.Add(nested);
            // The nested collection sits at (100,50), so the point (105,55) becomes (5,5) inside
            // it and hits the 10 by 10 green box.
            Assert.Same(inner, outer.DrawableAt(105, 55));
            // The green box was moved with its collection, so (5,5) on the outer collection hits
            // nothing.
            Assert.Null(outer.DrawableAt(5, 5));
            Assert.Equal(new IDrawable[] { inner }, outer.DrawablesAt(105, 55));

            // Siblings drawn through one Graphics each keep the caller's clip.
            using (Bitmap bitmap = new Bitmap(40, 10))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                ((IDrawable)Box(Color.Red, new Rectangle(0, 0, 10, 10))).Draw(g, Point.Empty);
                ((IDrawable)Box(Color.Blue, new Rectangle(20, 0, 10, 10))).Draw(g, Point.Empty);
                // If the first Draw left the Graphics clipped to its own bounds, the blue box at x
                // 20 to 30 would not paint and (25,5) would stay empty.
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(25, 5).ToArgb());
            }
        }

        [Fact]
        public void DistortedDrawableRedrawsWhatItsTargetChanges()
        {
            DistortedDrawable distorted = new DistortedDrawable();
            distorted.Size = new Size(20, 20);
            // Setting a size is enough for a mask to exist, before any target is set.
            Assert.NotNull(distorted.Mask);

            distorted.Target = Box(Color.Red, new Rectangle(0, 0, 20, 20));
            using (Bitmap bitmap = new Bitmap(20, 20))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                distorted.Draw(g, Point.Empty);
                distorted.Target = Box(Color.Blue, new Rectangle(0, 0, 20, 20));
                distorted.Draw(g, Point.Empty);
                // Drawing twice with a new target shows the new target's colour, not a cached
                // image of the old one.
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
            }

            // A target placed away from its parent's origin is still repainted where it shows.
            RectangleDrawable moved = Box(Color.Red, new Rectangle(30, 0, 20, 20));
            distorted.Target = moved;
            System.Collections.Generic.List<Rectangle> invalidated = new System.Collections.Generic.List<Rectangle>();
            distorted.Invalidated += delegate(object sender, InvalidatedEventArgs e) { invalidated.Add(e.Rectangle); };
            moved.Size = new Size(10, 10);
            // The target sits at x 30, yet the invalidation covers the distorted drawable's own 20
            // by 20 area.
            Assert.Contains(new Rectangle(0, 0, 20, 20), invalidated);
            // Every rectangle raised is at the origin, not offset by the target's location.
            Assert.All(invalidated, rect => Assert.Equal(Point.Empty, rect.Location));
        }

        [Fact]
        public void ViewportClampsItsOffsetToTheTarget()
        {
            ViewportDrawable viewport = new ViewportDrawable();
            viewport.Size = new Size(100, 50);
            viewport.Target = Box(Color.Red, new Rectangle(0, 0, 300, 80));

            viewport.Offset = new Point(250, -10);
            // The offset is clamped to the target less the viewport: x is at most 300 - 100 = 200,
            // and y at least 0 (its most is 80 - 50 = 30).
            Assert.Equal(new Point(200, 0), viewport.Offset);
            viewport.Offset = new Point(20, 20);
            Assert.Equal(new Point(20, 20), viewport.Offset);

            // A smaller bitmap wraps the offset into its own size.
            WrappingBitmapDrawable wrapping = new WrappingBitmapDrawable();
            wrapping.Bitmap = new Bitmap(100, 10);
            wrapping.Offset = new Point(90, 0);
            wrapping.Bitmap = new Bitmap(50, 10);
            // Offset 90 in a 100-wide bitmap wraps into a 50-wide one as 90 mod 50 = 40.
            Assert.Equal(new Point(40, 0), wrapping.Offset);
        }

        [Fact]
        public void RepeaterAndScaledSizesFollowTheTarget()
        {
            RepeaterDrawable repeater = new RepeaterDrawable();
            repeater.Target = Box(Color.Red, new Rectangle(0, 0, 30, 10));
            repeater.RepeatX = 3;
            repeater.RepeatY = 2;
            // Target size times the repeats: 30 × 3 = 90 wide and 10 × 2 = 20 high.
            Assert.Equal(new Size(90, 20), repeater.Size);

            ScaledDrawable scaled = new ScaledDrawable();
            scaled.Target = Box(Color.Red, new Rectangle(0, 0, 100, 30));
            scaled.ScaleX = 1.5f;
            scaled.ScaleY = 0.333f;
            // 100 × 1.5 gives 150, and 30 × 0.333 = 9.99 gives 10, not the 9 that truncation would
            // give.
            Assert.Equal(new Size(150, 10), scaled.Size);
        }

        [Fact]
        public void ThreadFormListsARunningThread()
        {
            SleepingThread thread = new SleepingThread("listed worker");
            thread.Start();
            try
            {
                using (ThreadForm form = new ThreadForm())
                {
                    form.Show();
                    ListView list = form.Controls.OfType<ListView>().Single();
                    ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Text == "listed worker");
                    // The second column of the worker's row shows its state.
                    Assert.Equal("Running", item.SubItems[1].Text);
                }
            }
            finally
            {
                // This runs in finally, so the worker is interrupted and waited for even when an
                // assertion fails.
                thread.Interrupt();
                thread.Join();
            }
        }
    }
}
