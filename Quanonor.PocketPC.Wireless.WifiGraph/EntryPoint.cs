using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.WifiGraph
{
	/// <summary>
	/// The entry point of the application. DO NOT rename it!
	/// </summary>
	public sealed class EntryPoint
	{
		private EntryPoint()
		{
		}

		/// <summary>
		/// Only MainForm is run; the disclaimer and welcome screen are shown from its Load handler.
		/// </summary>
		public static void Main(string[] args)
		{
			Application.Run(new MainForm());
		}
	}
}
