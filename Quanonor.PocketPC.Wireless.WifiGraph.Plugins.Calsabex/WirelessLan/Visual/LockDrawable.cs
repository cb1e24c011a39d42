using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;

using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
  /// <summary>
  /// Represents a drawable object that draws a lock icon.
  /// </summary>
  /// <remarks>
  /// This class needed to be created because we need the ImageAttribute with it certain pixel to be made transparent (color-key).
  /// </remarks>
  public class LockDrawable : BitmapDrawable
  {
    /// <summary>
    /// Created lazily and reused for every draw.
    /// </summary>
    private ImageAttributes _imageAttribute;
    /// <summary>
    /// Constructor for LockDrawable.
    /// </summary>
    public LockDrawable()
      : base()
    {
      _imageAttribute = null;
      this.Bitmap = Helper.CreateBitmapFromResource("Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual.lock.gif");
    }

    public ImageAttributes ImageAttribute
    {
      get
      {
        if (_imageAttribute == null)
        {
          _imageAttribute = new ImageAttributes();
          // Pixels of exactly Cyan are treated as transparent when drawing.
          _imageAttribute.SetColorKey(Color.Cyan, Color.Cyan); // since this icon has no "transparent" color in it, we're making a choice
        }
        return _imageAttribute;
      }
    }
    /// <summary>
    /// Draws a transparent gif icon.
    /// </summary>
    /// <param name="g">
    /// The surface on which to draw.
    /// </param>
    /// <param name="offset">
    /// The point of which to draw at.
    /// </param>
    /// <remarks>
    /// The bitmap is drawn through ImageAttribute so that its color-key pixels are left transparent.
    /// </remarks>
    protected override void InternalDraw(Graphics g, Point offset)
    {
      if ( Bitmap != null )
      {
        Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
        rect.Offset(offset.X, offset.Y);
        // The whole source bitmap is stretched to the drawable's bounds at the given offset.
        g.DrawImage(Bitmap, rect, 0, 0, Bitmap.Width, Bitmap.Height, GraphicsUnit.Pixel, this.ImageAttribute);
      }
    }
  }
}
