/*
 * Data entry carrying a UTC time. Subclasses supply that time and the XML output, and the local
 * time is derived from the UTC value by conversion.
 */
using System;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Gps
{
    public abstract class TimeDataEntry : Data.IDataEntry
    {
        public abstract void WriteXml(XmlWriter writer);

        public abstract DateTime CurrentUtcTime { get; }

        /// <summary>
        /// Returns CurrentUtcTime.ToLocalTime().
        /// </summary>
        public virtual DateTime GetLocalTime()
        {
            return CurrentUtcTime.ToLocalTime();
        }
    }
}
