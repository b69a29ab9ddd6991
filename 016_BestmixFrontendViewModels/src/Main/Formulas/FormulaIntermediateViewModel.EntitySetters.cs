/*
 * Setters that a formula screen binds to its editors, each pushing one edited value into the
 * current Entity. Most hand the value to ExecuteSharedFunction with a SharedFunction key and an
 * argument built by chaining FunctionArgument calls, so the domain logic applies the change. A few
 * write the Entity directly instead. Several then raise property-change notifications or set
 * PriceListChanged so that dependent parts of the view refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Startup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using DevExpress.Xpf.Docking;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaIntermediateViewModel<TFormula> : ViewModelBase, IHasEntity<TFormula>, IHasEntityWithPermissionVersion where TFormula : Formula
{

    public async Task SetIsAutocorrectHighestAmount(bool x)
    {
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetAutocorrectHighestAmount, Entity, new FunctionArgument().WithBool(x));
    }

    public async Task SetSiteId(ListSite x)
    {
        // A cleared selection stores 0 as the site id. The id is assigned before the default batch
        // weight is recalculated, so that calculation sees the new site.
        Entity.SiteId = x == null ? 0 : x.Id;
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetDefaultBatchWeight, Entity);
    }

    public async Task SetFolderId(ListCustomer folder)
    {
        // The foreign key is named by the string "ReportCustomerId"; a null folder passes a null
        // id.
        await ExecuteSharedFunction<TFormula>(SharedFunction.SetForeignKey,
            Entity, new FunctionArgument().WithString("ReportCustomerId").WithInt(folder?.Id));
    }

    public Task NotifyChangedSwingPeriod(bool x)
    {
        // The flag is written directly rather than through a shared function, so ShowSwingPeriod
        // must be notified by hand for the view to refresh.
        Entity.SwingUseConstraints = x;
        this.NotifyOfPropertyChange(nameof(ShowSwingPeriod));

        return Task.CompletedTask;
    }

    public Task SetSwingPeriod(double? x)
    {
        // The cast truncates toward zero, so 3.7 becomes 3; null stays null.
        this.SetSwingPeriod(x.HasValue ? (int)x.GetValueOrDefault() : (int?)null, Entity as RecipeBase);
        return Task.CompletedTask;
    }

    public async Task SetState(BestmixFormulaCompositionState key)
    {
        await this.ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetCompositionState, this.Entity, new FunctionArgument().WithEnum(key));
    }
    
    public Task SetVisualFeedingRateWeight(double? x)
    {
        return SetVisualFeedingRate(BestmixFormulaFeedingRateType.Weight, x);
    }
    
    public Task SetVisualFeedingRateDm(double? x)
    {
        return SetVisualFeedingRate(BestmixFormulaFeedingRateType.DM, x);
    }
    
    public async Task SetTotalWeight(double? arg)
    {
        // The current RecalculateTotalTo100Percent setting is forwarded with standard
        // optimization.
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetTotalWeight, Entity, new FormulaSetTotalWeightArg(arg, false, false, ((Formula)Entity).RecalculateTotalTo100Percent, Domain.Enums.OptimizationType.Standard));
    }
    
    public async Task SetBatchWeight(double? arg)
    {
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetBatchWeight, Entity, new FunctionArgument().WithDouble(arg).WithBool(false));
    }
	
    public async Task SetReferenceNutrientId(ListNutrient arg)
    {
        await SetReferenceNutrientAndApplyFormatting(arg?.Id, FormContext);
    }
    
    public async Task SetReferenceNutrientValue(double? arg)
    {
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetReferenceNutrientValue,
            Entity, new FunctionArgument().WithDouble(arg));
        // This check runs after the shared function, so it sees the updated reference nutrient and
        // value. An invalid pair switches off optimizing for the minimum price per reference
        // nutrient.
        if (this.Entity.HasInvalidReferenceNutrientAndValue)
        {
            this.Entity.OptimizeMinPricePerRefNutr = false;
        }
    }
    
    // Formulaprijslijst
    public async Task SetPriceListSource(BestmixPricelistSource x)
    {
        // AutomaticRunFinancialEquation is passed along with the new source. IsPriceReadOnly is
        // notified afterwards because it may depend on the source.
        await ExecuteSharedFunction<TFormula>(SharedFunction.RecipeSetPricelistSource, Entity,
            new FunctionArgument().WithEnum(x).WithBool(AutomaticRunFinancialEquation));
        NotifyOfPropertyChange(nameof(IsPriceReadOnly));
        PriceListChanged = true;
    }
    
    // Ingrediëntprijslijst
    public async Task SetIngredientPricelist(ListIngredientPricelist p)
    {
        // An unchanged id makes no call and leaves PriceListChanged untouched; for example, null
        // and an empty selection compare equal.
        if (this.Entity.IngredientPricelistId != p?.Id)
        {
            await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetIngredientPricelist, Entity,
                new FunctionArgument().WithInt(p?.Id));
            PriceListChanged = true;
        }        
    }
    
    public async Task SetConcentrateIngredientPricelist(ListIngredientPricelist key)
    {
        // Unlike the other price list setters, this one does not set PriceListChanged.
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.RationSetConcentrateIngredientPricelist,
            Entity, new FunctionArgument().WithInt(key?.Id));
    }
    
    /// <summary>
    /// Stores the chosen ingredient id, or null when the selection is cleared; the awaited
    /// Task.FromResult completes at once.
    /// </summary>
    public async Task OnSelectionChangedRationIngredientPriceList(ListIngredient key)
    {
        ((Formula)Entity).SaveAsIngredientId = key?.Id;
        this.NotifyOfPropertyChange(nameof(ShowApplyIngredientPriceWhenIncluded));

        await Task.FromResult(true);
    }

    /// <summary>
    /// Identical to the ration handler above.
    /// </summary>
    public async Task OnSelectionChangedRecipeIngredientPriceList(ListIngredient key)
    {
        ((Formula)Entity).SaveAsIngredientId = key?.Id;
        this.NotifyOfPropertyChange(nameof(ShowApplyIngredientPriceWhenIncluded));

        await Task.FromResult(true);
    }
}
