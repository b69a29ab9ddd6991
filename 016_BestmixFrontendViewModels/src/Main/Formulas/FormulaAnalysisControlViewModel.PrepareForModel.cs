/*
 * Builds the analysis data for whichever tab is selected in the formula analysis view, and reacts
 * when the selected tab changes. OnPrepareForModelAsync compares SelectedTabIndex with five tab
 * indexes. For each analysis tab it builds the analysis, then the nutrient-selection sequencer,
 * then the grid context, each only while still null, so a revisited tab reuses what it already
 * has. SelectedTabIndexChanged converts the new index, prepares the right area, and for a known
 * tab runs PrepareTabForModelAsync inside ExecuteFleetingAction; any other index restores that
 * area.
 */
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Editors.Settings;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel,
    IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
    {
        protected async Task OnPrepareForModelAsync()
        {
            // The three steps run in this order because the sequencer is built from
            // IngoingAnalysis and the context reads both. The context reads them through lambdas,
            // so it sees the property values current at each call rather than those at creation.
            if (SelectedTabIndex == IngoingTabIndex)
            {
                if (IngoingAnalysis == null)
                {
                    IngoingAnalysis = await BuildIngoingAnalysis(IngoingAnalysis, Formula.IngoingAnalysis, Formula.IngoingNutrientConstraints);
                }

                if (IngoingAnalysisContextSequencer == null)
                {
                    IngoingAnalysisContextSequencer = await ApplyNutrientSelection(IngoingAnalysis, IngoingNutrientWithConstraintsSequence, IngoingAnalysisContextSequencer);
                }

                if (IngoingAnalysisContext == null)
                {
                    IngoingAnalysisContext = CreateIngoingAnalysisContext(
                        () => IngoingAnalysis,
                        () => IngoingAnalysisContextSequencer,
                        IngoingAnalysisGridTemplateSettings,
                        Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_IngoingAnalysis_Grid));
                    // The view and filter are reapplied only when a context has just been created,
                    // not on every visit to the tab.
                    SetViewAndFilterAnalysis();
                }

            }


            if (SelectedTabIndex == BasisTabIndex)
            {
                // Unlike the cached steps below, this recalculation runs on every visit to the
                // Basis tab while CalculateBasisAnalysis is set. The API function is used when
                // _isUsedInProject is true, and the shared function otherwise.
                if (Formula.CalculateBasisAnalysis)
                {
                    if (_isUsedInProject)
                    {
                        await ExecuteFunction(ApiFunction.RationCalculateBasisAnalysis, Formula);
                    }
                    else
                    {
                        await ExecuteSharedFunction<Formula>(SharedFunction.RationCalculateBasisAnalysis, Formula);
                    }
                }

                // BasisAnalysis is only assigned while null, so after the first visit the
                // recalculation above does not replace the object held here. The Basis and
                // Concentrate tabs use BuildAnalysis, while the Ingoing tab uses
                // BuildIngoingAnalysis.
                if (BasisAnalysis == null)
                {
                    BasisAnalysis = await BuildAnalysis(BasisAnalysis, Formula.BasisAnalysis, Formula.BasisNutrientConstraints);
                }

                if (BasisAnalysisContextSequencer == null)
                {
                    BasisAnalysisContextSequencer = await ApplyNutrientSelection(BasisAnalysis, BasisNutrientWithConstraintsSequence, BasisAnalysisContextSequencer);
                }

                if (BasisAnalysisContext == null)
                {
                    BasisAnalysisContext = CreateAnalysisContext(
                        BestmixAnalysisSet.Basis,
                        () => BasisAnalysis,
                        () => BasisAnalysisContextSequencer,
                        AnalysisGridTemplateSettingsBasis,
                        Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AnalysisBasis_Grid));
                    SetViewAndFilterAnalysis();
                }
            }


            if (SelectedTabIndex == ConcentrateTabIndex)
            {
                if (ConcentrateAnalysis == null)
                {
                    // A concentrate sub-recipe is picked only when FormulateAsConcentrate is true
                    // and ConcentrateRecipeId is not null, and then it is the first included
                    // sub-recipe with IsConcentrate. For example, if FormulateAsConcentrate is
                    // false, the result is null. The null-conditional chain below then gives null
                    // for both the product analysis values and the manual-analysis flag, and those
                    // nulls are passed to BuildAnalysis.
                    var concentrateRecipeTemp = Formula.FormulateAsConcentrate ? Formula.ConcentrateRecipeId == null ? null : Formula.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate) : null;
                    var concentrateProductData = concentrateRecipeTemp?.FormulaRelatedData?.ProductData;
                    var productAnalysisValues = concentrateProductData?.ProductAnalysis;
                    var isAnalysisManual = concentrateProductData?.AllowManualAnalysis;
                    ConcentrateAnalysis = await BuildAnalysis(ConcentrateAnalysis, Formula.ConcentrateAnalysis, Formula.ConcentrateNutrientConstraints, productAnalysisValues,
                        isAnalysisManual);
                }

                if (ConcentrateAnalysisContextSequencer == null)
                {
                    ConcentrateAnalysisContextSequencer = await ApplyNutrientSelection(ConcentrateAnalysis, ConcentrateNutrientWithConstraintsSequence, ConcentrateAnalysisContextSequencer);
                }

                if (ConcentrateAnalysisContext == null)
                {
                    ConcentrateAnalysisContext = CreateAnalysisContext(
                        BestmixAnalysisSet.Concentrate,
                        () => ConcentrateAnalysis,
                        () => ConcentrateAnalysisContextSequencer,
                        AnalysisGridTemplateSettingsConcentrate,
                        Controller.GetOrCreateUserTemplateKey(UserSettingKey.Ration_Edit_AnalysisConcentrate_Grid));
                    SetViewAndFilterAnalysis();
                }
            }


            if (SelectedTabIndex == ConcentrateRatioTabIndex)
            {
                // The concentrate ratio tab keeps only a context; it has no analysis or sequencer
                // of its own.
                if (ConcentrateRatioAnalysisContext == null)
                {
                    ConcentrateRatioAnalysisContext = CreateConcentrateRatioAnalysisContext();
                    SetViewAndFilterAnalysis();
                }
            }

            if (SelectedTabIndex == NutritionalChartIndex)
            {
                // The chart is rebuilt on every visit, with no null check. The entity is updated
                // first so that BuildChartInfo works on the current Formula. Reference columns are
                // requested only when both _buildReferenceColumns and ShowReferenceFields are
                // true.
                ChartViewModel.UpdateEntity(Formula);
                await ChartViewModel.BuildChartInfo(_buildReferenceColumns && ShowReferenceFields);
            }
        }

        /// <summary>
        /// The index arrives as a string. Convert.ToInt32 returns 0 for null and throws on text
        /// that is not a number.
        /// </summary>
        async void SelectedTabIndexChanged(string value)
        {
            var selectedTabIndex = Convert.ToInt32(value);
            // The right area is prepared before any tab is matched. The default branch below
            // restores it when the index matches none of the known tabs.
            await PrepareViewModelAreaAsync(AreaSegment.Right, false, "");
            switch (selectedTabIndex)
            {
                // Each guard compares the parsed index with a tab index member. All five known
                // tabs run the same call, wrapped in ExecuteFleetingAction, with the currently
                // selected model.
                case var tabIndex when tabIndex == IngoingTabIndex:
                    await ExecuteFleetingAction(async () =>
                        await PrepareTabForModelAsync(SelectedModel, PerformanceCategory.LoadModel));
                    break;
                case var tabIndex when tabIndex == BasisTabIndex:
                    await ExecuteFleetingAction(async () =>
                        await PrepareTabForModelAsync(SelectedModel, PerformanceCategory.LoadModel));
                    break;
                case var tabIndex when tabIndex == ConcentrateTabIndex:
                    await ExecuteFleetingAction(async () =>
                        await PrepareTabForModelAsync(SelectedModel, PerformanceCategory.LoadModel));
                    break;
                case var tabIndex when tabIndex == ConcentrateRatioTabIndex:
                    await ExecuteFleetingAction(async () =>
                        await PrepareTabForModelAsync(SelectedModel, PerformanceCategory.LoadModel));
                    break;
                case var tabIndex when tabIndex == NutritionalChartIndex:
                    await ExecuteFleetingAction(async () =>
                        await PrepareTabForModelAsync(SelectedModel, PerformanceCategory.LoadModel));
                    break;
                // Reached for any index that none of the five tab members match, for example 0
                // when no tab index equals 0.
                default:
                    await RestoreViewModelAreaAsync(AreaSegment.Right);
                    break;
            }
        }

    }

}
