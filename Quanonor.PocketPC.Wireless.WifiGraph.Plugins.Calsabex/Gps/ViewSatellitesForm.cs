/*
 * Shows live GPS data from a Feeder: a bar chart of satellite signal strength, plus text boxes for
 * position, time and connection state. The constructor subscribes to the feeder's DataReceived,
 * Started and Stopped events. Each proxy handler hands its event to EventDispatcher.Invoke with
 * the form as target, and Feeder_DataReceived routes each entry by its type to a Process method.
 * Satellite arrays are stored under a lock and read under the same lock when the chart is painted
 * onto an off-screen bitmap. On close, the handlers are detached and the feeder reference is
 * dropped.
 */
using System;
using System.Text;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

using Quanonor.PocketPC;
using Quanonor.PocketPC.Gps.Nmea;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Math;
using Quanonor.PocketPC.TheLibrary.Screen;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq;

using ScreenOrientation = Quanonor.PocketPC.TheLibrary.Screen.ScreenOrientation;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Gps
{
	public class ViewSatellitesForm : Form
	{
		/// <summary>
		/// Overrides background painting with nothing, so no erase happens before the Paint handler
		/// draws the bitmap over the whole client rectangle.
		/// </summary>
		private class TransparentPanel : Panel
		{
			protected override void OnPaintBackground(PaintEventArgs e)
			{
			}
			public TransparentPanel()
			{
			}
		}

		private TextBox gpsStatusTextBox;
		private MainMenu mainMenu;
		private MenuItem exitMenuItem;
		private TextBox currentTimeTextBox;
		private Label gpsSatellitesLabel;
		private TextBox stateTextBox;

		private Feeder _feeder;

		private Panel _satellitePanel = null;
		/// <summary>
		/// Off-screen drawing surface for the chart; it and its Graphics are created together in
		/// SetupSatelliteBitmap and released together in DestroySatelliteBitmap.
		/// </summary>
		private Bitmap _satelliteBitmap = null;
		private Graphics _satelliteBitmapGraphics = null;

		/// <summary>
		/// Latest satellite list, replaced whole on each satellite-info entry; reads and writes
		/// both lock _satellitesInViewSyncObject.
		/// </summary>
		private Satellite[] _satellitesInView = null;
		private Object _satellitesInViewSyncObject = null;

		/*===========================-constructors-============================*/

		public ViewSatellitesForm(Feeder feeder)
			: base()
		{
			// Controls must exist before anything else, and the panel must be created before
			// LayoutComponent, which sets _satellitePanel.Bounds.
			this.InitializeComponent();
			this._feeder = feeder;
			this._satellitesInViewSyncObject = new object();

			this.SetupSatellitePanel();

			this.LayoutComponent();
			this.Resize += new EventHandler(ViewSatellitesForm_Resize);

			this.LayoutComponent();
			// Subscriptions come last, so no data entry reaches the form before its controls and
			// bitmap are ready.
			this.Feeder.DataReceived += new DataReceivedEventHandler(Feeder_DataReceived_Proxy);
			this.Feeder.Started += new EventHandler(Feeder_Started_Proxy);
			this.Feeder.Stopped += new EventHandler(Feeder_Stopped_Proxy);
		}

		/// <summary>
		/// The bitmap is not a child control, so base.Dispose does not release it;
		/// DestroySatelliteBitmap does.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			this.DestroySatelliteBitmap();
		}

		private void InitializeComponent()
		{
			this.gpsStatusTextBox = new System.Windows.Forms.TextBox();
			this.stateTextBox = new System.Windows.Forms.TextBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.currentTimeTextBox = new System.Windows.Forms.TextBox();
			this.gpsSatellitesLabel = new System.Windows.Forms.Label();

			// 
			// gpsStatusTextBox
			// 
			this.gpsStatusTextBox.Location = new System.Drawing.Point(8, 136);
			this.gpsStatusTextBox.Multiline = true;
			this.gpsStatusTextBox.ReadOnly = true;
			this.gpsStatusTextBox.Size = new System.Drawing.Size(224, 72);
			this.gpsStatusTextBox.Text = "";

			// 
			// stateTextBox
			// 
			this.stateTextBox.Location = new System.Drawing.Point(8, 240);
			this.stateTextBox.ReadOnly = true;
			this.stateTextBox.Size = new System.Drawing.Size(224, 22);
			this.stateTextBox.Text = "";

			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.exitMenuItem);

			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);

			// 
			// currentTimeTextBox
			// 
			this.currentTimeTextBox.Location = new System.Drawing.Point(8, 216);
			this.currentTimeTextBox.ReadOnly = true;
			this.currentTimeTextBox.Size = new System.Drawing.Size(224, 22);
			this.currentTimeTextBox.Text = "";

			// 
			// gpsSatellitesLabel
			// 
			this.gpsSatellitesLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.gpsSatellitesLabel.Location = new System.Drawing.Point(8, 8);
			this.gpsSatellitesLabel.Size = new System.Drawing.Size(224, 20);
			this.gpsSatellitesLabel.Text = "GPS Satellites";

			// 
			// window
			// 
			this.Controls.Add(this.gpsSatellitesLabel);
			this.Controls.Add(this.gpsStatusTextBox);
			this.Controls.Add(this.stateTextBox);
			this.Controls.Add(this.currentTimeTextBox);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Text = "View Satellites";
			this.Closed += new EventHandler(ViewSatellitesForm_Closed);
			this.Paint += new PaintEventHandler(ViewSatellitesForm_Paint);
		}

		/*=========================-protected interface-========================*/
		/*------------------------(access to attributes)-------------------------*/

		protected Feeder Feeder
		{
			get
			{
				return this._feeder;
			}
		}

		protected Panel SatellitePanel
		{
			get
			{
				return this._satellitePanel;
			}
		}

		protected Bitmap SatelliteBitmap
		{
			get
			{
				return this._satelliteBitmap;
			}
		}

		protected Graphics SatelliteBitmapGraphics
		{
			get
			{
				return this._satelliteBitmapGraphics;
			}
		}

		/// <summary>
		/// Returns the array reference itself without taking the lock; callers that need a stable
		/// view should lock SatellitesInViewSyncObject.
		/// </summary>
		protected Satellite[] GetSatellitesInView()
		{
			return this._satellitesInView;
		}

		protected Object SatellitesInViewSyncObject
		{
			get
			{
				return this._satellitesInViewSyncObject;
			}
		}

		/*----------------------------(other private methods)----------------------*/

		private void SetupSatellitePanel()
		{
			// Guarded so that repeated calls do not create a second panel or attach a second Paint
			// handler.
			if (this._satellitePanel == null)
			{
				this._satellitePanel = new TransparentPanel();
				this._satellitePanel.Bounds = new Rectangle(8, 32, 224, 96);
				this._satellitePanel.Paint += new PaintEventHandler(satellitePanel_Paint);
				this._satellitePanel.Parent = this;
				this.SetupSatelliteBitmap();
			}
		}

		private void SetupSatelliteBitmap()
		{
			// Releases any earlier bitmap and Graphics first, so calling this again does not leave
			// the old objects undisposed.
			this.DestroySatelliteBitmap();

			// The size matches the small-screen panel. On large screens the panel grows to 448x192
			// and the bitmap is stretched over it.
			this._satelliteBitmap = new Bitmap(224, 96);
			this._satelliteBitmapGraphics = Graphics.FromImage(this.SatelliteBitmap);

			this.ClearSatelliteBitmap();
		}

		private void DestroySatelliteBitmap()
		{
			if (this._satelliteBitmap != null)
			{
				this._satelliteBitmap.Dispose();
				this._satelliteBitmap = null;
			}

			if (this._satelliteBitmapGraphics != null)
			{
				this._satelliteBitmapGraphics.Dispose();
				this._satelliteBitmapGraphics = null;
			}
		}

		private void ClearSatelliteBitmap()
		{
			// Fills the chart background and draws a 1-pixel border; the -1 keeps the right and
			// bottom edges inside a 224x96 bitmap.
			this.SatelliteBitmapGraphics.Clear(Color.LightGray);
			using (Pen borderPen = new Pen(Color.Black))
				this.SatelliteBitmapGraphics.DrawRectangle(borderPen, new Rectangle(0, 0, this._satelliteBitmap.Width - 1, this._satelliteBitmap.Height - 1));
		}

		private void satellitePanel_Paint(Object sender, PaintEventArgs e)
		{
			this.ClearSatelliteBitmap();

			// Always draws 12 slots. Satellites beyond the twelfth are not shown, and empty slots
			// get a 3-pixel stub labelled "XX".
			for (int counter = 0; counter < 12; counter++)
			{
				Rectangle bounds;
				String measurement;

				// The lock covers only copying values out of the array, so drawing is done outside
				// it.
				lock (this.SatellitesInViewSyncObject)
				{
					if ((this._satellitesInView != null)&&(counter < this._satellitesInView.Length))
					{
						Satellite satellite = this._satellitesInView[counter];

						// Maps signal-to-noise ratio to a bar height: clamp to 30..60, scale that
						// 30-unit range to 0..64 pixels, then enforce at least 3 pixels. For
						// example, 45 gives 15*64/30 = 32; 20 gives 0, raised to 3; 60 or more
						// gives 64.
						int height = Math.Min(60, Math.Max(30, satellite.SignalToNoiseRatio));
						height = (height - 30) * 64 / 30;
						height = Math.Min(64, Math.Max(3, height));

						// The bar's top is height pixels above the baseline at y=76, so it grows
						// upward; slots are 16 pixels apart with a 16-pixel left margin.
						bounds = new Rectangle(counter * 16 + 16, 76 - height, 14, height);
						// "D2" pads single-digit ids, so id 5 prints as "05".
						measurement = satellite.Id.ToString("D2", CultureInfo.InvariantCulture);
					}
					else
					{
						bounds = new Rectangle(counter * 16 + 16, 76 - 3, 14, 3);
						measurement = "XX";
					}
				}

				Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
				// The label width is measured so it can be centred under the 14-pixel-wide bar.
				SizeF size = this.SatelliteBitmapGraphics.MeasureString(measurement, font);

				using (SolidBrush barBrush = new SolidBrush(Color.FromArgb(255, Color.FromArgb(0x666666))))
					this.SatelliteBitmapGraphics.FillRectangle(barBrush, bounds);
				// DrawRectangle draws one pixel wider and taller than its size, so shrinking by
				// one puts the outline on the filled area's edge.
				bounds.Height--;
				bounds.Width--;
				using (Pen outlinePen = new Pen(Color.Black))
					this.SatelliteBitmapGraphics.DrawRectangle(outlinePen, bounds);

				using (SolidBrush textBrush = new SolidBrush(Color.Black))
					this.SatelliteBitmapGraphics.DrawString(
						measurement, font,
						textBrush,
						bounds.X + 7 - (size.Width / 2), 76 + 2);
				font.Dispose();
			}

			// The 224x96 bitmap is scaled to whatever size the panel currently has.
			e.Graphics.DrawImage(SatelliteBitmap, this._satellitePanel.ClientRectangle);
		}

		/*========================-event handling methods-======================*/

		private void ProcessConnectedDataEntry(ConnectedDataEntry entry)
		{
			// Called when a ConnectedDataEntry arrives and shows its ComPort in the state box.
			this.stateTextBox.Text = string.Format("Connected to {0}", entry.ComPort);
		}

		private void ProcessDisconnectedDataEntry(DisconnectedDataEntry entry)
		{
			this.stateTextBox.Text = "Disconnected";
		}

		/// <summary>
		/// Formats hemisphere letter, whole degrees and decimal minutes. For example, latitude
		/// -37.5 gives "S37°30.000", because the fraction 0.5 times 60 is 30.
		/// </summary>
		private void ProcessLocationDataEntry(LocationDataEntry entry)
		{
			StringBuilder latLon = new StringBuilder();

			latLon.Append("Pos: ");
			if (entry.Latitude < 0)
			{
				latLon.Append("S");
			}
			else
			{
				latLon.Append("N");
			}

			float latitude = System.Math.Abs(entry.Latitude);
			latLon.Append(System.Math.Floor(latitude));
			latLon.Append("°");
			latLon.Append(((latitude - System.Math.Floor(latitude)) * 60).ToString("F3"));
			latLon.Append(", ");

			if (entry.Longitude < 0)
			{
				latLon.Append("W");
			}
			else
			{
				latLon.Append("E");
			}

			float longitude = System.Math.Abs(entry.Longitude);
			latLon.Append(System.Math.Floor(longitude));
			latLon.Append("°");
			latLon.Append(((longitude - System.Math.Floor(longitude)) * 60).ToString("F3"));
			latLon.Append("\r\n");

			latLon.Append("Alt: ");
			latLon.Append(entry.Altitude);
			latLon.Append(" meters\r\nSpeed: ");
			// Speed is converted from knots to both mph and km/h, each shown with two decimals.
			latLon.Append(UnitConverter.KnotsToMilesPerHour(entry.Speed).ToString("F2"));
			latLon.Append(" mph (");
			latLon.Append(UnitConverter.KnotsToKilometersPerHour(entry.Speed).ToString("F2"));
			latLon.Append(" km/h)");
			latLon.Append("\r\n");

			latLon.Append("Status: ");
			if (entry.IsValid == true)
			{
				latLon.Append("Valid");
			}
			else
			{
				latLon.Append("Invalid");
			}

			gpsStatusTextBox.Text = latLon.ToString();
			// Repaints the chart. Satellite-info entries only store the array, so the bars update
			// on the next location entry.
			this.SatellitePanel.Invalidate();
		}

		private void ProcessTimeDataEntry(TimeDataEntry entry)
		{
			// "HH" is a 24-hour clock, so morning and afternoon times differ.
			this.currentTimeTextBox.Text = entry.GetLocalTime().ToString("yy-MMM-dd, HH:mm:ss", CultureInfo.InvariantCulture);
		}

		private void ProcessSatelliteInfoDataEntry(SatelliteInfoDataEntry entry)
		{
			lock (this._satellitesInViewSyncObject)
			{
				// Assigning under the lock keeps a paint from reading the array while it is being
				// replaced.
				this._satellitesInView = (Satellite[]) entry.GetSatellites();
			}
		}

		private void ViewSatellitesForm_Closed(Object sender, EventArgs e)
		{
			// The handlers are removed through new delegate instances that match the ones added in
			// the constructor by target and method.
			this.Feeder.DataReceived -= new DataReceivedEventHandler(Feeder_DataReceived_Proxy);
			this.Feeder.Started -= new EventHandler(Feeder_Started_Proxy);
			this.Feeder.Stopped -= new EventHandler(Feeder_Stopped_Proxy);

			// After this, the proxies' sender checks no longer match any feeder.
			this._feeder = null;
		}

		private void scanGpsMenuItem_Click(Object sender, EventArgs e)
		{
			GpsManager.Default.ScanAvailablePorts(TimeSpan.FromSeconds(3));
		}

		private void Feeder_DataReceived_Proxy(object sender, DataReceivedEventArgs e)
		{
			// Only events from this form's own feeder are acted on.
			if (this.Feeder == sender)
			{
				EventDispatcher.Invoke(this, new EventHandler(this.Feeder_DataReceived), sender, e);
			}
		}

		/// <summary>
		/// Handles at most one entry per event; types not listed here are ignored.
		/// </summary>
		private void Feeder_DataReceived(object sender, EventArgs e)
		{
			DataReceivedEventArgs args = (DataReceivedEventArgs)e;

			if (args.Value is ConnectedDataEntry)
			{
				this.ProcessConnectedDataEntry((ConnectedDataEntry)args.Value);
				return;
			}
			else if (args.Value is DisconnectedDataEntry)
			{
				this.ProcessDisconnectedDataEntry((DisconnectedDataEntry)args.Value);
				return;
			}
			else if (args.Value is LocationDataEntry)
			{
				this.ProcessLocationDataEntry((LocationDataEntry)args.Value);
				return;
			}
			else if (args.Value is SatelliteInfoDataEntry)
			{
				this.ProcessSatelliteInfoDataEntry((SatelliteInfoDataEntry)args.Value);
				return;
			}
			else if (args.Value is TimeDataEntry)
			{
				this.ProcessTimeDataEntry((TimeDataEntry)args.Value);
				return;
			}
		}

		private void Feeder_Started_Proxy(object sender, EventArgs e)
		{
			if (this.Feeder == sender)
			{
				EventDispatcher.Invoke(this, new EventHandler(this.Feeder_Started), sender, e);
			}
		}

		/// <summary>
		/// Does nothing yet; the proxy still routes Started events here.
		/// </summary>
		private void Feeder_Started(object sender, EventArgs e)
		{
		}

		private void Feeder_Stopped_Proxy(object sender, EventArgs e)
		{
			if (this.Feeder == sender)
			{
				EventDispatcher.Invoke(this, new EventHandler(this.Feeder_Stopped), sender, e);
			}
		}

		private void Feeder_Stopped(object sender, EventArgs e)
		{
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void ViewSatellitesForm_Paint(object sender, PaintEventArgs e)
		{
			FormHelper.DrawRuler(e.Graphics);
		}

		private void ViewSatellitesForm_Resize(object sender, EventArgs args)
		{
			this.LayoutComponent();
		}

		private void LayoutComponent()
		{
			// Orientations not listed in the switch leave every control's bounds unchanged.
			ScreenOrientation orientation = Quanonor.PocketPC.TheLibrary.Screen.OrientationAware.GetOrientation();

			switch (orientation)
			{
				case ScreenOrientation.QvgaPortrait: LayoutComponentForQvgaPortrait(); break;
				case ScreenOrientation.QvgaLandscape: LayoutComponentForQvgaLandscape(); break;
				case ScreenOrientation.QvgaSquare: LayoutComponentForQvgaSquare(); break;
				case ScreenOrientation.VgaPortrait: LayoutComponentForVgaPortrait(); break;
				case ScreenOrientation.VgaLandscape: LayoutComponentForVgaLandscape(); break;
				case ScreenOrientation.VgaSquare: LayoutComponentForVgaSquare(); break;
			}
		}

		/// <summary>
		/// The three QVGA layouts use identical bounds, and the panel matches the bitmap's 224x96
		/// size.
		/// </summary>
		private void LayoutComponentForQvgaPortrait()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(8, 8, 224, 20);
			this.gpsStatusTextBox.Bounds = new Rectangle(8, 136, 224, 72);
			this.stateTextBox.Bounds = new Rectangle(8, 240, 224, 22);
			this.currentTimeTextBox.Bounds = new Rectangle(8, 216, 224, 22);
			this._satellitePanel.Bounds = new Rectangle(8, 32, 224, 96);
		}

		private void LayoutComponentForQvgaLandscape()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(8, 8, 224, 20);
			this.gpsStatusTextBox.Bounds = new Rectangle(8, 136, 224, 72);
			this.stateTextBox.Bounds = new Rectangle(8, 240, 224, 22);
			this.currentTimeTextBox.Bounds = new Rectangle(8, 216, 224, 22);
			this._satellitePanel.Bounds = new Rectangle(8, 32, 224, 96);
		}

		private void LayoutComponentForQvgaSquare()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(8, 8, 224, 20);
			this.gpsStatusTextBox.Bounds = new Rectangle(8, 136, 224, 72);
			this.stateTextBox.Bounds = new Rectangle(8, 240, 224, 22);
			this.currentTimeTextBox.Bounds = new Rectangle(8, 216, 224, 22);
			this._satellitePanel.Bounds = new Rectangle(8, 32, 224, 96);
		}

		/// <summary>
		/// The VGA layouts double every QVGA coordinate and size, so the chart bitmap is drawn at
		/// twice its size.
		/// </summary>
		private void LayoutComponentForVgaPortrait()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(16, 16, 448, 40);
			this.gpsStatusTextBox.Bounds = new Rectangle(16, 272, 448, 144);
			this.stateTextBox.Bounds = new Rectangle(16, 480, 448, 44);
			this.currentTimeTextBox.Bounds = new Rectangle(16, 432, 448, 44);
			this._satellitePanel.Bounds = new Rectangle(16, 64, 448, 192);
		}

		private void LayoutComponentForVgaLandscape()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(16, 16, 448, 40);
			this.gpsStatusTextBox.Bounds = new Rectangle(16, 272, 448, 144);
			this.stateTextBox.Bounds = new Rectangle(16, 480, 448, 44);
			this.currentTimeTextBox.Bounds = new Rectangle(16, 432, 448, 44);
			this._satellitePanel.Bounds = new Rectangle(16, 64, 448, 192);
		}

		private void LayoutComponentForVgaSquare()
		{
			this.gpsSatellitesLabel.Bounds = new Rectangle(16, 16, 448, 40);
			this.gpsStatusTextBox.Bounds = new Rectangle(16, 272, 448, 144);
			this.stateTextBox.Bounds = new Rectangle(16, 480, 448, 44);
			this.currentTimeTextBox.Bounds = new Rectangle(16, 432, 448, 44);
			this._satellitePanel.Bounds = new Rectangle(16, 64, 448, 192);
		}
	}
}
