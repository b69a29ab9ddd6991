/*
 * Saves the batch step that adds materials to sub-recipes. Changed rows are grouped by distinct
 * recipe id into chunks of 100, and each chunk that has work is sent through the
 * add-to-sub-recipes API function. Each call also carries a map from sub-recipe id to main-recipe
 * ids, taken from the shared sub-entity state.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// The screen reuses the view of the generic batch processing base view model.
    /// </summary>
    [UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
    public class AddToSubRecipesProcessingViewModel : AddMaterialsProcessingViewModel
    {
        public AddToSubRecipesProcessingViewModel(ConfigurationObjectIndex objectIndex, ISharedSubEntitySharedState sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(objectIndex, sharedState, processingUserSettingKey)
        {
        }

        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingAddToSubRecipes;

        /// <summary>
        /// Hides the action for this processing mode.
        /// </summary>
        public override bool IsActionVisible => false;

        public override async Task<bool> Save()
        {
            using (WaitCursor.CreateWaitCursor(false))
            using (new BusyIndicator(this))
            {
                // The map from sub-recipe ids to main-recipe ids is read from the composition
                // shared state, viewed as sub-entity state.
                var sharedState = ChangeCompositionSharedState as ISharedSubEntitySharedState;
                var mainRecipeIdsBySubRecipeId = sharedState.MainEntityIdsBySubEntityId;
                var chunkSize = 100;

                // Distinct ids keep every row of a recipe inside a single chunk, so no recipe is
                // split across two calls.
                var processingSubRecipesChunks = BaseProcessingRows.Select(x => x.RecipeId).Distinct().ChunkList(chunkSize);
                var success = true;
                foreach (var processingSubRecipesChunk in processingSubRecipesChunks)
                {
                    // Keeps only changed rows of this chunk whose result is not NoAction; if none
                    // remain, no call is made for the chunk.
                    var processingRows = BaseProcessingRows.Where(x => processingSubRecipesChunk.Contains(x.RecipeId) && x.HasChanges && x.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name).ToList();
                    if (processingRows.Any())
                    {
                        var mainRecipeIdsBySubRecipeIdChunk = new Dictionary<int, List<int>>();
                        // The map gets an entry for every id in the chunk, even ids whose rows
                        // were filtered out; keys cannot collide because the ids were made
                        // distinct.
                        processingSubRecipesChunk.ForEach(id =>
                        {
                            var mainRecipeIds = mainRecipeIdsBySubRecipeId.GetValueForKey(id);
                            mainRecipeIdsBySubRecipeIdChunk.Add(id, mainRecipeIds);
                        });

                        var arg = new ExecuteBatchProcessingAddToSubRecipesArg(processingRows, mainRecipeIdsBySubRecipeIdChunk, ReasonForChange?.ReasonForChange);
                        var result = await ExecuteFunction(ExecuteBatchProcessing, _sharedState.Configuration, arg, null);
                        // A failed chunk does not stop later chunks, but the overall result stays
                        // false; with no calls made, Save returns true.
                        success = success && result.Success;
                    }
                }
                return success;
            }
        }
    }
}
