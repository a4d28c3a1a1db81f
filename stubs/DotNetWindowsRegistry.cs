// Replacement for the DotNetWindowsRegistry package, which NuGet does not serve: the registry
// abstraction the plug-in reads, handed on to Microsoft.Win32 (under Mono, its registry store).
using System;
using Microsoft.Win32;

namespace DotNetWindowsRegistry
{
	/// <summary>
	/// A registry whose base keys can be opened.
	/// </summary>
	public interface IRegistry
	{
		IRegistryKey OpenBaseKey( RegistryHive hive, RegistryView view );
	}

	/// <summary>
	/// One registry key; a missing subkey gives null. Disposing it closes the key.
	/// </summary>
	public interface IRegistryKey : IDisposable
	{
		IRegistryKey OpenSubKey( string name );

		string[] GetSubKeyNames();

		object GetValue( string name );
	}

	/// <summary>
	/// The machine's registry, through Microsoft.Win32.
	/// </summary>
	public class WindowsRegistry : IRegistry
	{
		public IRegistryKey OpenBaseKey( RegistryHive hive, RegistryView view )
		{
			return new WindowsRegistryKey( RegistryKey.OpenBaseKey( hive, view ) );
		}
	}

	/// <summary>
	/// Hands each call on to a Microsoft.Win32.RegistryKey.
	/// </summary>
	public class WindowsRegistryKey : IRegistryKey
	{
		private readonly RegistryKey key;

		public WindowsRegistryKey( RegistryKey key )
		{
			this.key = key;
		}

		public IRegistryKey OpenSubKey( string name )
		{
			RegistryKey subKey = key.OpenSubKey( name );
			return subKey != null ? new WindowsRegistryKey( subKey ) : null;
		}

		public string[] GetSubKeyNames()
		{
			return key.GetSubKeyNames();
		}

		public object GetValue( string name )
		{
			return key.GetValue( name );
		}

		public void Dispose()
		{
			key.Dispose();
		}
	}
}
