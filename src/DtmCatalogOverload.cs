/*
 * Filters DTMs reported while the catalog is built. Each found DTM is first marked as excluded.
 * Only FDT 1.2.x DTMs whose ProgID starts with a listed prefix are marked for the catalogue and
 * passed on to the base handler.
 */
using System;
using EH.C4DC.Fdt.DefaultWrapper;
using EH.C4DC.Fdt;
using OEMFDTContainer.Runtime;




namespace PreviousSetupValidation
{
    public class DtmCatalogOverload:DtmCatalog
    {

        /// <summary>
        /// A found ProgID matches if it begins with any entry, ignoring case, so "EH.Levelflex"
        /// already admits "EH.LevelflexV2".
        /// </summary>
        private string[] goodProgIDs = new string[]
            {
            "DDCHEHFDT12Main.CFDT12BO",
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
"EHW.ENGYCAL"
            };


        public DtmCatalogOverload(IFdtContainerHost host, IFdtContainer fdtContainer, IDTMCatalog catalog ) :base(host, fdtContainer, catalog  ) 
        {


        }

        protected override void EventsFoundDtm(object sender, FoundDtmEventArgs args)
        {
             if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // cast event argument (alternatively check for argument type)

            FoundFdt12xDtmEventArgs fFdtDtmArgs = args as FoundFdt12xDtmEventArgs;

            // Check if the DTMs ProgID is in the list
            args.UseForDTMCatalogue = false;
            
            // Arguments of any other type stay excluded and never reach the base handler.
            if (fFdtDtmArgs != null)
            {
                foreach (string progID in goodProgIDs)
                {
                    
                    
                    if (fFdtDtmArgs.ProgID.StartsWith(progID, StringComparison.OrdinalIgnoreCase))

                    {
                        args.UseForDTMCatalogue = true;
                        // The flag is set before base handling, which runs at most once because
                        // the loop returns on the first matching prefix.
                        base.EventsFoundDtm(sender, args);
                           
                        return;
                    }
                }
            }

            return;

        }

    }
}
