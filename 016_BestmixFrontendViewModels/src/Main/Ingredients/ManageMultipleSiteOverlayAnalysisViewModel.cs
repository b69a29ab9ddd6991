/*
 * Shows an ingredient's analysis overlaid per site, as the site-specific case of the generic
 * multiple-overlay analysis view model. The base class runs the workflow, and this subclass
 * supplies the site overlay helper, the title, the user-setting keys, the automation ID prefix and
 * the permission filter. The helper is created in the constructor and then used for both equation
 * execution and row building. Its local cache of site overlays decides whether the equation runs
 * at all. When fewer than two sites are selected, rows are built from one overlay that carries the
 * ingredient's own analysis instead of going through the base path.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class ManageMultipleSiteOverlayAnalysisViewModel : ManageMultipleOverlayAnalysisViewModel<ListSite, IngredientSiteOverlay, BatchProcessingIngredientSiteOverlayAnalysisHelper>
    {
        public ManageMultipleSiteOverlayAnalysisViewModel(Ingredient ingredient,
            IngredientTemplate template,
            bool isViewMode,
            AuditTrailReasonForChange reasonForChange = null,
            NorrorelDomainType domainType = null)
            : base(ingredient, template, isViewMode, reasonForChange, domainType)
        {
            // Both ExecuteEquation and GetIngredientOverlayAnalysisRows dereference this helper,
            // so it has to be assigned here before either of them can run.
            _overlayAnalysisHelper = new BatchProcessingIngredientSiteOverlayAnalysisHelper(SharedBusinessServices);
            
            // The title parameter joins code and description with " - ", so code "ING01" with
            // description "Wheat" gives "ING01 - Wheat".
            DisplayToken = BestmixToken.UiLabel_SiteAnalysisForIngredientTitle.WithParams(Ingredient.Code + " - " + Ingredient.DescriptionOrNoDescription);
            
            // GetOrCreate means the first opening gets a new setting rather than nothing, and the
            // grid and data-grid layouts are kept under separate keys.
            GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_MultipleSites_GridLayout);
            DataGridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_MultipleSites_DataGridLayout);
        }

        public override NorrorelImage Image => BestmixImage.SiteAnalysis;
        public override NorrorelTranslateToken DisplayToken { get; }
        public override NorrorelTranslateToken SelectionTabToken => BestmixDomainType.Site.TranslateTokenPlural;

        protected override NorrorelUserSettingKey EquationResultsAnalysisOnProductGridControlUserSettingKey =>
            UserSettingKey.Ingredient_EquationResult_SiteAnalysisOnProductGridControl;
        protected override NorrorelUserSettingKey EquationResultsAnalysisOnDryMatterGridControlUserSettingKey =>
            UserSettingKey.Ingredient_EquationResult_SiteAnalysisOnDryMatterGridControl;
        protected override NorrorelUserSettingKey OverlayEntitySelectionUserSettingKey => UserSettingKey.UserSettingsIngredient_OverlaySiteSelection;
        /// <summary>
        /// Prefix the base class uses to build automation IDs for the per-site overlay columns.
        /// </summary>
        protected override string OverlayEntityColumnAutomationIdPrefix => "OverlaysBySiteId";

        protected override Task<IngredientMultipleOverlayAnalysisEquationResults<IngredientSiteOverlay>>
            ExecuteEquation(int? alternativeEquationId, Ingredient ingredient, bool includeIntermediateResults)
        {
            // An empty cache shows the no-sites message and returns a result flagged
            // EquationNotExecuted, so the caller can tell "not run" apart from an empty result
            // without calling the helper.
            if (!_overlayAnalysisHelper.IngredientSiteOverlaysLocalCache.Any())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoSitesSelected);
                
                return Task.FromResult(new IngredientMultipleOverlayAnalysisEquationResults<IngredientSiteOverlay>()
                {
                    EquationNotExecuted = true
                });
            }

            // The helper's task is returned directly and is not awaited here.
            return _overlayAnalysisHelper.ExecuteEquationHierarchical(
                alternativeEquationId, ingredient, includeIntermediateResults);
        }

        protected override async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(List<int> selectedSites, List<int> nutrientIds)
        {
            // Two or more selected sites go through the base implementation; one or zero selected
            // sites fall through to the single-overlay path below.
            if (selectedSites.Count > 1)
            {
                return await base.GetIngredientOverlayAnalysisRows(selectedSites, nutrientIds);
            }

            // far hacky as shit; but ok for time being as this explicitly a one-off case
            var mockOverlay = new IngredientSiteOverlay
            {
                MergedAnalysis = Ingredient.Analysis,
                SiteId = -1,
                IsMockOverlay = true
            };
            
            // The call passes the current Ingredient and the one overlay as single-element
            // collection expressions, while selectedSites is passed unchanged.
            return await _overlayAnalysisHelper.GetIngredientOverlayAnalysisRows([Ingredient], selectedSites, nutrientIds, [mockOverlay]);
        }

        protected override List<ListSite> FilterAllowedOverlayEntities(List<ListSite> allowedOverlayEntities)
        {
            // Keeps only the sites that the permissions allow through the SiteId security property
            // of the IngredientSiteOverlay domain type.
            return Permissions.FilterForGivenDomainTypeSecurityProperty(allowedOverlayEntities, BestmixDomainType.IngredientSiteOverlay, nameof(IngredientSiteOverlay.SiteId));
        }
    }
}
