/*
 * Attaches a name to a property and reads it back through reflection on a PropertyInfo. Only an
 * attribute declared directly on the property counts. When there is none, GetAttribute gives null
 * and TryGetAttribute gives false with a null out value.
 */
using System;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class SwitchAttribute : Attribute
    {
        private string _name;

        public SwitchAttribute(string name)
        {
            this._name = name;
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public static SwitchAttribute GetAttribute(PropertyInfo pi)
        {
            // With AllowMultiple false the array holds zero or one entry, so the length test
            // separates absent from present.
            object[] attributes = pi.GetCustomAttributes(typeof(SwitchAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return null;
            }
            else
            {
                return (SwitchAttribute)attributes[0];
            }
        }    

        public static bool TryGetAttribute(PropertyInfo pi, out SwitchAttribute value)
        {
            value = null;

            object[] attributes = pi.GetCustomAttributes(typeof(SwitchAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return false;
            }
            else
            {
                value = (SwitchAttribute)attributes[0];

                return true;
            }
        }     
    }
}
