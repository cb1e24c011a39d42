using System;
using System.Globalization;
using System.Xml;
using Quanonor.PocketPC.Wireless;
using Quanonor.PocketPC.Wireless.Ndis80211;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Calsabex.WirelessLan.Data
{
    /// <summary>
    /// Represents a wrapped frequency hopping configuration.
    /// </summary>
    public class FrequencyHoppingConfiguration
        : Quanonor.PocketPC.Wireless.WifiGraph.Plugins.WirelessLan.FrequencyHoppingConfiguration
    {
        private TimeSpan _dwellTime;
        private int _hopPattern;
        private int _hopSet;

        /// <summary>
        /// Constructs using a base frequency hopping configuration.
        /// </summary>
        /// <param name="baseFrequencyHoppingConfiguration">The <see cref="Quanonor.PocketPC.Wireless.Ndis80211.FrequencyHoppingConfiguration"/> to use as a base.</param>
        public FrequencyHoppingConfiguration(Quanonor.PocketPC.Wireless.Ndis80211.FrequencyHoppingConfiguration baseFrequencyHoppingConfiguration)
        {
            _dwellTime = baseFrequencyHoppingConfiguration.DwellTime;
            _hopPattern = baseFrequencyHoppingConfiguration.HopPattern;
            _hopSet = baseFrequencyHoppingConfiguration.HopSet;
        }

        /// <summary>
        /// Gets the dwell time.
        /// </summary>
        /// <remarks>
        /// <para>Denotes the amount of time to spend on each hopping channel before hopping to the next one.</para>
        /// </remarks>
        public override TimeSpan DwellTime { get { return _dwellTime; } }

        /// <summary>
        /// Gets the hop pattern.
        /// </summary>
        public override int HopPattern { get { return _hopPattern; } }

        /// <summary>
        /// Gets the hop set value for the FHSS PHY.
        /// </summary>
        public override int HopSet { get { return _hopSet; } }

        /// <summary>
        /// Reads the element written by WriteXml; the reader must be positioned on the
        /// FrequencyHoppingConfiguration start tag, and on return it sits past the matching end
        /// tag.
        /// </summary>
        internal FrequencyHoppingConfiguration(XmlReader reader)
        {
            if (!reader.Name.Equals("FrequencyHoppingConfiguration")) throw new InvalidOperationException("Missing \"FrequencyHoppingConfiguration\" element");

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("FrequencyHoppingConfiguration");
                while (true)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("DwellTime"))
                        {
                            // Only the element text is parsed as milliseconds; the "unit"
                            // attribute is ignored. The invariant culture reads the file the same
                            // whatever the device's decimal separator.
                            _dwellTime = TimeSpan.FromMilliseconds(Single.Parse(reader.ReadElementString("DwellTime"), CultureInfo.InvariantCulture));
                        }
                        else if (reader.Name.Equals("HopPattern"))
                        {
                            _hopPattern = Int32.Parse(reader.ReadElementString("HopPattern"));
                        }
                        else if (reader.Name.Equals("HopSet"))
                        {
                            _hopSet = Int32.Parse(reader.ReadElementString("HopSet"));
                        }
                        else
                        {
                            // Unknown child elements are skipped whole, so extra content does not
                            // stop the read; a field whose element is missing keeps its default of
                            // zero.
                            reader.Skip();
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
                    {
                        // The end tag or the end of input stops the loop; ReadEndElement then
                        // consumes the closing tag and throws if the input ended instead.
                        break;
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                reader.ReadEndElement();
            }
            else
            {
                // An empty element carries no values, so all three fields stay zero and the reader
                // only moves past the tag.
                reader.Read();
            }
        }

        /// <summary>
        /// Writes this instance as Xml.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to use.</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("FrequencyHoppingConfiguration");

            writer.WriteStartElement("DwellTime");
            writer.WriteAttributeString("unit", "ms");
            // Like the integer fields, this uses the invariant culture that the loader expects.
            writer.WriteString(DwellTime.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteElementString("HopPattern", HopPattern.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("HopSet", HopSet.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
