/*
 * Shows a window listing the threads that ExtendedThreadManager.Default reports, with each
 * thread's name and state. The list is rebuilt once when the form loads and again on every tick of
 * a 1000 ms timer. Each rebuild sorts the rows by thread name. Closing the form switches the timer
 * off.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Quanonor.PocketPC.TheLibrary.Threading;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics
{
	public class ThreadForm : Form
	{
		private Label titleLabel;
		private ColumnHeader threadNameColumnHeader;
		private Timer refreshTimer;
		private ListView threadListView;
		private MainMenu mainMenu;
		private Label notesLabel;
		private ColumnHeader stateColumnHeader;

		public ThreadForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.threadListView = new System.Windows.Forms.ListView();
			this.threadNameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.stateColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.titleLabel = new System.Windows.Forms.Label();
			this.refreshTimer = new System.Windows.Forms.Timer();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.notesLabel = new System.Windows.Forms.Label();
			// 
			// threadListView
			// 
			this.threadListView.Columns.Add(this.threadNameColumnHeader);
			this.threadListView.Columns.Add(this.stateColumnHeader);
			this.threadListView.FullRowSelect = true;
			this.threadListView.Location = new System.Drawing.Point(8, 32);
			this.threadListView.Size = new System.Drawing.Size(224, 136);
			this.threadListView.View = System.Windows.Forms.View.Details;
			// 
			// threadNameColumnHeader
			// 
			this.threadNameColumnHeader.Text = "Thread Name";
			this.threadNameColumnHeader.Width = 130;
			// 
			// stateColumnHeader
			// 
			this.stateColumnHeader.Text = "State";
			this.stateColumnHeader.Width = 80;
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.titleLabel.Location = new System.Drawing.Point(8, 8);
			this.titleLabel.Text = "Active Threads";
			// 
			// refreshTimer
			// 
			this.refreshTimer.Enabled = true;
			this.refreshTimer.Interval = 1000;
			this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
			// 
			// notesLabel
			// 
			this.notesLabel.Location = new System.Drawing.Point(8, 176);
			this.notesLabel.Size = new System.Drawing.Size(224, 88);
			this.notesLabel.Text = "Only ExtendedThread class will be shown here. Application thread, thread pools and other async threads are not included.";
			// 
			// ThreadForm
			// 
			this.Controls.Add(this.notesLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.threadListView);
			this.Menu = this.mainMenu;
			this.Text = "Thread Manager";
			this.Load += new System.EventHandler(this.ThreadForm_Load);
			this.Closed += new System.EventHandler(this.ThreadForm_Closed);
		}
		#endregion

		private void refreshTimer_Tick(object sender, EventArgs e)
		{
			this.RefreshThreadListView();
		}

		private void RefreshThreadListView()
		{
			this.threadListView.BeginUpdate();
			// Every refresh discards all rows and rebuilds them from a fresh snapshot, so threads
			// that have ended simply drop out.
			this.threadListView.Items.Clear();

			ArrayList buf = new ArrayList();
			foreach(ExtendedThread thread in ExtendedThreadManager.Default.GetThreads())
			{
				buf.Add(new ExtendedThreadListViewItem(thread));
			}
			// ArrayList.Sort uses ExtendedThreadListViewItem.CompareTo, which orders rows by their
			// Text (the thread name).
			buf.Sort();

			foreach(ListViewItem item in buf)
			{
				this.threadListView.Items.Add(item);
			}
			this.threadListView.EndUpdate();
		}

		private void ThreadForm_Closed(object sender, EventArgs e)
		{
			// Turning the timer off stops later ticks from rebuilding a list view on a form that
			// is already closed.
			this.refreshTimer.Enabled = false;
		}

		private void ThreadForm_Load(object sender, EventArgs e)
		{
			this.RefreshThreadListView();
		}

		private class ExtendedThreadListViewItem : ListViewItem, IComparable
		{
			private ExtendedThread _thread;

			public ExtendedThreadListViewItem(ExtendedThread thread)
				: base(new string[] { thread.Name, thread.State.ToString() })
			{
				this._thread = thread;
			}

			#region IComparable メンバ

			/// <summary>
			/// Text is the first subitem (the thread name), so the comparison is a
			/// culture-sensitive string comparison of names. Comparing with an object that is not a
			/// ListViewItem throws InvalidCastException.
			/// </summary>
			public int CompareTo(object obj)
			{
				return this.Text.CompareTo(((ListViewItem)obj).Text);
			}

			public ExtendedThread Thread
			{
				get { return _thread; }
			}

			#endregion
		}
	}
}
