/*
 * Defines a disposable data source that signals start and stop and raises an event for each
 * received entry.
 */
using System;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Plugins.Data
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);

    public interface IFeeder : IDisposable
    {
        event DataReceivedEventHandler DataReceived;

        event EventHandler Started;
        event EventHandler Stopped;

        void Start();
    }
}
