/*
 * Builds the grid for the sum-type external material constraint tab of a production order, reading
 * the inherited Rows collection. Four limit columns are editable only when the inherited
 * CanEditConstraints is true, and the other columns are read-only. Numeric precision comes from
 * the shared controller. A fixed filter keeps only sum constraints, and row reloads go to the
 * controller's sum-specific routine.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.DynamicQueries;
    using Norrorel.Framework.Frontend.Classes.Grid;
    using Norrorel.Framework.UserSettings.Controls;

    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.TranslateTokens;

    public sealed class ProductionOrderConsolidatedExternalConstraintsSumControlViewModel : ProductionOrderConsolidatedExternalConstraintsTabViewModelBase
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ExtraConstraintsSum;

        public ProductionOrderConsolidatedExternalConstraintsSumControlViewModel(
            int mainProductionOrderId,
            ProductionOrderConsolidatedExternalConstraintsController constraintsController,
            ICanSyncCompositionState canSyncCompositionState,
            NorrorelUserSettingKey gridSettingKey) : base(mainProductionOrderId, constraintsController, canSyncCompositionState, gridSettingKey) { }

        /// <summary>
        /// Configures columns, data source, user settings and filtering, then returns the context.
        /// </summary>
        protected override INorrorelGridContext BuildGridContext()
        {
            NorrorelGridContext<ExternalMaterialConstraint> norrorelGridContext = new()
            {
                ShowAutoFilterRow = false
            };

            // Shared field list passed to every WithDecorator call below; the allocated quantity
            // and percentage columns are not in it and get no decorator.
            Expression<Func<ExternalMaterialConstraint, object>>[] readOnlyFieldsToBind =
            [
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualAmountOnType,
            ];

            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code,
                x => x.ExternalConstraint.Code);

            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description,
                x => x.ExternalConstraint.DescriptionText);

            norrorelGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription,
                x => x.ExternalConstraint.ExtendedDescriptionText)
                    .WithIsVisible(false);

            // Each limit column rounds to CompositionDecimals and passes its own property name, so
            // one decorator method serves all four.
            norrorelGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min,
                    x => x.VisualMinimum, CanEditConstraints, ConstraintsController.CompositionDecimals)
                    .WithDecorator<ExternalMaterialConstraint>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), readOnlyFieldsToBind);

            norrorelGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max,
                    x => x.VisualMaximum, CanEditConstraints, ConstraintsController.CompositionDecimals)
                    .WithDecorator<ExternalMaterialConstraint>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), readOnlyFieldsToBind);

            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_LowerLimit,
                    x => x.VisualLowerLimit, CanEditConstraints, ConstraintsController.CompositionDecimals)
                    .WithDecorator<ExternalMaterialConstraint>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualLowerLimit)), readOnlyFieldsToBind);

            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_UpperLimit,
                    x => x.VisualUpperLimit, CanEditConstraints, ConstraintsController.CompositionDecimals)
                    .WithDecorator<ExternalMaterialConstraint>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualUpperLimit)), readOnlyFieldsToBind);

            // Allocated quantity and percentage are always read-only and undecorated.
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_AllocatedQuantity,
                x => x.VisualAllocatedQuantity, false, ConstraintsController.CompositionDecimals);

            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_Percentage,
                x => x.VisualAmountPercentage, false, ConstraintsController.CompositionDecimals);

            norrorelGridContext.AddFieldText(BestmixToken.Field_ConstraintType,
                x => x.ConstraintType.TranslateToken.TokenTranslatedValue, false);

            // Amount on type is read-only but still decorated, unlike the columns above.
            norrorelGridContext.AddFieldNumeric(BestmixToken.Field_AmountType,
                    x => x.VisualAmountOnType, false, ConstraintsController.CompositionDecimals)
                    .WithDecorator<ExternalMaterialConstraint>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualAmountOnType)), readOnlyFieldsToBind);

            // A delegate rather than a snapshot, so Rows is read each time the grid invokes it.
            norrorelGridContext.DynamicItems = (() => Rows);

            norrorelGridContext.EnableCustomRowColoring = true;

            // Layout settings are fetched or created under the GridSettingKey given to the
            // constructor.
            norrorelGridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(GridSettingKey);

            // Contains is a substring match, so any subtype name that includes the Sum type name
            // passes the filter.
            norrorelGridContext.FixedFilter = new NorrorelFilter<ExternalMaterialConstraint>(x => x.ExternalConstraint.DomainSubTypeName, NorrorelFilterOperator.Contains, ((NorrorelEnum)BestmixExternalMaterialConstraintType.Sum).Name);

            norrorelGridContext.ShowFooter = false;

            // Setting this false means constraints blocked by security still appear.
            norrorelGridContext.HideEntitiesBlockedBySecurity = false;

            return norrorelGridContext;
        }

        /// <summary>
        /// Awaits the controller's sum-specific reload on the supplied collection, so its
        /// exceptions reach the caller.
        /// </summary>
        protected override async Task RepopulateRows(ExternalMaterialConstraintCollection rows) => await ConstraintsController.RepopulateSumRows(rows);
    }
}
