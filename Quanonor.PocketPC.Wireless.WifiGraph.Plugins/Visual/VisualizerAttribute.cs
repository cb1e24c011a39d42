/*
 * Names an IVisualizer class, lists the data entry types it takes, and reads that tag back from a
 * Type. Lookups first check that the type is assignable to IVisualizer, then accept only one
 * attribute declared on the type itself. Otherwise GetAttribute returns null and TryGetAttribute
 * returns false.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Visual
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class VisualizerAttribute : Attribute
    {
        /// <summary>
        /// Kept as passed in, and the getter hands out the same array, so changing the returned
        /// array changes this instance's list.
        /// </summary>
        private Type[] _dataEntryTypes;
        private string _name;

        /// <summary>
        /// Through params, an attribute given only a name gets an empty type array.
        /// </summary>
        public VisualizerAttribute(string name, params Type[] dataEntryTypes)
        {
            this._dataEntryTypes = dataEntryTypes;
            this._name = name;
        }

        /// <summary>
        /// Chosen over the params form when exactly one type follows the name; it wraps that type
        /// in a one-element array, so DataEntryTypes reads the same either way.
        /// </summary>
        public VisualizerAttribute(string name, Type dataEntryType)
            : this(name, new Type[] { dataEntryType })
        {
        }

        public Type[] DataEntryTypes
        {
            get
            {
                return this._dataEntryTypes;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public static VisualizerAttribute GetAttribute(Type type)
        {
            if (typeof(IVisualizer).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(VisualizerAttribute), false);

                if ((attributes == null) || (attributes.Length != 1))
                {
                    return null;
                }
                else
                {
                    return (VisualizerAttribute)attributes[0];
                }
            }
            else
            {
                return null;
            }
        }

        public static bool TryGetAttribute(Type type, out VisualizerAttribute value)
        {
            value = null;

            if (typeof(IVisualizer).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(VisualizerAttribute), false);

                if ((attributes == null) || (attributes.Length != 1))
                {
                    return false;
                }
                else
                {
                    value = (VisualizerAttribute)attributes[0];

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
