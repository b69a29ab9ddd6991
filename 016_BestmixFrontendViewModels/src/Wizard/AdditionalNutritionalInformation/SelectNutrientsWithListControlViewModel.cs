using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Represents a view model for handling the selection of nutrients using a list control.
/// </summary>
[UseViewFrom(typeof(SelectWithListControlViewModel<>))]
public sealed class SelectNutrientsWithListControlViewModel : SelectWithListControlViewModel<ListNutrient>
{
    /// <summary>
    /// A reference to shared settings or context specific to the nutrient selection process.
    /// This property is used to store and manage shared state information specific to the
    /// operations being performed in the view model, such as handling selection or filtering
    /// of nutrients.
    /// </summary>
    private readonly SharedNutrientSettings _sharedNutrientSettings;

    /// <summary>
    /// Represents whether the current activation of the view model has been initialized.
    /// </summary>
    private bool _hasBeenActivated;

    /// <summary>
    /// Represents a view model for selecting nutrients using a list control.
    /// </summary>
    public SelectNutrientsWithListControlViewModel(
        SharedNutrientSettings sharedState,
        List<ListNutrient> entities,
        NorrorelFilter<ListNutrient>? filter = null,
        List<NorrorelTranslateToken>? fieldTokensToRemove = null)
        : base(sharedState, entities, filter, fieldTokensToRemove)
    {
        // The shared state is kept so activation and evaluation can read nutrients chosen on an
        // earlier pass through the wizard.
        _sharedNutrientSettings = sharedState;
    }

    /// <inheritdoc />
    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Only re-check rows when earlier choices exist; an empty list leaves the control as the
        // base activation set it.
        if (_sharedNutrientSettings.NutrientInformationValues.Any())
        {
            await ListControlViewModel.ApplyCheckedStateForSelection(
                _sharedNutrientSettings.NutrientInformationValues
                    .Select(nsv => nsv.NutrientId)
                    .ToList());
        }

        // Set after the checked state is restored, so evaluation before the first activation falls
        // back to the shared selection instead of the empty list control.
        _hasBeenActivated = true;
    }

    /// <inheritdoc />
    public override async Task<bool> EvaluatePage()
    {
        // Before activation the list control holds no user choices, so the page counts as valid
        // only when shared state already lists nutrients.
        return _hasBeenActivated
            ? await base.EvaluatePage()
            : _sharedNutrientSettings.NutrientInformationValues.Any();
    }
}
