using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// This menu item wraps around the plugin, providing support for starting and stopping support.
	/// </summary>
	public class FeederMenuItem : MenuItem
	{
		/// <summary>
		/// A <see cref="MenuItem"/> calling the corresponding <see cref="ActionAttribute"/> method of the plugin when clicked.
		/// </summary>
		private class ActionMenuItem : MenuItem
		{
			private ActionAttribute _actionAttribute;
			private FeederMenuItem _feederMenuItem;
			private MethodInfo _methodInfo;

			/// <summary>
			/// Constructs a new menu item that calls the method when clicked. 
			/// The method must be a void method with no arguments, and it may be static or non-static.
			/// </summary>
			/// <param name="feederMenuItem"><see cref="FeederMenuItem"/> for the plugin.</param>
			/// <param name="methodInfo">The method to invoke.</param>
			/// <param name="actionAttribute">The <see cref="ActionAttribute"/> attached to the method.</param>
			public ActionMenuItem(FeederMenuItem feederMenuItem, MethodInfo methodInfo, ActionAttribute actionAttribute)
			{
				_actionAttribute = actionAttribute;
				_feederMenuItem = feederMenuItem;
				_methodInfo = methodInfo;

				// Static actions need no running instance, so they are usable at once; instance
				// actions stay disabled until the feeder reports Started.
				this.Enabled = this.MethodInfo.IsStatic;
				this.Text = this.ActionAttribute.Name;
				this.Click += new EventHandler(this.ActionMenuItem_Click);
			}

			/// <summary>
			/// <see cref="ActionAttribute"/> associated with the method the menu item calls.
			/// </summary>
			public ActionAttribute ActionAttribute
			{
				get
				{
					return _actionAttribute;
				}
			}

			/// <summary>
			/// <see cref="FeederMenuItem"/> associated with the plugin the menu item calls.
			/// </summary>
			public FeederMenuItem FeederMenuItem
			{
				get
				{
					return _feederMenuItem;
				}
			}

			/// <summary>
			/// <see cref="MethodInfo"/> called by the menu item.
			/// </summary>
			public MethodInfo MethodInfo
			{
				get
				{
					return _methodInfo;
				}
			}

			/// <summary>
			/// Invokes the <see cref="ActionAttribute"/> method.
			/// </summary>
			protected void Invoke()
			{
				// Static methods ignore the target, so passing this item is harmless; instance
				// methods need a live feeder or Invoke would fail on a null target.
				if (this.MethodInfo.IsStatic)
				{
					this.MethodInfo.Invoke(this, null);
				}
				else
				{
					if (this.FeederMenuItem.Feeder == null)
					{
						MessageBox.Show(string.Format("{0} is not started yet", this.FeederMenuItem.FeederName));
					}
					else
					{
						this.MethodInfo.Invoke(this.FeederMenuItem.Feeder, null);
					}
				}
			}

			/// <summary>
			/// Calls <see cref="Invoke"/>.
			/// </summary>
			/// <param name="sender">Event sender.</param>
			/// <param name="e">Event arguments.</param>
			private void ActionMenuItem_Click(object sender, EventArgs e)
			{
				Invoke();
			}
		}

		/// <summary>
		/// A <see cref="MenuItem"/> toggling the corresponding <see cref="SwitchAttribute"/> property of the plugin when clicked.
		/// </summary>
		private class SwitchMenuItem : MenuItem
		{
			private FeederMenuItem _feederMenuItem;
			private PropertyInfo _propertyInfo;
			private SwitchAttribute _switchAttribute;

			/// <summary>
			/// Constructs a new menu item that toggles the property when clicked.
			/// The property must be a boolean property with public get and set methods.
			/// </summary>
			/// <param name="feederMenuItem"><see cref="FeederMenuItem"/> for the plugin.</param>
			/// <param name="propertyInfo">The property to toggle.</param>
			/// <param name="switchAttribute">The <see cref="SwitchAttribute"/> attached to the property.</param>
			public SwitchMenuItem(FeederMenuItem feederMenuItem, PropertyInfo propertyInfo, SwitchAttribute switchAttribute)
			{
				_feederMenuItem = feederMenuItem;
				_propertyInfo = propertyInfo;
				_switchAttribute = switchAttribute;

				// Switches always read a running feeder, so they start disabled and are enabled by
				// ChildMenuItemsEnabled once the feeder has started.
				this.Enabled = false;
				this.Text = this.SwitchAttribute.Name;
				this.Click += new EventHandler(this.SwitchMenuItem_Click);
			}

			/// <summary>
			/// <see cref="FeederMenuItem"/> associated with the plugin the menu item calls.
			/// </summary>
			public FeederMenuItem FeederMenuItem
			{
				get
				{
					return _feederMenuItem;
				}
			}

			/// <summary>
			/// <see cref="PropertyInfo"/> called by the menu item.
			/// </summary>
			public PropertyInfo PropertyInfo
			{
				get
				{
					return _propertyInfo;
				}
			}

			/// <summary>
			/// <see cref="SwitchAttribute"/> associated with the property the menu item calls.
			/// </summary>
			public SwitchAttribute SwitchAttribute
			{
				get
				{
					return _switchAttribute;
				}
			}

			/// <summary>
			/// Reads the <see cref="SwitchAttribute"/> property.
			/// </summary>
			protected bool GetValue()
			{
				// With no feeder the switch reads as unchecked rather than throwing.
				if (this.FeederMenuItem.Feeder == null)
				{
					return false;
				}
				else
				{
					// The cast assumes the property is boolean; any other type throws
					// InvalidCastException here.
					return (bool)this.PropertyInfo.GetGetMethod().Invoke(this.FeederMenuItem.Feeder, null);
				}
			}

			/// <summary>
			/// Refreshes the <see cref="MenuItem.Checked"/>.
			/// </summary>
			public void RefreshValue()
			{
				this.Checked = this.GetValue();
			}

			/// <summary>
			/// Sets the <see cref="SwitchAttribute"/> property.
			/// </summary>
			/// <param name="value">Value to set.</param>
			protected void SetValue(bool value)
			{
				// Clicks with no running feeder are ignored instead of failing on a null target.
				if (this.FeederMenuItem.Feeder != null)
				{
					this.PropertyInfo.GetSetMethod().Invoke(this.FeederMenuItem.Feeder, new object[] { value });
				}
			}

			/// <summary>
			/// Performs toggling and refreshes the <see cref="MenuItem.Checked"/> value.
			/// </summary>
			/// <param name="sender">Event sender.</param>
			/// <param name="e">Event arguments.</param>
			private void SwitchMenuItem_Click(object sender, EventArgs e)
			{
				// Toggles from the feeder's current value rather than the Checked mark, then
				// re-reads it so the mark reflects what the feeder accepted.
				this.SetValue(!this.GetValue());
				this.RefreshValue();
			}
		}

		private Aggregator _aggregator;
		private IFeeder _feeder;
		private FeederAttribute _feederAttribute;
		private Type _feederType;
		private MenuItem _startMenuItem;

		/// <summary>
		/// Constructs a menu item that wraps around the plugin.
		/// </summary>
		/// <param name="aggregator"><see cref="Aggregator"/>.</param>
		/// <param name="feederType"><see cref="IFeeder"/> that the menu item will wrap around.</param>
		public FeederMenuItem(Aggregator aggregator, Type feederType)
		{
			// Rejected early because StartFeeder casts the constructed instance to IFeeder.
			if (!typeof(IFeeder).IsAssignableFrom(feederType))
			{
				throw new ArgumentException("feederType must be of type IFeeder", "feederType");
			}

			_aggregator = aggregator;
			_feeder = null;
			_feederAttribute = null;
			_feederType = feederType;

			this.InitializeComponents();
		}

		/// <summary>
		/// Notifies the menu that the plugin is starting.
		/// </summary>
		protected virtual void OnStarting(EventArgs args)
		{
			// While starting, the start item is disabled so a second click cannot begin another
			// start before Started arrives.
			this.StartMenuItem.Checked = false;
			this.StartMenuItem.Enabled = false;
			this.ChildMenuItemsEnabled = false;

			// Handlers are attached before Start is called so a feeder that raises Started
			// synchronously is still seen.
			this.Feeder.Started += new EventHandler(this.ProcessFeederStarted);
			this.Feeder.Stopped += new EventHandler(this.ProcessFeederStopped);

			if (this.Starting != null)
			{
				this.Starting(this, args);
			}
		}

		/// <summary>
		/// Notifies the menu that the plugin has started.
		/// </summary>
		/// <param name="args">Event arguments.</param>
		protected virtual void OnStarted(EventArgs args)
		{
			this.StartMenuItem.Checked = true;
			this.StartMenuItem.Enabled = true;
			this.ChildMenuItemsEnabled = true;

			if (this.Started != null)
			{
				this.Started(this, args);
			}
		}

		/// <summary>
		/// Notifies the menu that the plugin is stopping.
		/// </summary>
		protected virtual void OnStopping(EventArgs args)
		{
			// Checked stays true during stopping so the item still reads as running until Stopped
			// arrives.
			this.StartMenuItem.Checked = true;
			this.StartMenuItem.Enabled = false;
			this.ChildMenuItemsEnabled = false;

			if (this.Stopping != null)
			{
				this.Stopping(this, args);
			}
		}

		/// <summary>
		/// Notifies the menu that the plugin has stopped.
		/// </summary>
		/// <param name="args">Event arguments.</param>
		protected virtual void OnStopped(EventArgs args)
		{
			this.StartMenuItem.Checked = false;
			this.StartMenuItem.Enabled = true;
			this.ChildMenuItemsEnabled = false;

			// Stopped can arrive after StopFeeder's failure path has already cleared the feeder;
			// the null check keeps it from detaching twice or raising Stopped again.
			if (this.Feeder != null)
			{
				this.Feeder.Started -= new EventHandler(this.ProcessFeederStarted);
				this.Feeder.Stopped -= new EventHandler(this.ProcessFeederStopped);

				if (this.Stopped != null)
				{
					this.Stopped(this, args);
				}

				// Cleared only after listeners run, so Stopped handlers can still read Feeder.
				_feeder = null;
			}
		}

		/// <summary>
		/// <see cref="Aggregator"/>.
		/// </summary>
		public Aggregator Aggregator
		{
			get
			{
				return _aggregator;
			}
		}

		/// <summary>
		/// Current <see cref="IFeeder"/>, or null if it's not started.
		/// </summary>
		public IFeeder Feeder
		{
			get
			{
				return _feeder;
			}
		}

		/// <summary>
		/// <see cref="IFeeder"/> the menu item wraps around.
		/// </summary>
		public Type FeederType
		{
			get
			{
				return _feederType;
			}
		}

		/// <summary>
		/// The <see cref="IFeeder"/>'s <see cref="FeederAttribute"/>, or<see langword="null"/> if it doesn't exist.
		/// </summary>
		public FeederAttribute FeederAttribute
		{
			get
			{
				// Looked up lazily; a type with no attribute repeats the lookup on every read,
				// since null means both unread and absent.
				if (_feederAttribute == null)
				{
					FeederAttribute.TryGetAttribute(this.FeederType, out _feederAttribute);
				}

				return _feederAttribute;
			}
		}

		/// <summary>
		/// The <see cref="IFeeder"/>'s friendly <see cref="Type"/> name.
		/// </summary>
		private string FeederName
		{
			get
			{
				if (this.FeederAttribute == null)
				{
					// Falls back to the last namespace segment plus the type name, for example
					// "Data.Feeder" for a type Feeder in namespace "A.B.Data".
					return string.Format("{0}.{1}", this.FeederType.Namespace.Substring(this.FeederType.Namespace.LastIndexOf(".") + 1), this.FeederType.Name);
				}
				else
				{
					return this.FeederAttribute.Name;
				}
			}
		}

		/// <summary>
		/// The start menu item.
		/// </summary>
		private MenuItem StartMenuItem
		{
			get
			{
				return _startMenuItem;
			}
		}

		/// <summary>
		/// <see langword="true"/> if the <see cref="IFeeder"/>'s child menu items are enabled, or <see langword="false"/> if they are not.
		/// </summary>
		protected bool ChildMenuItemsEnabled
		{
			set
			{
				foreach (MenuItem childMenuItem in this.MenuItems)
				{
					if (childMenuItem is ActionMenuItem)
					{
						ActionMenuItem menuItem = (ActionMenuItem)childMenuItem;

						// Static actions are left enabled at all times because they need no feeder
						// instance.
						if (!menuItem.MethodInfo.IsStatic)
						{
							menuItem.Enabled = value;
						}
					}
					else if (childMenuItem is SwitchMenuItem)
					{
						childMenuItem.Enabled = value;
						// The check mark shows the running feeder's value, and none once stopped.
						if (value)
							((SwitchMenuItem)childMenuItem).RefreshValue();
						else
							childMenuItem.Checked = false;
					}
				}
			}
		}

		/// <summary>
		/// Gets this plugin's child menu items.
		/// </summary>
		private MenuItem[] GetChildMenuItems()
		{
			ArrayList newPossibleMenuItems = new ArrayList();

			//Find all methods that have the ActionAttribute and construct a corresponding ActionMenuItem for each of them.
			foreach (MethodInfo newPossibleActionMethodInfo in this.FeederType.GetMethods())
			{
				ActionAttribute newPossibleActionAttribute;

				if (ActionAttribute.TryGetAttribute(newPossibleActionMethodInfo, out newPossibleActionAttribute))
				{
					newPossibleMenuItems.Add(new ActionMenuItem(this, newPossibleActionMethodInfo, newPossibleActionAttribute));
				}
			}

			//Find all properties that have the SwitchAttribute and construct a corresponding SwitchMenuItem for each of them.
			foreach (PropertyInfo newPossibleSwitchPropertyInfo in this.FeederType.GetProperties())
			{
				SwitchAttribute newPossibleSwitchAttribute;

				if (SwitchAttribute.TryGetAttribute(newPossibleSwitchPropertyInfo, out newPossibleSwitchAttribute))
				{
					newPossibleMenuItems.Add(new SwitchMenuItem(this, newPossibleSwitchPropertyInfo, newPossibleSwitchAttribute));
				}
			}

			// Actions and switches are sorted together by text, so they interleave alphabetically
			// under the separator.
			MenuItem[] newMenuItems = (MenuItem[])newPossibleMenuItems.ToArray(typeof(MenuItem));
			Array.Sort(newMenuItems, 0, newMenuItems.Length, MenuItemComparer.Default);

			return newMenuItems;
		}

		/// <summary>
		/// Initializes menu items.
		/// </summary>
		private void InitializeComponents()
		{
			this.Text = this.FeederName; //We use a non-localized name
			_startMenuItem = new MenuItem();
			_startMenuItem.Text = "Start";
			_startMenuItem.Click += new EventHandler(this.startMenuItem_Click);
			this.MenuItems.Add(_startMenuItem);

			//Build the rest of the menu.
			MenuItem[] childMenuItems = this.GetChildMenuItems();

			// The separator is added only when there are child items, so a plugin with none shows
			// just Start.
			if (childMenuItems != null && childMenuItems.Length > 0)
			{
				MenuItem newMenuItem = new MenuItem();
				newMenuItem.Text = "-";
				this.MenuItems.Add(newMenuItem);

				foreach (MenuItem childMenuItem in childMenuItems)
				{
					this.MenuItems.Add(childMenuItem);
				}
			}
		}

		/// <summary>
		/// Starts the plugin. Failures are reported to the user.
		/// </summary>
		protected internal void StartFeeder()
		{
			// Guards against starting twice; the menu normally prevents this by disabling Start
			// during transitions.
			if (_feeder != null)
			{
				MessageBox.Show("Plug-in had already started", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			try
			{
				// Requires a public parameterless constructor; a type without one yields null and
				// the Invoke call throws, which is reported below.
				ConstructorInfo feederConstructorInfo = this.FeederType.GetConstructor(new Type[0]);

				_feeder = (IFeeder)feederConstructorInfo.Invoke(null);
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Failed to initialize plug-in.\r\n({0})", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}

			// Runs only after construction succeeds, because OnStarting subscribes to the new
			// instance's events.
			this.OnStarting(EventArgs.Empty);

			try
			{
				this.Feeder.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Error while starting plug-in.\r\n({0})", ex.Message), this.FeederName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

				// Rollback after a failed start; errors from disposing are swallowed so only the
				// start error is shown.
				try
				{
					this.StopFeeder();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Stops the plugin. Rethrows any exception raised while disposing the plugin.
		/// </summary>
		protected void StopFeeder()
		{
			if (_feeder == null)
			{
				MessageBox.Show("Plug-in is already stopped", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}

			this.OnStopping(EventArgs.Empty);

			try
			{
				_feeder.Dispose();
				// A feeder that raised no Stopped while disposing is released here.
				this.OnStopped(EventArgs.Empty);
			}
			catch
			{
				// Cleared before rethrowing so the menu can start a fresh instance even though
				// disposal failed; the discarded feeder's events no longer reach the menu.
				if (_feeder != null)
				{
					_feeder.Started -= new EventHandler(this.ProcessFeederStarted);
					_feeder.Stopped -= new EventHandler(this.ProcessFeederStopped);
				}
				_feeder = null;
				throw;
			}
			finally
			{
				// Restores the stopped menu state even if the Stopped event never arrives or
				// disposal threw.
				this.StartMenuItem.Checked = false;
				this.StartMenuItem.Enabled = true;
				this.ChildMenuItemsEnabled = false;
			}
		}

		/// <summary>
		/// Performs starting or stopping based on current menu status and updates it accordingly.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void startMenuItem_Click(object sender, EventArgs e)
		{
			// Checked is true only between Started and Stopped, so it decides whether a click
			// stops or starts.
			if (this.StartMenuItem.Checked)
			{
				try
				{
					this.StopFeeder();
				}
				catch (Exception ex)
				{
					MessageBox.Show(string.Format("Error while stopping plug-in.\r\n({0})", ex.Message), this.FeederName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}
			else
			{
				this.StartFeeder();
			}
		}

		/// <summary>
		/// Signals that the <see cref="IFeeder"/> has started.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ProcessFeederStarted(object sender, EventArgs e)
		{
			this.OnStarted(EventArgs.Empty);
		}

		/// <summary>
		/// Signals that the <see cref="IFeeder"/> has stopped.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ProcessFeederStopped(object sender, EventArgs e)
		{
			this.OnStopped(EventArgs.Empty);
		}

		#region Events
		/// <summary>
		/// Occurs when the <see cref="IFeeder"/> is starting.
		/// </summary>
		public event EventHandler Starting;

		/// <summary>
		/// Occurs when the <see cref="IFeeder"/> is started.
		/// </summary>
		public event EventHandler Started;

		/// <summary>
		/// Occurs when the <see cref="IFeeder"/> is stopping.
		/// </summary>
		public event EventHandler Stopping;

		/// <summary>
		/// Occurs when the <see cref="IFeeder"/> has stopped.
		/// </summary>
		public event EventHandler Stopped;
		#endregion
	}
}
