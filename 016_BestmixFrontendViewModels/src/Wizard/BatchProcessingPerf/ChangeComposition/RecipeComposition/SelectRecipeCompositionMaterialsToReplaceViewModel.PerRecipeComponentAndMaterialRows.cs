/*
 * Loads the grid rows for the per-recipe-component-and-material view. It sends a supply simulator
 * web request for the shared simulation clone id and the recipe ids currently selected on this
 * page.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Caliburn.Micro;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
	public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
	{
		private async Task<NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>> GetPerRecipeComponentAndMaterialRows()
		{
			// A new web request object is created from the shared state on every call, and the
			// grid context it returns is passed on unchanged.
			NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> dto = await _sharedState
				.CreateSupplySimulatorWebRequest()
				.GetBatchProcessingSupplyRowsWithoutMaterial(
					_sharedState.SupplySimCloneId, 
					SelectedFormulaRecipeIds);

			return dto;
		}
	}
}
