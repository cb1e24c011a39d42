using System;
using System.Xml;
using System.Globalization;

namespace Quanonor.PocketPC.Gps.Nmea
{
	/// <summary>
	/// Represents a longitude.
	/// </summary>
	public struct Longitude
	{
		private int degrees;
		private float minutes;
		private Indicator indicator;

		/// <summary>
		/// Initializes a new instance of the <see cref="Longitude"/> structure using longitude and indicator string.
		/// </summary>
		/// <param name="longitudeText">The String representing longitude.</param>
		/// <param name="indicator">Indicator.</param>
		public Longitude(string longitudeText, string indicator)
		{
			// An empty field gives 0 degrees, 0 minutes East instead of throwing.
			if (longitudeText.Length == 0)
			{
				degrees = 0;
				minutes = 0.0f;
				this.indicator = Indicator.East;
			}
			else
			{
				// The text is NMEA dddmm.mmmm: three digits of degrees, then minutes. For example,
				// "12311.12" gives 123 degrees and 11.12 minutes.
				this.degrees = Int32.Parse(longitudeText.Substring(0, 3),
					NumberStyles.Integer, CultureInfo.InvariantCulture);
				this.minutes = Single.Parse(longitudeText.Substring(3),
					NumberStyles.Number, CultureInfo.InvariantCulture);

				// The hemisphere must be exactly "E" or "W", case-sensitive.
				if (indicator.Equals("E"))
					this.indicator = Indicator.East;
				else if (indicator.Equals("W"))
					this.indicator = Indicator.West;
				else
					throw new ArgumentException("indicator must be either \"E\" or \"W\"", "indicator");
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
		public static bool operator !=(Longitude a, Longitude b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Equals comparison operator.
		/// </summary>
		/// <param name="a">Comparison parameter</param>
		/// <param name="b">Comparison parameter</param>
		public static bool operator ==(Longitude a, Longitude b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Overridden. See <see cref="object.Equals"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Longitude)
			{
				Longitude a = (Longitude)obj;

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
			// Uses the same three fields as Equals, so equal longitudes hash alike.
			return (degrees.GetHashCode() ^
					minutes.GetHashCode() ^
					indicator.GetHashCode());
		}

		/// <summary>
		/// Creates a new instance of <see cref="Longitude"/> struct using an
		/// XML reader. This constructor can used when you read from an XML.
		/// </summary>
		/// <param name="reader">XmlReader</param>
		internal Longitude(XmlReader reader)
		{
			if (!reader.Name.Equals("Longitude"))
				throw new InvalidOperationException("\"Longitude\" element is expected");

			// Every field is preset so the struct is fully assigned on every path.
			degrees = int.MinValue;
			indicator = Indicator.Unknown;
			minutes = int.MinValue;

			if (reader.IsEmptyElement)
			{
				// Moves the reader past the empty element before throwing.
				reader.Read();
				throw new InvalidOperationException("Empty \"Longitude\" element");
			}

			// Read position
			string longStr = reader.ReadElementString("Longitude");

			// Read indicator
			if (longStr[0] == 'E')
			{
				indicator = Indicator.East;
			}
			else if (longStr[0] == 'W')
			{
				indicator = Indicator.West;
			}
			else
			{
				throw new ArgumentException(
					string.Format("Invalid indicator in XML - \"{0}\"", longStr[0]));
			}

			// Read position
			double position;

			try
			{
				// The XML holds a hemisphere letter, then decimal degrees, as written by WriteXml.
				// For example, "W123.5" reads as West, 123 degrees, 30 minutes.
				position = Double.Parse(longStr.Substring(1), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new ArgumentException(
					string.Format("Invalid degree in XML - \"{0}\"", longStr.Substring(1)));
			}

			// Splits decimal degrees back into whole degrees and minutes; 123.185333 gives 123 and
			// about 11.12.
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
			// The first letter of the enum name, 'E' or 'W', is the prefix the XML constructor
			// expects.
			char ind = this.indicator.ToString()[0];
			double value = degrees + (minutes / 60);

			writer.WriteElementString("Longitude", String.Format(CultureInfo.InvariantCulture, "{0}{1}", ind, value));
		}
		
		/// <summary>
		/// Returns signed decimal degrees, with West negative. For example, 123 degrees 11.12
		/// minutes West gives about -123.1853.
		/// </summary>
		public float ToFloat()
		{
			float l = Degrees + Minutes/60f;
			if(this.Indicator == Nmea.Indicator.East)
			{} else 
			{
				l = -l;
			}  
			
			return l;
		}

	}
}
