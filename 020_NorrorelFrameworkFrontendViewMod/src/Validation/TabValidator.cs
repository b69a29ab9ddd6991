/*
 * Keeps the tab and sub-tab error flags of an edit view model current by validating a tab's fields
 * when the user leaves it. StartListeningToTabChanges records the current tab index, sub-tab index
 * and active item, then subscribes to property changes. Each change validates the tab just left,
 * then records the new selection. ValidateAllTabs runs the same checks over every indexed tab and
 * every item screen. For each tab the field names are collected and foreign key ids are added. The
 * validator runs unless only a refresh is asked for, and the entity's field errors set the flag.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.ViewModels.Validation;

public class TabValidator<T> where T : class, IDomainObject
{
    private readonly EditViewModelBase<T> _viewModel;
    private IScreen _previousActiveItem;
    private int? _previousSelectedTabIndex;
    private int? _previousSelectedSubTabIndex;
    public IValidator Validator => _viewModel?.Validator;
    public T Entity => _viewModel?.Entity;

    public TabValidator(EditViewModelBase<T> viewModel)
    {
        _viewModel = viewModel;
    }

    public void StartListeningToTabChanges()
    {
        // Unsubscribes first so repeated calls never attach the handler twice.
        StopListeningToTabChanges();

        _previousActiveItem = _viewModel.ActiveItem;
        if (_viewModel is IHasTabIndexValidation tabViewModel)
            _previousSelectedTabIndex = tabViewModel.SelectedTabIndex;
        if (_viewModel is IHasSubTabIndexValidation subTabViewModel)
            _previousSelectedSubTabIndex = subTabViewModel.SelectedSubTabIndex;

        _viewModel.PropertyChanged += RootViewModelPropertyChanged;
    }

    public void StopListeningToTabChanges()
    {
        _viewModel.PropertyChanged -= RootViewModelPropertyChanged;
    }

    public async Task ValidateAllTabs(bool onlyRefresh = false)
    {
        if (Validator != null)
        {
            if (_viewModel is IHasTabIndexValidation tabViewModel)
            {
                // Indexed tabs run first, then every item screen, each awaited in turn rather than
                // concurrently.
                for (int tabIndex = 0; tabIndex < tabViewModel.TabErrors.Length; tabIndex++)
                {
                    await ValidateTab(tabIndex, onlyRefresh);
                }
            }
            foreach (IScreen tab in _viewModel.Items)
            {
                await ValidateTab(tab, onlyRefresh);
            }
        }
    }
    
    /// <summary>
    /// Each branch validates the selection being left before storing the new one, so the flags
    /// describe the tab the user just left.
    /// </summary>
    private async void RootViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_viewModel is IHasTabIndexValidation tabViewModel && e.PropertyName == nameof(IHasTabIndexValidation.SelectedTabIndex))
        {
            await ValidateTab(_previousSelectedTabIndex);
            _previousSelectedTabIndex = tabViewModel.SelectedTabIndex;
        }

        if (_viewModel is IHasSubTabIndexValidation subTabViewModel &&
            e.PropertyName == nameof(IHasSubTabIndexValidation.SelectedSubTabIndex))
        {
            // Uses the stored tab index, which after a tab change already holds the newly selected
            // tab.
            await ValidateSubTab(_previousSelectedTabIndex, _previousSelectedSubTabIndex);
            _previousSelectedSubTabIndex = subTabViewModel.SelectedSubTabIndex;
        }

        // A TabErrorStateToogle change re-validates the sub-tab that the previously active item
        // last had selected.
        if (_viewModel is IHasSubTabsOnActiveItem &&
            _previousActiveItem is IHasSubTabIndexActiveItemValidation hasSubTabOnActiveItem &&
            e.PropertyName == nameof(IHasSubTabsOnActiveItem.TabErrorStateToogle))
        {
            await ValidateSubTab(hasSubTabOnActiveItem);
        }

        if (e.PropertyName == nameof(EditViewModelBase<T>.ActiveItem))
        {
            await ValidateTab(_previousActiveItem);
            _previousActiveItem = _viewModel.ActiveItem;
        }
    }

    private async Task ValidateTab(int? tabIndex, bool onlyRefresh = false)
    {
        if (!tabIndex.HasValue)
            return;
        
        if (Entity == null)
            return;

        if (_viewModel is IHasTabIndexValidation hasTabIndex)
        {
            List<string> fieldsToValidate = hasTabIndex.GetFieldsOnTab(tabIndex.Value).Where(x => x != null).ToList();
            this.AddForeignKeys(fieldsToValidate);
            // With onlyRefresh, the flags are recomputed from existing field errors without
            // running the validator.
            if (!onlyRefresh && Validator != null)
            {
                await Validator.Validate(Entity, fieldsToValidate);
            }
            if (hasTabIndex.TabErrors != null)
            {
                // An entity without FieldErrors counts the tab as error-free.
                bool hasErrors = Entity.FieldErrors?.HasErrors(fieldsToValidate) ?? false;
                hasTabIndex.TabErrors[tabIndex.Value] = hasErrors;
                _viewModel.NotifyOfPropertyChange(nameof(hasTabIndex.TabErrors));
            }
        }

        // The lifted comparison is false when SubTabErrors is null or too short. With three
        // entries, tab index 3 skips sub-tabs while index 2 validates each of its sub-tabs.
        if (_viewModel is IHasSubTabIndexValidation hasSubTabIndex && hasSubTabIndex.SubTabErrors?.Length > tabIndex)
        {
            int subTabCount = hasSubTabIndex.SubTabErrors[tabIndex.Value].Length;
            for (int subTabIndex = 0; subTabIndex < subTabCount; subTabIndex++)
            {
                await ValidateSubTab(tabIndex, subTabIndex, onlyRefresh);
            }
        }
    }

    private async Task ValidateSubTab(int? tabIndex, int? subTabIndex, bool onlyRefresh = false)
    {
        if (!tabIndex.HasValue || !subTabIndex.HasValue)
            return;

        if (Entity == null)
            return;

        if (_viewModel is IHasSubTabIndexValidation hasSubTabIndex && hasSubTabIndex.SubTabErrors?.Length > tabIndex)
        {
            List<string> fieldsToValidate = hasSubTabIndex.GetFieldsOnSubTab(tabIndex.Value, subTabIndex.Value).Where(x => x != null).ToList();
            this.AddForeignKeys(fieldsToValidate);
            if (!onlyRefresh && Validator != null) 
            {
                await Validator.Validate(Entity, fieldsToValidate);
            }
            var subTabHasErrors = Entity.FieldErrors.HasErrors(fieldsToValidate);
                
            hasSubTabIndex.SubTabErrors[tabIndex.Value][subTabIndex.Value] = subTabHasErrors;
            _viewModel.NotifyOfPropertyChange(nameof(hasSubTabIndex.SubTabErrors));
        }
    }
    
    private async Task ValidateSubTab(IHasSubTabIndexActiveItemValidation subTab, bool onlyRefresh = false)
    {
        if (Entity == null)
            return;

        // Validates the sub-tab this item had selected before, writing into the item's own
        // TabErrors array; the change is announced only when the item is a PropertyChangedBase.
        List<string> fieldsToValidate = subTab.GetFieldsOnSubTab(subTab.PreviousSelectedSubTabIndex).Where(x => x != null).ToList();
        this.AddForeignKeys(fieldsToValidate);
        if (!onlyRefresh && Validator != null)
        {
            await Validator.Validate(Entity, fieldsToValidate);
        }
        
        bool subTabHasErrors = Entity.FieldErrors.HasErrors(fieldsToValidate);

        subTab.TabErrors[subTab.PreviousSelectedSubTabIndex] = subTabHasErrors;
        (subTab as PropertyChangedBase)?.NotifyOfPropertyChange(nameof(subTab.TabErrors));
    }

    private async Task ValidateTab(IScreen tab, bool onlyRefresh = false)
    {
        if (Entity == null)
            return;

        if (tab is IHasCustomTabValidation customValidation)
        {
            // Custom validation takes precedence; Validate returning true means valid, so the flag
            // is its negation.
            customValidation.HasTabValidationErrors = !(await customValidation.Validate());
        }
        else if (tab is IHasFieldsForValidation hasFields)
        {
            List<string> fieldsToValidate = hasFields.GetFieldsForValidation().Where(x => x != null).ToList();
            this.AddForeignKeys(fieldsToValidate);
            if (!onlyRefresh && Validator != null)
            {
                await Validator.Validate(Entity, fieldsToValidate);
            }

            hasFields.HasTabValidationErrors = Entity.FieldErrors?.HasErrors(fieldsToValidate) ?? false;
        }
    }

    /// <summary>
    /// For each entity property marked with ForeignKeyIdAttribute, adds its name when the related
    /// object property it belongs to is already in the list. The id is then validated and counted
    /// together with that object field on the tab. The list is changed in place.
    /// </summary>
    protected void AddForeignKeys(List<string> fieldsToValidate)
    {
        IEnumerable<string> foreignKeyPropertyNames = Entity.GetType().GetPropertiesWithAttribute<Norrorel.Framework.Attributes.DomainPropertyAttributes.ForeignKeyIdAttribute>().Select(x => x.Key);
        foreach (string property in foreignKeyPropertyNames)
        {
            string foreignObjectPropertyName = ValidatorHelper.GetForeignObjectPropertyName(ValidatorHelper.GetPropertyInfo<T>(property));
            if (fieldsToValidate.Contains(foreignObjectPropertyName))
            {
                fieldsToValidate.Add(property);
            }
        }
    }

    public List<string> GetBoundFields(params INorrorelFormContext[] formContexts)
    {
        return GetBoundFields(formContexts.ToList());
    }

    /// <summary>
    /// Skips null form contexts and returns each value binding path once, in first-seen order.
    /// </summary>
    public List<string> GetBoundFields(IEnumerable<INorrorelFormContext> formContexts)
    {
        return formContexts.Where(x => x != null).SelectMany(x => x.FormFields.Select(y => y.ValueBindingPath)).Distinct()
            .ToList();
    }
}
