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

                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(40, 20).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(25, 35).ToArgb());
                Assert.Equal(new Rectangle(0, 0, 50, 30), collection.Bounds);
            }
        }

        [Fact]
        public void ViewportClampsItsOffsetToTheTarget()
        {
            ViewportDrawable viewport = new ViewportDrawable();
            viewport.Size = new Size(100, 50);
            viewport.Target = Box(Color.Red, new Rectangle(0, 0, 300, 80));

            viewport.Offset = new Point(250, -10);
            Assert.Equal(new Point(200, 0), viewport.Offset);
            viewport.Offset = new Point(20, 20);
            Assert.Equal(new Point(20, 20), viewport.Offset);
        }

        [Fact]
        public void RepeaterAndScaledSizesFollowTheTarget()
        {
            RepeaterDrawable repeater = new RepeaterDrawable();
            repeater.Target = Box(Color.Red, new Rectangle(0, 0, 30, 10));
            repeater.RepeatX = 3;
            repeater.RepeatY = 2;
            Assert.Equal(new Size(90, 20), repeater.Size);

            ScaledDrawable scaled = new ScaledDrawable();
            scaled.Target = Box(Color.Red, new Rectangle(0, 0, 100, 30));
            scaled.ScaleX = 1.5f;
            scaled.ScaleY = 0.333f;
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
                    Assert.Equal("Running", item.SubItems[1].Text);
                }
            }
            finally
            {
                thread.Interrupt();
                thread.Join();
            }
        }
    }
}
