/*
 * Reads the device support list from an XML resource embedded in this assembly and builds sorted
 * object arrays from it. Load opens the stream and passes the reader, positioned on the root
 * element, to ReadDevices. ReadDevices hands each device element to ReadDevice, which hands each
 * environment element to ReadEnvironment. Each reader consumes its own element from start tag to
 * end tag, so the caller's loop resumes at the next sibling. Unknown elements and non-element
 * nodes are skipped.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Support
{
	public sealed class Bulkload
	{
		private Bulkload()
		{
		}

		public static Device[] Load()
		{
			XmlTextReader reader = null;
			Stream str = null;

			try
			{
				str = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quanonor.PocketPC.Wireless.WifiGraph.Support.Support.xml");
				reader = new XmlTextReader(str);
				reader.MoveToContent();

				// The finally block closes the reader and stream whether parsing returns or
				// throws.
				return ReadDevices(reader);
			}
			finally
			{
				if (reader != null) reader.Close();
				if (str != null) str.Close();
			}
		}

		#region Private methods
		private static Device[] ReadDevices(XmlTextReader reader)
		{
			ArrayList devices = new ArrayList();

			// An empty <devices/> has no end tag, so ReadStartElement alone consumes it and the
			// result is an empty array.
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement("devices");
			}
			else
			{
				reader.ReadStartElement("devices");

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "device")
							devices.Add(ReadDevice(reader));
						else
							reader.Skip();
					}
					else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
						break;
					else
						reader.Skip();
				}

				reader.ReadEndElement();
			}

			Device[] result = (Device[])devices.ToArray(typeof(Device));
			Array.Sort(result);
			return result;
		}

		private static Device ReadDevice(XmlTextReader reader)
		{
			string name = string.Empty;
			DeviceType type = DeviceType.Unknown;
			ArrayList environs = new ArrayList();

			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement("device");
			}
			else
			{
				reader.ReadStartElement("device");

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "name")
							name = reader.ReadElementString("name");
						else if (reader.Name == "type")
							type = ParseDeviceType(reader.ReadElementString("type"));
						else if (reader.Name == "environment")
							environs.Add(ReadEnvironment(reader));
						else
							reader.Skip();
					}
					else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
						break;
					else
						reader.Skip();
				}

				reader.ReadEndElement();
			}

			// Renaming waits until after the loop because the name element may follow the
			// environment elements. Under a device named X, an unknown environment becomes "X
			// (Unknown)".
			foreach (Environ e in environs)
			{
				if (e.UnknownEnvironment)
					e.SetDescription(string.Format("{0} (Unknown)", name));
			}

			// Sorting comes after the renaming so that the final descriptions decide the order.
			Environ[] ee = (Environ[])environs.ToArray(typeof(Environ));
			Array.Sort(ee);
			return new Device(name, type, ee);
		}

		private static DeviceType ParseDeviceType(string typeName)
		{
			// Matching ignores case, so "SDIO" and "Sdio" both give Sdio. Any other text gives
			// Unknown.
			typeName = typeName.ToLower();

			if (typeName == "internal")
				return DeviceType.Internal;
			
			if (typeName == "compactflash")
				return DeviceType.CompactFlash;

			if (typeName == "sdio")
				return DeviceType.Sdio;

			return DeviceType.Unknown;
		}

		private static Environ ReadEnvironment(XmlTextReader reader)
		{
			ArrayList credits = new ArrayList();
			string description = string.Empty;
			// Attributes are read before ReadStartElement moves past the start tag. The supported
			// attribute must be present and be a valid bool, or the parse exception propagates out
			// of Load.
			bool isSupported = bool.Parse(reader.GetAttribute("supported"));
			bool unknownEnv;

			// The unknownEnvironment attribute is optional: if it is missing or is not a valid
			// bool, it counts as false.
			try
			{
				unknownEnv = bool.Parse(reader.GetAttribute("unknownEnvironment"));
			}
			catch (ArgumentNullException)
			{
				unknownEnv = false;
			}
			catch (FormatException)
			{
				unknownEnv = false;
			}

			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement("environment");
			}
			else
			{
				reader.ReadStartElement("environment");

				while (true)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "description")
							description = reader.ReadElementString("description");
						else if (reader.Name == "credit")
							credits.Add(new Credit(reader.ReadElementString("credit")));
						else
							reader.Skip();
					}
					else if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None)
						break;
					else
						reader.Skip();
				}

				reader.ReadEndElement();
			}

			Credit[] cs = (Credit[])credits.ToArray(typeof(Credit));
			Array.Sort(cs);
			return new Environ(description, isSupported, cs, unknownEnv);
		}
		#endregion Private methods
	}
}
