/*
 * Records one DTM's ProgId and the categories it implements, turning category GUID strings into
 * CatId values through a fixed lookup table. Callers create an instance, pass each
 * implemented-category name to AddCatId, which reports whether the name was a known category, and
 * then read CategoryIds or ToString.
 */
using System.Collections.Generic;
using System.Text;

namespace PreviousSetupValidation.FDT
{
	public class DtmInfo
	{
		// variable in range 0..14
		public enum CatId
		{
			FDT_DTM,
			FDT_DEVICE,
			FDT_MODULE,
			FDT_CHANNEL,
			FDT_COMMUNICATION,
			FDT_PRESENTATIONACTIVEXCONTROL,
			FDT_PRESENTATION,
			FDT_PROFIBUS_DPV0,
			FDT_HART,
			FDT_PROFIBUS_DPV1,
			FDT_BTM,
			FDT_DTM_CLR2,
			FDT_FF_STD_BLOCK,
			FDT_FF_H1,
			FDT_FF_HSE
		};

		public enum DtmState
		{
			initial,
			up,
			newCreated,
			newEnabled,
			zombie
		};

		/// <summary>
		/// Keys are upper-case GUID strings with braces, so the public AddCatId upper-cases its
		/// input before the lookup. Each instance builds its own copy of this table.
		/// </summary>
		private Dictionary<string, CatId> id2Category = new Dictionary<string, CatId>
		{
			// FDT.1.2.3 and CLR2
			{ "{036D1490-387B-11D4-86E1-00E0987270B9}", CatId.FDT_DTM },
			{ "{036D1491-387B-11D4-86E1-00E0987270B9}", CatId.FDT_DEVICE },
			{ "{036D1492-387B-11D4-86E1-00E0987270B9}", CatId.FDT_MODULE },
			{ "{036D1493-387B-11D4-86E1-00E0987270B9}", CatId.FDT_CHANNEL },
			{ "{036D1494-387B-11D4-86E1-00E0987270B9}", CatId.FDT_COMMUNICATION },
			{ "{036D1495-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PRESENTATIONACTIVEXCONTROL },
			{ "{036D1496-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PRESENTATION },
			{ "{036D1497-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PROFIBUS_DPV0 },
			{ "{036D1498-387B-11D4-86E1-00E0987270B9}", CatId.FDT_HART },
			{ "{036D1499-387B-11D4-86E1-00E0987270B9}", CatId.FDT_PROFIBUS_DPV1 },
			{ "{036D1690-387B-11D4-86E1-00E0987270B9}", CatId.FDT_BTM },
			{ "{15E5ED7E-7D14-4E1C-9F83-C5C07730153F}", CatId.FDT_DTM_CLR2 },
			// FDT.1.2.4
			{ "{036D1691-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_H1 },
			{ "{036D1692-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_HSE },
			{ "{036D1693-387B-11D4-86E1-00E0987270B9}", CatId.FDT_FF_STD_BLOCK }
		};

		/// <summary>
		/// Starts with an empty category list and a null ProgId, which callers set later.
		/// </summary>
		public DtmInfo()
		{
			CategoryIds = new List<CatId>();
		}

		public DtmInfo( string progId) : this()
		{
			ProgId = progId;
		}

		public List<CatId> CategoryIds { get; private set; }

		public string ProgId { get; set; }

		/// <summary>
		/// Returns true for any known GUID in any letter case, even when its category is already
		/// listed. Unknown strings return false and change nothing.
		/// </summary>
		public bool AddCatId( string uuid )
		{
			var result = false;

			string id = uuid.ToUpperInvariant();

			if ( id2Category.ContainsKey( id ) )
			{
				AddCatId( id2Category[ id ] );
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Keeps CategoryIds free of duplicates, in the order the categories were first added.
		/// </summary>
		private void AddCatId( CatId catId )
		{
			if ( !CategoryIds.Contains( catId ) )
			{
				CategoryIds.Add( catId );
			}
		}

		/// <summary>
		/// For ProgId "A.B" with FDT_DTM and FDT_HART this gives DTM(progId="A.B Categories:
		/// FDT_DTM FDT_HART).
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( "DTM(progId=\"" );
			sb.Append( ProgId );
			sb.Append( " Categories:" );
			foreach ( var item in CategoryIds )
			{
				sb.Append( " " );
				sb.Append( item );
			}
			sb.Append( ")" );
			return sb.ToString();
		}
	}
}
