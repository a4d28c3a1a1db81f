/*
 * Drives every validation item that the PreviousSetupValidation assembly exports through MEF, from
 * model to help action, and prints what each reports. It then announces each command-line argument
 * as an FDT 1.2 ProgID to a catalogue filtered by DtmCatalogOverload and prints the DTMs kept.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using EH.C4DC.Fdt;
using EH.C4DC.Fdt.DefaultWrapper;
using Xeam.VisualInstaller.SystemValidation;

namespace Example
{
	/// <summary>
	/// Does the hosts' part: the installer's, which imports the validation items through MEF, and
	/// the FDT container's, which builds its DTM catalogue through the catalogue filter.
	/// </summary>
	public static class Program
	{
		public static void Main( string[] args )
		{
			var container = new CompositionContainer( new AssemblyCatalog( Assembly.Load( "PreviousSetupValidation" ) ) );
			foreach ( ISystemValidationItem item in container.GetExportedValues<ISystemValidationItem>() )
			{
				item.Model = new ValidationModel();
				item.Initialize();
				Console.WriteLine( "Text: " + item.Text );
				// Subscribed before Execute so that a state raised during Execute is printed.
				item.Completed += ( state ) => Console.WriteLine( "State: " + state );
				item.Execute();
				Console.WriteLine( "Text: " + item.Text );
				Console.WriteLine( "Detail: " + item.Detail );

				// Captured by the progress handler and read when the help action completes.
				int steps = 0;
				item.HelpActionProgressChanged += ( progress ) => steps++;
				item.HelpActionCompleted += ( result, text ) =>
					Console.WriteLine( "Help action: " + steps + " progress steps, " + result + ", " + text );
				item.ExecuteHelpAction();
			}

			var catalog = new ContainerDtmCatalog();
			// The catalogue is affected only through what this constructor does to catalog; the
			// object itself is not stored.
			new PreviousSetupValidation.DtmCatalogOverload( null, null, catalog );
			foreach ( string progId in args )
			{
				catalog.Announce( new FoundFdt12xDtmEventArgs { ProgID = progId } );
			}
			foreach ( FoundFdt12xDtmEventArgs dtm in catalog.Dtms )
			{
				Console.WriteLine( "Taken into the DTM catalogue: " + dtm.ProgID );
			}
		}
	}
}
