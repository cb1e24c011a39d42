using System.Collections;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// Compares two <see cref="MenuItem"/> isntances.
	/// </summary>
	internal class MenuItemComparer : IComparer
	{
		/// <summary>
		/// An instance of the <see cref="MenuItemComparer"/> class that can be used without instantiating a new <see cref="MenuItemComparer"/> object.
		/// </summary>
		public static readonly MenuItemComparer Default = new MenuItemComparer();

		/// <summary>
		/// Initializes a new instance of the <see cref="MenuItemComparer"/> class.
		/// </summary>
		private MenuItemComparer()
		{
		}

		/// <summary>
		/// Returns the comparison between two <see cref="MenuItem"/>.
		/// </summary>
		/// <param name="x">First <see cref="MenuItem"/> instance.</param>
		/// <param name="y">Second <see cref="MenuItem"/> instance.</param>
		/// <returns>&lt;0 if <paramref name="x"/> is less than <paramref name="y"/>, 0 if they are equal, and >0 if <paramref name="x"/> is greater than <paramref name="y"/>.</returns>
		public int Compare(object x, object y)
		{
			// Returns 0 for mixed or null arguments, so such items keep no defined order in the
			// sort.
			if (x is MenuItem && y is MenuItem)
			{
				// Culture-sensitive text comparison; items that are not both MenuItems compare as
				// equal.
				return string.Compare(((MenuItem)x).Text, ((MenuItem)y).Text);
			}
			else
			{
				return 0;
			}
		}
	}
}
