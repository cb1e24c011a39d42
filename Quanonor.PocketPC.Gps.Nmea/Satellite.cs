using System;

namespace Quanonor.PocketPC.Gps.Nmea
{
	/// <summary>
	/// Represents a NMEA Satellite.
	/// </summary>
	public class Satellite : IComparable
	{
		private int satelliteId;
		private int elevation;
		private int azimuth;
		private int signalToNoiseRatio;

		/// <summary>
		/// Initializes a new instance of the <see cref="Satellite"/> class.
		/// </summary>
		/// <param name="satelliteId">Satellite ID.</param>
		/// <param name="elevation">Elevation in Deg.</param>
		/// <param name="azimuth">Azimuth in Deg.</param>
		/// <param name="signalToNoiseRatio">Signal to Noise ratio in db.</param>
		public Satellite(int satelliteId, int elevation, int azimuth, int signalToNoiseRatio)
		{
			this.satelliteId = satelliteId;
			this.elevation = elevation;
			this.azimuth = azimuth;
			this.signalToNoiseRatio = signalToNoiseRatio;
		}

		/// <summary>
		/// Gets ID.
		/// </summary>
		public int Id
		{
			get { return this.satelliteId; }
		}

		/// <summary>
		/// Gets elevation.
		/// </summary>
		public int Elevation
		{
			get { return this.elevation; }
		}

		/// <summary>
		/// Gets azimuth.
		/// </summary>
		public int Azimuth
		{
			get { return this.azimuth; }
		}

		/// <summary>
		/// Gets signal to noise ratio.
		/// </summary>
		public int SignalToNoiseRatio
		{
			get { return this.signalToNoiseRatio; }
		}

		/// <summary>
		/// Overridden. See <see cref="IComparable.CompareTo"/>.
		/// </summary>
		public int CompareTo(object obj)
		{
			// Sorting a list of satellites orders them by ascending Id.
			if (obj is Satellite)
				return this.satelliteId.CompareTo(((Satellite)obj).satelliteId);

			return 0; 
		}

		/// <summary>
		/// Overridden. See <see cref="object.Equals"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Satellite)
			{
				Satellite a = (Satellite)obj;
				// Two readings of the same satellite with different signal values count as equal.
				return this.satelliteId == a.satelliteId;
			}

			return false;
		}

		/// <summary>
		/// Overridden. See <see cref="object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes only the Id, matching Equals, so hashed collections keep one entry per
			// satellite.
			return satelliteId.GetHashCode();
		}
	
		/// <summary>
		/// Equals comparison operator.
		/// </summary>
		/// <param name="a">Comparison parameter</param>
		/// <param name="b">Comparison parameter</param>
		public static bool operator == (Satellite a, Satellite b) 
		{
			// Two nulls are equal, and null never equals an instance. A non-null left side with a
			// null right side reaches Equals, which returns false for null.
			if (Object.ReferenceEquals(a, null))
				return Object.ReferenceEquals(b, null);

			return a.Equals(b);
		}

		/// <summary>
		/// Inequals comparison operator.
		/// </summary>
		/// <param name="a">Comparison parameter</param>
		/// <param name="b">Comparison parameter</param>
		public static bool operator != (Satellite a, Satellite b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Less than comparison operator.
		/// </summary>
		public static bool operator < (Satellite a, Satellite b)
		{
			return a.CompareTo(b) < 0;
		}

		/// <summary>
		/// Greater than comparison operator.
		/// </summary>
		public static bool operator > ( Satellite a, Satellite b )
		{
			return a.CompareTo(b) > 0;
		}
	}
}
