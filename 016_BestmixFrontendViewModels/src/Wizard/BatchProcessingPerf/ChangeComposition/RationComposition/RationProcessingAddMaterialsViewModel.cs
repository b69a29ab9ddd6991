/*
 * Wizard page for adding the selected materials to the selected rations. It reads the default
 * constraint type names from user settings, falling back to fixed enum names. It then asks the
 * shared composition helper to build the rows and shows the result in three grids: per material,
 * per ration, and per ration and material. The same helper also applies the constraint type and
 * material value edits made in the base class, and it saves the changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Events;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;
public class RationProcessingAddMaterialsViewModel : RationProcessingChangeCompositionViewModel
{
	/// <summary>
	/// This one helper loads the rows, receives the cell edits through the two overridden
	/// delegates, and persists them in Save, so all three steps share the helper's state.
	/// </summary>
	private readonly BatchProcessingRationChangeCompositionHelper _changeCompositionHelper;
	public RationProcessingAddMaterialsViewModel(IFormulaChangeCompositionSharedState sharedState, 
		BatchProcessingRationChangeCompositionHelper changeCompositionHelper) : base(sharedState)
	{
		_changeCompositionHelper = changeCompositionHelper;
	}

	/// <summary>
	/// The base class reaches the helper through these delegates. Edits made in the grids therefore
	/// go to the same helper instance that later saves them.
	/// </summary>
	protected override Action<int, NorrorelTypedId, string> SetMaterialConstraintType { get => _changeCompositionHelper.SetMaterialConstraintType; }
	protected override Func<string, List<RowCellValue>, Task> SetFormulaMaterialValueTask { get => _changeCompositionHelper.SetFormulaMaterialValueTask; }

	/// <summary>
	/// <inheritdoc />
	/// </summary>
	protected override async Task GetBatchProcessingRows()
	{
		//Settings
		var defaultChangeConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
		// Each setting falls back to an enum name when the key returns null. For example, a user
		// with no concentrate setting gets AmountConcentrate.
		var defaultConstraintTypeConcentrateName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name) ?? BestmixFormulaMaterialConstraintType.AmountConcentrate.Name;

		//Percentual
		var defaultConstraintTypePercentualName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Amount.Name;

		// The concentrate ration type is stored in shared state as a name and turned back into the
		// enum value with GetByName before the call.
		BatchProcessingRationChangeCompositionRows addMaterialRows = await _changeCompositionHelper.GetRationCompositionRowsWithAddedMaterials(
																							defaultChangeConstraintTypeName, 
																							defaultConstraintTypeConcentrateName, 
																							defaultConstraintTypePercentualName, 
																							SelectedMaterialTypedIds, 
																							_sharedState.ProductMasterIdByActiveProductId, 
																							SelectedRations, 
																							BestmixConcentratedRationType.GetByName(_sharedState.ConcentrateRationCompositionType),
																							_sharedState.UseConstraintsOfIngredientId,
																							_sharedState.FormulaTranslatedEnumHelper,
																							_sharedState.FormulaTranslatedInPercentEnumHelper);

		// All three grid views come from one helper result, so they show the same added materials
		// in different groupings.
		ViewPerMaterialRows = addMaterialRows.ValuesByMaterialsRows;
		ViewPerRationRows = addMaterialRows.ValuesByRationsRows;
		ViewPerRationAndMaterialRows = addMaterialRows.ValuesByRationsAndMaterialsRows;

	}

	public override async Task<bool> Save()
	{
		// Analysis values are not recalculated here. The result is whatever the helper reports for
		// the save.
		return await _changeCompositionHelper.SaveChanges(recalculateAnalysisValues: false);
	}
}
