/*
 * Holds one nullable materials-to-change view model in a bindable property that raises a change
 * notification when it is replaced, and exposes a shared translation token for a blocked-recipes
 * label.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition
{
    public class SelectRationCompositionMaterialsToChangeSelectionViewModel : ViewModelBase
    {
        private SelectRationCompositionMaterialsToChangeViewModel? _materialsToChangeViewModel;

        public static NorrorelTranslateToken BlockedToken => BestmixToken.UILabel_BlockedRecipesConsolidatedComposition;

        public SelectRationCompositionMaterialsToChangeViewModel? MaterialsToChangeViewModel
        {
            get => _materialsToChangeViewModel;
            set
            {
                // Assigning a value that is null like the field, or equal to it, leaves the field
                // alone and raises no notification.
                if (Equals(_materialsToChangeViewModel, value)) return;
                _materialsToChangeViewModel = value;
                OnPropertyChanged(nameof(MaterialsToChangeViewModel));
            }
        }

        public SelectRationCompositionMaterialsToChangeSelectionViewModel(SelectRationCompositionMaterialsToChangeViewModel? materialsToChangeViewModel)
        {
            // Goes through the setter, so passing null raises no notification, because the field
            // already starts out null.
            MaterialsToChangeViewModel = materialsToChangeViewModel;
        }
    }
}
