/*
 * Draws one BSS's signal history as two scrolling strip charts above an information panel. Each
 * measurement from a ChartHistory becomes one pixel column in two off-screen ring-buffer bitmaps.
 * One holds an absolute bar of the signal level, the other a bar of the change from the previous
 * reading. Each bitmap is tiled twice and shown through a viewport whose offset follows the write
 * column, so the newest column sits at the right edge without moving pixels. Assigning
 * ChartHistory replays its history, and each of its Updated events then adds one column and
 * scrolls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{
    /// <summary>
    /// Represents a drawable representation of a <see cref="BssInfo"/> instance.
    /// </summary>
    public class BssDrawable
        : Drawable2
    {
        /// <summary>
        /// Width in pixels of both chart bitmaps, and so the number of columns kept before the
        /// write position wraps round and overwrites the oldest.
        /// </summary>
        private static readonly int MaxHistoryCount = 622;
        /// <summary>
        /// Color.FromArgb(int) with a six-digit value gives zero alpha, so each colour is rebuilt
        /// with alpha 255 to make it opaque. These set the absolute bar colour per data type: grey
        /// for persisted, red for playback, green for realtime.
        /// </summary>
        private static readonly SolidBrush PersistedDataSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x666666)));
        private static readonly SolidBrush PlaybackDataSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0xFF0000)));
        private static readonly SolidBrush NewDataSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x00FF00)));
        /// <summary>
        /// Cyan is the colour key of both bitmap drawables, so painting a column cyan erases it to
        /// transparent and lets the black rectangle behind show through.
        /// </summary>
        private static readonly SolidBrush CyanSolidBrush = new SolidBrush(Color.Cyan);
        /// <summary>
        /// For the relative chart each data type has one brush for a drop, one for a rise and one
        /// for no change.
        /// </summary>
        private static readonly SolidBrush PersistedRelativeNegativeSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x990000)));
        private static readonly SolidBrush PersistedRelativePositiveSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x000099)));
        private static readonly SolidBrush PersistedRelativeZeroSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x999999)));
        private static readonly SolidBrush PlaybackRelativeNegativeSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0xFF3300)));
        private static readonly SolidBrush PlaybackRelativePositiveSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x0033FF)));
        private static readonly SolidBrush PlaybackRelativeZeroSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0xFFFFFF)));
        private static readonly SolidBrush RealtimeRelativeNegativeSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0xFF3300)));
        private static readonly SolidBrush RealtimeRelativePositiveSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x0033FF)));
        private static readonly SolidBrush RealtimeRelativeZeroSolidBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0xFFFFFF)));
        /// <summary>
        /// Height reserved for the information panel; the charts get whatever is left above it.
        /// </summary>
        private static readonly int PanelHeight = 15;
        private static readonly ImageAttributes ImageAttr = Helper.CreateImageAttributes(Color.Cyan, Color.Cyan);

        /// <summary>
        /// Absolute chart pipeline: the bitmap, its Graphics, a colour-keyed drawable, a repeater
        /// that tiles it twice, and a distorted wrapper that Relayout sizes.
        /// </summary>
        private Bitmap _absoluteChartBitmap;
        private BitmapDrawable _absoluteChartBitmapDrawable;
        private RepeaterDrawable _absoluteChartBitmapRepeater;
        private Graphics _absoluteChartBitmapGraphics;
        private DistortedDrawable _distortedAbsoluteChart;

        /// <summary>
        /// Relative chart pipeline, built the same way; its bitmap is 141 rows, 70 above and 70
        /// below a one-pixel centre row at 70.
        /// </summary>
        private Bitmap _relativeChartBitmap;
        private BitmapDrawable _relativeChartBitmapDrawable;
        private RepeaterDrawable _relativeChartBitmapRepeater;
        private Graphics _relativeChartBitmapGraphics;
        private DistortedDrawable _distortedRelativeChart;

        private DrawableCollection2 _charts;
        private ViewportDrawable _chartViewport;
        /// <summary>
        /// Column the next measurement is written to, kept in 0 to MaxHistoryCount - 1;
        /// UpdateViewport scrolls by it.
        /// </summary>
        private int _chartOffset;
        
        private ChartHistory _chartHistory;
        private InformationPanelDrawable _informationPanel;
        private RectangleDrawable _rectangle;
        /// <summary>
        /// Holds the background rectangle, the chart viewport and the panel, in that drawing order,
        /// and relays their invalidations.
        /// </summary>
        private DrawableCollection2 _rootContainer;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public BssDrawable()
        {
            _absoluteChartBitmap = new Bitmap(MaxHistoryCount, 70);
            _absoluteChartBitmapGraphics = Graphics.FromImage(_absoluteChartBitmap);
            _absoluteChartBitmapDrawable = new BitmapDrawable();
            _absoluteChartBitmapDrawable.BackColor = Color.Cyan;
            _absoluteChartBitmapDrawable.Bitmap = _absoluteChartBitmap;
            _absoluteChartBitmapDrawable.ColorKey = Color.Cyan;
            _absoluteChartBitmapRepeater = new RepeaterDrawable();
            // Tiling twice lets the viewport show the end of the buffer followed by its start once
            // the write column has wrapped.
            _absoluteChartBitmapRepeater.RepeatX = 2;
            _absoluteChartBitmapRepeater.Target = _absoluteChartBitmapDrawable;
            _distortedAbsoluteChart = new DistortedDrawable();
            _distortedAbsoluteChart.Target = _absoluteChartBitmapRepeater;

            _relativeChartBitmap = new Bitmap(MaxHistoryCount, 141);
            _relativeChartBitmapGraphics = Graphics.FromImage(_relativeChartBitmap);
            _relativeChartBitmapDrawable = new BitmapDrawable();
            _relativeChartBitmapDrawable.BackColor = Color.Cyan;
            _relativeChartBitmapDrawable.ColorKey = Color.Cyan;
            _relativeChartBitmapDrawable.Bitmap = _relativeChartBitmap;
            _relativeChartBitmapRepeater = new RepeaterDrawable();
            _relativeChartBitmapRepeater.RepeatX = 2;
            _relativeChartBitmapRepeater.Target = _relativeChartBitmapDrawable;
            _distortedRelativeChart = new DistortedDrawable();
            _distortedRelativeChart.Target = _relativeChartBitmapRepeater;

            _charts = new DrawableCollection2();
            _charts.Add(_distortedAbsoluteChart);
            _charts.Add(_distortedRelativeChart);
            _chartViewport = new ViewportDrawable();
            _chartViewport.Target = _charts;
            _chartViewport.Location = new Point(1, 1);

            _rectangle = new RectangleDrawable();
            _rectangle.BackColor = Color.Black;
            _informationPanel = new InformationPanelDrawable();

            _rootContainer = new DrawableCollection2();
            // Invalidations from the whole tree arrive through this one handler.
            _rootContainer.Invalidated += new InvalidatedEventHandler(ProcessInvalidated);
            _rootContainer.Add(_rectangle);
            _rootContainer.Add(_chartViewport);
            _rootContainer.Add(_informationPanel);

            _chartOffset = 0;
            // Sizes the children from the current bounds; it runs again on every bounds change.
            Relayout();
        }

        /// <summary>
        /// Gets the drawable <see cref="BssInfo"/>.
        /// </summary>
        public BssInfo BssInfo
        {
            get
            {
                // Null while no history is assigned.
                if (this.ChartHistory == null) return null;
                return this.ChartHistory.BssInfo;
            }
        }

        /// <summary>
        /// The underlying chart history.
        /// </summary>
        public ChartHistory ChartHistory
        {
            get
            {
                return _chartHistory;
            }
            set
            {
                // Unhooks the previous history so it stops drawing into this chart; removal
                // matches the delegate by target and method.
                if (_chartHistory != null)
                {
                    _chartHistory.Updated -= new UpdatedEventHandler(ProcessChartHistoryUpdated);
                }
                _chartHistory = value;
                if (_chartHistory != null)
                {
                    _chartHistory.Updated += new UpdatedEventHandler(ProcessChartHistoryUpdated);
                    // A new history replaces the whole picture. Setting null only unhooks and
                    // leaves the bitmaps alone, which DestroyChart relies on.
                    RedrawChart();
                }
            }
        }

        /// <summary>
        /// Disposes of resources used by this instance.
        /// </summary>
        /// <param name="disposing">If true, clears all managed resources (cannot clear referenced instances not owned by this instance).</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The drawables are released only on the disposing path.
                DestroyChart();
            }
            base.Dispose(disposing);
        }

        #region DestroyChart Method
        /// <summary>
        /// Tears down each chart innermost first, detaching every object from its holder before
        /// disposing it, so no drawable keeps a reference to a disposed one. Each step checks for
        /// null and clears the field.
        /// </summary>
        private void DestroyChart()
        {
            if (_absoluteChartBitmapGraphics != null)
            {
                _absoluteChartBitmapGraphics.Dispose();
                _absoluteChartBitmapGraphics = null;
            }
            if (_absoluteChartBitmap != null)
            {
                _absoluteChartBitmapDrawable.Bitmap = null;
                _absoluteChartBitmap.Dispose();
                _absoluteChartBitmap = null;
            }
            if (_absoluteChartBitmapDrawable != null)
            {
                _absoluteChartBitmapRepeater.Target = null;
                _absoluteChartBitmapDrawable.Dispose();
                _absoluteChartBitmapDrawable = null;
            }
            if (_absoluteChartBitmapRepeater != null)
            {
                _distortedAbsoluteChart.Target = null;
                _absoluteChartBitmapRepeater.Dispose();
                _absoluteChartBitmapRepeater = null;
            }
            if (_distortedAbsoluteChart != null)
            {
                _charts.Remove(_distortedAbsoluteChart);
                _distortedAbsoluteChart.Dispose();
                _distortedAbsoluteChart = null;
            }

            if (_relativeChartBitmapGraphics != null)
            {
                _relativeChartBitmapGraphics.Dispose();
                _relativeChartBitmapGraphics = null;
            }
            if (_relativeChartBitmap != null)
            {
                _relativeChartBitmapDrawable.Bitmap = null;
                _relativeChartBitmap.Dispose();
                _relativeChartBitmap = null;
            }
            if (_relativeChartBitmapDrawable != null)
            {
                _relativeChartBitmapRepeater.Target = null;
                _relativeChartBitmapDrawable.Dispose();
                _relativeChartBitmapDrawable = null;
            }
            if (_relativeChartBitmapRepeater != null)
            {
                _distortedRelativeChart.Target = null;
                _relativeChartBitmapRepeater.Dispose();
                _relativeChartBitmapRepeater = null;
            }
            if (_distortedRelativeChart != null)
            {
                _charts.Remove(_distortedRelativeChart);
                _distortedRelativeChart.Dispose();
                _distortedRelativeChart = null;
            }

            if (_charts != null)
            {
                _chartViewport.Target = null;
                _charts.Dispose();
                _charts = null;
            }
            if (_rectangle != null)
            {
                _rootContainer.Remove(_rectangle);
                _rectangle.Dispose();
                _rectangle = null;
            }
            if (_chartViewport != null)
            {
                _rootContainer.Remove(_chartViewport);
                _chartViewport.Dispose();
                _chartViewport = null;
            }
            if (_informationPanel != null)
            {
                _rootContainer.Remove(_informationPanel);
                _informationPanel.Dispose();
                _informationPanel = null;
            }
            if (_rootContainer != null)
            {
                _rootContainer.Dispose();
                _rootContainer = null;
            }

            // Unhooks the Updated handler last; the setter does not redraw for null, so the
            // disposed bitmaps are not touched.
            this.ChartHistory = null;
        }
        #endregion

        #region RedrawChart Method
        /// <summary>
        /// Rebuilds both bitmaps from the history: clears them to the colour key, replays at most
        /// the last 622 readings from column 0, then wraps the offset. With 1000 readings, indices
        /// 378 to 999 fill columns 0 to 621 and the offset wraps from 622 to 0; with 100 readings
        /// it ends at 100.
        /// </summary>
        private void RedrawChart()
        {
            _chartOffset = 0;
            _absoluteChartBitmapGraphics.Clear(_absoluteChartBitmapDrawable.BackColor);
            _relativeChartBitmapGraphics.Clear(_relativeChartBitmapDrawable.BackColor);

            if (this.ChartHistory != null)
            {
                RssiData lastData = null;
                StopWatch stopWatch = new StopWatch();
                for (int index = Math.Max(0, this.ChartHistory.Count - MaxHistoryCount); index < this.ChartHistory.Count; index++)
                {
                    RssiData data = this.ChartHistory[index];
                    DrawAbsoluteChartLine(data, _chartOffset, false);
                    // The first replayed reading has no predecessor here, so it gets no relative
                    // column.
                    if (lastData != null)
                    {
                        DrawRelativeChartLine(data, lastData, _chartOffset, false);
                    }
                    _chartOffset++;
                    lastData = data;
                }
                _chartOffset = Helper.WrapValue(_chartOffset, 0, MaxHistoryCount);
            }
            // Scrolls so the last replayed column lands at the viewport's right edge.
            UpdateViewport();
        }
        #endregion

        #region ProcessChartHistoryUpdated Method
        private void ProcessChartHistoryUpdated(object sender, UpdatedEventArgs args)
        {
            // Returns once disposed, since the panel and bitmaps have been released.
            if (this.IsDisposed) return;
            _informationPanel.Update(args.Bss);

            // The history that raised the event supplies both the new reading and the one before
            // it.
            RssiData currentRssiData = ((ChartHistory)sender).CurrentRssiData;
            RssiData lastRssiData = ((ChartHistory)sender).LastRssiData;
            DrawData(currentRssiData, lastRssiData);
            UpdateViewport();
        }

        /// <summary>
        /// Draws the new reading into the current column, invalidates just that one-pixel column of
        /// each bitmap, and advances the column. From 621 it wraps to 0, overwriting the oldest
        /// column.
        /// </summary>
        private void DrawData(RssiData currentRssiData, RssiData lastRssiData)
        {
            DrawAbsoluteChartLine(currentRssiData, _chartOffset, true);
            _absoluteChartBitmapDrawable.Invalidate(new Rectangle(_chartOffset, 0, 1, _absoluteChartBitmap.Height));

            // Without a previous reading the relative column is left as it is.
            if (lastRssiData != null)
            {
                DrawRelativeChartLine(currentRssiData, lastRssiData, _chartOffset, true);
                _relativeChartBitmapDrawable.Invalidate(new Rectangle(_chartOffset, 0, 1, _relativeChartBitmap.Height));
            }
            _chartOffset = Helper.WrapValue(_chartOffset + 1, 0, MaxHistoryCount);
        }

        /// <summary>
        /// Draws a single column of the absolute signal strength chart.
        /// </summary>
        /// <param name="data">The measurement to draw.</param>
        /// <param name="offsetX">The column to draw at.</param>
        /// <param name="clearBackground">In certain circumstances, clearing the background is redundant.</param>
        public void DrawAbsoluteChartLine(RssiData data, int offsetX, bool clearBackground)
        {
            // Bar height is the reading plus 90, bounded to 0 to the 70-row bitmap height, drawn
            // upward from the bottom. A reading of -60 gives 30, filling rows 40 to 69; a reading
            // of -90 or below gives an empty bar.
            int height = _absoluteChartBitmap.Height;
            int clippedValue = Helper.BoundValue(data.Value + 90, 0, height);
            SolidBrush fillBrush;
            switch (data.Type)
            {
                case RssiData.RssiDataType.Persisted:
                    fillBrush = PersistedDataSolidBrush;
                    break;
                case RssiData.RssiDataType.Playback:
                    fillBrush = PlaybackDataSolidBrush;
                    break;
                case RssiData.RssiDataType.Realtime:
                    fillBrush = NewDataSolidBrush;
                    break;
                // Any other data type throws before anything is drawn.
                default: // Unknown
                    throw new InvalidOperationException();
            }
            if (clearBackground)
            {
                // Erasing to cyan is needed when a wrapped column still holds an old bar;
                // RedrawChart passes false because it has just cleared the whole bitmap.
                _absoluteChartBitmapGraphics.FillRectangle(CyanSolidBrush, _chartOffset, 0, 1, _absoluteChartBitmap.Height);
            }
            _absoluteChartBitmapGraphics.FillRectangle(fillBrush, offsetX, height - clippedValue, 1, clippedValue);
        }

        private void DrawRelativeChartLine(RssiData data, RssiData lastData, int x, bool clearBackground)
        {
            // The change from the previous reading is bounded to 70 either way, the rows on each
            // side of the centre. A rise of 5 fills rows 65 to 69; a drop of 5 fills rows 70 to
            // 74.
            int value = Helper.BoundValue(data.Value - lastData.Value, -70, 70);
            SolidBrush fillBrush;
            switch (data.Type)
            {
                case RssiData.RssiDataType.Persisted:
                    if (value < 0)
                    {
                        fillBrush = PersistedRelativeNegativeSolidBrush;
                    }
                    else if (value > 0)
                    {
                        fillBrush = PersistedRelativePositiveSolidBrush;
                    }
                    else
                    {
                        fillBrush = PersistedRelativeZeroSolidBrush;
                    }
                    break;
                case RssiData.RssiDataType.Playback:
                    if (value < 0)
                    {
                        fillBrush = PlaybackRelativeNegativeSolidBrush;
                    }
                    else if (value > 0)
                    {
                        fillBrush = PlaybackRelativePositiveSolidBrush;
                    }
                    else
                    {
                        fillBrush = PlaybackRelativeZeroSolidBrush;
                    }
                    break;
                case RssiData.RssiDataType.Realtime:
                    if (value < 0)
                    {
                        fillBrush = RealtimeRelativeNegativeSolidBrush;
                    }
                    else if (value > 0)
                    {
                        fillBrush = RealtimeRelativePositiveSolidBrush;
                    }
                    else
                    {
                        fillBrush = RealtimeRelativeZeroSolidBrush;
                    }
                    break;
                default: // Unknown
                    throw new InvalidOperationException();
            }
            if (clearBackground)
            {
                _relativeChartBitmapGraphics.FillRectangle(CyanSolidBrush, _chartOffset, 0, 1, _relativeChartBitmap.Height);
            }
            // A rise draws upward from the centre line and a drop downward from it.
            _relativeChartBitmapGraphics.FillRectangle(fillBrush, x, Math.Min(70, 70 - value), 1, Math.Abs(value));
            // Always marks the centre row in the same brush, so an unchanged reading still shows
            // as one pixel.
            _relativeChartBitmapGraphics.FillRectangle(fillBrush, x, 70, 1, 1);
        }
        #endregion

        #region Positioning/Offsetting/Track events Methods
        /// <summary>
        /// Raises the <see cref="Drawable2.BoundsChanged"/> event.
        /// </summary>
        /// <param name="args">A <see cref="BoundsChangedEventArgs"/> instance that contains the data for this event.</param>
        protected override void OnBoundsChanged(BoundsChangedEventArgs args)
        {
            // Lays out the children before the base raises the event, so handlers see them already
            // sized.
            Relayout();
            base.OnBoundsChanged(args);
        }

        private void Relayout()
        {
            // Charts take the height left above the panel, never below zero. The charts and the
            // viewport are inset one pixel inside the black rectangle, which frames them.
            int chartHeight = Math.Max(0, this.Height - BssDrawable.PanelHeight);

            _distortedAbsoluteChart.Size = new Size(_distortedAbsoluteChart.Target.Width, chartHeight - 2);
            // Both wrappers take the width of the tiled strip, so the viewport can scroll across
            // the whole doubled width.
            _distortedRelativeChart.Size = new Size(_distortedAbsoluteChart.Target.Width, chartHeight - 2);
            _chartViewport.Size = new Size(this.Width - 2, chartHeight - 2);
            _chartViewport.Location = new Point(1, 1);

            _rectangle.Size = new Size(this.Width, chartHeight);

            // The panel is given the full size of this drawable.
            _informationPanel.Size = Size;
            UpdateViewport();
        }

        /// <summary>
        /// Puts the column just before the write position at the viewport's right edge. With
        /// MaxHistoryCount 622, a 200-pixel viewport and offset 10, the offset is 432, showing
        /// columns 432 to 621 of the first tile and 0 to 9 of the second, column 9 being the
        /// newest.
        /// </summary>
        private void UpdateViewport()
        {
            int offsetX = BssDrawable.MaxHistoryCount - _chartViewport.Width + _chartOffset;
            _chartViewport.Offset = new Point(offsetX, 0);
        }
        #endregion

        #region Drawable members
        /// <summary>
        /// Draws the charts and the information panel.
        /// </summary>
        /// <param name="g">The graphics.</param>
        /// <param name="offset">The offset.</param>
        protected override void InternalDraw(System.Drawing.Graphics g, System.Drawing.Point offset)
        {
            // Visibility follows the settings at every paint, so toggling them takes effect on the
            // next draw.
            _distortedAbsoluteChart.IsVisible = Settings.Default.DisplayAbsoluteMeasurements;
            _distortedRelativeChart.IsVisible = Settings.Default.DisplayRelativeMeasurements;

            _rootContainer.Draw(g, offset);
        }

        /// <summary>
        /// Rectangles arrive in the sender's own coordinates; shifting them by its position turns
        /// them into this drawable's coordinates before they are passed up.
        /// </summary>
        private void ProcessInvalidated(object sender, InvalidatedEventArgs e)
        {
            if (this.IsDisposed) return;
            
            IDrawable drawable = (IDrawable)sender;
            System.Drawing.Rectangle rectangle = e.Rectangle;
            rectangle.Offset(drawable.Left, drawable.Top);
            base.Invalidate(rectangle);
        }
        #endregion
    }
}
