/*
 * Carries the BSS array captured in one listing pass to DataCaptured event handlers.
 */
using System;

namespace Quanonor.PocketPC.Wireless.Ndis80211.Estimation
{
	public class DataCapturedEventArgs : EventArgs
	{
		private Bss[] _bsss;

		public DataCapturedEventArgs(Bss[] bsss)
		{
			_bsss = bsss;
		}

		public Bss[] GetBsss()
		{
			return _bsss;
		}
	}
}
