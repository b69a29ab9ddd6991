/*
 * Configures the change-composition batch wizard to remove materials by naming the server
 * functions that calculate and execute the removal, and supplying no per-value set function. Rows
 * are calculated by sending the material ids held in the shared state along with the current
 * configuration, and the response JSON becomes the processing rows. Finishing first asks the user
 * to confirm and only then hands over to the base finish logic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
    public class RemoveMaterialsProcessingViewModel : ChangeCompositionProcessingViewModel
    {
        protected override NorrorelApiFunction CalculateBatchProcessingRows
        {
            get
            {
                return ApiFunction.CalculateBatchProcessingRemoveMaterialsPerRecipeRow;
            }
        }

        protected override NorrorelApiFunction ExecuteBatchProcessing
        {
            get
            {
                return ApiFunction.ExecuteBatchProcessingRemoveMaterials;
            }
        }

        protected override NorrorelApiFunction SetBatchProcessingValue
        {
            get
            {
                // Removal has no per-row value editing function, so null is handed to the base
                // class here.
                return null;
            }
        }

        /// <summary>
        /// Fixes the configuration object index to Main and passes false for both trailing base
        /// flags.
        /// </summary>
        public RemoveMaterialsProcessingViewModel(IFormulaChangeCompositionSharedState sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(ConfigurationObjectIndex.Main, sharedState, processingUserSettingKey, false, false)
        {
        }

        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // The selected material ids are copied into a list so they serialise as a JSON array
            // argument.
            List<NorrorelTypedId> materialIds = ChangeCompositionSharedState.MaterialTypedIds.ToList();
            FunctionResponse result = await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration, new FunctionArgument().WithJsonObject(materialIds));

            // The deserialised response replaces BaseProcessingRows wholesale, dropping any
            // earlier rows, and every new row is then snapshotted.
            BaseProcessingRows = result.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();
            BaseProcessingRows.ForEach(x => x.SetSnapshot(true));
        }

        public override async Task<bool> OnFinish()
        {
            // Shows a Yes/No question with Yes as the default; declining stops the finish by
            // returning false, so the base finish logic never runs.
            if (!DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterials, BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes).Value)
            {
                return false;
            }

            return await base.OnFinish();
        }
    }
}
