/*
 * Defines the sum tab of the consolidated internal constraints, built the same way as the ratio
 * tab but filtered on Sum constraints. Six descriptive, non-editable columns come first, then one
 * column per Sum constraint of the order. Its rows are refilled through the controller's
 * RepopulateSumRows and handed to the grid lazily.
 */
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedInternalConstraints;

public sealed class ProductionOrderConsolidatedInternalConstraintsSumControlViewModel(
    ProductionOrderConsolidatedInternalConstraintsController constraintsController, ICanSyncCompositionState canSyncCompositionState,
    NorrorelUserSettingKey gridSettingKey
    ) : ProductionOrderConsolidatedInternalConstraintsTabViewModelBase(constraintsController, canSyncCompositionState, gridSettingKey)
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsSum;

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

        // Applied while only the six descriptive columns exist, so the Sum constraint columns
        // added afterwards are not marked fixed.
        gridContext.GridFields.ForEach(x => x.IsFixed = true);

        // Header counter starting at 1: with three Sum constraints the headers become Field_Sum
        // with 1, 2 and 3 in collection order.
        var aux = 1;

        // Null-conditional, so an order without a constraint collection gives null; the
        // IsNullOrEmpty check below covers that as well as no Sum constraints.
        var sumConstraints = ConstraintsController.Entity.ProductionOrderInternalMaterialConstraints?.Where(constraint => constraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.Sum);

        if (!sumConstraints.IsNullOrEmpty())
        {
            foreach (var constraint in sumConstraints)
            {
                SetInternalConstraintColumn(
                    headerToken: BestmixToken.Field_Sum.WithParams(aux++),
                    gridContext,
                    constraint
                );
            }
        }

        // Evaluated by the grid on demand, so rows refilled after this context is built still
        // appear.
        gridContext.DynamicItems = () => Rows;
        gridContext.CustomSortHandler = new Common.GridSortHandlers.BestmixFixedItemsSortHandler();

        gridContext.EnableCustomRowColoring = true;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridSettingKey);

        gridContext.ShowFooter = false;

        return gridContext;
    }

    /// <summary>
    /// Sends the base class's refresh to the sum shared function, whose rows match the Sum columns
    /// created above.
    /// </summary>
    protected override Task RepopulateRows(InternalMaterialConstraintRowCollection rows) => ConstraintsController.RepopulateSumRows(rows);
}
