using System;
using System.Xml;
using System.Globalization;

namespace Quanonor.PocketPC.Gps.Nmea
{
	/// <summary>
	/// Represents a latitude.
	/// </summary>
	public struct Latitude
	{
		private int degrees;
		private float minutes;
		private Indicator indicator;

		/// <summary>
		/// Initializes a new instance of the <see cref="Latitude"/> structure using latitude and indicator string.
		/// </summary>
		/// <param name="latitudeText">The String representing latitude.</param>
		/// <param name="indicator">Indicator.</param>
		public Latitude( string latitudeText, string indicator )
		{
			// An empty field gives 0 degrees, 0 minutes North instead of throwing.
			if( latitudeText.Length == 0 )
			{
				degrees = 0;
				minutes = 0.0f;
				this.indicator = Indicator.North;
			}
			else
			{
				// The text is NMEA ddmm.mmmm: two digits of degrees, then minutes. For example,
				// "4916.45" gives 49 degrees and 16.45 minutes.
				this.degrees = Int32.Parse( latitudeText.Substring(0, 2), 
					NumberStyles.Integer, CultureInfo.InvariantCulture);
				this.minutes = Single.Parse( latitudeText.Substring(2),
					NumberStyles.Number, CultureInfo.InvariantCulture);

				// The hemisphere must be exactly "N" or "S", case-sensitive.
				if( indicator.Equals("N") )
					this.indicator = Indicator.North;
				else if( indicator.Equals("S") )
					this.indicator = Indicator.South;
				else
					throw new ArgumentException("indicator must be either \"N\" or \"S\"", "indicator");
			}
		}

		/// <summary>
		/// Gets degrees.
		/// </summary>
		public int Degrees
		{
			get { return this.degrees; }
		}

		/// <summary>
		/// Gets minutes.
		/// </summary>
		public float Minutes
		{
			get { return this.minutes; }
		}

		/// <summary>
		/// Gets active indicator.
		/// </summary>
		public Indicator Indicator
		{
			get { return this.indicator; }
		}

		/// <summary>
		/// Inequals comparison operator.
		/// </summary>
		/// <param name="a">Comparison parameter</param>
		/// <param name="b">Comparison parameter</param>
		public static bool operator !=(Latitude a, Latitude b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Equals comparison operator.
		/// </summary>
		/// <param name="a">Comparison parameter</param>
		/// <param name="b">Comparison parameter</param>
		public static bool operator ==(Latitude a, Latitude b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Overridden. See <see cref="object.Equals"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Latitude)
			{
				Latitude a = (Latitude)obj;

				// Minutes are compared exactly as floats, so values that differ only by rounding
				// are unequal.
				return (degrees == a.degrees &&
						minutes == a.minutes &&
						indicator == a.indicator);
			}

			return false;
		}

		/// <summary>
		/// Overridden. See <see cref="object.GetHashCode"/>.
		/// </summary>
		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal latitudes hash alike.
			return (degrees.GetHashCode() ^
					minutes.GetHashCode() ^
					indicator.GetHashCode());
		}

		/// <summary>
		/// Creates a new instance of <see cref="Latitude"/> struct using an
		/// XML reader. This constructor can used when you read from an XML.
		/// </summary>
		/// <param name="reader">XmlReader</param>
		internal Latitude( XmlReader reader )
		{
			if (!reader.Name.Equals("Latitude"))
				throw new InvalidOperationException("\"Latitude\" element is expected");

			// Every field is preset so the struct is fully assigned on every path.
			degrees = int.MinValue;
			indicator = Indicator.Unknown;
			minutes = int.MinValue;

			if (reader.IsEmptyElement)
			{
				// Moves the reader past the empty element before throwing.
				reader.Read();
				throw new InvalidOperationException("Empty \"Latitude\" element");
			}

			// Read position
			string latStr = reader.ReadElementString("Latitude");

			// Read indicator
			if (latStr[0] == 'N')
			{
				indicator = Indicator.North;
			}
			else if (latStr[0] == 'S')
			{
				indicator = Indicator.South;
			}
			else
			{
				throw new ArgumentException(
					string.Format("Invalid indicator in XML - \"{0}\"", latStr[0]));
			}

			// Read position
			double position;

			try
			{
				// The XML holds a hemisphere letter, then decimal degrees, as written by WriteXml.
				// For example, "S33.5" reads as South, 33 degrees, 30 minutes.
				position = Double.Parse(latStr.Substring(1), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new ArgumentException(
					string.Format("Invalid degree in XML - \"{0}\"", latStr.Substring(1)));
			}

			// Splits decimal degrees back into whole degrees and minutes; 49.274166 gives 49 and
			// about 16.45.
			degrees = (int)Math.Floor(position);
			minutes = (float)((position - degrees) * 60);

			if (degrees == int.MinValue)
				throw new InvalidOperationException("\"Degrees\" is not assigned");

			if (indicator == Indicator.Unknown)
				throw new InvalidOperationException("\"Indicator\" is not assigned");

			if (minutes == int.MinValue)
				throw new InvalidOperationException("\"Minutes\" is not assigned");
		}

		/// <summary>
		/// Writes the content of the struct to the XML writer.
		/// </summary>
		/// <param name="writer">XmlWriter</param>
		internal void WriteXml(XmlWriter writer)
		{
			// The first letter of the enum name, 'N' or 'S', is the prefix the XML constructor
			// expects.
			char ind = this.indicator.ToString()[0];
			double value = degrees + (minutes / 60);

			writer.WriteElementString("Latitude", String.Format(CultureInfo.InvariantCulture, "{0}{1}", ind, value));
		}
		
		/// <summary>
		/// Returns signed decimal degrees, with South negative. For example, 49 degrees 16.45
		/// minutes South gives about -49.2742.
		/// </summary>
		public float ToFloat()
		{
			float l = Degrees + Minutes/60f;
			if(Indicator == Nmea.Indicator.North)
			{} else 
			{
				l = -l;
			}
			
			return l;
		}
	}
}
