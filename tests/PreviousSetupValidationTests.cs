/*
 * Each test writes CLSID classes, the MigrationState value or the migration list, then imports the
 * item through MEF. It runs Execute with console output captured and checks the log, the Completed
 * state or Detail. Dispose, which xUnit runs after each test, removes all three. TrackedKey wraps
 * the registry to count open keys and to add a CLSID entry that has no key.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using DotNetWindowsRegistry;
using Microsoft.Win32;
using PreviousSetupValidation;
using PreviousSetupValidation.FDT;
using Xeam.VisualInstaller.SystemValidation;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs the check as the installer does, over Mono's registry store (MONO_REGISTRY_PATH) and the
	/// migration list file; each test removes what it writes.
	/// </summary>
	public class PreviousSetupValidationTests : IDisposable
	{
		/// <summary>
		/// A category GUID written under Implemented Categories; classes registered with it and an
		/// approved ProgID are counted.
		/// </summary>
		private const string FdtDtm = "{036D1490-387B-11D4-86E1-00E0987270B9}";

		private static readonly string listPath = Path.Combine(
			Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "DTMSetup", "MigrationList.txt" );

		private ISystemValidationItem item;

		private ValidationState? state;

		public void Dispose()
		{
			// The false argument keeps Dispose from throwing when a test never created the key.
			Registry.ClassesRoot.DeleteSubKeyTree( "CLSID", false );
			Registry.LocalMachine.DeleteSubKeyTree( @"SOFTWARE\DTMSetup", false );
			File.Delete( listPath );
		}

		private static void RegisterClass( string clsid, string category, string progId )
		{
			using ( RegistryKey key = Registry.ClassesRoot.CreateSubKey( @"CLSID\" + clsid ) )
			{
				key.CreateSubKey( @"Implemented Categories\" + category ).Close();
				key.CreateSubKey( "ProgID" ).SetValue( null, progId );
			}
		}

		private static void WriteList( string text )
		{
			Directory.CreateDirectory( Path.GetDirectoryName( listPath ) );
			File.WriteAllText( listPath, text );
		}

		/// <summary>
		/// The machine's registry, counting the keys left open; CLSID also lists a class key that
		/// is not there, as one that vanished while the scan ran.
		/// </summary>
		private class TrackedKey : IRegistry, IRegistryKey
		{
			/// <summary>
			/// Static, so every wrapper in a run shares it: each wrapped key adds one and each
			/// Dispose takes one off. A value of 0 after Execute means every opened key was closed.
			/// </summary>
			public static int Open;

			private readonly IRegistryKey key;

			private readonly string name;

			/// <summary>
			/// Built without a key, it serves only as the IRegistry root, is not counted, and must
			/// not be disposed or read as a key.
			/// </summary>
			public TrackedKey( IRegistryKey key = null, string name = null )
			{
				this.key = key;
				this.name = name;
				if ( key != null )
				{
					Open++;
				}
			}

			public IRegistryKey OpenBaseKey( RegistryHive hive, RegistryView view )
			{
				return new TrackedKey( new WindowsRegistry().OpenBaseKey( hive, view ) );
			}

			public IRegistryKey OpenSubKey( string subName )
			{
				IRegistryKey subKey = key.OpenSubKey( subName );
				// The name given here is kept, so only a subkey opened by the exact name CLSID
				// gains the extra entry.
				return subKey != null ? new TrackedKey( subKey, subName ) : null;
			}

			public string[] GetSubKeyNames()
			{
				string[] names = key.GetSubKeyNames();
				// No key exists for this appended name, so opening it gives null, as for a class
				// key deleted during the scan.
				return name == "CLSID" ? names.Concat( new[] { "{00000000-0000-0000-0000-0000000000FF}" } ).ToArray() : names;
			}

			public object GetValue( string valueName )
			{
				return key.GetValue( valueName );
			}

			public void Dispose()
			{
				Open--;
				key.Dispose();
			}
		}

		/// <summary>
		/// Imports the item through MEF, executes it over the registry given (else the machine's)
		/// and returns its log.
		/// </summary>
		private string Execute( IRegistry registry = null )
		{
			// A new container on each call yields a new item, so no state from an earlier call
			// carries over.
			item = new CompositionContainer( new AssemblyCatalog( typeof( DtmCatalogOverload ).Assembly ) )
				.GetExportedValue<ISystemValidationItem>();
			( (PreviousSetupValidation.PreviousSetupValidation)item ).Registry = registry;
			item.Model = new ValidationModel();
			item.Completed += ( s ) => state = s;
			// The item's logger writes to the console, so output is captured here; finally
			// restores the console even when Execute throws.
			TextWriter console = Console.Out;
			var log = new StringWriter();
			Console.SetOut( log );
			try
			{
				item.Execute();
			}
			finally
			{
				Console.SetOut( console );
			}
			return log.ToString();
		}

		[Fact]
		public void TwoApprovedDtmsRequireMigration()
		{
			RegisterClass( "{00000000-0000-0000-0000-000000000001}", FdtDtm, "EH.Levelflex" );
			RegisterClass( "{00000000-0000-0000-0000-000000000002}", "{15E5ED7E-7D14-4E1C-9F83-C5C07730153F}", "eh.protof" );

			// Both classes count, although they name different categories and the second ProgID is
			// lower case.
			Assert.Contains( "PreviousSetupValidation: 2 DTM(s) found, migration is necessary.", Execute() );
			Assert.Equal( ValidationState.Required, state );
		}

		[Fact]
		public void VanishedClassKeyIsSkippedAndEveryKeyClosed()
		{
			RegisterClass( "{00000000-0000-0000-0000-000000000001}", FdtDtm, "EH.Levelflex" );
			TrackedKey.Open = 0;

			// One real class plus the appended missing one: a count of 1 shows the missing key was
			// skipped.
			Assert.Contains( "PreviousSetupValidation: 1 DTM(s) found, migration is necessary.", Execute( new TrackedKey() ) );
			Assert.Equal( ValidationState.Required, state );
			Assert.Equal( 0, TrackedKey.Open );
		}

		[Fact]
		public void UnknownProgIdOrNoFdtCategoryIsNotCounted()
		{
			RegisterClass( "{00000000-0000-0000-0000-000000000003}", FdtDtm, "Other.Dtm" );
			RegisterClass( "{00000000-0000-0000-0000-000000000004}", "{00000000-0000-0000-0000-000000000000}", "EH.Levelflex" );

			Assert.Contains( "PreviousSetupValidation: No DTMs found.", Execute() );
			Assert.Equal( ValidationState.None, state );
		}

		[Fact]
		public void ScanWithoutClsidKeyIsLoggedAndEndsInNone()
		{
			// No class is registered and the earlier tests' Dispose removed CLSID, so the scan
			// fails, logs its error and still completes with None.
			Assert.Contains( "DTM Scanner: Error while scanning.", Execute() );
			Assert.Equal( ValidationState.None, state );
		}

		[Fact]
		public void DtmInfoMapsLowerCaseFdtCategoryAndIgnoresOthers()
		{
			var dtmInfo = new DtmInfo();

			Assert.True( dtmInfo.AddCatId( "{036d1491-387b-11d4-86e1-00e0987270b9}" ) );
			Assert.False( dtmInfo.AddCatId( "{00000000-0000-0000-0000-000000000000}" ) );
			Assert.Equal( DtmInfo.CatId.FDT_DEVICE, Assert.Single( dtmInfo.CategoryIds ) );
		}

		[Fact]
		public void DoneMigrationSearchesNothing()
		{
			RegisterClass( "{00000000-0000-0000-0000-000000000001}", FdtDtm, "EH.Levelflex" );
			Registry.LocalMachine.CreateSubKey( @"SOFTWARE\DTMSetup" ).SetValue( "MigrationState", "done" );

			Assert.Equal( "", Execute() );
			Assert.Equal( ValidationState.None, state );
		}

		[Fact]
		public void PendingListRequiresMigrationWithDateAndSortedDtms()
		{
			// Blank lines and surrounding spaces are dropped, leaving two entries.
			WriteList( "EH.ProToF\n\n  EH.Levelflex \n" );

			Assert.Contains( "2 DTM(s) found in pending migration", Execute() );
			Assert.Equal( ValidationState.Required, state );
			// Detail has one line each for the string PreviousSetupValidation_Pending, the list
			// file's write time in the current culture and the ProgIDs in sorted order, with every
			// line ending in NewLine.
			Assert.Equal( string.Join( Environment.NewLine, "PreviousSetupValidation_Pending",
									   File.GetLastWriteTime( listPath ).ToString(), "EH.Levelflex", "EH.ProToF", "" ),
						  item.Detail );
		}

		[Fact]
		public void EmptyListFallsBackToScan()
		{
			// A list with only blank lines counts as empty, so the registry scan runs instead.
			WriteList( "\n" );
			RegisterClass( "{00000000-0000-0000-0000-000000000001}", FdtDtm, "EH.Levelflex" );

			Assert.Contains( "1 DTM(s) found, migration is necessary.", Execute() );
		}

		[Fact]
		public void HelpActionReportsProgressAndSuccess()
		{
			var validation = new PreviousSetupValidation.PreviousSetupValidation();
			int steps = 0;
			HelpActionResult? result = null;
			validation.HelpActionProgressChanged += ( progress ) => steps++;
			validation.HelpActionCompleted += ( r, text ) => result = r;

			validation.ExecuteHelpAction();

			// The handler is called once per progress event, 100 times in all.
			Assert.Equal( 100, steps );
			Assert.Equal( HelpActionResult.Success, result );
		}
	}
}
