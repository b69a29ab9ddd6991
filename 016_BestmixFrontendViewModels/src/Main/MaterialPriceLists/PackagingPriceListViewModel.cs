/*
 * Packaging-material tab of a material price list, defining its own user settings and a prices
 * grid over MaterialPriceValueDto rows. OnInitialized stores the materials grid settings before
 * base initialization runs. OnAfterEntityOpen creates the filter control before base processing.
 * The grid shows material code, descriptions, folder, optional status and unit, plus an editable
 * Price column whose single-cell edits and column-wide replacements go to the base price-setting
 * methods. Items and fixed filter are lambdas, so each grid evaluation reads the current
 * PriceValues and MaterialPricesFilter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

[UseViewFromAttribute(typeof(PriceListViewModel<>))]
public class PackagingPriceListViewModel : PriceListViewModel<ListPackagingMaterial>
{
    public PackagingPriceListViewModel(MaterialPriceListEditViewModel parentViewModel) : base(parentViewModel)
    {
    }
    
    public override async Task OnInitialized()
    {
        // Assigned before the base call so the setting is already present when base initialization
        // runs.
        MaterialsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_PackagingMaterialGrid);
        await base.OnInitialized();
    }

    protected override async Task OnAfterEntityOpen()
    {
        await CreateFilterControl();
        await base.OnAfterEntityOpen();
    }
    
    protected override NorrorelGridContext<MaterialPriceValueDto> CreateMaterialPricesGridContext()
    {
        var gridContext = new NorrorelGridContext<MaterialPriceValueDto>();

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, p => p.MaterialCode);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, p => p.MaterialDescription);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, p => p.MaterialExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, p => p.MaterialFolder);

        // The status column exists only when statuses are enabled, and even then starts hidden.
        if (ApplicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, p => p.MaterialStatus).WithIsVisible(false);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Unit, p => p.Unit);

        // Price is the only editable column; its decimal places come from _priceValuesDecimals,
        // and cell edits and column replacements both pass false to their handlers.
        gridContext.AddFieldNumeric(BestmixToken.Field_Price, p => p.Price, 
                isEditable: true, 
                numberOfDecimals: _priceValuesDecimals,
                onGridCellUserEdited: x =>
                {
                    return SetMaterialPriceValue(x, false);
                })
            .OnColumnReplaceValues = items => ReplaceMaterialPriceValues(items, false);
        
        // A lambda rather than a list, so replaced PriceValues collections are picked up without
        // rebuilding the context.
        gridContext.DynamicItems = () => PriceValues;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_PackagingMaterialPricesGrid);
        gridContext.ShowAutoFilterRow = true;

        gridContext.DynamicFixedFilter = () => MaterialPricesFilter;
        gridContext.HideEntitiesBlockedBySecurity = true;

        // Which empty state the grid shows is decided by DetermineCurrentEmptyStateCallback.
        gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
        
        return gridContext;
    }

    protected override void ApplyMaterialPricesWorkingDataSetFilter()
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        var filter = new NorrorelFilter<MaterialPriceValueDto>();

        MaterialPricesWorkingDataSetFilter = filter;
    }
}
