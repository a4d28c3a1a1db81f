using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DTMSetup.Migration
{
	/// <summary>
	/// The list of DTMs whose migration is still pending: DTMSetup\MigrationList.txt under the
	/// common application data folder, one ProgID a line.
	/// </summary>
	public class MigrationFile
	{
		private readonly string path = Path.Combine(
			Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "DTMSetup", "MigrationList.txt" );

		public bool Exists()
		{
			return File.Exists( path );
		}

		/// <summary>
		/// The file's non-empty lines, trimmed.
		/// </summary>
		public List<string> ReadList()
		{
			return File.ReadAllLines( path ).Select( ( x ) => x.Trim() ).Where( ( x ) => x.Length > 0 ).ToList();
		}

		/// <summary>
		/// The file's last write time, formatted with the culture, or the current one when it is null.
		/// </summary>
		public string GetDate( CultureInfo culture )
		{
			return File.GetLastWriteTime( path ).ToString( culture );
		}
	}
}
