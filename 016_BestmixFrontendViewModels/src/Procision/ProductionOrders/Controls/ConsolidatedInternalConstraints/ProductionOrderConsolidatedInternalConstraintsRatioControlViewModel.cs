/*
 * Defines the ratio tab of the consolidated internal constraints as a read-only grid. Its first
 * columns describe each material, and one extra column is added per order constraint of type
 * Ratio. Rows come from the base class and are refilled through the controller's
 * RepopulateRatioRows, while the grid reads them through a delegate.
 */
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedInternalConstraints;

public sealed class ProductionOrderConsolidatedInternalConstraintsRatioControlViewModel(
    ProductionOrderConsolidatedInternalConstraintsController constraintsController, ICanSyncCompositionState canSyncCompositionState,
    NorrorelUserSettingKey gridSettingKey
    ) : ProductionOrderConsolidatedInternalConstraintsTabViewModelBase(constraintsController, canSyncCompositionState, gridSettingKey)
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsRatio;

    protected override INorrorelGridContext BuildGridContext()
    {
        var gridContext = new NorrorelGridContext<InternalMaterialConstraintRow> { ShowAutoFilterRow = false };

        gridContext.AddFieldImageLabel(
            headerToken: NorrorelTranslateToken.Field_Code,
            fieldBindingPath: x => x.Code,
            imageBindingPath: x => x.Image
        );

        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_Description, fieldBindingPath: x => x.Description);

        gridContext.AddFieldLabel(headerToken: NorrorelTranslateToken.Field_ExtendedDescription, fieldBindingPath: x => x.ExtendedDescription)
                   .WithIsVisible(false);
        
        gridContext.AddFieldLabel(headerToken: BestmixToken.Field_Customer, fieldBindingPath: x => x.CustomerDescription);
        
        gridContext.AddFieldNumeric(
            headerToken: BestmixToken.Field_AllocatedQuantity, fieldBindingPath: x => x.AllocatedQuantity,
            isEditable: false,
            numberOfDecimals: ConstraintsController.CompositionDecimals
        );

        gridContext.AddFieldNumeric(
            headerToken: BestmixToken.Field_Percentage, fieldBindingPath: x => x.VisualAmountPercentage,
            isEditable: false,
            numberOfDecimals: ConstraintsController.CompositionDecimals
        );
        
        // Runs before the constraint columns are added, so only the six descriptive columns above
        // are marked fixed; the Ratio columns are not.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);
        
        // Running header number: the first Ratio constraint gets Field_Ratio with 1, the second
        // with 2, following the order of the constraint collection.
        var aux = 1;

        // Null when the order has no constraint collection; IsNullOrEmpty then skips the loop and
        // the grid keeps only the descriptive columns.
        var ratioConstraints = ConstraintsController.Entity.ProductionOrderInternalMaterialConstraints?.Where(constraint => constraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.Ratio);

        if (!ratioConstraints.IsNullOrEmpty())
        {
            foreach (var constraint in ratioConstraints)
            {
                SetInternalConstraintColumn(
                    headerToken: BestmixToken.Field_Ratio.WithParams(aux++),
                    gridContext,
                    constraint
                );
            }
        }

        // A delegate instead of a snapshot, so the grid reads whatever Rows holds after each later
        // repopulation.
        gridContext.DynamicItems = () => Rows;
        gridContext.CustomSortHandler = new Common.GridSortHandlers.BestmixFixedItemsSortHandler();

        gridContext.EnableCustomRowColoring = true;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridSettingKey);
        
        gridContext.ShowFooter = false;

        return gridContext;
    }

    /// <summary>
    /// Routes the base class's refresh to the ratio shared function; the rows it fills must match
    /// the Ratio columns built above.
    /// </summary>
    protected override Task RepopulateRows(InternalMaterialConstraintRowCollection rows) => ConstraintsController.RepopulateRatioRows(rows);
}
