/*
 * Drives a ration "consolidated composition" query condition in three steps: the user picks an
 * ingredient in a selection dialog, chooses a filter option, and a factory-built sub view model
 * takes the value. Changes cascade down that chain. Setting Material clears the filter option and
 * the sub view model, and setting a filter option asks the factory for a new sub view model. Error
 * flags are set by Validate and cleared whenever the material or the filter option changes.
 * HasErrors combines those flags with the sub view model's own state. The material is always
 * created with the Ingredient type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations
{
    public class RationConsolidatedCompositionOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly RationCompositionSubViewModelFactory _rationCompositionSubViewModelFactory;
        /// <summary>
        /// Empty when the working data set has no unit system or no composition unit; it fills in
        /// the WeightDM option text.
        /// </summary>
        private readonly string _compositionUnitDescription;
        private readonly INorrorelApiClient _apiClient;
        private RationCompositionMaterialValueViewModel _material;
        private NorrorelEnum _materialFilterOption;
        private readonly SiteChangedHelper _siteChangedHelper;
        private readonly Norrorel.Framework.Frontend.Interfaces.Builders.IGridContextBuilder _gridContextBuilder;

        public RationConsolidatedCompositionOperatorAndValueViewModel(
            IDialogProvider dialogProvider,
            IListObjectCache listObjectCache,
            PermissionSet permissions,
            RationCompositionSubViewModelFactory rationCompositionSubViewModelFactory,
            string queryTypeName,
            IGridContextBuilder gridContextBuilder,
            string rationCompositionTypeName,
            WorkingDataSet wds,
            INorrorelApiClient apiClient)
        {
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;
            _rationCompositionSubViewModelFactory = rationCompositionSubViewModelFactory;
            _gridContextBuilder = gridContextBuilder;

            _compositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            // Runs before any listener can be attached. Because the filter option and the sub view
            // model both start null, the reset inside the Material setter returns early, and the
            // factory is not called.
            CreateAndSetMaterial();

            IEnumerable<NorrorelEnum> materialFilterOptions = FormulaCompositionValueType
                .GetAllForRation();

            // WeightDM is added after the ration options and carries the unit description, which
            // may be empty.
            materialFilterOptions = materialFilterOptions.Append(
                FormulaCompositionValueType.WeightDM.WithParams(_compositionUnitDescription));

            // Constraint options are added only when the query type name is exactly this string
            // (ordinal comparison).
            if (queryTypeName == "RationQueryDefinition")
            {
                materialFilterOptions = materialFilterOptions.Concat(NorrorelEnum.GetAll<FormulaCompositionConstraint>());
            }

            MaterialFilterOptions = materialFilterOptions.ToReadOnlyCollection();

            SelectMaterialCommand = new RelayCommand(SelectMaterial);

            // The helper gets the event aggregator when application services exist, plus a
            // callback that resets Material to an empty ingredient. It also gets a lookup that
            // returns the current ingredient from the cache, or null when no id is chosen.
            _siteChangedHelper = new SiteChangedHelper(ViewModelBase.ApplicationServices?.EventAggregator, () => CreateAndSetMaterial(), () => Material.MaterialId.HasValue ? _listObjectCache.Get<ListIngredient>(Material.MaterialId.Value) : null);

            RationCompositionTypeName = rationCompositionTypeName;

            _apiClient = apiClient;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand SelectMaterialCommand { get; }

        public RationCompositionMaterialValueViewModel Material
        {
            get => _material;
            set
            {
                if (Equals(_material, value))
                {
                    return;
                }

                _material = value;
                // ShowMaterialFilterOption depends on Material, so it is raised here. The reset
                // then drops the filter option and the sub view model chosen for the previous
                // material.
                OnPropertyChanged(nameof(ShowMaterialFilterOption));
                OnPropertyChanged(nameof(Material));
                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
            }
        }


        private bool _materialHasErrors;

        public bool MaterialHasErrors
        {
            get => _materialHasErrors;
            set
            {
                if (_materialHasErrors == value)
                {
                    return;
                }

                _materialHasErrors = value;
                // HasErrors is derived from this flag, so bindings are notified of both.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(MaterialHasErrors));
            }
        }

        public IReadOnlyCollection<NorrorelEnum> MaterialFilterOptions { get; }

        public NorrorelEnum MaterialFilterOption
        {
            get => _materialFilterOption;
            set
            {
                if (Equals(_materialFilterOption, value))
                {
                    return;
                }

                _materialFilterOption = value;
                OnPropertyChanged(nameof(MaterialFilterOption));
                ClearErrors();
                // The factory also runs when the reset sets the option to null.
                // ResetStateAfterChangingMaterialTypeOrMaterial then sets SubViewModel to null
                // straight away, so that result is discarded.
                SubViewModel = _rationCompositionSubViewModelFactory.CreateRationConsolidatedCompositionSubViewModel(value);
            }
        }

        private string _rationCompositionTypeName;

        public string RationCompositionTypeName
        {
            get => _rationCompositionTypeName;
            set
            {
                if (string.Equals(_rationCompositionTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rationCompositionTypeName = value;
                OnPropertyChanged(nameof(RationCompositionTypeName));
            }
        }

        private bool _materialFilterOptionHasErrors;

        public bool MaterialFilterOptionHasErrors
        {
            get => _materialFilterOptionHasErrors;
            set
            {
                if (_materialFilterOptionHasErrors == value)
                {
                    return;
                }

                _materialFilterOptionHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(MaterialFilterOptionHasErrors));
            }
        }

        /// <summary>
        /// The filter option is offered only once a material id has been chosen.
        /// </summary>
        public bool ShowMaterialFilterOption => Material.MaterialId.HasValue;

        private IRationCompositionSubViewModel _subViewModel;

        public IRationCompositionSubViewModel SubViewModel
        {
            get => _subViewModel;
            set
            {
                if (Equals(_subViewModel, value))
                {
                    return;
                }

                _subViewModel = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(SubViewModel));
            }
        }

        /// <summary>
        /// Stays true while there is no sub view model. A condition without a chosen filter option
        /// is therefore invalid even before Validate runs.
        /// </summary>
        public bool HasErrors => MaterialHasErrors || MaterialFilterOptionHasErrors || SubViewModel == null || SubViewModel.HasErrors;

        /// <summary>
        /// The error flags are raised through their setters, which announce HasErrors changes. The
        /// sub view model is validated only when one exists.
        /// </summary>
        public void Validate()
        {
            MaterialHasErrors = !Material.MaterialId.HasValue;
            MaterialFilterOptionHasErrors = MaterialFilterOption == null;
            SubViewModel?.Validate();
        }

        /// <summary>
        /// With the default null id, this produces an empty material whose label is the selection
        /// prompt; that is the state used after a site change resets.
        /// </summary>
        public void CreateAndSetMaterial(int? id = null) =>
            Material = new RationCompositionMaterialValueViewModel(id, _listObjectCache, RationCompositionMaterialType.Ingredient);

        private void ClearErrors()
        {
            MaterialHasErrors = false;
            MaterialFilterOptionHasErrors = false;
        }

        private async Task SelectMaterial(object commandParameter) => await SelectIngredient();

        /// <summary>
        /// Loads the readable selections and query definitions for the ingredient domain type and
        /// opens a single-item selection dialog with ingredient site filters. On confirmation, the
        /// picked ingredient becomes the material and the filter option defaults to Weight.
        /// </summary>
        private async Task SelectIngredient()
        {
            var domainType = NorrorelDomainType.GetByType<ListIngredient>();
            var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(_apiClient);

            var listSelections = await _apiClient.GetListObjects<ListSelection>();
            var selections = listSelections.Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            var listQueryDefinitions = await _apiClient.GetListObjects<ListQueryDefinition>();
            var queryDefinitions = listQueryDefinitions.Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            // An empty list is passed to the dialog as null rather than as an empty collection.
            if (selections.IsNullOrEmpty())
            {
                selections = null;
            }
            if (queryDefinitions.IsNullOrEmpty())
            {
                queryDefinitions = null;
            }

            var listSiteFilters = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

            var dialog = new SelectFromListDialogViewModel<ListIngredient>(false, listSiteFilters, null, null, selections, queryDefinitions, queryDefinitionSelectionHelper.QueryExecutor, null, null, false, false, null, null, true);
            var result = await _dialogProvider.ShowDialog(dialog);

            if (result)
            {
                // Replacing the material first resets the filter option to null. Setting Weight
                // afterwards then differs from null, so the factory creates a fresh sub view
                // model.
                CreateAndSetMaterial(dialog.SelectedItem.Id);

                if (ShowMaterialFilterOption)
                {
                    MaterialFilterOption = FormulaCompositionValueType.Weight;
                }
            }
        }

        /// <summary>
        /// Setting the filter option to null clears both its error flags as well.
        /// </summary>
        private void ResetStateAfterChangingMaterialTypeOrMaterial()
        {
            MaterialFilterOption = null;
            SubViewModel = null;
        }

        /// <summary>
        /// Does nothing when no handler is attached, as happens during construction.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
