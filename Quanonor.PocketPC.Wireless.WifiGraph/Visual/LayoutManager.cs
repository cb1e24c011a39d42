/*
 * Arranges its drawable children in rows from left to right, wrapping to a new row when the next
 * child would pass MaxWidth. Layout runs again when a child is added, removed or replaced, when a
 * child's size changes, when the manager's own bounds change, or when Comparer, MaxWidth or
 * Spacing gets a new value. Each run ends by raising LayoutChanged.
 */
using System;
using System.Collections;
using System.Drawing;
using Quanonor.PocketPC.Drawing.GraphicsUI;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Visual
{
	public class LayoutManager : DrawableCollection2
	{
		public LayoutManager()
		{
			_childHeight = 0;
			_comparer = null;
			_maxWidth = 240;
			_spacing = 8;
		}

		#region Private read-only properties
		private int ChildHeight
		{
			get { return _childHeight; }
		}
		#endregion Private read-only properties

		#region Public properties
		public IComparer Comparer
		{
			get { return _comparer; }
			set { if (_comparer != value) { _comparer = value; Layout(); } }
		}

		public int MaxWidth
		{
			get { return _maxWidth; }
			set { if (_maxWidth != value) { _maxWidth = value; Layout(); } }
		}

		public int Spacing
		{
			get { return _spacing; }
			set { if (_spacing != value) { _spacing = value; Layout(); } }
		}
		#endregion Public properties

		#region Event handling
		public event EventHandler LayoutChanged;

		/// <summary>
		/// Each added child is watched for size changes. The handler is removed when the child
		/// leaves, so a removed child no longer triggers layouts.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			((IDrawable)value).BoundsChanged += new BoundsChangedEventHandler(Child_BoundsChanged);
			Layout();
			base.OnInsertComplete(index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((IDrawable)value).BoundsChanged -= new BoundsChangedEventHandler(Child_BoundsChanged);
			Layout();
			base.OnRemoveComplete(index, value);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			((IDrawable)newValue).BoundsChanged += new BoundsChangedEventHandler(Child_BoundsChanged);
			((IDrawable)oldValue).BoundsChanged -= new BoundsChangedEventHandler(Child_BoundsChanged);
			Layout();
			base.OnSetComplete(index, oldValue, newValue);
		}

		protected override void OnBoundsChanged(BoundsChangedEventArgs e)
		{
			Layout();
			base.OnBoundsChanged(e);
		}

		protected virtual void OnLayoutChanged(EventArgs args)
		{
			if (LayoutChanged != null)
				LayoutChanged(this, args);
		}
		#endregion Event handling

		#region Public methods
		public void Layout()
		{
			Invalidate();

			// Sorting a copy changes the layout order without reordering the collection. With no
			// Comparer, collection order is used.
			ArrayList items = new ArrayList(this);

			if (_comparer != null)
				items.Sort(_comparer);

			int x = 0;
			int y = 0;
			int maxH = 0;

			foreach (IDrawable d in items)
			{
				// Hidden children take no space and keep their previous location.
				if (d.IsVisible)
				{
					int w = d.Width;
					int newX = MaxWidth - x - w;

					// The x != 0 test places a child wider than MaxWidth at the start of the
					// current row, without first dropping down by Spacing. Example with MaxWidth
					// 240, Spacing 8 and children 100 wide and 20 high: they land at (0,0) and
					// then (108,0). The third wraps, since 240-216-100=-76, and lands at (0,28).
					if (newX < 0 && x != 0)
					{
						x = 0;
						y += maxH + Spacing;
						maxH = 0;
					}

					d.Location = new Point(x, y);
					x += w + Spacing;
					maxH = Math.Max(maxH, d.Height);
				}
			}

			Invalidate();

			OnLayoutChanged(EventArgs.Empty);
		}

		public override void Draw(Graphics g, Point offset)
		{
			base.Draw(g, offset);
		}
		#endregion Public methods

		#region Event handling
		private void Child_BoundsChanged(object sender, BoundsChangedEventArgs e)
		{
			// Only a size change triggers a new layout. A pure move, such as the Location that
			// Layout assigns, does not.
			if (e.OldBounds.Size != ((IDrawable)sender).Size)
				Layout();
		}
		#endregion Event handling

		#region Private fields
		private int _childHeight;
		private IComparer _comparer;
		private int _maxWidth;
		private int _spacing;
		#endregion Private fields
	}
}
