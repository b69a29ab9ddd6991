/*
 * Shows a production order's ratio-type external material constraints in a grid. Min, Max, Lower
 * limit and Upper limit are editable when the inherited CanEditConstraints allows it. Allocated
 * quantity, constraint type and amount on type are display-only. Every numeric column shows the
 * controller's CompositionDecimals places. RepopulateRows has the controller run the ratio shared
 * function, clear the shared Rows collection and refill it. The grid reads Rows through a lambda,
 * and this class adds no edit handler, so edited values stay on the grid rows.
 */
using System;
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

public sealed class ProductionOrderConsolidatedExternalConstraintsRatioControlViewModel : ProductionOrderConsolidatedExternalConstraintsTabViewModelBase
{
    /// <summary>
    /// This is the caption token for the ratio tab.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsRatio;
    
    public ProductionOrderConsolidatedExternalConstraintsRatioControlViewModel(int mainProductionOrderId, ProductionOrderConsolidatedExternalConstraintsController constraintsController, ICanSyncCompositionState canSyncCompositionState, NorrorelUserSettingKey gridSettingKey) : base(mainProductionOrderId, constraintsController, canSyncCompositionState, gridSettingKey)
    {
    }

    protected override INorrorelGridContext BuildGridContext()
    {
        var context = new NorrorelGridContext<ExternalMaterialConstraint> { ShowAutoFilterRow = false };
        // The same five field expressions are passed to every WithDecorator call below, including
        // the amount-on-type column.
        var maxWidthFieldNames = new Expression<Func<ExternalMaterialConstraint, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualAmountOnType
        };
        
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ExternalConstraint.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ExternalConstraint.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExternalConstraint.ExtendedDescriptionText)
            .WithIsVisible(false);
        
        // Unlike the combination tab, these columns are decimal rather than int, and they are
        // rounded to the controller's composition decimals, for example 2 places when
        // CompositionDecimals is 2.
        context.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, CanEditConstraints, numberOfDecimals: ConstraintsController.CompositionDecimals)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), maxWidthFieldNames);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, CanEditConstraints, numberOfDecimals: ConstraintsController.CompositionDecimals)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), maxWidthFieldNames);
        // The lower and upper limits are editable in the same way as Min and Max and use the same
        // decorator with their own field name.
        context.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, CanEditConstraints, numberOfDecimals: ConstraintsController.CompositionDecimals)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualLowerLimit)), maxWidthFieldNames);
        context.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, CanEditConstraints, numberOfDecimals: ConstraintsController.CompositionDecimals)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualUpperLimit)), maxWidthFieldNames);
        // Allocated quantity has no editable flag and no decorator, so it is shown plain.
        context.AddFieldNumeric(BestmixToken.Field_AllocatedQuantity, x => x.VisualAllocatedQuantity, numberOfDecimals: ConstraintsController.CompositionDecimals);
        // The constraint type is shown as the translated text of its token. It is a plain text
        // column with no decorator.
        context.AddFieldText(BestmixToken.Field_ConstraintType, x => x.ConstraintType.TranslateToken.TokenTranslatedValue);
        // Amount on type is display-only but still decorated, so it is styled from the row's
        // values like the editable bounds.
        context.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, numberOfDecimals: ConstraintsController.CompositionDecimals)
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualAmountOnType)), maxWidthFieldNames);
        
        // The lambda returns Rows on each call, so the grid sees the rows from the last refill.
        context.DynamicItems = () => Rows;
        context.EnableCustomRowColoring = true;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GridSettingKey);
        // Only constraints whose DomainSubTypeName equals the Ratio type name pass this filter.
        context.FixedFilter = new NorrorelFilter<ExternalMaterialConstraint>(x => x.ExternalConstraint.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixExternalMaterialConstraintType.Ratio.Name);
        context.ShowFooter = false;
        // The combination grid leaves this flag unset, while this grid sets it to false
        // explicitly.
        context.HideEntitiesBlockedBySecurity = false;
        
        return context;
    }
    
    /// <summary>
    /// The controller clears the collection before its success check, so a failed call leaves the
    /// ratio tab empty.
    /// </summary>
    protected override async Task RepopulateRows(ExternalMaterialConstraintCollection rows)
    {
        await ConstraintsController.RepopulateRatioRows(rows);
    }
}
