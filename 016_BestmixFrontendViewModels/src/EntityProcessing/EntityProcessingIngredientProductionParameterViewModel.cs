/*
 * Edits one ingredient's production parameters per site through the shared production-parameter
 * batch-processing view model, which this class points at the ingredient API functions and user
 * setting keys. Save waits for any pending value update and asks for an audit reason when the
 * settings and pending changes require one. It then sets HasSaved and hands over to the base save.
 * The selectable sites are those the user may update, excluding site -1 and sites that take their
 * parameters from another site. For an ingredient without a customer, sites are also checked
 * against the security property on the production property's site.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

[UseViewFrom(typeof(MultipleEntitiesBaseViewModel<,,,>))]
public sealed class EntityProcessingIngredientProductionParameterViewModel : EntityProcessingProductionParameterViewModel
{
    protected override NorrorelUserSettingKey DataGridUserSettingsKey => UserSettingKey.IngredientProductionParameter_ProductionParameterGrid;
    public override NorrorelUserSettingKey LayoutGridUserSettingsKey => UserSettingKey.IngredientProductionParameter_ProductionParameter_LayoutGrid;

    private readonly string _entityDisplayValue;
    private bool _hasCustomer;
    private readonly ApplicationSettings _applicationSettings;


    /// <summary>
    /// reasonForChange may be null; Save then creates one when the audit settings require a
    /// reason and there are changes.
    /// </summary>
    public EntityProcessingIngredientProductionParameterViewModel(Configuration configuration, string entityDisplayValue, bool hasCustomer, AuditTrailReasonForChange reasonForChange = null)
        : base(configuration)
    {
        _entityDisplayValue = entityDisplayValue;
        _applicationSettings = new ApplicationSettings(ClientContext);
        _hasCustomer = hasCustomer;

        ReasonForChange = reasonForChange;

        // Composition decimals from the recipe user setting, read as JSON, become the integer
        // argument for row calculation. The value is 4 when the setting is absent.
        CalculateBatchProcessingRowsIntArgument = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
            ?.FromJson<int>() ?? 4;
    }

    protected override void OnBeforeBaseInitialized()
    {
        base.OnBeforeBaseInitialized();
        // The header shows the display value passed to the constructor.
        HeaderToken = BestmixToken.UILabel_IngredientProductionParametersTitle.WithParams(_entityDisplayValue);
        SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredient_ProductionParametersSiteSelection.Name;
    }

    public override async Task<bool> Save()
    {
        if (SetValueTask is not null)
        {
            // A value update still in progress is awaited first, so the change check below and the
            // save see its result.
            await SetValueTask;
        }

        // A reason is asked for only when both ingredient audit-trail settings are on and
        // something changed. Otherwise any earlier reason string is cleared so that none goes with
        // this save.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailProductionParameters && HasChanges)
        {
            ReasonForChange ??= new AuditTrailReasonForChange();
            ReasonForChangeViewModel dialog = new(ReasonForChange);
            // Any dialog result other than true, including null, cancels the save and leaves
            // HasSaved unchanged.
            if (await DialogProvider.ShowDialog(dialog, this) is not true)
            {
                return false;
            }

            ReasonForChangeString = ReasonForChange.ReasonForChange;
        }
        else
        {
            ReasonForChangeString = null;
        }

        // HasSaved is set before base.Save runs, so it is true even if the base save then returns
        // false.
        HasSaved = true;

        return await base.Save();
    }

    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientProductionParameterRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientParameterProperty;
    protected override NorrorelApiFunction SetProductionParameterValueBatchProcessing => ApiFunction.SetIngredientProductionParameterValueBatchProcessing;

    private bool _hasSaved;
    public bool HasSaved
    {
        get => _hasSaved;
        internal set { _hasSaved = value; NotifyOfPropertyChange(); }
    }

    protected override async Task<List<ListSite>> GetAllowedSelectionEntities()
    {
        // Sites without update permission, site -1 and sites that reuse another site's production
        // parameters are excluded.
        var allowedSites = (await ApiClient
                .GetListObjects<ListSite>())!
            .Where(s => s.Permission.HasFlag(EntityPermission.Update) && s.Id != -1 && !s.UseProductionParametersFromSiteId.HasValue)
            .ToList();

        // For an ingredient with a customer, the security-property filter below is skipped.
        if (_hasCustomer)
        {
            return allowedSites;
        }

        allowedSites = Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(allowedSites,
            BestmixDomainType.IngredientProductionProperty,
            nameof(IngredientProductionProperty.SiteId),
            EntityPermission.Update);

        return allowedSites;
    }
}
