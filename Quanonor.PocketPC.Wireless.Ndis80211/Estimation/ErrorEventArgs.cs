/*
 * Wraps the exception that ended the estimation thread so that Error event handlers receive it.
 */
using System;

namespace Quanonor.PocketPC.Wireless.Ndis80211.Estimation
{
	public class ErrorEventArgs : EventArgs
	{
		private Exception _exception;
		public ErrorEventArgs(Exception exception)
		{
			_exception = exception;
		}
		
		public Exception Exception
		{
			get { return _exception; }
		}
	}
}
