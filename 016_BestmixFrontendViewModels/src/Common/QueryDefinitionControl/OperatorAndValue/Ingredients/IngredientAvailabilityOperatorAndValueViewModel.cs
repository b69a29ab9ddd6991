/*
 * Edits an ingredient availability filter, made of an availability operator plus a set of sites
 * chosen in a list dialog. The operator defaults to Available, and the site value starts as an
 * empty selection combined with the And operator name. SelectSites offers only sites the user may
 * read, narrowed further by the permission set for the SiteId field of ingredient production
 * properties. When the dialog is confirmed, Value is replaced by an all-selected or a
 * some-selected value, depending on whether the dialog's root folder was ticked. Assigning
 * Operator or Value clears that part's error flag, and Validate sets both flags again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAvailabilityOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly PermissionSet _permissions;
        private IngredientAvailabilityValueViewModel _value;
        private IngredientAvailabilityFilterOperator _operator;

        public event PropertyChangedEventHandler PropertyChanged;

        public IngredientAvailabilityOperatorAndValueViewModel(IDialogProvider dialogProvider, IListObjectCache listObjectCache, PermissionSet permissions)
        {
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;
            _permissions = permissions;
            // Offers every value of the availability operator enum.
            Operators = NorrorelEnum.GetAll<IngredientAvailabilityFilterOperator>().ToReadOnlyCollection();
            Operator = IngredientAvailabilityFilterOperator.Available;
            SelectSitesCommand = new RelayCommand(SelectSites);
            // Starts with no sites and the And operator name, so Validate flags the value unless
            // that empty value reports AllSelected.
            Value = IngredientAvailabilityValueViewModel.CreateSomeSelected(new List<int>(), listObjectCache, DialogLogicalOperator.And.Name, permissions);
        }

        public RelayCommand SelectSitesCommand { get; }

        public IReadOnlyCollection<IngredientAvailabilityFilterOperator> Operators { get; }

        public IngredientAvailabilityFilterOperator Operator
        {
            get => _operator;
            set
            {
                if (Equals(_operator, value))
                    return;

                _operator = value;
                OnPropertyChanged(nameof(Operator));
                // Any change of operator clears the error, including a change to null; Validate
                // flags a null operator again.
                OperatorHasErrors = false;
            }
        }

        public bool OperatorHasErrors
        {
            get => _operatorHasErrors;
            set
            {
                if (_operatorHasErrors == value)
                    return;

                _operatorHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(OperatorHasErrors));
            }
        }
        private bool _operatorHasErrors;

        /// <summary>
        /// Reads through Value, which is why the Value setter also raises a change for SiteIds.
        /// </summary>
        public List<int> SiteIds => Value.SiteIds;

        public IngredientAvailabilityValueViewModel Value
        {
            get => _value;
            set
            {
                if (Equals(_value, value))
                    return;

                _value = value;
                OnPropertyChanged(nameof(SiteIds));
                OnPropertyChanged(nameof(Value));
                // A newly assigned value is treated as valid until Validate runs.
                ValueHasErrors = false;
            }
        }

        public bool ValueHasErrors
        {
            get => _valueHasErrors;
            private set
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
        /// Unlike the allergen editors, this view-model has no child editor, so only its own two
        /// flags count.
        /// </summary>
        public bool HasErrors => OperatorHasErrors || ValueHasErrors;

        public void Validate()
        {
            OperatorHasErrors = Operator is null;
            // && binds tighter than ||, so the value is in error when it is absent, or when not
            // all sites are selected and no ids are listed. For example, AllSelected with an empty
            // list is valid, while a some-selected value with an empty list is an error.
            ValueHasErrors = Value == null || !Value.AllSelected && Value.SiteIds.IsNullOrEmpty();
        }

        private async Task SelectSites(object obj)
        {
            // Drops sites without read permission and the entry with Id -1, then keeps only the
            // sites that the permission set allows to be read through the SiteId property of
            // IngredientProductionProperty.
            var sites = _listObjectCache.Get<ListSite>().Where(s => s.HasReadPermission && s.Id != -1).ToList();
            sites = _permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientProductionProperty, "SiteId", EntityPermission.Read).ToList();

            var context = new SelectFromListContext<ListSite>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false,
                CustomItems = sites
            };

            // The same two conditions are also given to the dialog as a filter on its list.
            var filter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, -1);
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

            // The current operator name and SiteIds are passed to the dialog together.
            var selectOperatorName = Value.SelectedOperatorName;
            var dlg = new Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs.QueryDefinitionSelectEntityFromListDialogViewModel<ListSite>(filter, context, true, Value.SiteIds, null,
                null, true, selectOperatorName);

            // A cancelled dialog leaves Value and its error flag as they were.
            if (await _dialogProvider.ShowDialog(dlg))
            {
                var ids = dlg.SelectedItems.Select(r => r.Id).ToList();
                // A null FolderNavigation counts as an unticked root folder.
                if (dlg.SelectFromListViewModel.FolderNavigation?.RootFolderIsChecked ?? false)
                {
                    // Both branches go through the Value setter, which raises SiteIds and clears
                    // ValueHasErrors.
                    Value = IngredientAvailabilityValueViewModel.CreateAllSelected(ids, _listObjectCache, dlg.SelectedDialogLogicalOperatorName, _permissions);
                }
                else
                {
                    Value = IngredientAvailabilityValueViewModel.CreateSomeSelected(ids, _listObjectCache, dlg.SelectedDialogLogicalOperatorName, _permissions);
                }
            }
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
