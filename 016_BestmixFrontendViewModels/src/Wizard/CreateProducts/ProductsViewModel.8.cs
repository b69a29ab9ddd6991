using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DataObjects;
using Norrorel.Framework.DataObjects.Blobs;
using Norrorel.Framework.DataObjects.Interfaces;
using Norrorel.Framework.DataObjects.Interfaces.DataObjectDataAccess;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Access;
using Norrorel.Framework.Frontend.Classes.DisplayRule;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Query.QueryDefinitions;
using Norrorel.Framework.Frontend.Classes.ViewModel;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.DomainObjectsWithValidation;
using Norrorel.Framework.Frontend.Helpers;
using Norrorel.Framework.Frontend.Interfaces.Service;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Wizards;
using Norrorel.Framework.Frontend.Services;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.FunctionArguments;
using Norrorel.Framework.FunctionResults;
using Bestmix.Business.Helpers.Compendium;
using Bestmix.Business.Helpers.Exess.Dto;
using Bestmix.Business.Reporting.ArticleDeliveryFromCompendiumRules;
using Bestmix.Business.Services;
using Bestmix.Business.Services.Interfaces;
using Bestmix.Business.Services.QueryDefinitions.Product;
using Bestmix.DataObjects.Dalc.Formulas;
using Bestmix.DataObjects.Dalc.Interfaces;
using Bestmix.DataObjects.DataAccess.Configurations;
using Bestmix.DataObjects.Reporting.LabelNameParsing;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Contexts.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ExcelImports.ArticleInventory;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Interfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.EquationKeywordParser;
using Bestmix.Frontend.ViewModels.Classes.Preferences;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Dtos.CompendiumRules;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.HelperClasses.ArticleInventory;
using Bestmix.Frontend.ViewModels.Helpers.Formulas;
using Bestmix.Frontend.ViewModels.Helpers.Menu.MenuProviders;
using Bestmix.Frontend.ViewModels.Helpers.Formulas.ExportProduct;
using Bestmix.Frontend.ViewModels.Helpers.Formulas.ProductLabelSettingsSwitch;
using Bestmix.Frontend.ViewModels.Helpers.Reporting;
using Bestmix.Frontend.ViewModels.Wizard.BestmixWorkFlow;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Shared.Environment;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Domain.ExcelImports.CompendiumRules;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Exess = Bestmix.Business.Helpers.Exess;
using Bestmix.Frontend.ViewModels.Interfaces.TornelinIntegration;
using Bestmix.Frontend.ViewModels.Helpers.Ui.TabHost;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        /// <summary>
        /// Picks the tab to open for the selected product from its configuration's default tab
        /// setting, then builds that tab's content. The index must be set before the build, since
        /// the build works on the tab it selects.
        /// </summary>
        public async Task ChangeSelectedProductSelectedTabIndex()
        {
            int selectedTabIndex;

            Configuration conf = GetConfigurationForSelectedProduct();
            // Only the first entry marked IsDefault counts; later defaults are ignored. A missing
            // configuration, missing tab settings, no default entry or an unknown tab name all
            // yield null or no match and go to the fallback.
            switch (conf?.Settings.PostProcessingTabSettings?.FirstOrDefault(x => x.IsDefault)?.TabName)
            {
                // Indices 0 to 4 follow the tab order General, Parameters, Composition,
                // Declaration, Links, so the view's tabs must keep that order.
                case "General":
                    selectedTabIndex = 0;
                    break;
                case "Parameters":
                    selectedTabIndex = 1;
                    break;
                case "Composition":
                    selectedTabIndex = 2;
                    break;
                // Declaration and Links can be hidden, so they are chosen only while visible.
                // Otherwise the match falls to the default case rather than selecting a hidden
                // tab.
                case "Declaration" when IsDeclarationTabVisible:
                    selectedTabIndex = 3;
                    break;
                case "Links" when IsLinksTabVisible:
                    selectedTabIndex = 4;
                    break;
                default:
                    // Also reached when the default tab is Declaration or Links but hidden, not
                    // only when no default is set.
                    selectedTabIndex = GetFallbackTabIndex();
                    break;
            }

            // The index is assigned once, after the switch, so no intermediate value reaches the
            // bound property.
            SelectedProductSelectedTabIndex = selectedTabIndex;

            await BuildSelectedProductTabContent();
        }
    }
}
