/*
 * Builds the batch editor for the unit systems of one parameter. Each row holds one unit plus
 * screen and report decimals. The lookup offers only units whose sub type equals the parameter's
 * unit type, and decimal edits are clamped to 0 through 8 as they are stored on the row.
 * UnitChanged copies the chosen unit's Id into the row, and the two unit-system-parameter API
 * functions handle row calculation and execution.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
    [UseViewFrom(typeof(EntityProcessingViewModel<>))]
    public class EntityProcessingUnitSystemParameterViewModel : EntityProcessingViewModel<BatchProcessingUnitSystemParameterRow>
    {
        /// <summary>
        /// Taken from the parameter at construction and used as the only lookup filter value.
        /// </summary>
        private readonly BestmixUnitType _unitType;

        public override NorrorelImage Image => BestmixImage.UnitSystem;
        public override NorrorelTranslateToken DisplayToken { get; }

        public EntityProcessingUnitSystemParameterViewModel(Configuration configuration, Parameter parameter, bool discardConfiguration = false) : base(configuration, discardConfiguration)
        {
            _unitType = parameter.UnitType;
            this.DisplayToken = BestmixToken.UILabel_ParameterUnitSystemTitle.WithParams(parameter?.DisplayValue);
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows { get => ApiFunction.CalculateBatchProcessingUnitSystemParameterRows; }
        protected override NorrorelApiFunction ExecuteBatchProcessing { get => ApiFunction.ExecuteBatchProcessingUnitSystemParameter; }

        protected override async Task<INorrorelGridContext> CreateGridContext()
        {
            var ctx = new Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<BatchProcessingUnitSystemParameterRow>()
            {
                GridBands = new Norrorel.Framework.Core.NorrorelObservableCollection<Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridBand>()
            };

            // All units are loaded once each time the grid is built; the filter below narrows what
            // the lookup shows.
            var units = await ApiClient.GetListObjects<ListUnit>();

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.UnitSystem.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.UnitSystem.DescriptionText);
            // Present in the grid but hidden until the user shows it.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.UnitSystem.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.UnitSystem.Folder.DisplayValue);

            var filter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, this._unitType);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Unit, x => x.Unit, units, filter, null, this.UnitChanged, true);

            // Null gives 0, 9 gives 8 and -1 gives 0; both decimal columns use the same bounds.
            int AdjustWithinBounds(int? input)
            {
                return Math.Clamp(input ?? 0, 0, 8);
            }

            // The handler writes the clamped value back, replacing what was typed.
            ctx.AddFieldNumericInt(BestmixToken.Field_Decimals, x => x.Decimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemParameterRow).Decimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });
            ctx.AddFieldNumericInt(BestmixToken.Field_DecimalsOnReport, x => x.ReportDecimals, true, x => { (x.CurrentRow as BatchProcessingUnitSystemParameterRow).ReportDecimals = AdjustWithinBounds((int?)x.CellValue); return Task.CompletedTask; });

            // Evaluated lazily, so a later change to Entities shows up without rebuilding the
            // context.
            ctx.DynamicItems = () => Entities;

            await Task.FromResult(true);
            return ctx;
        }

        /// <summary>
        /// Keeps the row's UnitId in step with the unit picked in the lookup.
        /// </summary>
        private async Task UnitChanged(BatchProcessingUnitSystemParameterRow row, ListUnit unit)
        {
            row.UnitId = unit.Id;
            await Task.FromResult(true);
        }
    }
}
