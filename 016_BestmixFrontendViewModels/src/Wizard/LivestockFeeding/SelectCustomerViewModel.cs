using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding
{
    public class SelectCustomerViewModel : WizardExPageViewModelBase
    {
        private readonly List<ListCustomer> _customers;
        private int? _preSelectCustomerId;
        private readonly WorkingDataSet _wds;
        private bool _initialized;
        
        public ISharedLivestockFeeding SharedState {get;}
        public bool HasCustomers { get; }

        /// <summary>
        /// The child view model for the Customer selection.
        /// </summary>
        public NorrorelGridContext<SelectionValue<ListCustomer>> SelectionGridContext
        {
            get;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The child view model for the folder navigation.
        /// </summary>
        public FolderNavigationViewModel<ListCustomer> FolderNavigation
        {
            get;
            private set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// user settings for the folder control if there is one in this view 
        /// </summary>
        public IControlUserSetting NavigationUserSettings
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The NorrorelTranslateToken for the DomainType of this WizardPage.
        /// This token is used to localize nouns.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken { get; }
        
        /// <summary>
        /// The collection of items that can be selected.
        /// </summary>
        public NorrorelObservableCollection<SelectionValue<ListCustomer>> SelectionValues { get; } = [];
        
        public SelectCustomerViewModel(ISharedLivestockFeeding sharedState,List<ListCustomer> customers, int? preSelectCustomerId)
        {
            SharedState = sharedState;
            DisplayToken = BestmixDomainType.Customer.TranslateToken;
            _customers = customers;
            _preSelectCustomerId = preSelectCustomerId;
            Header = BestmixToken.Select_Customer;
            // IsNullOrEmpty covers a null list too, so a null customers argument leaves the page
            // empty instead of failing in the constructor.
            HasCustomers = !_customers.IsNullOrEmpty();
            _wds = new WorkingDataSet(ClientContext);
            
            NavigationUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_Customer_Navigation);

            // With no customers, the grid and folder navigation stay null, which is why later code
            // checks SelectionGridContext for null.
            if (HasCustomers)
            {
                SelectionValues.Clear();
                SelectionValues.AddRange(_customers.Select(c => new SelectionValue<ListCustomer>(c)));
                FolderNavigation = CreateCustomerFolderNavigation();
                SelectionGridContext = CreateSelectionContext();
            }
        }
        
        /// <summary>
        /// Called each time the page is activated.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (!_initialized)
            {
                _initialized = true;
            }
            
            // Pending changes force a full reselection. The flag is reset before the call so it
            // runs only once per change.
            if (SharedState.HasPendingChanges)
            {
                SharedState.HasPendingChanges = false;
                await SetPreselectedCustomer();
            }
            else
            {
                if (SharedState.Configuration.Settings.FeedingLivestockCustomerId is not null && SharedState.Configuration.Settings.FeedingLivestockCustomer.HasReadPermission && !SelectionValues.Any(v=>v.IsSelected) && SelectionValues.Any(sv=>sv.Value.Id == SharedState.Configuration.Settings.FeedingLivestockCustomerId.Value))
                {
                    // The stored id must be among the loaded customers for it to be selected. This
                    // branch only runs when no row is selected yet, so a choice the user made in
                    // this session is never overwritten.
                    SelectionValues.First(sv=>sv.Value.Id == SharedState.Configuration.Settings.FeedingLivestockCustomerId.Value).IsSelected = true;
                    if (SelectionGridContext != null)
                    {
                        SelectionGridContext.CurrentItem = SelectionGridContext.SelectedItem =
                            SelectionValues.First(s => s.IsSelected);
                        FocusSelectedCustomer();
                    }
                    
                }
            }
        }

        /// <summary>
        /// This method selects the entry on the HMI, which is currently marked in the customer selection.
        /// </summary>
        public async void FocusSelectedCustomer()
        {
            // Scrolling is posted to the dispatcher so it runs after the grid has handled the new
            // selected item. Because the method is async void, any exception here is raised on the
            // synchronization context and is not returned to the caller.
            await Dispatcher.CurrentDispatcher.InvokeAsync(() => {
                SelectionGridContext?.ScrollSelectedItemIntoView.Invoke();
            });
        }

        private async Task SetPreselectedCustomer()
        {
            // Every row is deselected and the grid's current and selected item are cleared first,
            // so a customer from an earlier pass never stays marked next to the new one.
            SelectionValues.ForEach(sv => sv.IsSelected = false);

            if(SelectionGridContext!=null)SelectionGridContext.CurrentItem = SelectionGridContext.SelectedItem = null;
            
            // A stored customer is kept only when it is readable. Otherwise the fallback order is
            // the working data set customer (only when greater than zero), then the id passed to
            // the constructor, and that choice is sent to the backend through
            // SyncLivestockCustomer.
            var customerId = SharedState.Configuration.Settings.FeedingLivestockCustomerId is not null && SharedState.Configuration.Settings.FeedingLivestockCustomer.HasReadPermission ? SharedState.Configuration.Settings.FeedingLivestockCustomerId : null;
            
            if (customerId == null)
            {
                if (_wds.CustomerId > 0)
                {
                    customerId = _wds.CustomerId;
                }else if (_preSelectCustomerId!=null)
                {
                    customerId = _preSelectCustomerId;
                }
                
                if (customerId != null)
                {
                    await ExecuteFunction(ApiFunction.SyncLivestockCustomer, SharedState.Configuration, new FunctionArgument().WithInt(customerId), null);
                }
            }
            
            // This is raised even when no customer could be resolved, so the dependent pages
            // always reload after pending changes.
            SharedState.CustomerChanged = true;

            var availableCustomerIds = (_customers ?? new List<ListCustomer>()).Select(c => c.Id).ToHashSet();
            
            // The guard on _initialized is always true here, because OnActivated sets the flag
            // before calling this method. Checking the id against the loaded customers keeps the
            // later First call from throwing when the stored id is not in this page's list.
            if (_initialized && customerId is not null && availableCustomerIds.Contains(customerId.Value))
            {
                SelectionValues.First(sv => sv.Value.Id == customerId.Value).IsSelected = true;
                if (SelectionGridContext != null)
                {
                    SelectionGridContext.CurrentItem = SelectionGridContext.SelectedItem =
                        SelectionValues.First(s => s.IsSelected);
                }
            }
        }

        /// <summary>
        /// This method is called each time the user clicks the 'Finish' button.
        /// It should apply all changes to the Business layer.
        /// </summary>
        /// <returns>True if a customer has been selected.</returns>
        public override async Task<bool> OnBeforeTryFinishFast()
        {
            // Finishing straight from here still applies any pending reselection first. Otherwise
            // the check below would test a stale customer id.
            if (SharedState.HasPendingChanges)
            {
                await SetPreselectedCustomer();
            }

            // Unlike EvaluatePage, this check ignores read permission and only requires a stored
            // customer id.
            if ( SharedState.Configuration.Settings.FeedingLivestockCustomerId is null)
                return false;

            return true;
        }
        
        /// <summary>
        /// A new NorrorelGridContext with needed UI Setup (filter button, warning condition, ...)
        /// </summary>
        private NorrorelGridContext<SelectionValue<ListCustomer>> CreateSelectionContext()
        {
            var selectionContext = new NorrorelGridContext<SelectionValue<ListCustomer>>();
            selectionContext.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, OnRowIsSelectedEdited).WithDynamicIsReadonly<SelectionValue<ListCustomer>>(r=>r.IsReadOnly);
            selectionContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
            selectionContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
            selectionContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText).WithIsVisible(false);
            selectionContext.DynamicItems = () => SelectionValues;
            selectionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_Customer_Grid);
            return selectionContext;
        }
        
        /// <summary>
        /// new NavigationModel for the CustomerSelection in the LF-Wizard
        /// </summary>
        private FolderNavigationViewModel<ListCustomer> CreateCustomerFolderNavigation()
        {
            var folderNavigation = new FolderNavigationViewModel<ListCustomer>(_customers, CustomerFolderChanged);
            
            return folderNavigation;
        }
        
        /// <summary>
        /// Handles folder changes in the UI and keeps the Customer-Selection and Navigation aligned.
        /// </summary>
        private void CustomerFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
        {
            // A folder whose HierarchicalId is -1, or no folder at all, acts as the root and shows
            // customers from all folder ids. Any other folder filters the grid to its own id only.
            var f = folder is not null && folder.HierarchicalId != -1
                ? new NorrorelFilter<SelectionValue<ListCustomer>>(x => x.Value.FolderId, folder.Id)
                : new NorrorelFilter<SelectionValue<ListCustomer>>(x => x.Value.FolderId, allFolderIds, false);
            SelectionGridContext.FixedFilter = f;
        }

        private async Task OnRowIsSelectedEdited(RowCellValue arg)
        {
            if (arg.CurrentRow is SelectionValue<ListCustomer> sv)
            {
                // All rows are made read-only while the other selections are cleared, so further
                // checkbox edits cannot interleave with this pass. Afterwards at most one row
                // stays selected.
                SelectionValues.ForEach(sv => sv.IsReadOnly = true);
                
                if (sv.IsSelected)
                {
                    SelectionValues.Where(x => x.IsSelected && x.Value.Id != sv.Value.Id).ForEach(x=>x.IsSelected = false);
                }
                
                SelectionValues.ForEach(sv => sv.IsReadOnly = false);
                
                // Unticking a row sends null, which clears the stored customer in the
                // configuration.
                var arg1 = sv.IsSelected ? sv.Id : (int?)null;

                await ExecuteFunction(ApiFunction.SyncLivestockCustomer, SharedState.Configuration,  new FunctionArgument().WithInt(arg1), null);

                // When the stored customer no longer matches the customer in shared state, or is
                // null after a deselect, the cached customer and its ration selection are dropped,
                // so the later pages never work with rations of another customer.
                if ( SharedState.Configuration.Settings.FeedingLivestockCustomerId is null || SharedState.Configuration.Settings.FeedingLivestockCustomerId != SharedState.Customer?.Id )
                {
                    SharedState.Customer = null;
                    SharedState.LivestockRationSelection.Clear();
                }
                
                SharedState.CustomerChanged = true;
            }
        }
                
        /// <summary>
        /// This method is called when the user tries to move from this WizardPage to the next one.
        /// It should return false if the user is not allowed to move on because of errors.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            await Task.CompletedTask;
            
            Errors.Clear();
            
            // A stored customer without read permission counts as no selection, so the user cannot
            // move on past an unreadable customer.
            if (SharedState.Configuration.Settings.FeedingLivestockCustomerId is null || !SharedState.Configuration.Settings.FeedingLivestockCustomer.HasReadPermission)
            {
                Errors.Add(
                    BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(
                        BestmixDomainType.Customer.TranslateToken));
                
                return false;
            }

            return true;
        }
    }
}
