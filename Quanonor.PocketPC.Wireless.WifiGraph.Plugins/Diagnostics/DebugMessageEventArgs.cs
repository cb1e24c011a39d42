/*
 * Carries a single text message to handlers of DebugMessageEventHandler; the message is fixed at
 * construction and exposed read-only.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Diagnostics
{
    public class DebugMessageEventArgs : EventArgs
    {

        private string _message;

        public DebugMessageEventArgs(string message)
        {
            this._message = message;
        }

        public string Message
        {
            get
            {
                return this._message;
            }
        }
    }
}
