/*
 * xUnit builds a new instance for each test, so each test starts from an empty catalogue with
 * DtmCatalogOverload already attached, announces DTMs and checks which ones reach Dtms.
 */
using System;
using EH.C4DC.Fdt;
using EH.C4DC.Fdt.DefaultWrapper;
using PreviousSetupValidation;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Announces DTMs to the stand-in container's catalogue, as the FDT container does.
	/// </summary>
	public class DtmCatalogOverloadTests
	{
		private readonly ContainerDtmCatalog catalog = new ContainerDtmCatalog();

		public DtmCatalogOverloadTests()
		{
			new DtmCatalogOverload( null, null, catalog );
		}

		[Fact]
		public void OnlyApprovedDtmsAreTaken()
		{
			var approved = new FoundFdt12xDtmEventArgs { ProgID = "EH.LevelflexV2" };
			catalog.Announce( approved );
			catalog.Announce( new FoundFdt12xDtmEventArgs { ProgID = "Other.Dtm" } );

			Assert.Equal( new FoundDtmEventArgs[] { approved }, catalog.Dtms );
		}

		[Fact]
		public void PrefixMatchIgnoresCaseAndOnlyFdt12DtmsCount()
		{
			var prefixed = new FoundFdt12xDtmEventArgs { ProgID = "eh.dtmlibrary.Extra" };
			// Flagged true beforehand, so the false checked after Announce shows the flag is set
			// back for a DTM that is not FDT 1.2.
			var notFdt12 = new FoundDtmEventArgs { UseForDTMCatalogue = true };
			catalog.Announce( prefixed );
			catalog.Announce( notFdt12 );

			Assert.True( prefixed.UseForDTMCatalogue );
			Assert.False( notFdt12.UseForDTMCatalogue );
			Assert.Equal( new FoundDtmEventArgs[] { prefixed }, catalog.Dtms );
			// Announce hands null straight to the handler, so the exception is expected from the
			// overload.
			Assert.Throws<ArgumentNullException>( () => catalog.Announce( null ) );
		}
	}
}
