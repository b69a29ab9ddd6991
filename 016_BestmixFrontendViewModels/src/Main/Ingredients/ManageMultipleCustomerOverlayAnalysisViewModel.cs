/*
 * Specializes the generic multiple-overlay analysis view model for the customer overlays of one
 * ingredient. It gives the base class customer-specific images, tokens, user-setting keys and a
 * column automation id prefix. The constructor creates a customer overlay helper, and equation
 * runs go through that helper. A run goes ahead only when the helper's local cache holds at least
 * one customer overlay. The customers on offer are narrowed by read permission.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class ManageMultipleCustomerOverlayAnalysisViewModel : ManageMultipleOverlayAnalysisViewModel<ListCustomer,
    IngredientCustomerOverlay, BatchProcessingIngredientCustomerOverlayAnalysisHelper>
{
    public override NorrorelImage Image => BestmixImage.CustomerAnalysis;
    /// <summary>
    /// Has no setter, so it is assigned once in the constructor and stays fixed for the view
    /// model's lifetime.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken { get; }
    public override NorrorelTranslateToken SelectionTabToken => BestmixDomainType.Customer.TranslateTokenPlural;

    protected override NorrorelUserSettingKey EquationResultsAnalysisOnProductGridControlUserSettingKey =>
        UserSettingKey
            .Ingredient_EquationResult_CustomerAnalysisOnProductGridControl;

    protected override NorrorelUserSettingKey EquationResultsAnalysisOnDryMatterGridControlUserSettingKey =>
        UserSettingKey
            .Ingredient_EquationResult_CustomerAnalysisOnDryMatterGridControl;

    protected override NorrorelUserSettingKey OverlayEntitySelectionUserSettingKey =>
        UserSettingKey.UserSettingsIngredient_OverlayCustomerSelection;

    /// <summary>
    /// Prefix used to build the automation ids of the per-customer overlay columns.
    /// </summary>
    protected override string OverlayEntityColumnAutomationIdPrefix => "OverlaysByCustomerId";

    public ManageMultipleCustomerOverlayAnalysisViewModel(Ingredient ingredient, IngredientTemplate template,
        bool isViewMode, AuditTrailReasonForChange? reasonForChange = null,
        NorrorelDomainType? domainType = null) : base(
        ingredient, template, isViewMode, reasonForChange, domainType)
    {
        // The helper owns the customer overlay cache that ExecuteEquation checks, and it runs the
        // equation itself.
        _overlayAnalysisHelper = new BatchProcessingIngredientCustomerOverlayAnalysisHelper(SharedBusinessServices);
        // The title parameter joins code and description; code "A1" with description "Wheat" gives
        // "A1 - Wheat".
        DisplayToken =
            BestmixToken.UiLabel_CustomerAnalysisForIngredientTitle.WithParams(
                $"{Ingredient.Code} - {Ingredient.DescriptionOrNoDescription}");
        // Grid layout and data grid layout are kept as two separate settings, each fetched or
        // created on first use.
        GridLayoutUserSetting =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.IngredientOverlay_MultipleCustomers_GridLayout);
        DataGridLayoutUserSetting =
            UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.IngredientOverlay_MultipleCustomers_DataGridLayout);
    }

    protected override Task<IngredientMultipleOverlayAnalysisEquationResults<IngredientCustomerOverlay>>
        ExecuteEquation(
            int? alternativeEquationId, Ingredient ingredient, bool includeIntermediateResults)
    {
        // With no customers cached, the user is warned and a completed task flagged
        // EquationNotExecuted is returned, so the helper is never called.
        if (!_overlayAnalysisHelper.IngredientCustomerOverlaysLocalCache.Any())
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoCustomersSelected,
                image: MsgBoxImage.Warning, defaultButton: MsgBoxResult.OK);
            return Task.FromResult(new IngredientMultipleOverlayAnalysisEquationResults<IngredientCustomerOverlay>
                { EquationNotExecuted = true });
        }

        return _overlayAnalysisHelper.ExecuteEquation(alternativeEquationId, ingredient, includeIntermediateResults);
    }

    protected override List<ListCustomer> FilterAllowedOverlayEntities(List<ListCustomer> allowedOverlayEntities)
    {
        // Keeps only the customers whose CustomerId passes read permission on the customer overlay
        // domain type.
        return Permissions.FilterForGivenDomainTypeSecurityProperty(allowedOverlayEntities,
            BestmixDomainType.IngredientCustomerOverlay, "CustomerId", EntityPermission.Read);
    }
}
