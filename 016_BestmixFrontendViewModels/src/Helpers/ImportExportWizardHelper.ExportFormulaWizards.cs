/*
 * Builds and opens the export wizards for formula projects and for formulas, each generic over its
 * list-object type. Both methods gather sub-filters into one list, combine them with AND, load the
 * readable parameters and dimensions through ApiClient, and build selection pages bound to
 * _sharedState at fixed configuration indices. The filter, the pages, an image and the display
 * data then go to ShowExportWizard. The recipe or ration labels and image come from comparing the
 * composed type's Name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public partial class ImportExportWizardHelper
    {

        private async Task ShowExportFormulaProjectWizard<TListFormulaProject>(NorrorelEnum configurationComposedType, INorrorelFilter additionalFilter, string formulaProjectDomainTypeName, NorrorelTranslateToken displayToken, SelectedEntitiesForConfiguration selectedEntitiesForConfiguration) where TListFormulaProject : class, IListFormulaProject, new()
        {
            // Any composed type whose Name differs from ExportRecipeProjects gets the ration
            // labels and image.
            var translateToken = configurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipeProjects.Name ? BestmixToken.UiLabel_RecipeProjectParameters : BestmixToken.UiLabel_RationProjectParameters;
            var translateToken2 = configurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipeProjects.Name ? BestmixToken.UiLabel_RecipeParameters : BestmixToken.UiLabel_RationParameters;
            var image = configurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipeProjects.Name ? BestmixImage.ExportRecipeProjects : BestmixImage.ExportRationProjects;
            var list = new List<INorrorelFilter>
            {
                new NorrorelFilter<TListFormulaProject>(x => ((ISecurityItem)x).HasReadPermission, NorrorelFilterOperator.Equal, true)
            };
            // With a null additionalFilter, only the read-permission and customer filters remain.
            if (additionalFilter != null)
            {
                list.Add(additionalFilter);
            }

            // Only the customer filter of the working data set is added here, not the site filter
            // the formula wizard adds. It goes into the list before the AND filter is built from
            // it.
            FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), list);
            var andFilter = new NorrorelFilter<TListFormulaProject>(NorrorelBooleanOperator.And, list);
            // The parameter list is fetched once and feeds both parameter pages below.
            var list2 = (await ApiClient.GetListObjects<ListParameter>(null)).Where((ListParameter x) => x.HasReadPermission).ToList();
            var list3 = (await ApiClient.GetListObjects<ListDimension>(null)).Where((ListDimension x) => x.HasReadPermission).ToList();
            var list4 = new List<IWizardPageViewModel>();
            // The dimension page needs both the licensed feature and the app setting; without
            // either, the wizard has no Index2 page.
            if (Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions)
            {
                list4.Add(new SelectWithListControlViewModel<ListDimension>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, multiSelectFolderNavigation: true, entities: list3));
            }

            // Index3 and Index4 show the same parameters under the project label and the formula
            // label. This lets the user pick project-level and formula-level parameters
            // separately.
            list4.Add(new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, multiSelectFolderNavigation: true, entities: list2, domainTypeDisplayTokenOverwrite: translateToken));
            list4.Add(new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index4, EntityPermission.Update, multiSelectFolderNavigation: true, entities: list2, domainTypeDisplayTokenOverwrite: translateToken2));
            // Only this wizard passes selectedEntitiesForConfiguration on to ShowExportWizard.
            await ShowExportWizard(configurationComposedType, formulaProjectDomainTypeName, displayToken, image, andFilter, list4, selectedEntitiesForConfiguration);
        }

        private async Task ShowExportFormulaWizard<TListFormula>(NorrorelEnum configurationComposedType, string formulaDomainTypeName, NorrorelTranslateToken displayToken) where TListFormula : class, IListFormula, new()
        {
            var image = configurationComposedType.Name == BestmixConfigurationComposedType.ExportRecipes.Name ? BestmixImage.ExportRecipes : BestmixImage.ExportRations;
            // Requiring FormulateAsConcentrate to be false leaves concentrate formulas out of the
            // export list.
            var list = new List<INorrorelFilter>
            {
                new NorrorelFilter<TListFormula>(x => ((ISecurityItem)x).HasReadPermission, NorrorelFilterOperator.Equal, true),
                new NorrorelFilter<TListFormula>(x => ((IListFormula)x).FormulateAsConcentrate, NorrorelFilterOperator.Equal, false)
            };
            // list2 is the same list object, so the filters added through it also appear in list.
            var list2 = list;
            var clientContext = new WorkingDataSet(ClientContext);
            // Site and customer filters share one WorkingDataSet built from ClientContext.
            FilterHelper.AddWorkingDataSetSiteFilter(clientContext, list2);
            FilterHelper.AddWorkingDataSetCustomerFilter(clientContext, list2);
            // Blocked recipes are hidden only for the Recipe domain type, and only for users
            // without the ignore-blocked permission. Such a user sees just recipes with
            // BlockedRecipe false. The filter is typed on ListRecipe whatever TListFormula is.
            if (formulaDomainTypeName == BestmixDomainType.Recipe.Name && !Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                list2.Add(new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false));
            }

            var andFilter = new NorrorelFilter<TListFormula>(NorrorelBooleanOperator.And, list2.ToArray());
            var list3 = (await ApiClient.GetListObjects<ListParameter>(null)).Where((ListParameter x) => x.HasReadPermission).ToList();
            var list4 = (await ApiClient.GetListObjects<ListDimension>(null)).Where((ListDimension x) => x.HasReadPermission).ToList();
            var customWizardPages = new List<IWizardPageViewModel>();
            if (Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions)
            {
                customWizardPages.Add(new SelectWithListControlViewModel<ListDimension>(_sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, multiSelectFolderNavigation: true, entities: list4));
            }

            // Only one parameter page is added here, at Index3, so this wizard has no Index4 page.
            customWizardPages.Add(new SelectWithListControlViewModel<ListParameter>(_sharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, multiSelectFolderNavigation: true, entities: list3));
            await ShowExportWizard(configurationComposedType, formulaDomainTypeName, displayToken, image, andFilter, customWizardPages);
        }
    }
}
