/*
 * Shows a production order's combination-type external material constraints in a grid, with
 * whole-number Min and Max cells that can be edited only when the order does not allow multilevel.
 * RepopulateRows has the controller clear and refill the shared Rows collection, and the grid
 * reads Rows through a lambda. Each Min or Max edit is written onto the matching constraint
 * object, and that object is then removed from or added to the order's constraint list depending
 * on whether any bound is left. Every numeric cell is styled by the shared restrictions decorator
 * from the row's minimum, maximum and ingredients used.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints;

public sealed class ProductionOrderConsolidatedExternalConstraintsCombControlViewModel : ProductionOrderConsolidatedExternalConstraintsTabViewModelBase
{
    /// <summary>
    /// The value is read each time BuildGridContext runs and is passed into the Min and Max columns
    /// as a plain bool, so a later change to AllowMultilevel changes editability only after the
    /// grid context is built again.
    /// </summary>
    protected override bool CanEditConstraints => !ConstraintsController.Entity.AllowMultilevel;
    
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsCombination;
    
    public ProductionOrderConsolidatedExternalConstraintsCombControlViewModel(int mainProductionOrderId, ProductionOrderConsolidatedExternalConstraintsController constraintsController, ICanSyncCompositionState canSyncCompositionState, NorrorelUserSettingKey gridSettingKey) : base(mainProductionOrderId, constraintsController, canSyncCompositionState, gridSettingKey)
    {
    }

    protected override INorrorelGridContext BuildGridContext()
    {
        var context = new NorrorelGridContext<ExternalMaterialConstraint> { ShowAutoFilterRow = false };
        // The same three field expressions are passed to every WithDecorator call below.
        var maxWidthFieldNames = new Expression<Func<ExternalMaterialConstraint, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.IngredientsUsed
        };
        
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ExternalConstraint.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ExternalConstraint.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExternalConstraint.ExtendedDescriptionText)
            .WithIsVisible(false);
        
        // The field name passed to the handler tells it which bound to overwrite, because both
        // columns share OnCombinationMinMaxEdited.
        context.AddFieldNumericInt(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, CanEditConstraints, onGridCellUserEdited: (arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMinimum))))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), maxWidthFieldNames);
        context.AddFieldNumericInt(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, CanEditConstraints, onGridCellUserEdited: (arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMaximum))))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), maxWidthFieldNames);
        // Ingredients used has no editable flag and no edit handler, so it is display-only and is
        // styled only by the decorator.
        context.AddFieldNumericInt(BestmixToken.Field_IngredientsUsed, x => x.IngredientsUsed)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.IngredientsUsed)), maxWidthFieldNames);
        
        // The lambda returns Rows on each call, so the grid sees the collection as RepopulateRows
        // last refilled it.
        context.DynamicItems = () => Rows;
        context.EnableCustomRowColoring = true;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridSettingKey);
        // Only constraints whose DomainSubTypeName equals the Comb type name pass this filter.
        context.FixedFilter = new NorrorelFilter<ExternalMaterialConstraint>(x => x.ExternalConstraint.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixExternalMaterialConstraintType.Comb.Name);
        context.ShowFooter = false;
        
        return context;
    }

    /// <summary>
    /// All three decorated columns use the same row values, so a cell's styling depends on the
    /// whole row; fieldName tells the shared decorator which cell it is styling.
    /// </summary>
    protected override NorrorelGridCellDecoration ExternalMaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var currentRow = (ExternalMaterialConstraint)x.CurrentRow;
        var minValue = currentRow.VisualMinimum;
        var maxValue = currentRow.VisualMaximum;
        var used = currentRow.IngredientsUsed;

        return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.RestrictionsDecorator(new Bestmix.Frontend.ViewModels.Builders.RestrictionsDecoratorArg(fieldName, minValue, maxValue, null, null, used, currentRow, minimumFromEquation: true));
    }
    
    /// <summary>
    /// The controller clears the collection before it checks whether the call succeeded, so a
    /// failed call leaves this tab with no rows.
    /// </summary>
    protected override async Task RepopulateRows(ExternalMaterialConstraintCollection rows)
    {
        await ConstraintsController.RepopulateCombRows(rows);
    }

    /// <summary>
    /// Handles a user edit of Min or Max. Any other field name matches neither switch case, so no
    /// bound is written, but the add/remove check below still runs.
    /// </summary>
    private Task OnCombinationMinMaxEdited(RowCellValue arg, string fieldName)
    {
        var row = (ExternalMaterialConstraint)arg.CurrentRow;
        // An emptied cell gives null here, which clears the bound rather than setting it to zero.
        var editedValue = (int?)arg.CellValue;
        // True when the order already holds a constraint with this row's Id, despite what the name
        // suggests.
        var addToCompositionIfNotExists = ConstraintsController.Entity.ProductionOrderExternalMaterialConstraints.Any(x => x.Id == row.Id);
        // When the order already holds the constraint, the edit goes onto the order's own instance
        // so the order sees the change. Otherwise it goes onto the grid row, which may be added to
        // the order below.
        var targetRowInUiCollection = addToCompositionIfNotExists 
            ? ConstraintsController.Entity.ProductionOrderExternalMaterialConstraints.First(x => x.Id == row.Id) 
            : Rows.First(x => x.Id == row.Id);
        
        switch (fieldName)
        {
            case nameof(ExternalMaterialConstraint.VisualMinimum):
                // The grid's int is widened to double, so 5 becomes 5.0 and null stays null.
                targetRowInUiCollection.Minimum = editedValue == null ? null : (double)editedValue;
                break;
            case nameof(ExternalMaterialConstraint.VisualMaximum):
                targetRowInUiCollection.Maximum = editedValue == null ? null : (double)editedValue;
                break;
        }

        //If values are empty and originalConstraint is not null, delete origin constraint from the composition.
        //Else if values are not both null and the consolidateConstraint does not exist in the composition, add it.
        //The same constraint cannot have values both null and not null. The user has to apply the changes first.
        if (targetRowInUiCollection.Minimum == null && targetRowInUiCollection.Maximum == null && addToCompositionIfNotExists)
        {
            // Example: the constraint is in the order with Minimum null, and the user clears Max,
            // so both bounds are null and the constraint is removed from the order.
            ConstraintsController.Entity.ProductionOrderExternalMaterialConstraints.Remove(targetRowInUiCollection);
        }
        else if ((targetRowInUiCollection.Minimum != null || targetRowInUiCollection.Maximum != null) && !addToCompositionIfNotExists)
        {
            // Example: the constraint is not in the order and the user enters Min 2, so this grid
            // row object itself is added to the order's list. A later edit then finds it there by
            // Id.
            ConstraintsController.Entity.ProductionOrderExternalMaterialConstraints.Add(targetRowInUiCollection);
        }
        
        // All of the handler's work is synchronous, so it returns a finished task.
        return Task.CompletedTask;
    }
}
