/*
 * Main window that wires a data aggregator to a visualizer and draws the result through a chain of
 * drawables: a control, a viewport, a buffer, and a container holding a border and a layout
 * manager. The constructor builds the chain, creates the window handle, and only then starts the
 * aggregator. On load, the disclaimer and welcome dialogs may appear. The Logging menu switches
 * between recording and playback and lists .wfg files in a fixed folder. On close, the visualizer
 * is detached and the aggregator destroyed; Dispose then releases the remaining pieces.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;

using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.IO;
using Quanonor.PocketPC.TheLibrary.Memory;
using Quanonor.PocketPC.TheLibrary.Screen;

using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Wireless.WifiGraph.Visual;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// The main window of the program.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private MenuItem optionsMenuItem;
		private MenuItem exitMenuItem;
		private MenuItem menuItemSeparator;
		private MenuItem toolsMenuItem;
		private MenuItem loggingMenuItem;
		private MenuItem playbackMenuItem;
		private SaveFileDialog saveFileDialog;
		private OpenFileDialog openFileDialog;
		private MenuItem recordMenuItem;
        private MenuItem pluginsMenuItem;
		private MenuItem loggingMenuItemSeparator;
		private MainMenu mainMenu;

		/// <summary>
		/// The aggregator instance used to manage the WiFi network adapters.
		/// </summary>
		private Quanonor.PocketPC.Wireless.WifiGraph.Data.Aggregator _aggregator;

		private LayoutManagerBorder _border;
		private DrawableCollection2 _chartContainer;
		private DrawableControl _drawableControl;
		private LayoutManager _layoutManager;
		private ViewportDrawable _viewport;
		private Visualizer _visualizer;

		// _chartContainer is placed inside this buffer
		private BufferedDrawable _chartContainerBuffer;

		/// <summary>
		/// Null until the OptionsForm property is first read.
		/// </summary>
		private WeakReference _optionsForm;

		/// <summary>
		/// Initializes a new instance of MainForm class.
		/// </summary>
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs before anything else is built. A failed model query throws out of the
			// constructor.
			CheckAndWarnHX4700();

			_optionsForm = null;
			// The finally block restores the cursor even if setup throws.
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Must run before the visualizer is given _aggregator. It also fills the Plug-ins
				// menu, which exists because InitializeComponent has already run.
				SetupAggregator();

				_layoutManager = new LayoutManager();
				_layoutManager.BackColor = Color.White;
				_layoutManager.Location = new Point(8, 8);
				// Kept equal to the form width by MainForm_Resize.
				_layoutManager.MaxWidth = Width;

				_visualizer = new Visualizer();
				_visualizer.Aggregator = _aggregator;
				_visualizer.LayoutManager = _layoutManager;
				_visualizer.SyncControl = this;

				_border = new LayoutManagerBorder();
				_border.LayoutManager = _layoutManager;

				/*
				 * rendering order
				 * _drawableControl
				 * _viewport
				 * _chartContainer
				 * _border
				 * _layoutManager
				 */
				_chartContainer = new DrawableCollection2();
				_chartContainer.Add(_border);
				_chartContainer.Add(_layoutManager);

				_chartContainerBuffer = new BufferedDrawable();
				_chartContainerBuffer.Target = _chartContainer;

				_viewport = new ViewportDrawable();
				_viewport.BackColor = Color.White;
				// The viewport and the control both cover the whole form. MainForm_Resize keeps
				// them that way.
				_viewport.Bounds = new Rectangle(0, 0, Width, Height);
				_viewport.Target = _chartContainerBuffer;

				_drawableControl = new ViewportControl();
				_drawableControl.Bounds = new Rectangle(0, 0, Width, Height);
				_drawableControl.Target = _viewport;
				// Setting Parent places the control on this form.
				_drawableControl.Parent = this;

				Resize += new EventHandler(MainForm_Resize);

				// Start is called last, after every drawable the visualizer uses has been wired
				// up, and once this window has its handle: the visualizer hands the events of the
				// feeders that start now to this window through Invoke.
				CreateHandle();
				_aggregator.Start();
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Drawables and the options form are released only on the disposing path. The
			// aggregator and visualizer are handled on both paths.
			if (disposing)
			{
				// dispose all disposables
				if (_optionsForm != null && _optionsForm.Target != null)
				{
					((OptionsForm)_optionsForm.Target).Dispose();
					_optionsForm = null;
				}

				if (_layoutManager != null)
				{
					// Links to the layout manager are cleared before it is disposed, so the
					// visualizer and viewport no longer reference it.
					_visualizer.LayoutManager = null;
					_viewport.Target = null;
					_layoutManager.Dispose();
					_layoutManager = null;
				}

				if (_viewport != null)
				{
					_drawableControl.Target = null;
					_viewport.Dispose();
					_viewport = null;
				}
			}

			// After MainForm_Closed this field is already null, so this block is skipped.
			if (_aggregator != null)
			{
				_aggregator.Dispose();
				_aggregator = null;
			}

			if (_visualizer != null)
			{
				_visualizer.Dispose();
				_visualizer = null;
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.toolsMenuItem = new System.Windows.Forms.MenuItem();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItemSeparator = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.loggingMenuItem = new System.Windows.Forms.MenuItem();
			this.playbackMenuItem = new System.Windows.Forms.MenuItem();
			this.recordMenuItem = new System.Windows.Forms.MenuItem();
			this.loggingMenuItemSeparator = new System.Windows.Forms.MenuItem();
			this.pluginsMenuItem = new System.Windows.Forms.MenuItem();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.toolsMenuItem);
			this.mainMenu.MenuItems.Add(this.loggingMenuItem);
			this.mainMenu.MenuItems.Add(this.pluginsMenuItem);
			// 
			// toolsMenuItem
			// 
			this.toolsMenuItem.MenuItems.Add(this.optionsMenuItem);
			this.toolsMenuItem.MenuItems.Add(this.menuItemSeparator);
			this.toolsMenuItem.MenuItems.Add(this.exitMenuItem);
			this.toolsMenuItem.Text = "&Tools";
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.Text = "&Options...";
			this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
			// 
			// menuItemSeparator
			// 
			this.menuItemSeparator.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// loggingMenuItem
			// 
			this.loggingMenuItem.MenuItems.Add(this.playbackMenuItem);
			this.loggingMenuItem.MenuItems.Add(this.recordMenuItem);
			this.loggingMenuItem.MenuItems.Add(this.loggingMenuItemSeparator);
			this.loggingMenuItem.Text = "&Logging";
			this.loggingMenuItem.Popup += new System.EventHandler(this.loggingMenuItem_Popup);
			// 
			// playbackMenuItem
			// 
			this.playbackMenuItem.Text = "&Playback";
			this.playbackMenuItem.Click += new System.EventHandler(this.playbackMenuItem_Click);
			// 
			// recordMenuItem
			// 
			this.recordMenuItem.Text = "&Record";
			this.recordMenuItem.Click += new System.EventHandler(this.recordMenuItem_Click);
			// 
			// loggingMenuItemSeparator
			// 
			this.loggingMenuItemSeparator.Text = "-";
			// 
			// pluginsMenuItem
			// 
			this.pluginsMenuItem.Text = "&Plug-ins";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.FileName = "Log.wfg";
			this.saveFileDialog.Filter = "WiFi Graph XML files (*.wfg)|*.wfg|All files (*.*)|*.*";
			this.saveFileDialog.InitialDirectory = "\\My Documents\\WiFi Graph";
			// 
			// openFileDialog
			// 
			this.openFileDialog.FileName = "Log.wfg";
			this.openFileDialog.Filter = "WiFi Graph XML files (*.wfg)|*.wfg|All files (*.*)|*.*";
			this.openFileDialog.InitialDirectory = "\\My Documents\\WiFi Graph";
			// 
			// MainForm
			// 
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.ClientSize = new System.Drawing.Size(OrientationAware.GetScreenWidth(), OrientationAware.GetScreenHeight());
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Text = "WiFi Graph";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
		}

		/// <summary>
		/// Gets the aggregator instance.
		/// </summary>
		public Quanonor.PocketPC.Wireless.WifiGraph.Data.Aggregator Aggregator
		{
			get
			{
				return _aggregator;
			}
		}

		/// <summary>
		/// Gets an OptionsForm instance to let the user set options.
		/// </summary>
		public OptionsForm OptionsForm
		{
			get
			{
				// The form is held weakly, so it can be collected between uses; it is rebuilt when
				// collected and reset on every access.
				// Target is read once, so a collection after the read cannot leave it null.
				OptionsForm optionsForm = (_optionsForm == null) ? null : (OptionsForm)_optionsForm.Target;
				if (optionsForm == null)
				{
					optionsForm = new OptionsForm();
					_optionsForm = new WeakReference(optionsForm);
				}
				// A form kept alive from an earlier access is handed the current aggregator and
				// visualizer again.
				optionsForm.Aggregator = _aggregator;
				optionsForm.Visualizer = _visualizer;
				optionsForm.Reset();
				return optionsForm;
			}
		}

		private void SetupAggregator()
		{
			_aggregator = new Quanonor.PocketPC.Wireless.WifiGraph.Data.Aggregator();
			_aggregator.SyncControl = this;
			SetupPluginsMenuItem();
		}

		private void DestroyAggregator()
		{
			// Called from MainForm_Closed. Setting the field to null afterwards lets Dispose skip
			// the aggregator.
			Aggregator.Dispose();
			_aggregator = null;
		}

		/// <summary>
		/// The ViewportControl fills the client area, so no background erase is done underneath it.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// do not paint
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			if (Settings.Default.ShowDisclaimer)
			{
				DisclaimerForm disclaimerForm = new DisclaimerForm();
				DialogResult res = disclaimerForm.ShowDialog();
				disclaimerForm.Dispose();
				// On No, the exit is only queued, to run in the program's own loop once the window
				// is up; the welcome check is skipped, as another dialog's loop would take the exit.
				if (DialogResult.No == res)
				{
					BeginInvoke(new MethodInvoker(Application.Exit));
					return;
				}
			}

			if (Settings.Default.ShowWelcomeScreen)
			{
				WelcomeForm welcomeForm = new WelcomeForm();
				welcomeForm.ShowDialog();
				welcomeForm.Dispose();

				// The flag is cleared however the welcome form is closed, so it appears only once.
				Settings.Default.ShowWelcomeScreen = false;
				Settings.Default.Save();
			}
		}

		private void optionsMenuItem_Click(object sender, EventArgs e)
		{
			OptionsForm.ShowDialog();
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void MainForm_Closed(object sender, EventArgs e)
		{
			// The visualizer is detached from this window before the aggregator is destroyed.
			_visualizer.SyncControl = null;

			DestroyAggregator();
			_drawableControl.Target = null;
		}
		#region Logging supports

		private void recordMenuItem_Click(object sender, EventArgs e)
		{
			// The check mark is toggled first. If the save dialog is cancelled, it stays checked
			// while logging is still off, until loggingMenuItem_Popup resets it from
			// LoggingEnabled.
			recordMenuItem.Checked = !recordMenuItem.Checked;

			if (recordMenuItem.Checked)
			{
				saveFileDialog.InitialDirectory = @"\My Documents\WiFi Graph";
				if (DialogResult.OK == saveFileDialog.ShowDialog())
				{
					Aggregator.LogFileName = saveFileDialog.FileName;
					Aggregator.LoggingEnabled = recordMenuItem.Checked;
				}
			}
			else
			{
				// Button2 (No) is the default, so stopping needs an explicit Yes. On No, the mark
				// is already cleared, but the next popup restores it because LoggingEnabled is
				// still true.
				DialogResult res = MessageBox.Show(
					"Do you want to stop recording log file?",
					"Confirm",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2);
				if (DialogResult.Yes == res)
				{
					Aggregator.LoggingEnabled = false;
				}
			}
		}

		private void playbackMenuItem_Click(object sender, EventArgs e)
		{
			// The same item both starts and stops playback, depending on the aggregator's current
			// state.
			if (Aggregator.IsPlayback)
			{
				// Turn playback off
				Aggregator.StopPlayback();
			}
			else
			{
				// Turn playback on
				if (DialogResult.OK == openFileDialog.ShowDialog())
				{
					Aggregator.Playback(openFileDialog.FileName);
				}
			}
		}

		private void loggingMenuItem_Popup(object sender, EventArgs e)
		{
			// Check and enable states are rebuilt from the aggregator every time the menu opens,
			// not kept between openings.
			playbackMenuItem.Checked = Aggregator.IsPlayback;
			// recordMenuItem and playbackMenuItem are mutually exclusive
			recordMenuItem.Enabled = !Aggregator.IsPlayback;
			recordMenuItem.Checked = Aggregator.LoggingEnabled;

			int i;
			// Everything after the separator is removed; Playback, Record and the separator stay.
			// For example, with the separator at index 2 and 5 items, two removals leave 3.
			for (i = 0; i < loggingMenuItem.MenuItems.Count; i++)
				if (loggingMenuItem.MenuItems[i] == loggingMenuItemSeparator)
				{
					// Remove existing recorded logs:
					while (loggingMenuItem.MenuItems.Count > i + 1)
						loggingMenuItem.MenuItems.RemoveAt(loggingMenuItem.MenuItems.Count - 1);
					break;
				}

			string path = @"\My Documents\WiFi Graph";
			DirectoryInfo di = new DirectoryInfo(path);
			// A folder not made yet holds no logs.
			FileInfo[] logFiles = di.Exists ? di.GetFiles("*.wfg") : new FileInfo[0];

			int j = 0;
			if (logFiles.Length == 0)
			{
				MenuItem noLogs = new MenuItem();
				noLogs.Enabled = false;
				noLogs.Text = "No recorded logs";
				loggingMenuItem.MenuItems.Add(noLogs);
				return;
			}

			// The comparer's order is reversed before numbering, so index 0 goes to the file that
			// comes last under LastWriteTimeComparer.
			Array.Sort(logFiles, 0, logFiles.Length, FileInfoComparer.LastWriteTimeComparer);
			Array.Reverse(logFiles, 0, logFiles.Length);
			foreach (FileInfo fi in logFiles)
			{
				LogFileMenuItem logMenuItem = new LogFileMenuItem(j++, fi);
				logMenuItem.Click += new EventHandler(ProcessLogFileMenuItemClick);
				// Log entries are disabled during playback. ProcessLogFileMenuItemClick also
				// checks this.
				logMenuItem.Enabled = (Aggregator.IsPlayback == false);
				loggingMenuItem.MenuItems.Add(logMenuItem);
			}
		}

		/// <summary>
		/// This sub-class of MenuItem keeps the FileInfo instance of a log file.
		/// </summary>
		private class LogFileMenuItem : MenuItem
		{
			public LogFileMenuItem(int index, FileInfo fi)
			{
				_fileInfo = fi;

				// The text is the index plus the file name without its extension. For example,
				// index 0 with "Log.wfg" gives "0 Log".
				Text = String.Format("{0} {1}",
					index,
					fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length)
					);
			}

			public FileInfo FileInfo
			{
				get
				{
					return _fileInfo;
				}
			}

			private FileInfo _fileInfo;
		}

		private void ProcessLogFileMenuItemClick(object sender, EventArgs e)
		{
			// Ignores a click if playback started after the menu was built.
			if (Aggregator.IsPlayback)
				return;

			LogFileMenuItem lfmi = (LogFileMenuItem)sender;
			// Turn playback on
			Aggregator.Playback(lfmi.FileInfo.FullName);
		}
		#endregion

		#region Plugin supports

		private void SetupPluginsMenuItem()
		{
			// Clearing first keeps repeated calls from adding duplicate entries.
			pluginsMenuItem.MenuItems.Clear();

			foreach (MenuItem mi in Aggregator.GetFeederMenuItems())
				pluginsMenuItem.MenuItems.Add(mi);
		}
		#endregion

		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			// The control and viewport are resized before the visualizer lays out, and MaxWidth is
			// updated last.
			_drawableControl.Bounds = new Rectangle(0, 0, Width, Height);
			_viewport.Bounds = new Rectangle(0, 0, Width, Height);
			_visualizer.Layout();
			_layoutManager.MaxWidth = Width;
		}

		/// <summary>
		/// Its Size is the layout manager's size plus its offset on both sides. With the manager at
		/// (8, 8) and 200×100, the border is 216×116.
		/// </summary>
		private class LayoutManagerBorder : RectangleDrawable
		{
			public LayoutManagerBorder()
			{
				_layoutManager = null;
			}

			private LayoutManager _layoutManager;

			public LayoutManager LayoutManager
			{
				get
				{
					return _layoutManager;
				}
				set
				{
					// The old manager's handler is removed before the switch, so its BoundsChanged
					// no longer reaches this border.
					if (_layoutManager != value)
					{
						if (_layoutManager != null)
						{
							LayoutManager.BoundsChanged -= LayoutManager_BoundsChanged;
						}

						_layoutManager = value;

						if (_layoutManager != null)
						{
							LayoutManager.BoundsChanged += LayoutManager_BoundsChanged;
						}
					}
				}
			}

			public override Size Size
			{
				get
				{
					return new Size(
						LayoutManager.Width + LayoutManager.Left * 2,
						LayoutManager.Height + LayoutManager.Top * 2
						);
				}
				set
				{
					// The size is always derived from the layout manager, so it cannot be set.
					throw new NotSupportedException();
				}
			}

			private void LayoutManager_BoundsChanged(object sender, BoundsChangedEventArgs e)
			{
				// The old bounds are widened the same way as Size, so listeners get a rectangle
				// the size of the border, at the border's own place.
				OnBoundsChanged(new BoundsChangedEventArgs(new Rectangle(
					Left,
					Top,
					e.OldBounds.Width + e.OldBounds.X * 2,
					e.OldBounds.Height + e.OldBounds.Y * 2
					)));
			}
		}

		#region About iPAQGetModelID function
		[DllImport("ipaqutil.dll", EntryPoint="iPAQGetModelID", SetLastError=true)]
		private static extern bool _iPAQGetModelID(IntPtr value);

		private static string iPAQGetModelID()
		{
			// 20 * 2 bytes hold 20 UTF-16 characters. The using block frees the buffer even when
			// the native call fails.
			using (LocalHandle buffer = new LocalHandle(AllocFlags.Fixed, 20*2))
			{
				if (!_iPAQGetModelID(buffer.Pointer))
					throw Win32Error.CreateNativeException();

				return buffer.GetString(Encoding.Unicode);
			}
		}

		private void CheckAndWarnHX4700()
		{
			// No check is made on devices without this DLL.
			if (File.Exists(@"\Windows\ipaqutil.dll"))
			{
				String modelID = iPAQGetModelID();

				// The warning appears only for model IDs ending in 4700 or 4705 on a runtime build
				// below 4292. The program keeps running after it is dismissed.
				if (modelID.EndsWith("4700") || modelID.EndsWith("4705"))
				{
					if (Environment.Version.Build < 4292)
					{
						MessageBox.Show(
							"This version of .NET Compact Framework is known to cause problems on your HP iPAQ hx4700.\r\n\r\n"
							+ "Please update it to SP3 or later at our website:\r\nhttp://www.quanonor.example/wifigraph/hx4700\r\n\r\n"
							+ "The program will still run but it may not function properly."
							,
							String.Format("Warning on .NET CF {0}", Platform.GetNetCFVersion()),
							MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1
							);
					}
				}
			}
		}

		#endregion
	}
}
