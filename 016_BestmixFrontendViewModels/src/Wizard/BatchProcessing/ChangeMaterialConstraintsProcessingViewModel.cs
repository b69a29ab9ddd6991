/*
 * Specializes the change-composition batch processing page for material constraints. It swaps in
 * constraint-specific API functions for calculating and executing, and adds production minimum,
 * capacity and step value to the editable grid columns. It loads per-recipe rows from the backend
 * and calls SetSnapshot on each one. OnFinish returns true straight away when neither constraints
 * nor composition changed, and CanClose refuses while IsSwitchingFinisher is set.
 */
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using System;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ApiFunctions;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Business.Extensions;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Uses the view registered for the generic batch processing base page rather than a view of its
/// own.
/// </summary>
[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ChangeMaterialConstraintsProcessingViewModel : ChangeCompositionProcessingViewModel, IWizardDynamicFinisher
{
    #region Fields

    private bool _isSwitchingFinisher;

    #endregion

    #region Properties

    /// <summary>
    /// While true, CanClose answers false. The setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    public bool IsSwitchingFinisher
    {
        get => _isSwitchingFinisher;
        set
        {
            if (_isSwitchingFinisher == value) return;
            _isSwitchingFinisher = value;
            OnPropertyChanged(nameof(IsSwitchingFinisher));
        }
    }

    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingChangeMaterialConstraintsPerRecipeRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingChangeMaterialConstraints;
    /// <summary>
    /// Unlike the two functions above, setting a single value reuses the change-composition
    /// function.
    /// </summary>
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetCompositionValueChangeCompositionBatchProcessing;

    #endregion

    /// <summary>
    /// Passes the Main configuration object index and two fixed flags to the base constructor.
    /// </summary>
    public ChangeMaterialConstraintsProcessingViewModel(IFormulaChangeCompositionSharedState sharedState,
        NorrorelUserSettingKey processingUserSettingKey) : base(ConfigurationObjectIndex.Main, sharedState, processingUserSettingKey, true, false)
    {
    }

    /// <summary>
    /// A null set is replaced by a new one before the three constraint columns are added. Because
    /// this is a HashSet, a column already present is not duplicated. The base may then add its own
    /// columns.
    /// </summary>
    protected override HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey>? columns = null)
    {
        columns ??= [];
        columns.Add(FormulaCompositionGridFieldKey.ProductionMinimum);
        columns.Add(FormulaCompositionGridFieldKey.Capacity);
        columns.Add(FormulaCompositionGridFieldKey.StepValue);
        return base.GetEditableGridColumns(columns);
    }

    public override async Task ExecuteCalculateBatchProcessingRows()
    {
        // Builds the argument from the shared state's material ids and
        // UseConstraintsOfIngredientId, plus two null arguments. The token is null when no
        // FormulaTranslatedEnumHelper is set.
        CalculateBatchProcessingChangeCompositionPerRecipeRowArg arg = new CalculateBatchProcessingChangeCompositionPerRecipeRowArg(ConfigurationObjectIndex.Main,
            ChangeCompositionSharedState.MaterialTypedIds.ToList(), ChangeCompositionSharedState.UseConstraintsOfIngredientId,
            null, null, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        // Replaces BaseProcessingRows with the list deserialized from the response JSON.
        BaseProcessingRows = (await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration, arg)).Result.Json!.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>()!;
        BaseProcessingRows.ForEach(x =>x.SetSnapshot());
    }

    public override async Task<bool> OnFinish()
    {
        // When nothing changed, this skips base.OnFinish, so nothing is sent to the backend, and
        // reports success.
        if (ConstraintChanged == false && CompositionChanged == false)
            return true;
        return await base.OnFinish();
    }

    public override Task<bool> CanClose()
    {
        // Refuses to close while a finisher switch is under way; otherwise the base decides.
        if (IsSwitchingFinisher)
            return Task.FromResult(false);
        return base.CanClose();
    }
}
