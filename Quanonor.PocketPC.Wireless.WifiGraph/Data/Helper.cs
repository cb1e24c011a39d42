using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.WifiGraph.Data
{
	/// <summary>
	/// Provides helper methods.
	/// </summary>
	public sealed class Helper
	{
		/// <summary>
		/// Array of known plugin assemblies.
		/// </summary>
		private static Assembly[] _pluginAssemblies;

		/// <summary>
		/// Static constructor that initializes the <see cref="Helper"/> class.
		/// </summary>
		static Helper()
		{
			_pluginAssemblies = null;
		}

		/// <summary>
		/// Constructor that prevents a default instance of this class from being created.
		/// </summary>
		private Helper()
		{
		}

		/// <summary>
		/// Gets the list of plugin assemblies, loading them on first use.
		/// </summary>
		/// <returns>Array of assemblies.</returns>
		public static Assembly[] GetPluginAssemblies()
		{
			if (_pluginAssemblies == null)
			{
				SetupPluginAssemblies();
			}

			return _pluginAssemblies;
		}

		/// <summary>
		/// Loads all plugin assemblies into the list of plugin assemblies.
		/// </summary>
		private static void SetupPluginAssemblies()
		{
			ArrayList assemblies = new ArrayList();
			// The calling assembly is always included so plugins defined in it are found alongside
			// the DLLs.
			assemblies.Add(Assembly.GetCallingAssembly());

			// The assembly's location gives the directory that is searched for plugin DLLs.
			FileInfo baseFileInfo = new FileInfo(Assembly.GetCallingAssembly().Location);
			foreach (FileInfo fileInfo in baseFileInfo.Directory.GetFiles("*.dll"))
			{
				try
				{
					// A file that cannot be read, or a native DLL that is no assembly, is
					// skipped; other load failures propagate to the caller.
					assemblies.Add(Assembly.LoadFrom(fileInfo.FullName));
				}
				catch (IOException)
				{
				}
				catch (BadImageFormatException)
				{
				}
			}

			_pluginAssemblies = (Assembly[])assemblies.ToArray(typeof(Assembly));
		}

		/// <summary>
		/// Creates a qualified <see cref="Type"/> name for the specified <see cref="Type"/>.
		/// </summary>
		/// <param name="type"><see cref="Type"/> to create a qualified name for.</param>
		/// <returns>A qualified <see cref="Type"/> name.</returns>
		public static string CreateQualifiedName(Type type)
		{
			AssemblyName assemblyName = type.Assembly.GetName();

			// A null token produces the literal "null"; otherwise bytes become lowercase hex with
			// no dashes, e.g. 0xAB 0x01 becomes "ab01".
			byte[] publicKeyToken = assemblyName.GetPublicKeyToken();

			return string.Format("{0}, {1}, PublicKeyToken={2}",
					type.FullName,
					assemblyName.Name,
					publicKeyToken == null ? "null" : BitConverter.ToString(publicKeyToken).Replace("-", string.Empty).ToLower());
		}
	}
}
