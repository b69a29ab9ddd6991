/*
 * Edits an allergen filter in two steps: first pick an allergen through a list dialog, then pick
 * one of its properties through an IngredientAllergenPropertySubViewModel created for that
 * allergen. Each change of SelectedAllergen replaces that sub-view-model, or clears it when the
 * wrapper holds no allergen, so the property editor matches the current allergen. Saved filters
 * are restored by loading the allergen from the list object cache and then forwarding the filter
 * to the new sub-view-model. HasErrors stays true until both an allergen and an error-free
 * property choice are present.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.ListObjects;
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAllergenValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly UnitConverterWeightOrVolumeOrOther _allergenValueUnitConverter;
        private IngredientAllergenValue _ingredientAllergenValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand SelectAllergenCommand { get; }

        public IngredientAllergenPropertySubViewModel AllergenPropertySubViewModel
        {
            get => _ingredientAllergenPropertySubViewModel;
            set
            {
                // Reference comparison, so a new sub-view-model instance always counts as a
                // change.
                if (_ingredientAllergenPropertySubViewModel == value)
                    return;

                _ingredientAllergenPropertySubViewModel = value;
                // HasErrors depends on the sub-view-model, so bindings on it are refreshed too.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(AllergenPropertySubViewModel));
            }
        }
        private IngredientAllergenPropertySubViewModel _ingredientAllergenPropertySubViewModel;

        public IngredientAllergenValue SelectedAllergen
        {
            get => _ingredientAllergenValue;
            private set
            {
                if (_ingredientAllergenValue == value)
                    return;

                _ingredientAllergenValue = value;
                OnPropertyChanged(nameof(SelectedAllergen));
                // Every new IngredientAllergenValue is a new reference, so choosing again, even
                // the same allergen, discards the property chosen before. A wrapper with a null
                // allergen leaves no sub-view-model.
                AllergenPropertySubViewModel = value?.Allergen != null ? new IngredientAllergenPropertySubViewModel(value.Allergen, _allergenValueUnitConverter) : null;
            }
        }

        public bool ValueHasErrors
        {
            get => _valueHasErrors;
            set
            {
                if (_valueHasErrors == value)
                    return;

                _valueHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ValueHasErrors));
            }
        }
        private bool _valueHasErrors;

        /// <summary>
        /// A missing sub-view-model counts as an error, so a fresh instance reports errors until an
        /// allergen is picked.
        /// </summary>
        public bool HasErrors => ValueHasErrors || AllergenPropertySubViewModel == null || AllergenPropertySubViewModel.HasErrors;

        public IngredientAllergenValueViewModel(IDialogProvider dialogProvider,
            IListObjectCache listObjectCache,
            UnitConverterWeightOrVolumeOrOther allergenValueUnitConverter)
        {
            _allergenValueUnitConverter = allergenValueUnitConverter;
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;

            SelectAllergenCommand = new RelayCommand(SelectAllergen);
            // Starts with an empty wrapper so the placeholder text shows and no property editor
            // exists yet.
            SelectedAllergen = new IngredientAllergenValue(null);
        }

        /// <inheritdoc />
        public async Task InitializeFilter(IngredientAllergenValueFilter filter)
        {
            // A filter without an allergen id leaves the placeholder selection untouched.
            if (!filter.AllergenId.HasValue)
                return;

            var allergen = _listObjectCache.Get<Domain.ListObjects.ListAllergen>(filter.AllergenId.Value);
            SelectedAllergen = new IngredientAllergenValue(allergen);

            // The sub-view-model exists only if the setter above saw a non-null allergen, so
            // SelectedAllergen must be set before this step.
            if (AllergenPropertySubViewModel != null)
                await AllergenPropertySubViewModel.InitializeFilter(filter);
        }

        private async Task SelectAllergen(object commandParameter)
        {
            var selectFromListSearchContext = new SelectFromListContext<ListAllergen>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false
            };
            // Builds a selection dialog over allergens with both side panes shown and no filter.
            var dialog = new Dialogs.QueryDefinitionSelectEntityFromListDialogViewModel<ListAllergen>(null, selectFromListSearchContext, false);

            // A cancelled dialog changes nothing.
            if (await _dialogProvider.ShowDialog(dialog))
            {
                var allergen = dialog.SelectedItem;
                SelectedAllergen = new IngredientAllergenValue(allergen);
                // The value error is cleared even if SelectedItem is null; HasErrors still holds
                // in that case, because no sub-view-model is built.
                ValueHasErrors = false;
            }
        }

        public void Validate()
        {
            // A null wrapper or a wrapper with no allergen is a value error; the property editor
            // then validates itself if it exists.
            ValueHasErrors = SelectedAllergen?.Allergen is null;
            AllergenPropertySubViewModel?.Validate();
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
