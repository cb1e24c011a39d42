namespace Quanonor.PocketPC.Gps.Nmea
{
    /// <summary>
    /// Represents the method that will handle a <see cref="Gps.Connected"/> event.
    /// </summary>
    /// <remarks>
    /// 	<para>To connect a method to the <see cref="Gps.Connected"/> event, add an instance of this delegate to the <see cref="Gps.Connected"/> event.</para>
    /// 	<para>The <see cref="Gps.Connected"/> event will be raised after <see cref="Gps"/> connects.</para>
    /// </remarks>
    /// <param name="sender">The source of the <see cref="Gps.Connected"/> event.</param>
    /// <param name="e">A <see cref="ConnectedEventArgs"/> that contains the event data.</param>
    public delegate void ConnectedEventHandler(object sender, ConnectedEventArgs e);
}
