/*
 * Responds to the formula editor's entity being refreshed or the view being deactivated, to
 * pricelist changes, and to swing-constraint messages. Both refresh and deactivation close the
 * infeasible-constraints dialog before deferring to the base class. After a refresh, an open
 * result-parameters window gets newly built input data. Pricelist changes run a shared function on
 * the entity, but only when the chosen pricelist id differs from the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Main.Products;
using Bestmix.Frontend.ViewModels.Reporting;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Calnobex.Exess.Services;
using Bestmix.Domain.DomainObjects;




namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> :
    EditViewModelBase<TFormula>,
    IFormulaEditViewModel,
    ISharedFormula,
    IFormulaCompositionViewModelConductor<TFormula>,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Holds the composition grid field names for min, max, lower and upper limit and price, plus
    /// the analysis grid field names for min, max and the limits, so a field name can be checked
    /// for membership in constant time.
    /// </summary>
    private static readonly ISet<string> ParameterizableFields = new HashSet<string>
        { 
            GridFieldKeys.FormulaCompositionGridFieldKey.Min.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.Max.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit.Name,
            GridFieldKeys.FormulaCompositionGridFieldKey.Price.Name,

            GridFieldKeys.FormulaAnalysisGridFieldKey.Min.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.Max.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit.Name,
            GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit.Name,
        };

    public override async Task OnAfterEntityRefreshed()
    {
        await CloseFormulaInfeasibleConstraintsDialogViewModel();

        await base.OnAfterEntityRefreshed();
        // The input is rebuilt only when a result-parameters window is open, and only after the
        // base refresh, so the window receives the refreshed Entity.
        if (_resultParametersWindow != null)
        {
            var inputData = await CreateInputResultParametersForDialog();
            _resultParametersWindow.Refresh(Entity, inputData);
        }
    }

    public virtual void FormulaChanged()
    {
    }

    private async Task RefreshItemPriceAndDosage(object x)
    {
        var pricelist = x as IHasId;
        // Only a Ration already on this concentrate pricelist returns early; other formula types
        // always run the shared function. A null or non-IHasId argument gives a null id, which
        // matches a ration whose pricelist id is also null.
        if(Entity is Ration ration && ration.ConcentrateIngredientPricelistId == pricelist?.Id)
        {
            return;
        }

        var arguments = new FunctionArgument().WithInt(pricelist?.Id);
        await ExecuteSharedFunction(SharedFunction.RationSetConcentrateIngredientPricelist, Entity, arguments);
        // Runs after the shared function completes, so the comparison reflects the new concentrate
        // pricelist.
        RefreshPriceComparisonData();
    }

    private async Task RefreshFormulaPrice(object x)
    {
        var pricelist = x as IHasId;
        // Equal ids, including both null, skip the shared function and the follow-up handling in
        // OnAfterPricelistEdited.
        if (Entity.IngredientPricelistId == pricelist?.Id)
            return;

        // The AutomaticRunFinancialEquation flag is passed along with the pricelist id.
        var argument = new FunctionArgument().WithInt(pricelist?.Id).WithBool(AutomaticRunFinancialEquation);
        await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, Entity, argument);
        await OnAfterPricelistEdited();
    }

    public override async Task OnDeactivated(bool close)
    {
        await CloseFormulaInfeasibleConstraintsDialogViewModel();

        await base.OnDeactivated(close);
    }

    /// <summary>
    /// Only a Recipe entity whose Id matches message.RecipeId re-raises notifications for the three
    /// optimize bindings; all other messages are ignored. The handler finishes synchronously.
    /// </summary>
    public Task HandleAsync(RecipeSwingHelper.SwingUseConstraintsChanged message, CancellationToken cancellationToken)
    {
        if (Entity is Recipe entity && entity.Id == message.RecipeId)
        {
            NotifyOfPropertyChange(() => OptimizeImage);
            NotifyOfPropertyChange(() => OptimizeToken);
            NotifyOfPropertyChange(() => OptimizeWithCostConstraintsToken);
        }


        return Task.CompletedTask;
    }

    /// <summary>
    /// The default does nothing, so derived editors override this to supply an audit trail view.
    /// </summary>
    protected virtual Task ShowAuditTrail()
    { return Task.CompletedTask; }

    protected virtual Task ShowFormulaSelections()
    { return Task.CompletedTask; }
}
