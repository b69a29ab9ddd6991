/*
 * Shows ingredient parameter rows in a batch-processing grid for one configuration and saves cell
 * edits back through the API. The two overridden properties give the base class the API functions
 * for calculating rows and executing the batch. The grid has ingredient and customer columns plus
 * parameter columns from a helper that reads two user settings. Each edit sends the row's
 * ingredient, parameter, new value and data type name, then copies the returned values onto the
 * matching rows in Entities.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
    [UseViewFromAttribute(typeof(EntityProcessingViewModel<>))]
    public class EntityProcessingIngredientParameterViewModel : EntityProcessingViewModel<BatchProcessingIngredientParameterRow>
    {
        public EntityProcessingIngredientParameterViewModel(Configuration entity, bool discardConfiguration = false) : base(entity, discardConfiguration)
        {
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows{ get => ApiFunction.CalculateBatchProcessingIngredientParameterRows; }
        protected override NorrorelApiFunction ExecuteBatchProcessing { get => ApiFunction.ExecuteBatchProcessingIngredientParameter;}

        protected override async Task<INorrorelGridContext> CreateGridContext()
        {
            // This await completes at once, so the method finishes synchronously.
            await Task.FromResult(true);
            var pg = new NorrorelGridContext<BatchProcessingIngredientParameterRow> ();

            pg.AddFieldLabel(BestmixToken.Field_IngredientCode, i => i.Ingredient.Code);
            pg.AddFieldLabel(BestmixToken.Field_IngredientDescription, i => i.Ingredient.DescriptionText);
            // The extended description column exists but starts hidden.
            pg.AddFieldLabel(BestmixToken.Field_IngredientExtendedDescription, i => i.Ingredient.ExtendedDescriptionText).WithIsVisible(false);

            pg.AddFieldLabel(BestmixToken.Field_IngredientCustomerDescription, i => i.Ingredient.Customer.DescriptionText);

            BatchProcessingViewModelHelper.AddParameterFieldsForIngredientsGridContext(pg, OnGridCellUserEdited,
                UserSettingsService.Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.ParameterListValueSelection_GridLayout),
                UserSettingsService.Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.ParameterListValueSelection_Lookup));


            // Entities is read on every call, so the grid follows later changes to the list.
            pg.DynamicItems = () => Entities;
            return pg;
        }


        private async Task OnGridCellUserEdited(RowCellValue rowcell)
        {
            var row = (BatchProcessingIngredientParameterRow)rowcell.CurrentRow;
            var newValue = rowcell.CellValue;
            // DataType.Name goes along so the server can interpret the raw cell value.
            var args = new SetIngredientParameterValueBatchProcessingArg(row.IngredientId, row.ParameterId, newValue, row.DataType.Name);
            var newRows = (await ExecuteFunction(ApiFunction.SetIngredientParameterValueBatchProcessing, Entity, args)).Result.Json.FromJson<List<BatchProcessingIngredientParameterRow>>();
            // Rows are matched by Id, and only the two value fields are overwritten. Grid rows
            // keep their identity. If the server returns Ids 3 and 7 and Entities holds only 3,
            // row 3 is updated and 7 is ignored.
            newRows.Join(Entities, newRow => newRow.Id, row => row.Id, (newRow, row) => (newRow, row))
                .ForEach(x=> { x.row.PersistedValue = x.newRow.PersistedValue; x.row.SerializedVisualValue = x.newRow.SerializedVisualValue; });
        }




    }
}
