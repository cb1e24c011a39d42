/*
 * Carries one data entry from an IFeeder DataReceived event to its handlers; the value is set once
 * in the constructor and exposed read-only.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    public class DataReceivedEventArgs : EventArgs
    {
        private IDataEntry _value;

        public DataReceivedEventArgs(IDataEntry value)
        {
            this._value = value;
        }

        public IDataEntry Value
        {
            get
            {
                return this._value;
            }
        }
    }
}
