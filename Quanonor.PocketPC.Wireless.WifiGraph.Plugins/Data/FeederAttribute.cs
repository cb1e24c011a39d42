/*
 * Attaches a name to an IFeeder class and reads it back from a Type through reflection. Lookups
 * return null or false unless the type is assignable to IFeeder and declares exactly one
 * FeederAttribute itself. Base classes are not searched, since the lookups pass false for inherit
 * and the usage sets Inherited to false.
 */
using System;

using Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class FeederAttribute : Attribute
    {
        private string _name;

        public FeederAttribute(string name)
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

        public static FeederAttribute GetAttribute(Type type)
        {
            // The interface check comes first, so tagging a class that does not implement IFeeder
            // has no effect on lookups.
            if (typeof(IFeeder).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(FeederAttribute), false);

                if ((attributes == null) || (attributes.Length != 1))
                {
                    return null;
                }
                else
                {
                    return (FeederAttribute)attributes[0];
                }
            }
            else
            {
                return null;
            }
        }

        public static bool TryGetAttribute(Type type, out FeederAttribute value)
        {
            // Null on every path that returns false.
            value = null;

            if (typeof(IFeeder).IsAssignableFrom(type))
            {
                object[] attributes = type.GetCustomAttributes(typeof(FeederAttribute), false);

                if ((attributes == null) || (attributes.Length != 1))
                {
                    return false;
                }
                else
                {
                    value = (FeederAttribute)attributes[0];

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
