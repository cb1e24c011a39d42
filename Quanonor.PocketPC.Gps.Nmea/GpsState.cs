/*
 * Keeps the latest GPS fix decoded from NMEA 0183 sentences: position, UTC time, status, speed,
 * heading, altitude and satellites in view. ProcessSentence picks a merge method by the GLL, GSV,
 * RMC or GGA prefix and ignores any other sentence. The merge methods wrap their assignments in
 * BeginModify/EndModify, so each changed property only sets _isModified and Modified fires once at
 * EndModify. GSV sentences are buffered across calls in gsvMessages until the last one of a group
 * arrives, and the satellite array is then published under a lock. Malformed numbers, substrings
 * and dates are swallowed by ProcessSentence, while an unknown status value throws
 * InvalidOperationException to the caller.
 */
using System;
using System.Globalization;

namespace Quanonor.PocketPC.Gps.Nmea
{
    public class GpsState : ICloneable
	{
		/// <summary>
		/// One slot per message of the GSV group being collected. It is null when no group is in
		/// progress or the last one was dropped.
		/// </summary>
		private string[] gsvMessages;
		/// <summary>
		/// The number of the last GSV message accepted, used to require each message to follow the
		/// one before it.
		/// </summary>
		private int lastGSVMessageID;
		
		/// <summary>
		/// GLL fields are: 1–2 latitude, 3–4 longitude, 5 time as hhmmss.ss, 6 status. Splitting on
		/// '*' as well keeps the checksum out of the status token.
		/// </summary>
		private void MergeGPGLL(string sentence)
		{
			const string prefix = "$GPGLL";
			
			if (!sentence.StartsWith(prefix))
				throw new ArgumentException("sentence is not starts with \"" + prefix + "\"", "sentence");
				
			string[] tokens;
			DateTime trueutctime;
			int newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond;
			TimeSpan newUtcOffset;
			
			tokens = sentence.Split(new char[] {',', '*'});
			if (tokens.Length < 7)
				return;
			
			BeginModify();
			Latitude = new Latitude(tokens[1], tokens[2]);
			Longitude = new Longitude(tokens[3], tokens[4]);
			// An empty time field clears the time to DateTime.MinValue, the "no time" value.
			if (tokens[5].Length == 0)
			{
				UtcTime = DateTime.MinValue;
			}
			else
			{
				// GLL carries no date, so the date is kept from the previous UtcTime, or taken
				// from today's UTC date when none is set.
				if (UtcTime == DateTime.MinValue)
				{
					trueutctime = DateTime.Now.ToUniversalTime().Date;
				}
				else
				{
					trueutctime = UtcTime.Date;
				}
				// For "123519.50" this gives hour 12 and minute 35. The rest, 19.5 seconds,
				// becomes Seconds 19 and Milliseconds 500.
				newUtcHour = int.Parse(tokens[5].Substring(0, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
				newUtcMinute = int.Parse(tokens[5].Substring(2, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
				newUtcOffset = TimeSpan.FromSeconds(float.Parse(tokens[5].Substring(4), Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture));                
				newUtcSecond = newUtcOffset.Seconds;
				newUtcMillisecond = newUtcOffset.Milliseconds;
				UtcTime = new DateTime(trueutctime.Year, trueutctime.Month, trueutctime.Day,
										newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond);
			}
			// "A" means a valid fix and "V" an invalid one. Anything else throws, and
			// ProcessSentence does not catch it.
			if (tokens[6].Equals("A"))
			{
				Status = Status.Valid;
			}
			else if (tokens[6].Equals("V"))
			{
				Status = Status.Invalid;
			}
			else
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "invalid newStatus ({0})", tokens[6]));
			EndModify();
		}

		/// <summary>
		/// GSV fields are: 1 the number of messages in the group, 2 this message's number, 3 the
		/// number of satellites in view, then four fields per satellite (PRN, elevation, azimuth,
		/// SNR) starting at token 4.
		/// </summary>
		private void MergeGPGSV(string sentence)
		{
			string[] tokens;
            int messageNumber, currentMessage, satellitesInView;
            Satellite[] satellitesInViewArray;

            tokens = sentence.Split(new char[] { ',', '*' });
            if (tokens.Length < 4)
                return;
            messageNumber = int.Parse(tokens[1], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            currentMessage = int.Parse(tokens[2], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            // A zero message count or message number drops any partial group.
            if ((messageNumber < 1) || (currentMessage < 1))
            {
                gsvMessages = null;
                return;
            }
            // Message 1 always starts a new group and discards any unfinished one.
            if (currentMessage == 1)
            {
                gsvMessages = new string[messageNumber];
                gsvMessages[0] = sentence;
            }
            else
            {
                if (gsvMessages == null)
                    return;
                // The group is dropped if the total changes, a message is skipped or repeated, or
                // the number runs past the total. For example, with total 3 and message 1 last,
                // message 3 is rejected.
                if ((messageNumber != gsvMessages.Length) ||
                    (lastGSVMessageID + 1 != currentMessage) ||
                    ((currentMessage - 1) >= gsvMessages.Length))
                {
                    gsvMessages = null;
                    return;
                }
                gsvMessages[currentMessage - 1] = sentence;
            }
            lastGSVMessageID = currentMessage;
            // Reached after the last message of the group. A one-message group completes on its
            // first call.
            if (currentMessage == messageNumber)
            {
                int index;
                int localIndex;

                // The satellite count is read from the first message of the group.
                satellitesInView = int.Parse((tokens = gsvMessages[0].Split(new char[] { ',', '*' }))[3],
                                         Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
                // Each message holds at most four satellites, so 3 messages allow at most 12. A
                // larger count drops the group.
                if (satellitesInView > ((long)gsvMessages.Length * 4))
                {
                    gsvMessages = null;
                    return;
                }
                satellitesInViewArray = new Satellite[satellitesInView];
                index = 0;
                foreach (string message in gsvMessages)
                {
                    tokens = message.Split(new char[] { ',', '*' });
                    // At most four satellites per message. The loop stops at the total, so the
                    // unused slots of the last message are not read.
                    for (localIndex = 0; ((localIndex < 4) && (index < satellitesInView)); localIndex++)
                    {
                        int prn, elevation, azimuth, signalToNoiseRatio;

                        // Satellite slot n needs tokens up to index 4n+7. Slot 2, for example,
                        // needs at least 16 tokens, or the whole group is dropped.
                        if (tokens.Length < ((localIndex * 4) + 8))
                        {
                            gsvMessages = null;
                            return;
                        }
                        prn = int.Parse(tokens[(localIndex * 4) + 4], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
                        elevation = int.Parse(tokens[(localIndex * 4) + 5], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
                        azimuth = int.Parse(tokens[(localIndex * 4) + 6], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
                        if (tokens[(localIndex * 4) + 7].Length == 0)
                        {
                            signalToNoiseRatio = 0;//it was unavailable
                        }
                        else
                        {
                            signalToNoiseRatio = int.Parse(tokens[(localIndex * 4) + 7],
                                                            Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
                        }
                        satellitesInViewArray[index++] = new Satellite(prn, elevation, azimuth, signalToNoiseRatio);
                    }
                }
                // Sorted in the order that Satellite's own comparison defines.
                Array.Sort(satellitesInViewArray);
                // Swapped in under the lock that GetSatellitesInView also takes. Modified is
                // raised here directly unless a BeginModify batch is open.
                lock (_satellitesInViewSyncObject)
                {
                    _satellitesInView = satellitesInViewArray;
                    OnModified(EventArgs.Empty);
                }
            }
		}
		
		/// <summary>
		/// RMC fields are: 1 time, 2 status, 3–6 position, 7 speed, 8 heading, 9 date as ddmmyy.
		/// Only ',' is used to split, so a checksum stays on the last token.
		/// </summary>
		private void MergeGPRMC(string sentence)
		{
            string[] tokens;
            int newUtcDay, newUtcMonth, newUtcYear, newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond;
            TimeSpan newUtcOffset;
            
            tokens = sentence.Split(new char[] { ',' });
            if (tokens.Length < 10)
                return;

            BeginModify();
            // A date token shorter than 6 characters, or an empty time, makes Substring throw
            // ArgumentOutOfRangeException, which ProcessSentence swallows.
            newUtcDay = int.Parse(tokens[9].Substring(0, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            newUtcMonth = int.Parse(tokens[9].Substring(2, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            newUtcYear = int.Parse(tokens[9].Substring(4, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            newUtcHour = int.Parse(tokens[1].Substring(0, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            newUtcMinute = int.Parse(tokens[1].Substring(2, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
            newUtcOffset = TimeSpan.FromSeconds(float.Parse(tokens[1].Substring(4), Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture));
            // Two-digit year pivot: 79 becomes 2079 and 80 becomes 1980, so "230394" is 23 March
            // 1994.
            if (newUtcYear < 80)
                newUtcYear += 2000;
            else
                newUtcYear += 1900;
            newUtcSecond = newUtcOffset.Seconds;
            newUtcMillisecond = newUtcOffset.Milliseconds;
            // An impossible date such as day 31 of month 02 throws ArgumentOutOfRangeException
            // here.
            UtcTime = new DateTime(newUtcYear, newUtcMonth, newUtcDay, newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond);

			if (tokens[2].Equals("A"))
			{
				Status = Status.Valid;
			}
			else if (tokens[2].Equals("V"))
			{
				Status = Status.Invalid;
			}
			else
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "invalid Status ({0})", tokens[2]));

			Latitude = new Latitude(tokens[3], tokens[4]);
			Longitude = new Longitude(tokens[5], tokens[6]);
			
			// An empty speed or heading field is stored as 0. Otherwise the value is kept as sent,
			// without conversion.
			if (tokens[7].Length == 0)
			{
				Speed = 0;
			}
			else
			{
				Speed = float.Parse(tokens[7], Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture);
			}
			
			if (tokens[8].Length == 0)
			{
				Heading = 0;
			}
			else
			{
				Heading = float.Parse(tokens[8], Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture);
			}

			EndModify();
		}
		
		/// <summary>
		/// GGA fields are: 1 time, 2–5 position, 6 fix quality, 9 altitude, 10 altitude unit.
		/// </summary>
		private void MergeGPGGA(string sentence)
		{
			string[] tokens;
			DateTime trueutctime;
			int newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond;
			TimeSpan newUtcOffset;
			int newStatusCode;
			
			tokens = sentence.Split(new char[] {',', '*'});
			if (tokens.Length < 11)
				return;
			
			BeginModify();
			
			// GGA carries no date, so, as for GLL, the date is kept from the previous UtcTime, or
			// taken from today's UTC date when none is set.
			trueutctime = (UtcTime == DateTime.MinValue) ? DateTime.Now.ToUniversalTime().Date : UtcTime.Date;
			newUtcHour = int.Parse(tokens[1].Substring(0, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
			newUtcMinute = int.Parse(tokens[1].Substring(2, 2), Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
			newUtcOffset = TimeSpan.FromSeconds(float.Parse(tokens[1].Substring(4), Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture));
			newUtcSecond = newUtcOffset.Seconds;
			newUtcMillisecond = newUtcOffset.Milliseconds;
			UtcTime = new DateTime(trueutctime.Year, trueutctime.Month, trueutctime.Day,
									newUtcHour, newUtcMinute, newUtcSecond, newUtcMillisecond);
			Latitude = new Latitude(tokens[2], tokens[3]);
			Longitude = new Longitude(tokens[4], tokens[5]);
			
			// Quality 0 means an invalid fix, and 1 to 3 mean a valid one. A value above 3 throws,
			// and a minus sign is rejected by the parse style as a FormatException.
			newStatusCode = int.Parse(tokens[6], Settings.Default.PureIntegerStyle, CultureInfo.InvariantCulture);
			if (newStatusCode == 0)
			{
				Status = Status.Invalid;
			}
			else
			if (newStatusCode <= 3)
			{
				Status = Status.Valid;
			}
			else
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "invalid newStatusCode ({0})", newStatusCode));
			
			if (tokens[10].Equals("M"))//if height of antenna has been not detected, we use msl (mean sea level).
			{
				Altitude = float.Parse(tokens[9], Settings.Default.PureFloatStyle, CultureInfo.InvariantCulture);
			}
			else
			{
				Altitude = 0;
			}

			EndModify();
		}

		/// <summary>
		/// Only FormatException and ArgumentOutOfRangeException are swallowed. Properties set
		/// before the failing field keep their new values, and other exceptions, such as a bad
		/// status or a null sentence, reach the caller.
		/// </summary>
		public void ProcessSentence(string sentence)
		{
			try
			{
				if (sentence.StartsWith("$GPGLL"))
				{
					MergeGPGLL(sentence);
				}
				else
				if (sentence.StartsWith("$GPGSV"))
				{
					MergeGPGSV(sentence);
				}
				else
				if (sentence.StartsWith("$GPRMC"))
				{
					MergeGPRMC(sentence);
				}
				else
				if (sentence.StartsWith("$GPGGA"))
				{
					MergeGPGGA(sentence);
				}
			}
			catch (FormatException)
			{
			}
			catch (ArgumentOutOfRangeException)
			{
			}
		}
		
		#region Event Handling

		public event EventHandler Modified;

		/// <summary>
		/// While a batch is open this only records that something changed. Otherwise it raises
		/// Modified and clears that record.
		/// </summary>
		protected virtual void OnModified(EventArgs args)
		{
			if (IsBeginModify)
			{
				_isModified = true;
				return;
			}
			if (Modified != null)
				Modified(this, args);
            _isModified = false;
		}

		#endregion

		/// <summary>
		/// A new state has no fix yet: no time, and Invalid until a sentence reports a status.
		/// </summary>
		public GpsState()
		{
			_satellitesInViewSyncObject = new object();
			_utcTime = DateTime.MinValue;
			_status = Status.Invalid;
		}

		#region Clone Support

		/// <summary>
		/// Copies the current values only. The GSV group in progress, the batch flags and the
		/// Modified subscribers are not carried over. Array.Clone gives a new array holding the
		/// same element values.
		/// </summary>
		private GpsState(GpsState state) : this()
		{
			_latitude = state.Latitude;
			_longitude = state.Longitude;
			_speed = state.Speed;
			_heading = state.Heading;
			_altitude = state.Altitude;
			_utcTime = state.UtcTime;
			_status = state.Status;
			if (state._satellitesInView != null)
			{
				_satellitesInView = (Satellite[])state._satellitesInView.Clone();
			}
			else
				_satellitesInView = null;
		}

		object ICloneable.Clone()
		{
			return new GpsState(this);
		}

		/// <summary>
		/// A typed wrapper over the explicit ICloneable.Clone.
		/// </summary>
		public GpsState Clone()
		{
			return (GpsState)((ICloneable)this).Clone();
		}
		#endregion

		#region Public Properties

		protected bool IsBeginModify { get { return _isBeginModify; } }
		protected bool IsModified { get { return _isModified; } }

        private bool _isBeginModify;
        private bool _isModified;

		/// <summary>
		/// Each setter raises Modified only when the new value differs by !=. Assigning the same
		/// value is silent.
		/// </summary>
		public Latitude Latitude
		{
			get { return _latitude; }
			set
			{
				if (_latitude != value)
				{
					_latitude = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public Longitude Longitude
		{
			get { return _longitude; }
			set
			{
				if (_longitude != value)
				{
					_longitude = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public float Speed
		{
			get { return _speed; }
			set
			{
				if (_speed != value)
				{
					_speed = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public float Heading
		{
			get { return _heading; }
			set
			{
				if (_heading != value)
				{
					_heading = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public float Altitude
		{
			get { return _altitude; }
			set
			{
				if (_altitude != value)
				{
					_altitude = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public DateTime UtcTime
		{
			get { return _utcTime; }
			set
			{
				if (_utcTime != value)
				{
					_utcTime = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		public Status Status
		{
			get { return _status; }
			set
			{
				if (_status != value)
				{
					_status = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

        private Latitude _latitude;
        private Longitude _longitude;
        private float _speed;
        private float _heading;
        private float _altitude;
		private DateTime _utcTime;
		private Status _status;

		/// <summary>
		/// Returns a new array of new Satellite objects built from each stored one, copied under
		/// the same lock the GSV merge uses. An empty array means no complete GSV group has been
		/// received.
		/// </summary>
		public Satellite[] GetSatellitesInView()
		{
			Satellite[] satellitesInView;
			int i;
			Satellite current;

			if (_satellitesInView == null)
				return new Satellite[0];
			lock (_satellitesInViewSyncObject)
			{
				satellitesInView = new Satellite[_satellitesInView.Length];

				for (i = 0; i < satellitesInView.Length; i++)
				{
					current = _satellitesInView[i];
					satellitesInView[i] = new Satellite(current.Id, current.Elevation, current.Azimuth, current.SignalToNoiseRatio);
				}
			}
			return satellitesInView;
		}

        private Satellite[] _satellitesInView;
        private readonly object _satellitesInViewSyncObject;
		#endregion

        /// <summary>
        /// Not counted: nested calls share one batch, and the first EndModify ends it.
        /// </summary>
        public virtual void BeginModify()
        {
            _isBeginModify = true;
        }

        /// <summary>
        /// Raises Modified once if any property changed during the batch. For example, an RMC
        /// sentence that changes time and position gives one event.
        /// </summary>
        public virtual void EndModify()
        {
            _isBeginModify = false;
            if (IsModified)
                OnModified(EventArgs.Empty);
        }
    }
}
