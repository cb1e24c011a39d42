using System.Collections;
using System.IO;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Visual
{
	public sealed class Helper
	{
		private Helper()
		{
		}

		/// <summary>
		/// The list is built on the first call and cached for later calls.
		/// </summary>
		public static Assembly[] GetPluginAssemblies()
		{
			if (_pluginAssemblies == null)
				SetupPluginAssemblies();

			return _pluginAssemblies;
		}

		#region Private methods
		private static void SetupPluginAssemblies()
		{
			ArrayList asms = new ArrayList();
			// The calling assembly comes first, ahead of any DLLs found in its folder.
			asms.Add(Assembly.GetCallingAssembly());

			FileInfo fi = new FileInfo(Assembly.GetCallingAssembly().Location);

			foreach (FileInfo f in fi.Directory.GetFiles("*.dll"))
			{
				// Failures raised as IOException, and native DLLs that are no assembly, are
				// skipped. Any other load error propagates.
				try
				{
					asms.Add(Assembly.LoadFrom(f.FullName));
				}
				catch (IOException)
				{
					// Assemblies that cannot be loaded are ignored.
				}
				catch (System.BadImageFormatException)
				{
				}
			}

			_pluginAssemblies = (Assembly[])asms.ToArray(typeof(Assembly));
		}
		#endregion Private methods

		#region Private fields
		private static Assembly[] _pluginAssemblies = null;
		#endregion Private fields
	}
}
