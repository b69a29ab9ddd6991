/*
 * Sets up the shared production-parameter batch view for products. It supplies product-specific
 * grid setting keys, API functions, header text and a decimal count. It also narrows the list of
 * sites the user can pick from. The base class does the loading and editing; this subclass only
 * feeds it values through overrides. OnBeforeBaseInitialized runs before base setup, so the
 * header, the selection key and the decimal argument are in place when the base class needs them.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.EntityProcessing;

[UseViewFrom(typeof(MultipleEntitiesBaseViewModel<,,,>))]
public sealed class EntityProcessingProductProductionParameterViewModel : EntityProcessingProductionParameterViewModel
{
    /// <summary>
    /// Display text of the product, inserted into the header token as its parameter.
    /// </summary>
    private readonly string _entityDisplayValue;
    protected override NorrorelUserSettingKey DataGridUserSettingsKey => UserSettingKey.ProductProductionParameter_ProductionParameterGrid;
    public override NorrorelUserSettingKey LayoutGridUserSettingsKey => UserSettingKey.ProductProductionParameter_ProductionParameter_LayoutGrid;

    public EntityProcessingProductProductionParameterViewModel(Configuration configuration, string entityDisplayValue, AuditTrailReasonForChange reasonForChange)
        : base(configuration)
    {
        _entityDisplayValue = entityDisplayValue;

        ReasonForChange = reasonForChange;
    }

    protected override void OnBeforeBaseInitialized()
    {
        // Base sets the data tab label and image first; the product-specific values below are
        // added on top.
        base.OnBeforeBaseInitialized();

        HeaderToken = BestmixToken.UILabel_ProductProductionParametersTitle.WithParams(_entityDisplayValue);
        SelectionUserSettingsKey = UserSettingKey.UserSettingsProduct_ProductionParametersSiteSelection.Name;

        // Composition decimals come from the user's recipe setting, or 4 when nothing is stored; a
        // stored 2 yields 2.
        var settingsValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        var decimals = settingsValue == null
            ? 4
            : settingsValue.FromJson<int>();

        // Passed as the integer argument of the row calculation function, so computed rows use the
        // same precision as the grid.
        CalculateBatchProcessingRowsIntArgument = decimals;
    }

    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingProductProductionParameterRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingProductProductionParameter;
    protected override NorrorelApiFunction SetProductionParameterValueBatchProcessing => ApiFunction.SetProductProductionParameterValueBatchProcessing;

    // only show sites that are actually relevant for products, besides no SiteGroups
    protected override async Task<List<ListSite>> GetAllowedSelectionEntities()
    {
        // Keeps sites the user can read, drops the entry with Id -1, and drops any site whose
        // production parameters come from another site.
        var visibleSites = (await ApiClient.GetListObjects<ListSite>())
            .Where(s => s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1 && !s.UseProductionParametersFromSiteId.HasValue).ToList();

        // only sites visible through the product production property security
        visibleSites = Permissions.FilterForGivenDomainTypeSecurityProperty(
            visibleSites,
            BestmixDomainType.ProductProductionProperty,
            nameof(ProductProductionProperty.SiteId),
            EntityPermission.Read);

        return visibleSites;
    }
}
