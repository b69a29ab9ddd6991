/*
 * Builds the sorted list of formula material constraint types for the change-composition batch
 * step. It gathers the composition unit description, whether composition is shown on batch weight,
 * and the reference external constraint's description, and passes them to a new
 * FormulaTranslatedEnumHelper kept in shared state. It then reads the matching entries from a
 * static tracker using that helper's token.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    protected async Task<List<BestmixFormulaMaterialConstraintType>> GetTranslatedFormulaMaterialConstraintTypes()
    {
        // If the unit system or its composition unit is missing, the code is an empty string
        // rather than null.
        string compositionUnitCode = _wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription
            ?? string.Empty;

        bool isCompositionDisplayOnBatchWeight = _wds.CompositionDisplayTypeName ==
            BestmixCompositionDisplayType.OnBatchWeight.Name;

        var applicationSettings = new ApplicationSettings(ClientContext);
        // Stores the configured id in a field as a side effect of this call.
        _referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

        // Calls the API only when an id is set; a null or empty result gives an empty string.
        string referenceExternalConstraintCode = _referenceExternalConstraintId.HasValue
            ? (await ApiClient.GetListObjects<ListExternalConstraint>(
                    ApiFilter.ForField(nameof(ExternalConstraint.Id), _referenceExternalConstraintId.Value)))
                ?.FirstOrDefault()?.DescriptionOrNoDescription
                  ?? string.Empty
            : string.Empty;

        // Replaces any helper already in shared state, so every call rebuilds it.
        ChangeCompositionSharedState.FormulaTranslatedEnumHelper =
            new FormulaTranslatedEnumHelper(
                isCompositionDisplayOnBatchWeight,
                compositionUnitCode,
                referenceExternalConstraintCode,
                true);

        // Registration has to run before the tracker lookup below, which finds entries by this
        // helper's token.
        ChangeCompositionSharedState.FormulaTranslatedEnumHelper
            .RegisterTranslatedFormulaMaterialConstraintEnums();

        return FormulaTranslatedEnumHelper.TranslatedEnumTracker
            .GetTranslatedFormulaMaterialConstraintTypes(
                ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token)
            .OrderBy(x => x.DisplaySequence)
            .ToList();
    }
}
