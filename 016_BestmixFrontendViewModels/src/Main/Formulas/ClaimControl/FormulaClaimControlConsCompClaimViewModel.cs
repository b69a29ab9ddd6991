/*
 * Shows two linked grids: the recipe's claims, and the consolidated composition rows checked
 * against the claim that is selected. Selecting a claim sets the header text, attaches to each
 * composition row the claim control value for its ingredient, and then refreshes the composition
 * grid. The constructor builds both grid contexts from the tab data and leaves the first load to
 * OnViewLoaded. Invalidate swaps in new claim control values and reloads at once when the view is
 * active; otherwise it marks the data for reload on the next view load. The remembered selected
 * claim lets the selection survive when UpdateEntity rebuilds the grid contexts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ClaimControl;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ClaimControl;

public class FormulaClaimControlConsCompClaimViewModel : ViewModelBase
{
    /// <summary>
    /// Set by the constructor, and by Invalidate while the view is inactive; ReloadData clears it
    /// first, so each pending reload runs once.
    /// </summary>
    private bool _reloadData;
    private List<ClaimControlConsCompClaimValue> _claimControlValues;
    /// <summary>
    /// Starts as the tab data's selected row and is updated on each non-null selection, so a
    /// rebuilt claims grid can select the same claim again.
    /// </summary>
    private ClaimValue? _selectedItem;
    private readonly int _compositionDecimals;
    private readonly ApplicationSettings _applicationSettings;

    public RecipeBase Entity { get; private set => SetField(ref field, value); }
    public NorrorelGridContext<ClaimValue> ClaimsContext { get; private set => SetField(ref field, value); }
    public NorrorelTranslateToken ConsolidatedCompositionHeader { get; set => SetField(ref field, value); }
    public NorrorelGridContext<ConsolidatedCompositionRow> ConsolidatedCompositionContext { get; private set => SetField(ref field, value); }
    public ControlUserSetting LayoutUserSetting { get; set => SetField(ref field, value); }

    public FormulaClaimControlConsCompClaimViewModel(
        RecipeBase entity,
        FormulaClaimControlConsolidatedCompositionTabData consolidatedCompositionTabData,
        List<ClaimControlConsCompClaimValue> claimControlValues,
        int compositionDecimals)
    {
        Entity = entity;
        // Only its UseStatuses flag is read, when the composition grid decides whether to add a
        // status column.
        _applicationSettings = new ApplicationSettings(ApplicationServices!.ClientContext);
        // The key combines the mapped domain type's user setting category with the layout name, so
        // each category keeps its own layout.
        var key = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_ClaimControlConsolidatedComposition_ClaimsView_Layout.Name);
        LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(key);

        _claimControlValues = claimControlValues;
        _selectedItem = consolidatedCompositionTabData.SelectedClaimRow;
        _compositionDecimals = compositionDecimals;

        CreateClaimsContext(consolidatedCompositionTabData.DynamicClaimsFilter, consolidatedCompositionTabData.DynamicClaimsSequencer);
        CreateConsolidatedCompositionContext(consolidatedCompositionTabData.DynamicConsolidatedCompositionRows, consolidatedCompositionTabData.DynamicConsolidatedCompositionFilter);
        // Set only after both contexts exist, so the first OnViewLoaded can run ReloadData against
        // complete grids.
        _reloadData = true;
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        if (_reloadData)
            await ReloadData();
    }

    public void UpdateEntity(RecipeBase entity)
    {
        Entity = entity;
        // The filter and sequencer are read before the contexts are replaced, so the user's
        // current grid state carries over into the rebuilt grids for the new entity.
        var claimsDynamicFilter = ClaimsContext?.DynamicFixedFilter;
        var claimsDynamicSequencer = ClaimsContext?.DynamicSequencer;
        CreateClaimsContext(claimsDynamicFilter, claimsDynamicSequencer);

        var consolidatedCompositionDynamicRows = ConsolidatedCompositionContext?.DynamicItems;
        var consolidatedCompositionDynamicFilter = ConsolidatedCompositionContext?.DynamicFixedFilter;
        CreateConsolidatedCompositionContext(consolidatedCompositionDynamicRows, consolidatedCompositionDynamicFilter);
    }

    public async Task Invalidate(List<ClaimControlConsCompClaimValue> claimControlValues)
    {
        _claimControlValues = claimControlValues;
        // When inactive, the reload waits for OnViewLoaded, which avoids refreshing grids that are
        // not shown.
        if (IsActive)
            await ReloadData();
        else
            _reloadData = true;
    }

    public async Task ReloadData()
    {
        _reloadData = false;
        var selectedClaimValue = ClaimsContext?.SelectedItem;
        // When the grid has no selection, the remembered claim is used first. If there is none,
        // the first visible claim with read permission is used. If no such claim exists the value
        // stays null, and SelectClaim then changes nothing.
        if (selectedClaimValue == null && ClaimsContext != null)
        {
            var visibleItems = ClaimsContext.VisibleItems?.Invoke().Cast<ClaimValue>();
            selectedClaimValue = _selectedItem ?? visibleItems?.FirstOrDefault(x => x.HasReadPermission);
            ClaimsContext.SelectedItem = selectedClaimValue;
        }

        // Runs even when the grid already had a selection, so new claim control values are applied
        // to the current claim.
        await SelectClaim(selectedClaimValue);
    }

    private void CreateClaimsContext(Expression<Func<INorrorelFilter>>? dynamicClaimsFilter, Expression<Func<INorrorelSequencer>>? dynamicClaimsSequencer)
    {
        var claimsContext = new NorrorelGridContext<ClaimValue>();
        claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Claim.Code);
        claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Claim.DescriptionText);
        claimsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Claim.ExtendedDescriptionText).WithIsVisible(false);
        claimsContext.AddFieldLabel(BestmixToken.Field_CalculatedStatus, x => x.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue);
        // Every selection change in the grid goes through SelectClaim, which keeps the composition
        // rows in step with the chosen claim.
        claimsContext.SelectedItemChanged = SelectClaim;
        claimsContext.SelectedItems.Clear();
        if (_selectedItem != null)
        {
            claimsContext.SelectedItems.Add(_selectedItem);
            claimsContext.SelectedItem = _selectedItem;
        }

        claimsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ClaimControlConsolidatedComposition_ClaimsView_ClaimsGrid);
        // The lambda reads the Entity property each time it is evaluated, so it picks up a recipe
        // passed to UpdateEntity.
        claimsContext.DynamicItems = () => Entity.ClaimValues;
        claimsContext.DynamicFixedFilter = dynamicClaimsFilter;
        claimsContext.DynamicSequencer = dynamicClaimsSequencer;
        
        ClaimsContext = claimsContext;
    }

    #region Methods

    private Task SelectClaim(ClaimValue? selectedClaim)
    {
        if (selectedClaim != null)
        {
            _selectedItem = selectedClaim;

            // The join takes a single part, so the result is the translated status or an empty
            // string when the status is blank. A claim shown as "Vegan" with status "Met" gives
            // the header "Vegan (Met)", and with a blank status "Vegan ()".
            var statusText = string.Join(" - ", new[] { selectedClaim.DisplayCalculatedStatus.TranslateToken.TokenTranslatedValue }.Where(part => !string.IsNullOrWhiteSpace(part)));
            ConsolidatedCompositionHeader = NorrorelTranslateToken.FromText(selectedClaim.Claim.DisplayValue + " (" + statusText + ")");

            // Claim control values
            if (_claimControlValues != null)
            {
                // Flattens every claim control value into its claims that match the selected
                // claim, keyed by the owning ingredient id. For example, ingredients 5 and 8 that
                // both hold the selected claim give two entries. Each ingredient id may appear
                // only once, because ToDictionary throws on a duplicate key.
                var claimValues = _claimControlValues
                    .SelectMany(x => x.Claims.Where(y => y.ClaimId == selectedClaim.ClaimId), (recipeClaimControlConsClaimValue, recipeClaimControlClaimValue) => new { recipeClaimControlConsClaimValue, recipeClaimControlClaimValue })
                    .ToDictionary(x => x.recipeClaimControlConsClaimValue.IngredientId, x => x.recipeClaimControlClaimValue);

                // Rows are updated in place. A row with no entry is set to null, which clears any
                // value left over from the previously selected claim.
                foreach (var consolidatedCompositionRow in ConsolidatedCompositionContext.DynamicItems.Compile()())
                {
                    // Material is an ingredient or recipe
                    if (claimValues.TryGetValue(consolidatedCompositionRow.MaterialId, out ClaimControlClaimValue ? claimControlClaimValue))
                    {
                        consolidatedCompositionRow.ClaimControlClaimValue = claimControlClaimValue;
                    }
                    // Material is a product; no ingredients and no claims
                    else
                    {
                        consolidatedCompositionRow.ClaimControlClaimValue = null;
                    }
                }
            }

            // Refreshes the grid even when no claim control values were supplied, so the header
            // and the rows are redrawn together.
            ConsolidatedCompositionContext.RefreshData();
        }

        // The work is synchronous; the Task return type matches the signature expected by
        // SelectedItemChanged and by ReloadData's await.
        return Task.CompletedTask;
    }

    private void CreateConsolidatedCompositionContext(Expression<Func<IEnumerable<ConsolidatedCompositionRow>>>? dynamicRows, Expression<Func<INorrorelFilter>>? dynamicFilter)
    {
        var consolidatedCompositionContext = new NorrorelGridContext<ConsolidatedCompositionRow>();
        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        consolidatedCompositionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);

        var formulaUnitSystem = new WorkingDataSet(ClientContext).UnitSystem;
        // Falls back to an empty parameter when there is no unit system or composition unit, so
        // the weight column header is still built.
        var compositionUnitTranslateToken = formulaUnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        consolidatedCompositionContext.AddFieldNumeric(BestmixToken.Field_IngoingWeight_Unit.WithParams(compositionUnitTranslateToken), x => x.VisualAmountAbsolute, false, _compositionDecimals);
        // With the OnBatchWeight display override the amount column gets the batch label;
        // otherwise it gets the percentage label. Both read the same VisualAmountPercentage value.
        var onBatchWeight = ((Formula)Entity).CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
        consolidatedCompositionContext.AddFieldNumeric(onBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals);
        // The status column reads the ClaimControlClaimValue that SelectClaim assigned, so it
        // reflects the claim that is currently selected.
        if (_applicationSettings.UseStatuses)
            consolidatedCompositionContext.AddFieldLabel(BestmixToken.Field_Status, x => x.ClaimControlClaimValue.Status);

        // Absolute and percentage compositions store their grid layouts under separate keys,
        // because their columns mean different things.
        var consolidatedCompositionUserSettingKey = ((Formula)Entity).HasAbsoluteComposition ? UserSettingKey.Formula_ClaimControlConsolidatedComposition_ClaimsView_AbsoluteCompositionGrid : UserSettingKey.Formula_ClaimControlConsolidatedComposition_ClaimsView_PercentageCompositionGrid;
        consolidatedCompositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(consolidatedCompositionUserSettingKey);
        consolidatedCompositionContext.DynamicItems = dynamicRows;
        consolidatedCompositionContext.DynamicFixedFilter = dynamicFilter;
        
        ConsolidatedCompositionContext = consolidatedCompositionContext;
    }

    #endregion
}
