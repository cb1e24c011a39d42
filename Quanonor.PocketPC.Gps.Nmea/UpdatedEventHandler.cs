namespace Quanonor.PocketPC.Gps.Nmea
{
    /// <summary>
    /// Represents the method that will handle a <see cref="Gps.Updated"/> event.
    /// </summary>
    /// <remarks>
    /// 	<para>To connect a method to the <see cref="Gps.Updated"/> event, add an instance of this delegate to the <see cref="Gps.Updated"/> event.</para>
    /// 	<para>The <see cref="Gps.Updated"/> event will be raised when <see cref="Gps"/> receives a NMEA sentence and updates its <see cref="Event"/> cache.</para>
    /// </remarks>
    /// <param name="sender">The source of the <see cref="Gps.Updated"/> event.</param>
    /// <param name="e">A <see cref="UpdatedEventArgs"/> that contains the event data.</param>
    public delegate void UpdatedEventHandler(object sender, UpdatedEventArgs e);
}
