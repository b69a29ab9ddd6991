/*
 * Builds the editable rows for a batch update of ingredient details (template, analysis base,
 * price base, equation, status) and later saves the rows that really changed.
 * GetIngredientDetailRows reads the selected ingredient ids from the configuration, fills each row
 * with either the new value chosen in the settings or the ingredient's current value, and then
 * marks the rows the user may not update. SaveChanges compares each row with its ingredient, keeps
 * only rows with differences, and sends them to the server function in chunks. The save step reads
 * its settings from the shared configuration held in _sharedState.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing.IngredientDetail;
using Bestmix.Domain.FunctionArguments.BatchProcessing.IngredientDetail;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Norrorel.Framework.Enums;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientDetail
{
    public class BatchProcessingIngredientDetailHelper
    {
        /// <summary>
        /// Source of the configuration whose Do* switches decide which change flags SaveChanges
        /// sends with each chunk.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

        public BatchProcessingIngredientDetailHelper(ISharedBusinessServices sharedBusinessServices,
            ISharedConfiguration sharedState)
        {
            _sharedState = sharedState;
            _bestmixSharedBusinessServices = new(sharedBusinessServices);
        }

        /// <summary>
        /// Runs synchronously despite the Task signature. Each override is null unless its Do*
        /// switch is on, and the ?? in each row falls back to the ingredient's own value. So a
        /// switched-on setting that is still null leaves that field unchanged. Status alone also
        /// checks HasValue, with the same effect.
        /// </summary>
        public async Task<List<BatchProcessingIngredientDetailRow>> GetIngredientDetailRows(
            Domain.DomainObjects.Configuration configuration)
        {
            await Task.CompletedTask;
            // Ingredients are looked up in the list object cache, so one row is built per
            // ingredient the cache returns for these ids.
            var entityIds = configuration.Selections.ObjectCollection1.EntityIds;
            var entities =
                    _bestmixSharedBusinessServices.ListObjectCache
                    .Get<ListIngredient>(entityIds);

            List<BatchProcessingIngredientDetailRow> rows =
                new List<BatchProcessingIngredientDetailRow>();

            var newTemplateId = configuration.Settings.DoChangeTemplate
                ? configuration.Settings.ChangeIngredientTemplateId
                : null;
            var newAnalysisBaseName = configuration.Settings.DoChangeAnalysisBase
                ? configuration.Settings.IngredientDetailAnalysisBaseName
                : null;
            var newPricebaseName = configuration.Settings.DoChangePriceBase
                ? configuration.Settings.IngredientDetailPriceBaseName
                : null;
            var newEquationId = configuration.Settings.DoChangeEquation
                ? configuration.Settings.ChangeEquationId
                : null;
            foreach (var entity in entities)
            {
                var row = new BatchProcessingIngredientDetailRow
                {
                    IngredientId = entity.Id,
                    TemplateId = newTemplateId ?? entity.TemplateId,
                    AnalysisBaseName = newAnalysisBaseName ?? entity.AnalysisBaseName,
                    PriceBaseName = newPricebaseName ?? entity.PriceBaseName,
                    EquationId = newEquationId ?? entity.EquationId,
                    StatusId = configuration.Settings.DoChangeStatus && configuration.Settings.ChangeStatusId.HasValue
                        ? configuration.Settings.ChangeStatusId
                        : entity.StatusId
                };
                rows.Add(row);
            }

            DetermineIngredientUpdateRights(rows);
            return rows;
        }

        /// <summary>
        /// The permission probe uses the row's TemplateId, which may already be the new template,
        /// so the result reflects the ingredient as it would be after the change. Folder and
        /// customer come from the row's existing Ingredient.
        /// </summary>
        private void DetermineIngredientUpdateRights(List<BatchProcessingIngredientDetailRow> rows)
        {
            rows.ForEach(r =>
            {
                Ingredient ingredient = new() { FolderId = r.Ingredient.FolderId, TemplateId = r.TemplateId, CustomerId = r.Ingredient.CustomerId };
                r.NoUpdateRights = !_bestmixSharedBusinessServices.Context.Permissions
                    .HasDataPermission(ingredient, EntityPermission.Update, false, null, true);
            });
        }

        /// <summary>
        /// Returns true whether or not anything was sent; the results of the server calls are not
        /// examined.
        /// </summary>
        public async Task<bool> SaveChanges(List<BatchProcessingIngredientDetailRow> processingRows)
        {
            var changedRows = new List<BatchProcessingIngredientDetailRow>();
            foreach (var row in processingRows)
            {
                // Rows flagged in DetermineIngredientUpdateRights are left out entirely and their
                // IngredientChanges is not reset.
                if (row.NoUpdateRights)
                    continue;

                // Flags are rebuilt from scratch on every save, so an earlier call leaves nothing
                // behind on the row.
                row.IngredientChanges = BatchProcessingIngredientDetailChanges.None;

                if (row.TemplateId != row.Ingredient.TemplateId)
                    row.IngredientChanges |= BatchProcessingIngredientDetailChanges.ChangeTemplate;

                if (row.AnalysisBaseName != row.Ingredient.AnalysisBaseName)
                    row.IngredientChanges |= BatchProcessingIngredientDetailChanges.ChangeAnalysisBase;

                if (row.PriceBaseName != row.Ingredient.PriceBaseName)
                    row.IngredientChanges |= BatchProcessingIngredientDetailChanges.ChangePriceBase;

                if (row.EquationId != row.Ingredient.EquationId)
                    row.IngredientChanges |= BatchProcessingIngredientDetailChanges.ChangeEquation;

                if (row.StatusId != row.Ingredient.StatusId)
                    row.IngredientChanges |= BatchProcessingIngredientDetailChanges.ChangeStatus;

                if (row.IngredientChanges != BatchProcessingIngredientDetailChanges.None)
                    changedRows.Add(row);
            }

            // When nothing differs, no server call is made.
            if (!changedRows.Any())
                return true;

            // Example: 250 changed rows give three calls, with 100, 100 and 50 rows.
            var chunks = changedRows.ChunkList(100).ToList();

            foreach (var chunk in chunks)
            {
                // The Changes mask comes from the Do* switches, not from the per-row
                // IngredientChanges, so it is the same for every chunk.
                var arg = new BatchProcessingIngredientDetailSaveChangesArg();

                if (_sharedState.Configuration.Settings.DoChangeTemplate)
                    arg.Changes |= BatchProcessingIngredientDetailChanges.ChangeTemplate;
                if (_sharedState.Configuration.Settings.DoChangeAnalysisBase)
                    arg.Changes |= BatchProcessingIngredientDetailChanges.ChangeAnalysisBase;
                if (_sharedState.Configuration.Settings.DoChangePriceBase)
                    arg.Changes |= BatchProcessingIngredientDetailChanges.ChangePriceBase;
                if (_sharedState.Configuration.Settings.DoChangeEquation)
                    arg.Changes |= BatchProcessingIngredientDetailChanges.ChangeEquation;
                if (_sharedState.Configuration.Settings.DoChangeStatus)
                    arg.Changes |= BatchProcessingIngredientDetailChanges.ChangeStatus;

                arg.Rows = chunk;

                await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchProcessingIngredientDetailSaveChanges,
                    new Domain.DomainObjects.Configuration(),
                    arg
                );
            }

            return true;
        }
    }
}
