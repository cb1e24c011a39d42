/*
 * Marks a method that builds a data entry from XML, as ErrorDataEntry.CreateDataEntry is marked,
 * and finds that mark through reflection. The attribute carries no data. Lookups accept only
 * exactly one attribute declared on the method itself, and otherwise return null or false.
 */
using System;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class CreateDataEntryFromXmlAttribute : Attribute
    {
        public CreateDataEntryFromXmlAttribute()
        {
        }

        public static CreateDataEntryFromXmlAttribute GetAttribute(MethodInfo mi)
        {
            object[] attributes = mi.GetCustomAttributes(
                typeof(CreateDataEntryFromXmlAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return null;
            }
            else
            {
                return (CreateDataEntryFromXmlAttribute)attributes[0];
            }
        }

        public static bool TryGetAttribute(MethodInfo mi, out CreateDataEntryFromXmlAttribute value)
        {
            // Cleared up front so every false return leaves the out value null.
            value = null;

            object[] attributes = mi.GetCustomAttributes(
                typeof(CreateDataEntryFromXmlAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return false;
            }
            else
            {
                value = (CreateDataEntryFromXmlAttribute)attributes[0];

                return true;
            }
        }  
    }
}
