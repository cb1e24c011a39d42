/*
 * Callback signatures for captured-data and error events, each passing the sender and its event
 * arguments.
 */
namespace Quanonor.PocketPC.Wireless.Ndis80211.Estimation {
    public delegate void DataCapturedEventHandler( object sender, DataCapturedEventArgs e );
    public delegate void ErrorEventHandler( object sender, ErrorEventArgs e );
}
