/*
 * Shows a parameter's list values as grid rows with a checkbox each, so the user can tick which
 * codes are selected. The constructor stores the parameter, the caller's own selected codes and
 * optional inherited codes. OnInitialized then reloads the parameter by id, builds one row per
 * list value, and only after that builds the grid bound to those rows. Rows whose code is
 * inherited come up ticked and cannot be edited. Ticking or unticking an editable row adds or
 * removes its code in the same set object the caller passed in, so the caller sees the changes
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Common;

public class SelectFieldListCodesDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    #region variables
    
    private int _parameterId;
    private ListParameter _selectedParameter;
    /// <summary>
    /// Holds the very set instance given to the constructor, and OnSelectFieldListCodes edits it in
    /// place rather than replacing it.
    /// </summary>
    private HashSet<string> _selectedFieldListCodes;
    /// <summary>
    /// Codes chosen elsewhere; the constructor swaps a null argument for an empty set, so this is a
    /// set from then on.
    /// </summary>
    private HashSet<string> _inheritedSelectedFieldListCodes;
    private NorrorelObservableCollection<ParameterFieldListItem> _parameterFieldListItems;
    private NorrorelGridContext<ParameterFieldListItem> _parameterFieldListItemsContext;
    
    #endregion
    
    #region properties
    
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value) return;
            _parameterId = value;
            OnPropertyChanged(nameof(ParameterId));
        }
    }
    
    public ListParameter SelectedParameter
    {
        get => _selectedParameter;
        private set
        {
            if (Equals(_selectedParameter, value)) return;
            _selectedParameter = value;
            // the display token is taken from the selected parameter
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(SelectedParameter));
        }
    }
    
    public HashSet<string> SelectedFieldListCodes
    {
        get => _selectedFieldListCodes;
        set
        {
            if (Equals(_selectedFieldListCodes, value)) return;
            _selectedFieldListCodes = value;
            OnPropertyChanged(nameof(AllSelectedFieldListCodes));
            OnPropertyChanged(nameof(SelectedFieldListCodes));
        }
    }
    
    public HashSet<string> InheritedSelectedFieldListCodes
    {
        get => _inheritedSelectedFieldListCodes;
        set
        {
            if (Equals(_inheritedSelectedFieldListCodes, value)) return;
            _inheritedSelectedFieldListCodes = value;
            OnPropertyChanged(nameof(AllSelectedFieldListCodes));
            OnPropertyChanged(nameof(InheritedSelectedFieldListCodes));
        }
    }
    
    /// <summary>
    /// Built anew on every read, so changes made to the returned set are lost; for example selected
    /// {A} and inherited {B} give {A, B}.
    /// </summary>
    public HashSet<string> AllSelectedFieldListCodes => SelectedFieldListCodes
        .Union(InheritedSelectedFieldListCodes)
        .ToHashSet();

    
    public NorrorelObservableCollection<ParameterFieldListItem> ParameterFieldListItems
    {
        get => _parameterFieldListItems;
        set
        {
            if (Equals(_parameterFieldListItems, value)) return;
            _parameterFieldListItems = value;
            OnPropertyChanged(nameof(ParameterFieldListItems));
        }
    }
    
    public NorrorelGridContext<ParameterFieldListItem> ParameterFieldListItemsContext
    {
        get => _parameterFieldListItemsContext;
        set
        {
            if (Equals(_parameterFieldListItemsContext, value)) return;
            _parameterFieldListItemsContext = value;
            OnPropertyChanged(nameof(ParameterFieldListItemsContext));
        }
    }
    

    public override NorrorelImage Image => BestmixDomainType.Parameter.Image;
    
    /// <summary>
    /// Null until a parameter has been set, because of the null-conditional access.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => SelectedParameter?.DisplayToken;
    
    #endregion

    #region constructor

    /// <summary>
    /// parameter must not be null, since its Id is read right away to fill ParameterId.
    /// </summary>
    public SelectFieldListCodesDialogViewModel(ListParameter parameter, HashSet<string> selectedFieldListCodes, HashSet<string> inheritedSelectedFieldListCodes = null)
    {
        UseModernStyle = false;
        SelectedParameter = parameter;
        ParameterId = parameter.Id;
        SelectedFieldListCodes = selectedFieldListCodes;
        InheritedSelectedFieldListCodes = inheritedSelectedFieldListCodes ?? new HashSet<string>();
    }
    #endregion
    
    #region events
    
    public override async Task OnInitialized()
    {
        NotifyOfPropertyChange(nameof(DisplayToken));
        // Rows must exist before CreateGridCtx runs, because it hands ParameterFieldListItems to
        // the grid as its items.
        await CreateAvailableFieldListItems();
        CreateGridCtx();
        await base.OnInitialized();
    }
    #endregion

    #region methods
    
    private async Task CreateAvailableFieldListItems()
    {
        // Replaces the parameter given to the constructor with a copy loaded by id, so the rows
        // come from the freshly loaded list values; First throws if the call returns nothing.
        var parameters = await ApiClient.GetListObjects<ListParameter>(ApiFilter.ForId(ParameterId));
        SelectedParameter = parameters.First();
        
        var items = new List<ParameterFieldListItem>();
        foreach (var fieldListValue in SelectedParameter.ListValues)
        {
            // Codes are matched ignoring case: with inherited code "abc", a list value coded "ABC"
            // is ticked and also marked inherited.
            var item = new ParameterFieldListItem(ParameterId)
            {
                ParameterFieldListCode = fieldListValue.Code,
                ParameterFieldListValue = fieldListValue.Value.ToString(),
                IsSelected = AllSelectedFieldListCodes.Contains(fieldListValue.Code, StringComparer.OrdinalIgnoreCase)
            };
            // Inherited rows are ticked whatever the caller's set holds, and the grid later makes
            // them read-only.
            if (InheritedSelectedFieldListCodes.Contains(fieldListValue.Code, StringComparer.OrdinalIgnoreCase))
                item.IsInherited = true;
            items.Add(item);
        }
        ParameterFieldListItems = new NorrorelObservableCollection<ParameterFieldListItem>(items);
    }
    
    private void CreateGridCtx()
    {
        var ctx = new NorrorelGridContext<ParameterFieldListItem>();
        // Only the checkbox column can be edited, and only on rows that are not inherited; each
        // user edit goes to OnSelectFieldListItem.
        ctx.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, isEditable: true,
                onGridCellUserEdited: OnSelectFieldListItem)
            .WithDynamicIsReadonly<ParameterFieldListItem>(x => x.IsInherited);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ParameterFieldListCode);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.ParameterFieldListValue);
        
        // Column layout and similar grid settings are kept per user under this key.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.DeclarationSet_SelectFieldListCodesGridDialog);
        
        ctx.Items = ParameterFieldListItems;
        ParameterFieldListItemsContext = ctx;
    }
    
    /// <summary>
    /// Reads the row's IsSelected to choose between Add and Remove; these use the caller's set
    /// comparer, not the case-insensitive match used when the rows were built. Rows of any other
    /// type are ignored.
    /// </summary>
    private Task OnSelectFieldListItem(RowCellValue value)
    {
        if (value.CurrentRow is ParameterFieldListItem item)
        {
           if (item.IsSelected)
               SelectedFieldListCodes.Add(item.ParameterFieldListCode);
           else
               SelectedFieldListCodes.Remove(item.ParameterFieldListCode);
        }

        return Task.CompletedTask;
    }
    #endregion
    
    /// <summary>
    /// One grid row per list value of the parameter; ParameterId is copied from the dialog.
    /// </summary>
    public class ParameterFieldListItem(int parameterId)
    {
        public int ParameterId { get; set; } = parameterId;
        public string ParameterFieldListCode { get; set; }
        public string ParameterFieldListValue { get; set; }
        public bool IsInherited { get; set; }
        public bool IsSelected { get; set; }
    }
}
