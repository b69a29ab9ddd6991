/*
 * Builds the batch editor for the unit systems of one nutrient. Each grid row is a unit system
 * with a weight-base unit and an absolute unit, each with its own screen and report decimals. The
 * nutrient's unit type, kept at construction, limits both unit lookups to units of that sub type,
 * and the absolute lookup also requires UseWeightBase. Decimal edits are clamped to 0 through 8 as
 * they are written back to the row. Choosing a unit copies its Id into the row through
 * WeightBaseUnitChanged or AbsoluteUnitChanged.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
    [UseViewFrom(typeof(EntityProcessingViewModel<>))]
    public class EntityProcessingUnitSystemNutrientViewModel : EntityProcessingViewModel<BatchProcessingUnitSystemNutrientRow>
    {
        /// <summary>
        /// Fixed for the life of the view model; both lookup filters compare DomainSubTypeName
        /// against it.
        /// </summary>
        private readonly BestmixUnitType _unitType;

        public override NorrorelImage Image => BestmixImage.UnitSystem;
        /// <summary>
        /// Set once in the constructor from the nutrient's display value.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get; }

        public EntityProcessingUnitSystemNutrientViewModel(Configuration configuration, Nutrient nutrient, bool discardConfiguration = false) : base(configuration, discardConfiguration)
        {
            _unitType = nutrient.UnitType;
            this.DisplayToken = BestmixToken.UILabel_NutrientUnitSystemTitle.WithParams(nutrient?.DisplayValue);
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows { get => ApiFunction.CalculateBatchProcessingUnitSystemNutrientRows; }
        protected override NorrorelApiFunction ExecuteBatchProcessing { get => ApiFunction.ExecuteBatchProcessingUnitSystemNutrient; }
        protected override async Task<Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext> CreateGridContext()
        {
            // Starts with an empty band collection, so the fields added below are not grouped into
            // bands.
            var ctx = new Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<BatchProcessingUnitSystemNutrientRow>()
            {
                GridBands = new Norrorel.Framework.Core.NorrorelObservableCollection<Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridBand>()
            };

            // The full unit list is loaded once per grid creation and shared by both lookups; only
            // their filters differ.
            var units = await ApiClient.GetListObjects<ListUnit>();

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.UnitSystem.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.UnitSystem.DescriptionText);
            // Added but hidden by default, so the user can still choose to show it.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.UnitSystem.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.UnitSystem.Folder.DisplayValue);

            #region Weightbase

            // Null becomes 0 and values outside the range are pulled to the nearest bound, so 12
            // gives 8 and -3 gives 0.
            int AdjustWithinBounds(int? input)
            {
                return Math.Clamp(input ?? 0, 0, 8);
            }

            // A single equality filter: only units whose sub type equals this nutrient's unit
            // type.
            var weightBaseFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, this._unitType);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_OnWeightBase, x => x.WeightBaseUnit, units, weightBaseFilter, null, this.WeightBaseUnitChanged, true);
            // The edit handler overwrites the typed value with its clamped form, so the row never
            // keeps a value outside 0 to 8.
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBase, x => x.WeightBaseDecimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemNutrientRow).WeightBaseDecimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnWeightBaseOnReport, x => x.WeightBaseReportDecimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemNutrientRow).WeightBaseReportDecimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });

            #endregion

            #region Absolute

            // Both conditions are joined with And: the unit must match the unit type and have
            // UseWeightBase set.
            var absoluteFilter = new NorrorelFilter<ListUnit>();
            absoluteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.IsEqualTo, this._unitType);
            absoluteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.UseWeightBase, NorrorelFilterOperator.IsEqualTo, true);

            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Absolute, x => x.AbsoluteUnit, units, absoluteFilter, null, this.AbsoluteUnitChanged, true);
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsolute, x => x.AbsoluteDecimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemNutrientRow).AbsoluteDecimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnAbsoluteOnReport, x => x.AbsoluteReportDecimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemNutrientRow).AbsoluteReportDecimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });

            #endregion

            // A lambda, so the grid reads the current Entities each time rather than a copy taken
            // now.
            ctx.DynamicItems = () => Entities;

            await Task.FromResult(true);
            return ctx;
        }

        /// <summary>
        /// Keeps the row's WeightBaseUnitId in step with the unit picked in the lookup.
        /// </summary>
        private async Task WeightBaseUnitChanged(BatchProcessingUnitSystemNutrientRow row, ListUnit unit)
        {
            row.WeightBaseUnitId = unit.Id;
            await Task.FromResult(true);
        }

        /// <summary>
        /// Keeps the row's AbsoluteUnitId in step with the unit picked in the lookup.
        /// </summary>
        private async Task AbsoluteUnitChanged(BatchProcessingUnitSystemNutrientRow row, ListUnit unit)
        {
            row.AbsoluteUnitId = unit.Id;
            await Task.FromResult(true);
        }
    }
}
