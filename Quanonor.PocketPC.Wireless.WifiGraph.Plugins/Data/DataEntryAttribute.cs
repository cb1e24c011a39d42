/*
 * Names the XML element that an IDataEntry class is stored under, as ErrorDataEntry is tagged with
 * "Error", and reads that name back from a Type. Lookups first check that the type is assignable
 * to IDataEntry, so the attribute on any other class yields null or false. They then take only an
 * attribute declared on the type itself, not one from a base class.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DataEntryAttribute : Attribute
    {
        private string _elementName;

        public DataEntryAttribute(string elementName)
        {
            this._elementName = elementName;
        }

        public string ElementName
        {
            get
            {
                return this._elementName;
            }
        }

        public static DataEntryAttribute GetAttribute(Type type)
        {
            if (typeof(IDataEntry).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(DataEntryAttribute), false);

                // AllowMultiple is false, so a count other than one means the attribute is
                // missing.
                if ((attributes == null) || (attributes.Length != 1))
                {
                    return null;
                }
                else
                {
                    return (DataEntryAttribute)attributes[0];
                }
            }
            else
            {
                return null;
            }
        }

        public static bool TryGetAttribute(Type type, out DataEntryAttribute value)
        {
            value = null;

            if (typeof(IDataEntry).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(DataEntryAttribute), false);

                if ((attributes == null) || (attributes.Length != 1))
                {
                    return false;
                }
                else
                {
                    value = (DataEntryAttribute)attributes[0];

                    return true;
                }
            }
            else
            {
                return false;
            }
        }       
    }
}
