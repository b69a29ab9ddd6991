/*
 * Wraps a materials-to-change view model as a selection page model, exposing it through a
 * change-notifying property together with a fixed translate token for the blocked-recipes label.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    public class SelectCompositionMaterialsToChangeSelectionViewModel : ViewModelBase
    {
        private SelectCompositionMaterialsToChangeViewModel materialsToChange;

        #region Properties

        public static NorrorelTranslateToken BlockedToken
        {
            get { return BestmixToken.UILabel_BlockedRecipesConsolidatedComposition; }
        }

        public SelectCompositionMaterialsToChangeViewModel MaterialsToChangeViewModel
        {
            get { return materialsToChange; }
            set
            {
                // Assigning the same instance again returns early, so bound views get no needless
                // refresh; assigning null when the field is already null also raises nothing.
                if (Equals(materialsToChange, value)) return;
                materialsToChange = value;
                OnPropertyChanged(nameof(MaterialsToChangeViewModel));
            }
        }

        #endregion

        public SelectCompositionMaterialsToChangeSelectionViewModel(SelectCompositionMaterialsToChangeViewModel materialsToChangeViewModel)
        {
            // Goes through the property rather than the field, so a non-null argument raises the
            // change notification.
            MaterialsToChangeViewModel = materialsToChangeViewModel;
        }
    }
}
