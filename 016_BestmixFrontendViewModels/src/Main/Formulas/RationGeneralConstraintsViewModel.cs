/*
 * Shows a ration's general constraints in a grid with editable Min and Max cells, and keeps that
 * grid in step with the ration. On initialization each constraint row gets its unit, translation
 * key and decimals, then a new grid context is built and a fixed filter is applied to it.
 * Activating the tab, refreshing the entity while the tab is active, and finishing an optimization
 * while it is active all run the shared function that recalculates the constraint values. Edited
 * Min or Max values are not written to the row; they are sent through a shared function together
 * with the constraint type and column name.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public sealed class RationGeneralConstraintsViewModel : FormulaEditViewModelPartBase<Ration>
    {
        private readonly FormulaEditController _controller;
        /// <summary>
        /// Stays null until OnInitialized builds the first context, which is why Filter checks it
        /// before setting FixedFilter.
        /// </summary>
        private NorrorelGridContext<GeneralConstraint>? generalConstraintsContext;

        public RationGeneralConstraintsViewModel(FormulaEditController controller)
        {
            _controller = controller;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_GeneralConstraints;

        public override NorrorelImage Image => BestmixImage.GeneralConstraints;

        public NorrorelGridContext<GeneralConstraint> GeneralConstraintsContext
        {
            get => generalConstraintsContext;
            private set
            {
                // CreateGeneralConstraintsContext returns a new instance on every call, so this
                // check only skips the notification when the same instance is assigned again.
                if (Equals(generalConstraintsContext, value)) return;
                generalConstraintsContext = value;
                OnPropertyChanged(nameof(GeneralConstraintsContext));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Units and decimals are set before the context is built so the grid reads final
            // values, and Filter runs after the assignment so FixedFilter lands on the new context
            // rather than being skipped or set on the old one.
            SetGeneralConstraintViewProperties();
            GeneralConstraintsContext = CreateGeneralConstraintsContext();

            Filter();
        }

        public override async Task OnTabActivated()
        {
            await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
            // Filter runs after the recalculation so each row's HasAbsoluteComposition matches the
            // ration before the fixed filter is applied.
            Filter();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();

            // Before initialization there is no context to rebuild; OnInitialized does the first
            // setup itself.
            if (!IsInitialized) return;

            SetGeneralConstraintViewProperties();
            GeneralConstraintsContext = CreateGeneralConstraintsContext();
            Filter();

            // Recalculation is skipped for an inactive tab, because OnTabActivated runs it when
            // the tab is next shown.
            if (IsActive) await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
        }

        public override async Task OnAfterOptimize()
        {
            if (IsActive) await ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
        }

        public override Task OnAfterEntitySave()
        {
            SetGeneralConstraintViewProperties();
            return base.OnAfterEntitySave();
        }

        private void SetGeneralConstraintViewProperties()
        {
            // The working data set built from the client context supplies the composition unit
            // used below.
            var wds = new WorkingDataSet(ClientContext);

            var toBatchWeight = IsToBatchWeight();
            Entity.GeneralConstraints.ForEach(x =>
            {
                // && binds tighter than ||, so this reads IsAmountConstraint ||
                // (IsPercentOrBatchConstraint && toBatchWeight). For example, a percent-or-batch
                // constraint on a batch-weight ration gets the composition unit. The same
                // constraint on another ration falls through and gets the percentage label only if
                // IsPercentConstraint is true. A row that matches neither branch keeps its
                // existing Unit.
                if (x.IsAmountConstraint || x.IsPercentOrBatchConstraint && toBatchWeight)
                {
                    x.Unit = wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription;
                }
                else if (x.IsPercentConstraint)
                {
                    x.Unit = BestmixToken.Field_Percentage.TokenTranslatedValue;
                }

                x.TranslatedEnumKey = _controller.TranslatedEnumHelper.Token;
                x.NumberOfDecimals = _controller.CompositionDecimals;
            });
        }

        /// <summary>
        /// Compares by name; a null or different override yields false, which means percentage
        /// display.
        /// </summary>
        private bool IsToBatchWeight() => Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;

        private NorrorelGridContext<GeneralConstraint> CreateGeneralConstraintsContext()
        {
            var context = new NorrorelGridContext<GeneralConstraint>();
            context.AddFieldLabel(BestmixToken.Field_Constraint, x => x.TranslatedConstraintType.TranslateToken.TokenTranslatedValue);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);

            // The same three value paths are handed to each of the three decorators below, so
            // every column's decoration is tied to the row's Value, Min and Max.
            var rowValidationFieldNames = new Expression<Func<GeneralConstraint, object>>[]
            {
                x => x.VisualValue.VisualValue,
                x => x.VisualMinimum.VisualValue,
                x => x.VisualMaximum.VisualValue,
            };

            // The Value column has no edit callback, its read-only state follows each row's
            // IsReadOnly, and its decorator is keyed "VisualAmountOnType" rather than by the
            // column name.
            context.AddFieldVariableType("VisualValue", NorrorelTranslateToken.Field_Value,
                    x => x.VisualValue!.VisualValue,
                    x => x.VisualValue!.DataType,
                    x => x.VisualValue!.ListValues,
                    x => x.NumberOfDecimals)
                .WithDecorator(x => GeneralRestrictionsDecorator(x, "VisualAmountOnType"), rowValidationFieldNames)
                .WithIsSortable(false)
                .WithDynamicIsReadonly<GeneralConstraint>(x => x.IsReadOnly);

            // Min and Max pass their own column name to the edit handler, which forwards it so the
            // shared function knows which bound changed.
            context.AddFieldVariableType("VisualMinimum", NorrorelTranslateToken.Field_Min,
                    x => x.VisualMinimum!.VisualValue,
                    x => x.VisualMinimum!.DataType,
                    x => x.VisualMinimum!.ListValues,
                    x => x.NumberOfDecimals,
                    null,
                    true,
                    arg => OnGeneralConstraintValueEdited(arg, "VisualMinimum"))
                .WithDecorator(x => GeneralRestrictionsDecorator(x, "VisualMinimum"), rowValidationFieldNames)
                .WithIsSortable(false);

            context.AddFieldVariableType("VisualMaximum", NorrorelTranslateToken.Field_Max,
                    x => x.VisualMaximum!.VisualValue,
                    x => x.VisualMaximum!.DataType,
                    x => x.VisualMaximum!.ListValues,
                    x => x.NumberOfDecimals,
                    null,
                    true,
                    arg => OnGeneralConstraintValueEdited(arg, "VisualMaximum"))
                .WithDecorator(x => GeneralRestrictionsDecorator(x, "VisualMaximum"), rowValidationFieldNames)
                .WithIsSortable(false);

            // The price columns exist only with the ShowPrices permission. Cost per unit uses
            // price decimals, while From and Till use composition decimals.
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices))
            {
                context.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostUnit, false, _controller.PriceValuesDecimals);
                context.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualCostFrom, false, _controller.CompositionDecimals);
                context.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualCostTill, false, _controller.CompositionDecimals);
            }

            // The lambda reads Entity on each call, so the grid follows whatever constraint list
            // the current entity holds.
            context.DynamicItems = () => Entity.GeneralConstraints;
            context.EnableCustomRowColoring = true;

            NorrorelUserSettingKey generalConstraintsGridKey = UserSettingKey.Ration_GeneralConstraintsGrid;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_controller.GetOrCreateUserTemplateKey(generalConstraintsGridKey));

            return context;
        }

        private void Filter()
        {
            // The ration-level flag is copied onto every row because the filter below can only
            // test row properties.
            Entity.GeneralConstraints.ForEach(x =>
            {
                x.HasAbsoluteComposition = Entity.HasAbsoluteComposition;
            });

            // The fixed filter is (IsAbsoluteConstraint == false OR HasAbsoluteComposition ==
            // true), plus AND IsSiloConstraint == false when integer optimization is missing. For
            // example, an absolute constraint on a ration without absolute composition gives false
            // OR false and is hidden.
            var filter = new NorrorelFilter<GeneralConstraint>();
            filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsAbsoluteConstraint,
                NorrorelFilterOperator.Equal, false, NorrorelFilterFieldParenthesisMode.WrapWithBraceBefore);
            filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasAbsoluteComposition,
                NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.WrapWithBraceAfter);
            if (!Permissions.HasFeature(BestmixFeature.IntegerOptimization))
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsSiloConstraint,
                    NorrorelFilterOperator.Equal, false);
            }

            if (GeneralConstraintsContext != null)
            {
                GeneralConstraintsContext.FixedFilter = filter;
            }
        }

        private async Task OnGeneralConstraintValueEdited(RowCellValue arg, string fieldName)
        {
            // Rows that are not general constraints are ignored.
            if (arg.CurrentRow is not GeneralConstraint changed) return;

            // For silo constraints the boxed cell value is unboxed as int? and widened to double,
            // so it must hold an int or null. Other constraints unbox it as double?, and null
            // passes through as null.
            var cellValue = (double?)(changed.IsSiloConstraint ? (int?)arg.CellValue : (double?)arg.CellValue);

            await ExecuteSharedFunction(SharedFunction.RationSetGeneralConstraintValue, Entity,
                new FunctionArgument()
                    .WithEnum(changed.GeneralConstraintType)
                    .WithString(fieldName)
                    .WithDouble(cellValue)
            );
        }

        private NorrorelGridCellDecoration GeneralRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            // The hard cast requires every decorated row to be a GeneralConstraint.
            var changed = (GeneralConstraint)x.CurrentRow;

            // Unlike the edit handler, `as` yields null on a type mismatch instead of throwing.
            // For example, a silo VisualValue boxed as int 3 becomes 3.0, while a boxed double 3.0
            // on a silo row becomes null.
            var min = changed.IsSiloConstraint ? (double?)(changed?.VisualMinimum?.VisualValue as int?) : changed?.VisualMinimum?.VisualValue as double?;
            var max = changed.IsSiloConstraint ? (double?)(changed?.VisualMaximum?.VisualValue as int?) : changed?.VisualMaximum?.VisualValue as double?;
            var value = changed.IsSiloConstraint ? (double?)(changed?.VisualValue?.VisualValue as int?) : changed.VisualValue?.VisualValue as double?;

            // Minimum, maximum and current value go to the shared restrictions decorator; the two
            // null arguments are left unset.
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, min, max, null, null, value, changed));
        }
    }
}
