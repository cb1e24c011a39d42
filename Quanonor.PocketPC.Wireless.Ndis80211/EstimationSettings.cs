using System;
using System.Collections;
using System.Threading;

namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	/// <summary>
	/// Per-driver timetable of actions; each pattern's StartTime is an offset inside one cycle.
	/// </summary>
	public class EstimationSettings
	{
		private class Pattern : IComparable
		{
			private TimeSpan startTime;
			private EstimationSettings.Action action;

			public Pattern(TimeSpan startTime, EstimationSettings.Action action)
			{
				this.startTime = startTime;
				this.action = action;
			}

			public Pattern(int startTime, EstimationSettings.Action action)
			{
				this.startTime = TimeSpan.FromMilliseconds(startTime);
				this.action = action;
			}

			public TimeSpan StartTime
			{
				get { return startTime; }
			}

			public Action Action
			{
				get { return action; }
			}

			/// <summary>
			/// Orders by StartTime, then by Action value, so patterns with equal times keep a fixed
			/// order.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (!(obj is Pattern))
					return 0;

				Pattern pattern = (Pattern) obj;
				if (pattern.StartTime > this.StartTime)
					return -1;
				if (pattern.StartTime < this.StartTime)
					return 1;

				return (int) this.Action - (int) pattern.Action;
			}

			public override bool Equals(object obj)
			{
				if (obj is Pattern)
				{
					Pattern compared = (Pattern) obj;
					return (this.startTime.Equals(compared.startTime) &&
							this.action.Equals(compared.action));
				}

				return false;
			}
			
			public override int GetHashCode()
			{
				return StartTime.GetHashCode() ^ Action.GetHashCode();
			}
		}

		public enum Action
		{
			List,
			Scan,
			Reset,
			Configure
		}

		/// <summary>
		/// All lookups return these shared instances, so every caller sharing a driver name also
		/// shares its cycle position and timers.
		/// </summary>
		static Hashtable predefinedSettings = CreatePredefinedSettings();
		static TimeSpan Interval = TimeSpan.FromMilliseconds(100);

		Pattern[] patterns;
		int currentPatternIndex;
		Hashtable timeSince;
		bool heartbeat;

		static Hashtable CreatePredefinedSettings()
		{
			Hashtable settings = new Hashtable();

			// this setting is suitable for ndiswrapper cx3110x driver
			settings.Add("DEFAULT", new EstimationSettings(
				new Pattern[] { new Pattern(0, Action.Scan),
								new Pattern(2000, Action.List) }));


			// this setting is suitable for TIACXWLN driver
			settings.Add("TIACXWLN", new EstimationSettings(
				new Pattern[] { new Pattern(1000, Action.List),
								new Pattern(200, Action.Scan),
								new Pattern(1000, Action.Reset) }));


			// this setting is suitable for atmelpci driver
			settings.Add("NETWLAN", new EstimationSettings(
				new Pattern[] { new Pattern(0, Action.Scan),
								new Pattern(2000, Action.List),
								new Pattern(2000, Action.Reset) }));


			// this setting is suitable for 216BHT driver
			settings.Add("STARG", new EstimationSettings(
				new Pattern[] { new Pattern(0, Action.Scan),
								new Pattern(2000, Action.List) }));


			// this setting is suitable for ipw2200 driver
			settings.Add("VNETUSBA", new EstimationSettings(
				new Pattern[] { new Pattern(0, Action.Scan),
								new Pattern(2000, Action.List) }));
			
			return settings;
		}

		public static EstimationSettings Default
		{
			get
			{
				return (EstimationSettings) predefinedSettings["DEFAULT"];
			}
		}

		/// <summary>
		/// Throws on an empty name. One trailing digit is removed, so TIACXWLN11 becomes TIACXWLN1
		/// and still matches by prefix.
		/// </summary>
		public static EstimationSettings GetSettings(string name)
		{
			// some windows mobile device has two-digited device number, for example,
			// TIACXWLN11, NETWLAN0. Ignore the last digit if there's any
			if (char.IsDigit(name[name.Length-1]))
				name = name.Substring(0, name.Length-1);
			name = name.ToUpper();

			// looking for possible predefined settings
			foreach (DictionaryEntry entry in predefinedSettings)
			{
                if (name.StartsWith((string) entry.Key))
					return (EstimationSettings) entry.Value;
			}

			// not found, return the default one.
			return Default;
		}

		private EstimationSettings(Pattern[] patterns)
		{
			// Sorts the caller's array in place, so cycle order is by time regardless of how it
			// was listed.
			this.patterns = patterns;
			Array.Sort(this.patterns);

			currentPatternIndex = -1;
			
			timeSince = new Hashtable();

			heartbeat = false;
		}

		private Pattern[] Patterns
		{
			get
			{
				return (Pattern[]) patterns.Clone();
			}
		}

		private Pattern CurrentPattern
		{
			get
			{
				return Patterns[currentPatternIndex];
			}
		}

		public int NextPatternIndex
		{
			get
			{
				if (currentPatternIndex + 1 >= Patterns.Length)
					return 0;

				return currentPatternIndex + 1;
			}
		}

		private Pattern NextPattern
		{
			get
			{
				return Patterns[NextPatternIndex];
			}
		}

		private void Advance()
		{
			currentPatternIndex = NextPatternIndex;
		}

		public TimeSpan GetTimeSinceAction(Action action)
		{
			if (timeSince.Contains(action))
				return (TimeSpan) timeSince[action];

			return TimeSpan.MaxValue;
		}

		public bool Heartbeat
		{
			get
			{
				return heartbeat;
			}
		}

		/// <summary>
		/// Sleeps until the next pattern is due, then makes it current and returns its action. The
		/// first step of a cycle waits its full StartTime; later steps wait the difference. For
		/// Scan 0 and List 2000: List waits 2000 ms and Scan waits 0 ms.
		/// </summary>
		public Action DoNextEvent()
		{
			TimeSpan timeShouldBeSleep;
			if (NextPatternIndex == 0)
			{
				// move to next mode, with its StartTime expired 
				timeShouldBeSleep = NextPattern.StartTime;
			}
			else
			{
				// otherwise, just moving to next mode
				timeShouldBeSleep = NextPattern.StartTime - CurrentPattern.StartTime;
			}

			TimeSpan timeSlept;
			
			// Only actions already run once are timed; the others report TimeSpan.MaxValue.
			Action[] actionList = new Action[timeSince.Count];
			timeSince.Keys.CopyTo(actionList, 0);

			// sleep for "TimeShouldBeSleep"
			for (timeSlept = TimeSpan.Zero;
				timeSlept < timeShouldBeSleep;
				)
			{
				if (Interval + timeSlept >= timeShouldBeSleep)
				{
					// last time threading sleep, just sleep the rest of
					// time instead of sleeping for another period of 
					// threading sleep
					Thread.Sleep((int) (timeShouldBeSleep - timeSlept).TotalMilliseconds);
					timeSlept = timeShouldBeSleep; 
				}
				else
				{
					// sleeping for an interval of threading sleep
					Thread.Sleep((int) Interval.TotalMilliseconds);
					timeSlept += Interval;
				}

				// record timeSlept for all listed actions
				foreach (Action action in actionList) 
				{
					// Always adds a full Interval even when the last sleep was shorter, so these
					// times can slightly overcount.
					timeSince[action] = (TimeSpan) timeSince[action] + Interval;
				}

				// toggle heartbeat
				heartbeat = !heartbeat;
			}

			// move to the next pattern
			Advance();

			// reset the time since the current action
			timeSince[CurrentPattern.Action] = TimeSpan.Zero;
            return CurrentPattern.Action;
		}
	}
}
