using Microsoft.Win32;

namespace DTMSetup.Registry
{
	/// <summary>
	/// Reads the setup's own registry values.
	/// </summary>
	public static class RegistryHelper
	{
		/// <summary>
		/// The value MigrationState of HKEY_LOCAL_MACHINE\SOFTWARE\DTMSetup in the 32-bit view;
		/// "done" means the migration was carried out. Null when the key or the value is missing.
		/// </summary>
		public static string GetRegistryMigrationState()
		{
			using ( RegistryKey key = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry32 )
												 .OpenSubKey( @"SOFTWARE\DTMSetup" ) )
			{
				return key != null ? key.GetValue( "MigrationState" ) as string : null;
			}
		}
	}
}
