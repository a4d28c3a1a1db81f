// Plain stand-in for the FDT container that builds a DTM catalogue: a host announces found DTMs
// and reads which ones the catalogue took; not a rebuilt container.
using System;
using System.Collections.Generic;
using EH.C4DC.Fdt;
using EH.C4DC.Fdt.DefaultWrapper;

namespace EH.C4DC.Fdt
{
	public interface IFdtContainerHost
	{
	}

	public interface IFdtContainer
	{
	}

	/// <summary>
	/// The DTM catalogue: it announces each found DTM and holds the ones taken.
	/// </summary>
	public interface IDTMCatalog
	{
		event EventHandler<FoundDtmEventArgs> FoundDtm;

		List<FoundDtmEventArgs> Dtms { get; }
	}

	/// <summary>
	/// The container's catalogue.
	/// </summary>
	public class ContainerDtmCatalog : IDTMCatalog
	{
		public ContainerDtmCatalog()
		{
			Dtms = new List<FoundDtmEventArgs>();
		}

		public event EventHandler<FoundDtmEventArgs> FoundDtm;

		public List<FoundDtmEventArgs> Dtms { get; private set; }

		public void Announce( FoundDtmEventArgs args )
		{
			if ( FoundDtm != null )
			{
				FoundDtm( this, args );
			}
		}
	}
}

namespace EH.C4DC.Fdt.DefaultWrapper
{
	public class FoundDtmEventArgs : EventArgs
	{
		public bool UseForDTMCatalogue { get; set; }
	}

	/// <summary>
	/// A found FDT 1.2 DTM.
	/// </summary>
	public class FoundFdt12xDtmEventArgs : FoundDtmEventArgs
	{
		public string ProgID { get; set; }
	}
}

namespace OEMFDTContainer.Runtime
{
	/// <summary>
	/// Builds the catalogue: each DTM that the catalogue announces goes through EventsFoundDtm.
	/// </summary>
	public class DtmCatalog
	{
		private readonly IDTMCatalog catalog;

		public DtmCatalog( IFdtContainerHost host, IFdtContainer fdtContainer, IDTMCatalog catalog )
		{
			this.catalog = catalog;
			catalog.FoundDtm += EventsFoundDtm;
		}

		/// <summary>
		/// Takes the announced DTM into the catalogue.
		/// </summary>
		protected virtual void EventsFoundDtm( object sender, FoundDtmEventArgs args )
		{
			catalog.Dtms.Add( args );
		}
	}
}
