/*
 * Routes aggregator data and feeder events to plugin visualizers found by reflection, and places
 * their drawables in a layout manager. On construction, each qualifying plugin type is created
 * once and mapped to the data entry types its attribute lists. That type-to-visualizer table is
 * shared by lookups, event dispatch and disposal. Events are marshalled through SyncControl when
 * one is set. Assigning LayoutManager moves the existing drawables across, and the visualizers'
 * added and removed events keep the layout current afterwards.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Quanonor.PocketPC.Drawing.GraphicsUI;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Visual
{
	public class Visualizer : IDisposable
	{
		#region Fields
		private Aggregator _aggregator;
		private bool _isDisposed;
		private LayoutManager _layoutManager;
		private NoPluginsMessageDrawable _noPluginsMessage; 
		private Control _syncControl;
		/// <summary>
		/// One visualizer may appear under several keys. A null value records a type already known
		/// to have no visualizer.
		/// </summary>
		private Hashtable _typeVisualizerTable;
		#endregion

		#region Constructors
		public Visualizer()
		{
			_aggregator = null;
			_isDisposed = false;
			_layoutManager = null;
			_syncControl = null;
			_typeVisualizerTable = new Hashtable();

			InitializeCustomComponent();
			RegisterVisualizers();
		}
		#endregion

		#region Destructors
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
			// Assigning null through the properties unsubscribes from the aggregator and removes
			// every drawable and the notice from the layout before the visualizers are disposed.
			Aggregator = null;
			LayoutManager = null;
			// GetVisualizers yields each visualizer once, so a visualizer mapped to several types
			// is unhooked and disposed a single time.
			foreach (IVisualizer visualizer in GetVisualizers())
			{
				UnhookVisualizer(visualizer);
				visualizer.Dispose();
			}
			_typeVisualizerTable.Clear();
			_noPluginsMessage.Dispose();
			_isDisposed = true;
			GC.SuppressFinalize(this);
		}

		protected virtual void CheckDispose()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}
		#endregion

		#region Properties
		public Aggregator Aggregator
		{
			get { return _aggregator; }
			set
			{
				// The equality check prevents subscribing twice when the same aggregator is
				// assigned again. Handlers leave the old aggregator before joining the new one.
				if (_aggregator != value)
				{
					if (_aggregator != null)
					{
						_aggregator.DataReceived -= new DataReceivedEventHandler(ProcessAggregatorDataReceived);
						_aggregator.FeederStarted -= new EventHandler(ProcessAggregatorFeederStarted);
						_aggregator.FeederStopped -= new EventHandler(ProcessAggregatorFeederStopped);
					}
					_aggregator = value;
					if (_aggregator != null)
					{
						_aggregator.DataReceived += new DataReceivedEventHandler(ProcessAggregatorDataReceived);
						_aggregator.FeederStarted += new EventHandler(ProcessAggregatorFeederStarted);
						_aggregator.FeederStopped += new EventHandler(ProcessAggregatorFeederStopped);
					}
				}
			}
		}

		/// <summary>
		/// When set, aggregator events run through EventDispatcher on this control. When null, they
		/// run on whatever thread raised them.
		/// </summary>
		public Control SyncControl
		{
			get { return _syncControl; }
			set { _syncControl = value; }
		}

		public LayoutManager LayoutManager
		{
			get { return _layoutManager; }
			set
			{
				if (_layoutManager != value)
				{
					// Drawables are gathered once and moved from the old manager to the new one.
					// The notice is removed from the old manager, and RefreshNoPluginsMessage
					// decides whether the new one shows it.
					IDrawable[] drawables = GetDrawables();
					if (_layoutManager != null)
					{
						foreach (IDrawable drawable in drawables)
						{
							_layoutManager.Remove(drawable);
						}
						if (_layoutManager.Contains(_noPluginsMessage))
							_layoutManager.Remove(_noPluginsMessage);
					}
					_layoutManager = value;
					if (_layoutManager != null)
					{
						foreach (IDrawable drawable in drawables)
						{
							_layoutManager.Add(drawable);
						}
						RefreshNoPluginsMessage();
					}
				}
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion

		#region Methods
		protected IDrawable[] GetDrawables()
		{
			ArrayList drawables = new ArrayList();
			foreach (IVisualizer visualizer in GetVisualizers())
			{
				drawables.AddRange(visualizer.GetDrawables());
			}
			return (IDrawable[])drawables.ToArray(typeof(IDrawable));
		}

		protected IVisualizer[] GetVisualizers()
		{
			ArrayList visualizers = new ArrayList();
			foreach (DictionaryEntry entry in _typeVisualizerTable)
			{
				// Null entries mark types cached as unhandled. Contains removes repeats where one
				// visualizer serves several types.
				if (entry.Value != null && visualizers.Contains(entry.Value) == false)
					visualizers.Add(entry.Value);
			}
			return (IVisualizer[])visualizers.ToArray(typeof(IVisualizer));
		}
		#endregion

		#region Custom components
		private void InitializeCustomComponent()
		{
			_noPluginsMessage = new NoPluginsMessageDrawable();
		}
		#endregion

		#region Visualizer management
		private void RegisterVisualizers()
		{
			Assembly[] assemblies = Helper.GetPluginAssemblies();
			IVisualizer visualizer;
			VisualizerAttribute visualizerAttribute;
			foreach (Assembly assembly in assemblies)
			{
				foreach (Type type in assembly.GetTypes())
				{
					// A type must implement IVisualizer, other than the interface itself, and
					// carry the attribute. It is created once, however many data entry types the
					// attribute lists.
					if (typeof(IVisualizer).IsAssignableFrom(type) == true && type != typeof(IVisualizer))
					{
						if (VisualizerAttribute.TryGetAttribute(type, out visualizerAttribute) == true)
						{
							visualizer = CreateVisualizer(type);
							foreach (Type dataEntryType in visualizerAttribute.DataEntryTypes)
							{
								// The first visualizer registered for a data entry type keeps it;
								// later plugins naming the same type are ignored for that type.
								if (_typeVisualizerTable.ContainsKey(dataEntryType) == false)
									_typeVisualizerTable.Add(dataEntryType, visualizer);
							}
						}
					}
				}
			}
		}

		/// <summary>Retrieves the registered Data Entry types.</summary>
		/// <returns>Registered data entry types.</returns>
		public Type[] GetRegisteredDataEntryTypes()
		{
			CheckDispose();
			// Keys include types cached by GetVisualizer, even those with no visualizer, so this
			// list can grow after lookups.
			Type[] dataEntryTypes = new Type[_typeVisualizerTable.Count];
			_typeVisualizerTable.Keys.CopyTo(dataEntryTypes, 0);
			return dataEntryTypes;
		}

		/// <summary>Retrieves a <see cref="IVisualizer">visualizer</see>
		/// associated with a specific Data Entry type.</summary>
		/// <param name="dataEntryType">The Data Entry type.</param>
		/// <returns>The <see cref="IVisualizer">visualizer</see>
		/// associated with the specified Data Entry type.</returns>
		public IVisualizer GetVisualizer(Type dataEntryType)
		{
			CheckDispose();

			// Exact match first, which also returns a cached null for a type already found
			// unhandled.
			if (_typeVisualizerTable.ContainsKey(dataEntryType) == true)
				return (IVisualizer)_typeVisualizerTable[dataEntryType];
		    
			// Otherwise, the first registered type assignable from the requested one (such as a
			// base class or interface) supplies the visualizer, which is cached under the exact
			// type. Later lookups then take the branch above. When several registered types match,
			// hashtable enumeration order decides which one is used.
			foreach (DictionaryEntry entry in _typeVisualizerTable)
			{
				Type type = (Type)entry.Key;
				IVisualizer visualizer = (IVisualizer)entry.Value;
				if (type.IsAssignableFrom(dataEntryType) == true)
				{
					_typeVisualizerTable.Add(dataEntryType, visualizer);
					return visualizer;
				}
			}

			// Caching null stops the search from being repeated for this type.
			_typeVisualizerTable.Add(dataEntryType, null);
			return null;
		}        
		
		private IVisualizer CreateVisualizer(Type type)
		{
			// Needs a public parameterless constructor. Drawable events are hooked straight away,
			// so drawables the visualizer adds later reach whichever layout manager is current.
			ConstructorInfo constructor = type.GetConstructor(new Type[0]);
			IVisualizer visualizer = (IVisualizer)constructor.Invoke(null);
			visualizer.DrawableAdded +=
				new DrawableEventHandler(ProcessVisualizerDrawableAdded);
			visualizer.DrawableRemoved +=
				new DrawableEventHandler(ProcessVisualizerDrawableRemoved);
			return visualizer;
		}

		private void UnhookVisualizer(IVisualizer visualizer)
		{
			visualizer.DrawableAdded -=
				new DrawableEventHandler(ProcessVisualizerDrawableAdded);
			visualizer.DrawableRemoved -=
				new DrawableEventHandler(ProcessVisualizerDrawableRemoved);
		}
		#endregion

		#region Visualizer event processing
		private void ProcessVisualizerDrawableAdded(object sender, DrawableEventArgs e)
		{
			// Without a layout manager the drawable is not placed now; GetDrawables picks it up
			// when LayoutManager is later assigned.
			if (_layoutManager != null)
				_layoutManager.Add(e.Drawable);
		}

		private void ProcessVisualizerDrawableRemoved(object sender, DrawableEventArgs e)
		{
			if (_layoutManager != null)
			{
				if (_layoutManager.Contains(e.Drawable) == true)
				{
					_layoutManager.Remove(e.Drawable);
				}
			}
		}
		#endregion

		#region Aggregator event processing
		private void ProcessAggregatorDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (SyncControl == null)
				SyncProcessAggregatorDataReceived(sender, e);
			else
			{
				try
				{
					// If the control has been disposed, the ObjectDisposedException is swallowed
					// and this event is dropped.
					EventDispatcher.Invoke(SyncControl,
						new EventHandler(SyncProcessAggregatorDataReceived), sender, e);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private void SyncProcessAggregatorDataReceived(object sender, EventArgs args)
		{
			DataReceivedEventArgs e = (DataReceivedEventArgs)args;
			// The visualizer is chosen by the value's runtime type, so values of a derived type
			// resolve through GetVisualizer's assignable search.
			IVisualizer visualizer = GetVisualizer(e.Value.GetType());
			if (visualizer != null)
				visualizer.ProcessDataReceived((IFeeder)sender, e.Value);
		}

		private void ProcessAggregatorFeederStarted(object sender, EventArgs e)
		{
			if (SyncControl == null)
				SyncProcessAggregatorFeederStarted(sender, e);
			else
			{
				try
				{
					EventDispatcher.Invoke(SyncControl,
						new EventHandler(SyncProcessAggregatorFeederStarted), sender, e);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private void SyncProcessAggregatorFeederStarted(object sender, EventArgs e)
		{
			// Every visualizer hears of each feeder start, not only those handling its data types.
			// The notice is then re-evaluated because the set of active feeders changed.
			foreach (IVisualizer visualizer in GetVisualizers())
			{
				visualizer.ProcessFeederStarted((IFeeder)sender);
			}
			RefreshNoPluginsMessage();
		}

		private void ProcessAggregatorFeederStopped(object sender, EventArgs e)
		{
			if (SyncControl == null)
				SyncProcessAggregatorFeederStopped(sender, e);
			else
			{
				try
				{
					EventDispatcher.Invoke(SyncControl,
						new EventHandler(SyncProcessAggregatorFeederStopped), sender, e);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private void SyncProcessAggregatorFeederStopped(object sender, EventArgs e)
		{
			// Mirrors the start path: each visualizer hears of the stop, and the notice reappears
			// if only the listed feeders, or none, remain active.
			foreach (IVisualizer visualizer in GetVisualizers())
			{
				visualizer.ProcessFeederStopped((IFeeder)sender);
			}
			RefreshNoPluginsMessage();
		}

		private void RefreshNoPluginsMessage()
		{
			// The notice shows when there are no active feeders, or only the two built-in ones;
			// any other feeder hides it. With no layout manager there is nowhere to show it.
			if (LayoutManager == null)
				return;
			bool show = true;
			foreach (IFeeder feeder in Aggregator.GetActiveFeeders())
			{
				string typeName = feeder.GetType().FullName;
				if (typeName != "Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.Ipaq.Feeder" &&
					typeName != "Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics.ConsoleTraceListener")
				{
					show = false;
					break;
				}
			}
			if (show == true)
			{
				if (LayoutManager.Contains(_noPluginsMessage) == false)
					LayoutManager.Add(_noPluginsMessage);
			}
			else
			{
				if (LayoutManager.Contains(_noPluginsMessage) == true)
					LayoutManager.Remove(_noPluginsMessage);
			}
		}
		#endregion

		#region Layout
		public void Layout()
		{
			// Only asks each visualizer to react to a resolution change; the layout manager is not
			// touched here.
			foreach (IVisualizer visualizer in GetVisualizers())
			{
				visualizer.ProcessResolutionChanged();
			}
		}
		#endregion
	}
}
