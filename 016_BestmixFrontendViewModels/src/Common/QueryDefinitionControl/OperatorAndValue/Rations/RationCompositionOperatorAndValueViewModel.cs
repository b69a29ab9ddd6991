/*
 * Backs the operator-and-value part of a ration query condition. The user picks a material type,
 * then a material through a selection dialog, then a filter option that the factory turns into a
 * sub view model for the remaining value. Each step resets the ones after it: a new type creates
 * an empty material, and a new material clears the filter option and sub view model, so no sub
 * view model outlives an upstream change. Error flags are set only by Validate and cleared by any
 * edit. HasErrors is re-raised whenever a flag or the sub view model changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Security;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations
{
    public class RationCompositionOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly RationCompositionSubViewModelFactory _rationCompositionSubViewModelFactory;
        private readonly INorrorelApiClient _apiClient;
        /// <summary>
        /// The selected material type is stored by name; MaterialType maps it back to an entry of
        /// MaterialTypes.
        /// </summary>
        private string _materialTypeName;
        private RationCompositionMaterialValueViewModel _material;
        private readonly string _queryTypeName;
        private NorrorelEnum _materialFilterOption;

        public string RationCompositionTypeName
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand SelectMaterialCommand { get; }
        public IReadOnlyCollection<RationCompositionMaterialType> MaterialTypes { get; }

        public RationCompositionMaterialType MaterialType
        {
            // Returns null when the stored name is null or matches no entry, so MaterialTypes must
            // be assigned before this is read.
            get => MaterialTypes.FirstOrDefault(t => t.Name == _materialTypeName);
            set
            {
                if (Equals(MaterialType, value))
                {
                    return;
                }

                _materialTypeName = value?.Name;

                // A non-null type gets a fresh material with no id, which shows the prompt for
                // that type.
                if (_materialTypeName != null)
                {
                    CreateAndSetMaterial(null);
                }

                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
                OnPropertyChanged(nameof(ShowMaterialFilterOption));
                OnPropertyChanged();
            }
        }

        public bool MaterialTypeHasErrors
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
            }
        }

        public bool MaterialHasErrors
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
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
                OnPropertyChanged();
                ClearErrors();
                // Every change asks the factory for a sub view model matching the new option and
                // the current material type, including null during a reset, where SubViewModel is
                // overwritten with null straight afterwards.
                SubViewModel = _rationCompositionSubViewModelFactory.CreateRationCompositionSubViewModel(value, MaterialType);
            }
        }

        public bool MaterialFilterOptionHasErrors
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public IRationCompositionSubViewModel SubViewModel
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing sub view model counts as an error, so HasErrors stays true until a filter
        /// option is chosen, even before Validate runs.
        /// </summary>
        public bool HasErrors => MaterialTypeHasErrors || MaterialHasErrors || MaterialFilterOptionHasErrors || SubViewModel == null || SubViewModel.HasErrors;

        public bool ShowMaterialFilterOption => MaterialType != null;

        private readonly SiteChangedHelper _siteChangedHelper;
        private readonly string _compositionUnitDescription;
        private readonly IGridContextBuilder _gridContextBuilder;

        public event PropertyChangedEventHandler PropertyChanged;

        public RationCompositionOperatorAndValueViewModel(IDialogProvider dialogProvider, IListObjectCache listObjectCache, PermissionSet permissions, RationCompositionSubViewModelFactory rationCompositionSubViewModelFactory, string queryTypeName, IGridContextBuilder gridContextBuilder, string rationCompositionTypeName, WorkingDataSet wds, INorrorelApiClient apiClient)
        {
            _queryTypeName = queryTypeName;
            var isRationQueryDefinition = _queryTypeName == "RationQueryDefinition";
            var isMaterialFilterOptionWithIngredientComposition = _queryTypeName == "RationQueryDefinition";
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;
            _rationCompositionSubViewModelFactory = rationCompositionSubViewModelFactory;
            _gridContextBuilder = gridContextBuilder;
            // MaterialTypes must be set before MaterialType, whose getter searches it. The cache
            // must also be set first, because setting Ingredient builds an empty material through
            // it.
            var translatedMaterialTypes = GetTranslatedMaterialTypes(permissions);
            MaterialTypes = translatedMaterialTypes;
            MaterialType = RationCompositionMaterialType.Ingredient;

            // With no unit system or composition unit this falls back to an empty string, so the
            // WeightDM option carries an empty unit.
            _compositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            // Options are built in display order. For a RationQueryDefinition the order is
            // OfferedIn, NotOfferedIn, the ration value types, WeightDM with the unit, the
            // composition constraints, IsPresentInTheSolution and IsNotPresentInTheSolution. Other
            // query types drop the first two and the constraints.
            IEnumerable<NorrorelEnum> materialFilterOptions = new List<NorrorelEnum>();

            if (isMaterialFilterOptionWithIngredientComposition)
            {
                materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.OfferedIn);
                materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.NotOfferedIn);
            }

            materialFilterOptions = materialFilterOptions.Concat(FormulaCompositionValueType.GetAllForRation());

            materialFilterOptions = materialFilterOptions.Append(FormulaCompositionValueType.WeightDM.WithParams(_compositionUnitDescription));
            if (isRationQueryDefinition)
            {
                materialFilterOptions = materialFilterOptions.Concat(NorrorelEnum.GetAll<FormulaCompositionConstraint>());
            }

            materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.IsPresentInTheSolution);
            materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.IsNotPresentInTheSolution);
            MaterialFilterOptions = materialFilterOptions.ToReadOnlyCollection();

            SelectMaterialCommand = new RelayCommand(SelectMaterial);
            
            // The first callback resets the material to an unselected one of the current type. The
            // second reports the selected id as a cached ListIngredient, or null when nothing is
            // chosen.
            _siteChangedHelper = new SiteChangedHelper(
                ViewModelBase.ApplicationServices?.EventAggregator,
                () =>
                {
                    CreateAndSetMaterial(null);
                },
                () => Material.MaterialId == null ? null : _listObjectCache.Get<ListIngredient>(Material.MaterialId.Value));

            RationCompositionTypeName = rationCompositionTypeName;
            _apiClient = apiClient;
        }

        /// <summary>
        /// Sets the three flags from the current values and passes validation on to the sub view
        /// model. The flags stay set until the next edit calls ClearErrors.
        /// </summary>
        public void Validate()
        {
            MaterialTypeHasErrors = MaterialType == null;
            MaterialHasErrors = !Material.MaterialId.HasValue;
            MaterialFilterOptionHasErrors = MaterialFilterOption == null;
            SubViewModel?.Validate();
        }

        /// <summary>
        /// A null id yields an unselected material that shows the prompt text. Going through the
        /// Material setter also resets the filter option and sub view model.
        /// </summary>
        public void CreateAndSetMaterial(int? id)
        {
            Material = new RationCompositionMaterialValueViewModel(id, _listObjectCache, NorrorelEnum.GetByName<RationCompositionMaterialType>(_materialTypeName));
        }

        private List<RationCompositionMaterialType> GetTranslatedMaterialTypes(PermissionSet permissions)
        {
            // Whether product masters are offered depends on the UseProducts feature in the given
            // permissions.
            var useProducts = permissions.HasFeature(BestmixFeature.UseProducts);

            return FormulaTranslatedEnumHelper.TranslateRationCompositionMaterialTypeEnums(useProducts);
        }

        private void ClearErrors()
        {
            MaterialTypeHasErrors = false;
            MaterialHasErrors = false;
            MaterialFilterOptionHasErrors = false;
        }

        /// <summary>
        /// Dispatches on the stored type name. Recipes and product masters share the generic list
        /// dialog, while ingredients get their own dialog with selections and query definitions.
        /// </summary>
        private async Task SelectMaterial(object commandParameter)
        {
            if (_materialTypeName == RationCompositionMaterialType.Ingredient.Name)
            {
                await SelectIngredient();
            }
            else if (_materialTypeName == RationCompositionMaterialType.Recipe.Name)
            {
                await SelectFromListCoreAsync<ListRecipe>();
            }
            else if (_materialTypeName == RationCompositionMaterialType.ProductMaster.Name)
            {
                await SelectFromListCoreAsync<ListProductMaster>();
            }
            else
            {
                throw new ArgumentException();
            }
        }

        private async Task SelectIngredient()
        {
            var domainType = NorrorelDomainType.GetByType<ListIngredient>();
            Func<int, Task<IEnumerable<int>>> queryExecutor = new QueryDefinitionSelectionHelper(_apiClient).QueryExecutor;

            // Only ingredient selections and query definitions that the user may read are offered.
            var selections = (await _apiClient.GetListObjects<ListSelection>()).Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            var queryDefinitions = (await _apiClient.GetListObjects<ListQueryDefinition>()).Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            // Empty result lists are passed to the dialog as null rather than as empty lists.
            if (selections.IsNullOrEmpty())
            {
                selections = null;
            }

            if (queryDefinitions.IsNullOrEmpty())
            {
                queryDefinitions = null;
            }

            var dialog = new SelectFromListDialogViewModel<ListIngredient>(false, FilterHelper.GetIngredientSiteFilters<ListIngredient>(), null, null, selections, queryDefinitions, queryExecutor, null, null, false, false, null, null, true);

            if (await _dialogProvider.ShowDialog(dialog))
            {
                // The Material setter has just cleared the filter option, so a default is applied
                // here: Percentage for a UsedInRecipeQueryDefinition, OfferedIn otherwise. Setting
                // it also makes the factory build the matching sub view model.
                CreateAndSetMaterial(dialog.SelectedItem.Id);

                if (ShowMaterialFilterOption)
                {
                    MaterialFilterOption = _queryTypeName == "UsedInRecipeQueryDefinition" ? FormulaCompositionValueType.Percentage : FormulaCompositionUsage.OfferedIn;
                }
            }
        }

        private async Task SelectFromListCoreAsync<T>() where T : class, IListObject
        {
            var context = new SelectFromListContext<T>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = true
            };

            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<T>(null, context, false, null, null, null, false, null, null, false);

            // For product masters, the confirm check runs ProcessResultOfSelectFromListCore. It
            // looks for the same active product that RationCompositionMaterialValueViewModel later
            // uses for its display text.
            if (_materialTypeName == RationCompositionMaterialType.ProductMaster.Name)
            {
                dialog.CanProceedFurtherOnConfirm = () => ProcessResultOfSelectFromListCore(dialog);
            }

            if (await _dialogProvider.ShowDialog(dialog))
            {
                // The id is a ListRecipe id or, for product masters, a ListProductMaster id, which
                // the material value view model matches against ListProduct.ProductMasterId.
                CreateAndSetMaterial(dialog.SelectedItem.Id);

                if (ShowMaterialFilterOption)
                {
                    MaterialFilterOption = _queryTypeName == "UsedInRecipeQueryDefinition" ? FormulaCompositionValueType.Percentage : FormulaCompositionUsage.OfferedIn;
                }
            }
        }

        private bool ProcessResultOfSelectFromListCore<T>(QueryDefinitionSelectEntityFromListDialogViewModel<T> queryDefinitionSelectEntityFromListDialogViewModel) where T : class, IListObject
        {
            var productMasterId = queryDefinitionSelectEntityFromListDialogViewModel.SelectedItem.Id;
            // SingleOrDefault yields null when the master has no active product and throws when
            // more than one matches.
            var activeProduct = _listObjectCache.Get<ListProduct>().SingleOrDefault(p => p.ProductMasterId == productMasterId && p.ActiveVersion);

            if (activeProduct == null)
            {
                // The message is shown over the selection dialog, and false is handed back to the
                // dialog's confirm check.
                _dialogProvider.ShowMessageBox(queryDefinitionSelectEntityFromListDialogViewModel, BestmixToken.ErrMsg_ProductMasterWithoutActiveProduct);
                return false;
            }

            return true;
        }

        private void ResetStateAfterChangingMaterialTypeOrMaterial()
        {
            // The filter option is cleared first so its setter runs. SubViewModel is then set to
            // null to discard whatever the factory built for the null option.
            MaterialFilterOption = null;
            SubViewModel = null;
        }

        /// <summary>
        /// Called without an argument, this raises the name of the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
