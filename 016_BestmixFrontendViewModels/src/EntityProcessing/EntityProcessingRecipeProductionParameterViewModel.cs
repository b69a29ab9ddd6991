/*
 * Sets up the shared production-parameter batch editor for recipes. It supplies the recipe grid
 * setting keys, the header text and the three recipe API functions that the base class calls, and
 * it limits the site selection to sites the user may read. Before base initialization it reads the
 * composition-decimals user setting and passes it on as the integer argument for row calculation.
 * Save wraps the base save: when the recipe audit-trail settings require it and there are changes,
 * the user must first enter a reason, and that text reaches the base through
 * ReasonForChangeString.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
    [UseViewFrom(typeof(MultipleEntitiesBaseViewModel<,,,>))]
    public sealed class EntityProcessingRecipeProductionParameterViewModel : EntityProcessingProductionParameterViewModel
    {
        /// <summary>
        /// Used only to fill the header token in OnBeforeBaseInitialized.
        /// </summary>
        private readonly string _entityDisplayValue;
        private readonly ApplicationSettings _applicationSettings;

        protected override NorrorelUserSettingKey DataGridUserSettingsKey => UserSettingKey.RecipeProductionParameter_ProductionParameterGrid;
        public override NorrorelUserSettingKey LayoutGridUserSettingsKey => UserSettingKey.RecipeProductionParameter_ProductionParameter_LayoutGrid;

        public EntityProcessingRecipeProductionParameterViewModel(Domain.DomainObjects.Configuration configuration, string entityDisplayValue, AuditTrailReasonForChange reasonForChange) : base(configuration)
        {
            _entityDisplayValue = entityDisplayValue;
            ReasonForChange = reasonForChange;

            // Built once from this view model's ClientContext, so every Save reads the same
            // settings object.
            _applicationSettings = new Domain.Helpers.ApplicationSettings(ClientContext);
        }

        protected override void OnBeforeBaseInitialized()
        {
            base.OnBeforeBaseInitialized();

            this.HeaderToken = BestmixToken.UILabel_RecipeProductionParametersTitle.WithParams(this._entityDisplayValue);
            this.SelectionUserSettingsKey = UserSettingKey.UserSettingsRecipe_ProductionParametersSiteSelection.Name;

            // A stored value is parsed from JSON, so a stored 2 gives 2; when the key has no
            // value, the argument falls back to 4 decimals.
            var compositionDecimalsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            this.CalculateBatchProcessingRowsIntArgument = compositionDecimalsValue != null ? compositionDecimalsValue.FromJson<int>() : 4;
        }

        public override async Task<bool> Save()
        {
            // All three conditions must hold, so with no pending changes no dialog appears even
            // when both audit settings are on.
            if (this._applicationSettings.RecipeAuditTrailAskReasonForChange && this._applicationSettings.RecipeAuditTrailProductionParameters && this.HasChanges)
            {
                ReasonForChangeViewModel reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange, null);
                // Cancelling the dialog ends the save with false, and base.Save never runs.
                if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
                {
                    return false;
                }

                // The text is read back from the same ReasonForChange object that was passed to
                // the dialog.
                this.ReasonForChangeString = this.ReasonForChange.ReasonForChange;
            }
            else
            {
                // Cleared so that a reason from an earlier save is not sent again when no reason
                // is required.
                this.ReasonForChangeString = null;
            }

            return await base.Save();
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows { get => ApiFunction.CalculateBatchProcessingRecipeProductionParameterRows; }
        protected override NorrorelApiFunction ExecuteBatchProcessing { get => ApiFunction.ExecuteBatchProcessingRecipeProductionParameter; }
        protected override NorrorelApiFunction SetProductionParameterValueBatchProcessing { get => ApiFunction.SetRecipeProductionParameterValueBatchProcessing; }

        protected override async Task<List<ListSite>> GetAllowedSelectionEntities()
        {
            // Keeps sites with Read permission, leaves out the site with Id -1, and leaves out
            // sites that take their production parameters from another site.
            var allowedSites = (await ApiClient.GetListObjects<ListSite>(null, false)).Where(s => s.Permission.HasFlag(Norrorel.Framework.Enums.EntityPermission.Read) && s.Id != -1 && !s.UseProductionParametersFromSiteId.HasValue).ToList();

            // The list is narrowed again by the security rules on the SiteId property of
            // RecipeProductionProperty.
            allowedSites = Permissions.FilterForGivenDomainTypeSecurityProperty(allowedSites, BestmixDomainType.RecipeProductionProperty, nameof(Bestmix.Domain.DomainObjects.RecipeProductionProperty.SiteId));

            return allowedSites;
        }
    }
}
