/*
 * Chooses which tab opens for the selected product by mapping the configuration's default
 * post-processing tab name to a fixed tab position, sending hidden or unknown tabs to a fallback
 * index, and then rebuilding the tab content.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Jaldatia.EquationKeywordParser;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Exess = Bestmix.Business.Helpers.Exess;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        /// <summary>
        /// Only the first setting marked as default counts when several are marked. A missing
        /// configuration or no default setting gives a null name, which lands in the fallback
        /// branch.
        /// </summary>
        public async Task ChangeSelectedProductSelectedTabIndex()
        {
            int selectedTabIndex;

            Configuration conf = GetConfigurationForSelectedProduct();
            // Names are matched exactly and case-sensitively, so any other spelling also goes to
            // the fallback.
            switch (conf?.Settings.PostProcessingTabSettings?.FirstOrDefault(x => x.IsDefault)?.TabName)
            {
                case "General":
                    selectedTabIndex = 0;
                    break;
                case "Parameters":
                    selectedTabIndex = 1;
                    break;
                case "Composition":
                    selectedTabIndex = 2;
                    break;
                // Declaration and Links map to positions 3 and 4 only while their tabs are
                // visible. For example, a default of "Links" with IsLinksTabVisible false takes
                // GetFallbackTabIndex instead of 4.
                case "Declaration" when IsDeclarationTabVisible:
                    selectedTabIndex = 3;
                    break;
                case "Links" when IsLinksTabVisible:
                    selectedTabIndex = 4;
                    break;
                default:
                    selectedTabIndex = GetFallbackTabIndex();
                    break;
            }

            // The index is set before the content is built, so the build runs with the new tab
            // already selected.
            SelectedProductSelectedTabIndex = selectedTabIndex;

            await BuildSelectedProductTabContent();
        }
    }
}
