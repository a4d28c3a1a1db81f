/*
 * Checks during setup whether DTMs from an earlier installation are present and, if any are, marks
 * a migration as required. Execute does nothing when the stored migration state is "done".
 * Otherwise it first tries a pending migration list file, and only when that yields no entries
 * does it scan the 32-bit class registrations. A class counts when it has both an
 * implemented-categories subkey and a ProgID subkey, at least one category known to DtmInfo, and a
 * ProgID on the fixed list. The resulting DtmList sets the completion state, the log message and
 * the detail text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using PreviousSetupValidation.FDT;
using Xeam.VisualInstaller.SystemValidation;

namespace PreviousSetupValidation
{
	[Export( typeof( ISystemValidationItem ) )]
	public class PreviousSetupValidation : SystemValidationBase
	{
		/// <summary>
		/// IsKnownProgId matches against this list ignoring case. A registered DTM whose ProgID is
		/// not here is not reported.
		/// </summary>
		private string[] goodProgIDs = {  "DDCHEHFDT12Main.CFDT12BO",
									 "DDCHEHIPCFDT12Main.CFDT12BO",
									 "DDCHEHSCDIFDT12Main.CFDT12BO",
									 "DDCHEHSPCPFDT12Main.CFDT12BO",
									 "DDCPBEHFDT12Main.CFDT12BO",
									 "DDFDTFrameWork.CA80xxEHStandardCode",
									 "DDFDTFrameWork.CM442EHStandardCode",
									 "DDFDTFrameWork.CM44xEHStandardCode",
									 "DDFDTFrameWork.CSF22EHStandardCode",
									 "DDFDTFrameWork.CSF48EHStandardCode",
									 "DDFDTFrameWork.CSFxxEHStandardCode",
									 "DDFDTFrameWork.CSP44EHStandardCode",
									 "DDFDTFrameWork.CSPxxEHStandardCode",
									 "DDFDTFrameWork.EHStandardCode",
									 "EH.DTMLib121",
									 "EH.DTMLibrary",
									 "EH.Levelflex",
									 "EH.LevelflexV2",
									 "EH.ProToF",
									 "EHW.ENGYCAL" };

		/// <summary>
		/// Lower-case so they can be compared with the lowered subkey names built in ScanRegistry,
		/// which makes the registry's own spelling irrelevant.
		/// </summary>
		private const string keyCategories = "implemented categories";
		private const string keyProgID = "progid";

		/// <summary>
		/// Filled either from the migration file or by the registry scan, and sorted in place by
		/// FormatDtmList.
		/// </summary>
		private List<string> DtmList;

		private string _MigrationFileDate;

		/// <summary>
		/// When nothing has been assigned, Scan creates a WindowsRegistry here on first use.
		/// </summary>
		public IRegistry Registry { get; set; }

		public override string ValidationItemNodeName
		{
			get
			{
				return "PreviousSetupValidation";
			}
		}

		public override bool ShowHelpActionButton
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		
		public override bool ShowProgressOnHelpAction
		{
			get
			{
				return false;
			}
			set
			{
			}
		}
		
		public override bool ShowProgressRingOnHelpAction
		{
			get
			{
				return true;
			}
			set
			{
			}
		}
		
		public override string HelpActionExecuteText
		{
			get
			{
				return "Executing help.." + GetType().ToString();
			}
			set
			{
			}
		}
		
		public override string HelpActionButtonText
		{
			get
			{
				return "Help PreviousSetupValidation" + GetType().ToString();
			}
			set
			{
			}
		}

		public override void Execute()
		{
			string logMessage = "PreviousSetupValidation: No DTMs found.";

			string registryMigrationState = DTMSetup.Registry.RegistryHelper.GetRegistryMigrationState();

			ValidationState hookCompletedResult = ValidationState.None;

			// Only search if migration not explicit done!
			if ( string.IsNullOrEmpty( registryMigrationState ) || registryMigrationState != "done" )
			{
				// Only a state equal to "done" exactly skips this block; any other text, including
				// a differently cased "done", goes on to the checks. A non-empty migration file
				// takes precedence, and the registry is then not read.
				bool migrationFile = ReadMigrationFile();
				if ( !migrationFile )
				{
					try
					{
						// A failure here is only logged. DtmList keeps whatever the migration file
						// read left, so with no entries the outcome stays None instead of ending
						// Execute.
						DtmList = Scan();
					}
					catch ( Exception ex )
					{
						Log( "DTM Scanner: Error while scanning." );
						Log( "Error Message: " + ex.Message + "\r\nStack trace: " + ex.StackTrace );
						if ( ex.InnerException != null )
						{
							Log( "Inner Exception: " + ex.InnerException.Message + "\r\nStack trace: " +
								 ex.InnerException.StackTrace );
						}
					}
				}

				if ( DtmList != null && DtmList.Count > 0 )
				{
					// Any non-empty list gives Required; an empty or missing list leaves None.
					hookCompletedResult = ValidationState.Required;

					if ( !migrationFile )
					{
						logMessage = string.Format( "PreviousSetupValidation: {0} DTM(s) found, migration is necessary.",
													DtmList.Count );

						Detail = GetLocalizedString( "PreviousSetupValidation_MigrationNeeded" );
					}
					else
					{
						logMessage = string.Format(
							"PreviousSetupValidation: {0} DTM(s) found in pending migration, continue migration.",
							DtmList.Count );

						Detail = GetLocalizedString( "PreviousSetupValidation_Pending", _MigrationFileDate,
													 FormatDtmList() );
					}
				}

				Log( logMessage );
			}

			// Replaces the "..." argument set by Initialize with an empty one. RaiseCompleted is
			// reached on every path, including when migration is already done.
			Text = GetLocalizedString( "PreviousSetupValidation_Text", "" );
			RaiseCompleted( hookCompletedResult );
		}
		
		public override void Initialize()
		{
			Text = GetLocalizedString( "PreviousSetupValidation_Text", "..." );
		}
		
		public override void ExecuteHelpAction()
		{
			// Reports progress 0 through 99 in 50 ms steps, about five seconds, before signalling
			// success.
			for ( int i = 0; i < 100; i++ )
			{
				RaiseHelpActionProgressChanged( i );
				System.Threading.Thread.Sleep( 50 );
			}

			RaiseHelpActionCompleted( HelpActionResult.Success, "Finish help" + GetType().ToString() );
		}
		
		#region PrivateMethods

		private List<string> Scan()
		{
			if ( Registry == null )
				Registry = new WindowsRegistry();

			return ScanRegistry();
		}

		private List<string> ScanRegistry()
		{
			List<string> foundDtms = new List<string>();

			// Reads HKEY_CLASSES_ROOT in its 32-bit view. The names under CLSID are listed once,
			// and each class key is then opened separately.
			using ( IRegistryKey baseKey = Registry.OpenBaseKey( RegistryHive.ClassesRoot, RegistryView.Registry32 ) )
			using ( IRegistryKey clsidKey = baseKey.OpenSubKey( "CLSID" ) )
			{
				// scan all class id's
				// if "implemented categories" subkey exists
				//    scan all implemented categories for FDT prefix and the corresponding FDT_xxx enum entry
				//    if "progid" subkey exists determine the registryskey of this subkey
				//       determine the progid value

				string[] clsids = clsidKey.GetSubKeyNames();

				foreach ( var clsid in clsids )
				{
					// A class key that can't be read, or that vanished since the names were listed,
					// is logged and skipped, so the DTMs found in the other keys still count.
					try
					{
						using ( IRegistryKey clsidSubKey = clsidKey.OpenSubKey( clsid ) )
						{
							Dictionary<string, string> lowerToOriginalNameMap = new Dictionary<string, string>();

							string[] subkeys = clsidSubKey.GetSubKeyNames();

							foreach ( var subkey in subkeys )
							{
								// Maps each lowered name to its original spelling so the later
								// OpenSubKey calls use the name as stored. Two names that are
								// equal after lowering make Add throw, and the catch below logs
								// this and skips that class.
								lowerToOriginalNameMap.Add( subkey.ToLowerInvariant(), subkey );
							}

							if ( lowerToOriginalNameMap.ContainsKey( keyCategories ) && lowerToOriginalNameMap.ContainsKey( keyProgID ) )
							{
								HandleFdtSubKey( clsidSubKey, foundDtms, lowerToOriginalNameMap );
							}
						}
					}
					catch ( Exception ex )
					{
						Log( "DTM Scanner: Error while scanning " + clsid + ": " + ex.Message );
					}
				}
			}

			return foundDtms;
		}

		private void HandleFdtSubKey( IRegistryKey subkey, List<string> foundDtms,
									  Dictionary<string, string> contentNames )
		{
			DtmInfo dtmInfo = new DtmInfo();

			bool foundFDTCategory = false;

			using ( IRegistryKey categoriesKey = subkey.OpenSubKey( contentNames[keyCategories] ) )
			{
				// Where is lazy, so AddCatId runs for each name only while the foreach below
				// enumerates. That loop is therefore what records the categories, and because it
				// never breaks, every name is checked.
				IEnumerable<string> impCategories =
					categoriesKey.GetSubKeyNames()
								 .Where( ( x ) => { return dtmInfo.AddCatId( x ); } );

				foreach ( var impCategory in impCategories )
				{
					foundFDTCategory = true;
				}
			}

			if ( foundFDTCategory )
			{
				using ( IRegistryKey progIdKey = subkey.OpenSubKey( contentNames[keyProgID] ) )
				{
					// A null value name reads the key's default value. A missing value becomes an
					// empty ProgId, which is never added.
					object progIdValue = progIdKey.GetValue( null );
					dtmInfo.ProgId = progIdValue != null ? progIdValue.ToString() : string.Empty;
				}

				if ( !dtmInfo.ProgId.Equals( string.Empty ) && IsKnownProgId( dtmInfo.ProgId ) )
				{
					foundDtms.Add( dtmInfo.ProgId );
				}
			}
		}

		/// <summary>
		/// Entries "b" and "a" yield "a", newline, "b", newline; a null list yields an empty
		/// string.
		/// </summary>
		private string FormatDtmList()
		{
			string result = string.Empty;

			if ( DtmList != null )
			{
				DtmList.Sort();

				foreach ( var item in DtmList )
				{
					result += item + Environment.NewLine;
				}
			}
			return result;
		}

		private bool IsKnownProgId( string progId )
		{
			bool result = false;

			foreach ( var item in goodProgIDs )
			{
				if ( string.Compare( progId, item, true ) == 0 )
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true only when the file exists, reads without error and lists at least one
		/// entry. An empty list still overwrites DtmList, and the scan replaces it afterwards.
		/// </summary>
		private bool ReadMigrationFile()
		{
			bool success = false;
			var migrationFile = new DTMSetup.Migration.MigrationFile();
			if ( migrationFile.Exists() )
			{
				try
				{
					DtmList = migrationFile.ReadList();
					_MigrationFileDate = migrationFile.GetDate( Localization != null ? Localization.Culture : null );

					if ( DtmList != null && DtmList.Count > 0 )
					{
						success = true;
					}
				}
				catch ( Exception ex )
				{
					Log( "PreviousSetupValidation: Error reading migration list file." );
					Log( "Error Message: " + ex.Message + "\r\nStack trace: " + ex.StackTrace );
				}
			}

			return success;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Without Localization the id itself is returned with each argument on its own line, so
		/// Initialize's call yields the id, a newline and "...". A null argument adds just a
		/// newline.
		/// </summary>
		private string GetLocalizedString( string id, params object[] args )
		{
			string s = null;
			if ( Localization != null )
			{
				s = string.Format( Localization.GetString( id ), args );
			}
			else
			{
				s = id;
				foreach ( var arg in args )
				{
					s += Environment.NewLine;
					s += arg != null ? arg.ToString() : null;
				}
			}
			return s;
		}

		/// <summary>
		/// Messages are dropped when no model or logger is attached.
		/// </summary>
		private void Log( string message )
		{
			if ( Model != null )
			{
				if ( Model.Logger != null )
				{
					Model.Logger.Log( message );
				}
			}
		}

		#endregion
	}
}
