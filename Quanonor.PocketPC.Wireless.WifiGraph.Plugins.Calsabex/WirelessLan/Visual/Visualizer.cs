/*
 * Turns wireless LAN feeder data into chart cells. For each BssListDataEntry, every network in the
 * scan is matched against the BssDrawables already held: a new network gets a drawable with a
 * loaded ChartHistory, and every known network's history is updated, with a null entry for those
 * missing from the scan. Drawables are kept in one flat list and also grouped per feeder, so
 * stopping a feeder removes only its own cells; each add and remove raises an event.
 * ErrorDataEntry shows a message box instead, and changes to settings or resolution resize the
 * cells.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Visual
{		
	[VisualizerAttribute("Wireless LAN Visualizer", new Type[] {
																  typeof(Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.BssListDataEntry),
																  typeof(ErrorDataEntry)											  
			})]
	public class Visualizer : IVisualizer, IDisposable
	{		
		DrawableEventHandler _drawableAdded;
		DrawableEventHandler _drawableRemoved;

		// Counts Dispose calls; only the call that raises it to 1 does the cleanup, and any value
		// above zero makes CleanedUp true.
		int _cleanedUp = 0;
		
		// Every drawable in insertion order; the table beside it maps each started feeder to an
		// ArrayList of the drawables that feeder caused.
		ArrayList _drawables; // Child of existential component.
		Hashtable _feederDrawablesTable;
		
		public Visualizer() 
		{
			_drawables = new ArrayList();
			_feederDrawablesTable = new Hashtable();
			
			//Register event handlers		
			Settings.Default.Modified +=new EventHandler(ProcessSettingsModified);
		}

		~Visualizer() 
		{
			Dispose(false);
		}

		public void Dispose()
		{			
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing) 
		{
			// Interlocked makes exactly one caller see 1, so concurrent or repeated Dispose calls,
			// including the finalizer's, return here.
			if (Interlocked.Increment(ref _cleanedUp) != 1)
			{
				return; // Already cleaned up.
			}

			// A fresh delegate still removes the handler, because delegate equality compares
			// target and method.
			Settings.Default.Modified -= new EventHandler(ProcessSettingsModified);

			// Dispose child components.		
			foreach (IDrawable d in _drawables)
			{
				if (d is IDisposable)
				{
					((IDisposable)d).Dispose();
				}
			}	

			GC.SuppressFinalize(this);
		}

		public event DrawableEventHandler DrawableAdded
		{
			// Synchronized accessors lock on the instance, so subscribing from several threads
			// cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				_drawableAdded += value; 
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				_drawableAdded -= value; 
			}
		}

		public event DrawableEventHandler DrawableRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				_drawableRemoved += value; 
			}
			
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				_drawableRemoved -= value; 
			}
		}

		protected virtual void OnDrawableAdded(DrawableEventArgs args)
		{
			// The field is null while nobody is subscribed.
			if (_drawableAdded != null)
			{
				_drawableAdded(this, args);
			}
		}

		protected virtual void OnDrawableRemoved(DrawableEventArgs args)
		{
			if (_drawableRemoved != null)
			{
				_drawableRemoved(this, args);
			}
		}

		/// <summary>
		/// Gets a value indicating whether resouce is cleaned up.
		/// </summary>
		/// <value>
		/// <c>true</c> if resources are cleaned up; otherwise, <c>false</c>.
		/// </value>
		public bool CleanedUp
		{
			get 
			{ 
				return _cleanedUp > 0;
			}
		}

		public IDrawable[] GetDrawables() 
		{
			// Returns a copy, so callers cannot change the internal list.
			return (IDrawable[])_drawables.ToArray(typeof(IDrawable));
		}

		public void ProcessDataReceived(IFeeder feeder, IDataEntry entry)
		{
			// Data that arrives after disposal is dropped.
			if(CleanedUp)
			{
				return;
			}

			if (entry is BssListDataEntry)
			{
				BssListDataEntry bssListEntry = (BssListDataEntry)entry;
				Bss[] bssList = bssListEntry.GetBsss();
				if(bssList != null)
				{
					// Playback is detected by the feeder's full type name, that of the program's log
					// feeder. Renaming or moving that class silently turns playback data into live
					// data.
					bool isPlayback = 
						feeder.GetType().FullName.Equals("Quanonor.PocketPC.Wireless.WifiGraph.Data.LogFeeder");

					ProcessEstimationModeBssList(feeder, bssList, isPlayback);
				}
			}
			else
			if (entry is ErrorDataEntry)
			{		
				string dn = ((ErrorDataEntry)entry).DeviceName;
				MessageBox.Show(
					string.Format(CultureInfo.InvariantCulture, "Please make sure the driver of your Wireless LAN device ({0}) is designed for Windows Mobile 2003.\n\nIn the beta phase, we only support a limited number of devices.\n\nFor more information, please go to Options... > Support for details.\n\nSorry for any inconveniences caused.", dn), 
					"Failed to open driver", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			
			
		}
	
		public void ProcessFeederStarted(IFeeder feeder)
		{				
			// Hashtable.Add throws if the feeder is already registered, so each start needs a
			// matching stop before another start.
			_feederDrawablesTable.Add(feeder, new ArrayList());
		}
	
		public void ProcessFeederStopped(IFeeder feeder)
		{			
			if (_feederDrawablesTable.ContainsKey(feeder))
			{
				// Remove drawables relating to feeder.
				IDrawable[] drawables = (IDrawable[])((ArrayList)_feederDrawablesTable[feeder]).ToArray(typeof(IDrawable));
	
				// Iterates a copied array because RemoveDrawable removes items from the feeder's
				// ArrayList.
				foreach(IDrawable drawable in drawables)
				{
					RemoveDrawable(feeder, drawable);
					
					// Dispose child components.
					if (drawable is IDisposable)
					{
						((IDisposable)drawable).Dispose();
					}
				}

				_feederDrawablesTable.Remove(feeder);
			}
		}

		public void ProcessResolutionChanged()
		{
			Relayout();
		}

		void AddDrawable(IFeeder feeder, IDrawable drawable)
		{
			// Drawables of a feeder that was never started are still shown but are not removed
			// when that feeder stops.
			if (_feederDrawablesTable.ContainsKey(feeder))
			{
				((ArrayList)_feederDrawablesTable[feeder]).Add(drawable); 
			}

			_drawables.Add(drawable);
			this.OnDrawableAdded(new DrawableEventArgs(drawable));
		}

		// Saves the chart history first, then drops the drawable from both collections, raises the
		// event and disposes it.
		void RemoveDrawable(IFeeder feeder, IDrawable drawable)
		{			
			// Finalize.
			if (drawable is BssDrawable)
			{
				((BssDrawable)drawable).ChartHistory.Save();
			}

			// Remove
			if (_feederDrawablesTable.ContainsKey(feeder))
			{
				((ArrayList)_feederDrawablesTable[feeder]).Remove(drawable); 
			}

			_drawables.Remove(drawable);
			
			//Issue events
			this.OnDrawableRemoved(new DrawableEventArgs(drawable));
			
			// Dispose
			if (drawable is IDisposable)
			{
				((IDisposable)drawable).Dispose();
			}			
		}

		public void ShowSettingsForm()
		{
			SettingsForm dialog = new SettingsForm();
			dialog.ShowDialog();
			dialog.Dispose();
		}

		bool RemoveInactiveHistories(IFeeder feeder)
		{
			bool occured;
			// Removals are queued and done after all histories have been checked.
			Queue removeQueue = new Queue();
		
			occured = false;
			// Enqueue inactive chart histories to queue.
			foreach(BssInfo bssInfo in GetActiveBssInfos()) 
			{
				ChartHistory history = GetChartHistory(bssInfo);

				// For example, if the period is 5 minutes and a history last changed 6 minutes
				// ago, that network is queued for removal.
				if (DateTime.Now - history.LastUpdate > 
					Settings.Default.RemoveInactiveAPPeriod )
				{
					removeQueue.Enqueue(bssInfo);
					occured = true;
				}
			}
					
			// Dequeue from queue.
			while (removeQueue.Count > 0)
			{
				RemoveDrawable(feeder, GetDrawable((BssInfo)removeQueue.Dequeue()));		
			}

			return occured;
		}

		void ProcessEstimationModeBssList(IFeeder feeder, Bss[] bssList, bool isPlayback)
		{
			bool hideHint = false;
			bool updated = false;

			// Starts with every network on screen. Each network found in the scan is struck out,
			// so the networks left over are the ones missing from this scan.
			ArrayList notSeenContainer = new ArrayList(this.GetActiveBssInfos());

			foreach (Bss bss in bssList)
			{	
				BssInfo bssInfo = new BssInfo(bss);

				if (notSeenContainer.Contains(bssInfo))
				{
					notSeenContainer.Remove(bssInfo);
				}

				// Get history
				ChartHistory history;

				if (IsBssInfoActive(bssInfo))
				{
					history = GetChartHistory(bssInfo);
				}
				else
				{
					// Cursor and sound signal only the first new network in a batch; hideHint also
					// records that at least one was added.
					if (!hideHint)
					{
						Cursor.Current = Cursors.WaitCursor;
						Window.PlaySound(@"\Windows\Alarm3.wav", IntPtr.Zero, Window.Sound.Filename | Window.Sound.Async | Window.Sound.NoWait);
						hideHint = true;
					}

					// For a network seen for the first time, a cell is created, registered and
					// then updated in the same pass.
					BssDrawable drawable = this.NewBssDrawable(bssInfo);
					history = drawable.ChartHistory;
					AddDrawable(feeder, drawable);
					
				}
	
				//Update history
				history.Update(bss, isPlayback);
			}

			Cursor.Current = Cursors.Default;

			// Add last entries
			foreach (BssInfo bssInfo in notSeenContainer)
			{
				ChartHistory history = GetChartHistory(bssInfo);
				// A null entry records the gap, so the chart shows that the network was absent
				// from this scan.
				history.Update(null, isPlayback); // Force add null entry to history.
			}

			updated = hideHint;
			
			if (Settings.Default.RemoveInactiveAP)
			{
				updated = updated | RemoveInactiveHistories(feeder);
			}

			
			if (Settings.Default.AutoResizeCells)
			{
				int count = GetActiveBssDrawables().Length; 
				int cols, rows;

				// Picks the smallest grid from the table that fits the active cells: 5 networks
				// give 2 columns and 3 rows, 10 give 3 by 4, 0 or 1 give 1 by 1, and 13 or more
				// stay at 4 by 4, so some cells do not fit.
				if (2 >= count && count > 1)
				{// 2 APs
					cols = 1;
					rows = 2;
				}
				else
				if (3 >= count && count > 2 )
				{					
					cols = 1;
					rows = 3;
				}
				else
				if (4 >= count && count > 3 )
				{					
					cols = 2;
					rows = 2;
				}
				else
				if (6 >= count && count > 4 )
				{

					cols = 2;
					rows = 3;
				}
				else
				if (9 >= count && count > 6 )
				{
					cols = 3;
					rows = 3;
				}
				else
				if (12 >= count && count > 9 )
				{					
					cols = 3;
					rows = 4;
				}
				else
					if (count <= 1)
					{
						cols = 1;
						rows = 1;
					}
					else
					{
						cols = 4;
						rows = 4;
					}

				// Writing these settings can raise Modified, which calls Relayout.
				Settings.Default.NumberOfColumns = cols;
				Settings.Default.NumberOfRows = rows;
			}
		}

		void Relayout()
		{

			// Relayout
			foreach (IDrawable drawable in _drawables)
			{
				if (drawable is BssDrawable)
				{
					// Only BssDrawable cells get the size from settings; other drawables keep
					// theirs.
					drawable.Size = Settings.Default.CellSize;
				}
			}
		}

		BssDrawable NewBssDrawable(BssInfo bssInfo)
		{
			BssDrawable drawable = new BssDrawable();
			// History is loaded per network, so a network that returns can pick up the history
			// saved when it was removed.
			drawable.ChartHistory = ChartHistory.Load(bssInfo);
			drawable.Size = Settings.Default.CellSize;

			return drawable;
		}

		BssDrawable[] GetActiveBssDrawables()
		{
			ArrayList ar = new ArrayList();
			foreach(IDrawable drawable in _drawables)
			{
				if (drawable is BssDrawable)
				{
					ar.Add(drawable);
				}
			}
			return (BssDrawable[])ar.ToArray(typeof(BssDrawable));
		}

		BssInfo[] GetActiveBssInfos()
		{
			ArrayList bssList = new ArrayList();
			foreach(IDrawable drawable in _drawables)
			{
				if (drawable is BssDrawable)
				{
					bssList.Add(((BssDrawable)drawable).BssInfo);
				}
			}
			return (BssInfo[])bssList.ToArray(typeof(BssInfo));
		}

		ChartHistory GetChartHistory(BssInfo bssInfo)
		{
			BssDrawable drawable = GetDrawable(bssInfo);
			if (drawable != null)
			{
				return drawable.ChartHistory;
			}
			else
			{
				return null;
			}
		}

		BssDrawable GetDrawable(BssInfo bssInfo)
		{
			foreach(IDrawable drawable in _drawables)
			{
				// Returns the first match; null tells callers such as IsBssInfoActive that the
				// network has no cell.
				if (drawable is BssDrawable && ((BssDrawable)drawable).BssInfo == bssInfo)
				{
					return ((BssDrawable)drawable);
				}
			}			
			
			// Not found.
			return null;
		}

		bool IsBssInfoActive(BssInfo bssInfo)
		{
			return GetDrawable(bssInfo) != null;
		}

		void ProcessSettingsModified(object sender, EventArgs e) 
		{
			Relayout();
		}

	}

}
