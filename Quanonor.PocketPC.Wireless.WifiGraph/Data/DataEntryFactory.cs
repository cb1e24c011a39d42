/*
 * Maps XML element names to public static creation methods on attributed types in plugin
 * assemblies, and uses that map to build entries from an XML stream. One instance, made in the
 * static constructor, holds the map, which is built on first access through the property and then
 * reused. CreateDataEntry reads an Entry wrapper, looks up the inner element's name and invokes
 * the matching method with the reader.
 */
using System;
using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;
using System.Xml;
using System.Reflection;
using System.Collections;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
    public class DataEntryFactory
    {
        static DataEntryFactory _instance;

        /// <summary>
        /// Keys are element names and values are the MethodInfo of each creation method; null until
        /// loaded.
        /// </summary>
        Hashtable _dataEntryNameMethodInfoTable;

        static DataEntryFactory()
        {
            _instance = new DataEntryFactory();
        }

        public static DataEntryFactory Instance
        {
            get { return _instance; }
        }

        DataEntryFactory()
        {
            _dataEntryNameMethodInfoTable = null;
        }

        public System.Collections.Hashtable DataEntryNameMethodInfoTable
        {
            get
            {
                if (_dataEntryNameMethodInfoTable == null)
                {
                    LoadDataEntryClasses();
                }

                return _dataEntryNameMethodInfoTable;
            }
        }

        private void LoadDataEntryClasses()
        {
            // Built aside and stored only when complete, so a failure leaves the field null and
            // the next access loads again.
            Hashtable table = new Hashtable();

            DataEntryAttribute dataEntryAttribute;
            foreach (Assembly assembly in Helper.GetPluginAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (DataEntryAttribute.TryGetAttribute(type, out dataEntryAttribute))
                    {
                        // Only public static methods that carry the creation attribute are
                        // registered.
                        foreach (MethodInfo methodInfo in 
                            type.GetMethods(BindingFlags.Static | BindingFlags.Public))
                        {
                            if (CreateDataEntryFromXmlAttribute.GetAttribute(methodInfo) != null)
                            {
                                // A second static creation method on one type, or two types with
                                // the same element name, makes Add throw ArgumentException.
                                table.Add(dataEntryAttribute.ElementName, methodInfo);
                            }
                        }
                    }
                }
            }
            _dataEntryNameMethodInfoTable = table;
        }

        public IDataEntry CreateDataEntry(XmlReader reader)
        {
            // An empty Entry element has no inner element and no end tag, so the reads below
            // cannot work on it.
            if (reader.IsEmptyElement)
            {
                throw new System.InvalidOperationException("Empty entry element is not supported");
            }

            reader.ReadStartElement("Entry");

            // Whitespace is skipped so that Name is the inner element's name, e.g. "Foo" for an
            // Entry that holds a Foo element on its own line; comments are not skipped.
            while (reader.NodeType == XmlNodeType.Whitespace)
            {
                reader.Read();
            }

            string entryName = reader.Name;

            // The Hashtable indexer returns null for a missing key, so unknown names reach the
            // exception.
            MethodInfo creatorMethodInfo = DataEntryNameMethodInfoTable[entryName] as MethodInfo;
            if (creatorMethodInfo == null)
            {
                throw new NotSupportedException(String.Format("Unsupported data entry class \"{0}\"", entryName));
            }

            // The invoked method must consume its own element so that ReadEndElement then meets
            // the Entry end tag; exceptions it throws arrive wrapped in TargetInvocationException.
            IDataEntry dataEntry = (IDataEntry)creatorMethodInfo.Invoke(null, 
                new object[] {reader});

            reader.ReadEndElement();

            return dataEntry;
        }
    }
}
