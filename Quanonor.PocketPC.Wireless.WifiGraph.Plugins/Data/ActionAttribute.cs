/*
 * Tags a method with an action name and reads that tag back through reflection. Both lookups ask
 * only for attributes declared directly on the method, and treat any count other than one as
 * absent. Because AllowMultiple is false, that count can only be zero. In that case GetAttribute
 * returns null, and TryGetAttribute returns false with a null out value.
 */
using System;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class ActionAttribute : Attribute
    {
        private string _name;

        public ActionAttribute(string name)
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

        public static ActionAttribute GetAttribute(MethodInfo mi)
        {
            object[] attributes = mi.GetCustomAttributes(
                typeof(ActionAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return null;
            }
            else
            {
                return (ActionAttribute)attributes[0];
            }
        }          

        public static bool TryGetAttribute(MethodInfo mi, out ActionAttribute value)
        {
            // Set first so the out value is null on every false return.
            value = null;

            object[] attributes = mi.GetCustomAttributes(
                typeof(ActionAttribute), false);

            if ((attributes == null) || (attributes.Length != 1))
            {
                return false;
            }
            else
            {
                value = (ActionAttribute)attributes[0];

                return true;
            }
        }                
    }
}
