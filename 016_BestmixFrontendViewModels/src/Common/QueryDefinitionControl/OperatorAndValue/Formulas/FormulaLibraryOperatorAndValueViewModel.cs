/*
 * Lets the user pick a list library in a dialog, then an operator and a single value from that
 * library's list values, and flags whichever of the three is missing when validated. The select
 * command opens a dialog filtered to two library subtypes. Confirming it sets Library, whose
 * setter builds a lookup grid over that library's list values and clears Value. Changing Operator
 * also clears Value, so a value is always chosen after its operator. Each error flag is cleared
 * when its own property is set, and each flag change also raises a change for HasErrors.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaLibraryOperatorAndValueViewModel :
    IOperatorAndValueViewModel,
    INotifyPropertyChanged
{
    /// <summary>
    /// Starts null-forgiven, but the constructor assigns IsIn through the property, so it is set
    /// before any caller can read it.
    /// </summary>
    private ForeignKeyFilterOperator _operator = null!;
    /// <summary>
    /// Stays null until the first non-null library is chosen, then is rebuilt for each new library.
    /// </summary>
    private NorrorelGridContext<LibraryListValue>? _listValuesContext;
    private ListLibrary? _library;
    private LibraryListValue? _value;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IDialogProvider _dialogProvider;

    public FormulaLibraryOperatorAndValueViewModel(
        IUserSettingsService userSettingsService, IDialogProvider dialogProvider)
    {
        _userSettingsService = userSettingsService;
        _dialogProvider = dialogProvider;
        SelectLibraryCommand = new RelayCommand(SelectLibrary);
        // Offers every ForeignKeyFilterOperator the enum helper returns, with IsIn as the default.
        Operators = NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
        // Goes through the setter, so the Value reset and error clearing run here too, before any
        // handler can be attached.
        Operator = ForeignKeyFilterOperator.IsIn;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public RelayCommand SelectLibraryCommand { get; }

    public NorrorelGridContext<LibraryListValue>? ListValuesContext
    {
        get => _listValuesContext;
        private set
        {
            if (Equals(_listValuesContext, value)) return;
            _listValuesContext = value;
            OnPropertyChanged();
        }
    }

    public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }

    public ListLibrary? Library
    {
        get => _library;
        set
        {
            if (Equals(_library, value)) return;
            _library = value;
            // LibraryWrapper and ShowOperatorAndListValueSelection are computed from Library, so
            // they need their own notifications or the view would keep showing stale text and
            // visibility.
            OnPropertyChanged(nameof(LibraryWrapper));
            OnPropertyChanged(nameof(ShowOperatorAndListValueSelection));
            OnPropertyChanged(nameof(Library));
            // Any assignment, including null, clears the library error; only Validate sets it
            // again.
            LibraryHasErrors = false;
            // Only a non-null library rebuilds the grid and clears Value, because a value from the
            // previous library's list would not belong to the new one; setting null leaves the old
            // grid and value in place.
            if (value != null)
            {
                ListValuesContext = CreateListValuesContext(value, _userSettingsService);
                Value = null;
            }
        }
    }

    /// <summary>
    /// A new wrapper is built on every read, so the view gets fresh display text after each Library
    /// change notification.
    /// </summary>
    public LibraryDisplayWrapper LibraryWrapper => new(Library);

    public ForeignKeyFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value)) return;
            _operator = value;
            OnPropertyChanged();
            // Clearing Value forces the user to pick the value again under the new operator.
            Value = null;
            OperatorHasErrors = false;
        }
    }

    public LibraryListValue? Value
    {
        get => _value;
        set
        {
            if (Equals(_value, value)) return;
            _value = value;
            OnPropertyChanged();
            ValueHasErrors = false;
        }
    }

    /// <summary>
    /// Sets each flag from whether its part is present; for example, with a library and operator
    /// chosen but no value, only ValueHasErrors becomes true, which makes HasErrors true.
    /// </summary>
    public void Validate()
    {
        LibraryHasErrors = Library == null;
        OperatorHasErrors = Operator == null;
        ValueHasErrors = Value == null;
    }

    /// <summary>
    /// Unlike the other two flags, this setter is public. It raises HasErrors first, then its own
    /// name.
    /// </summary>
    public bool LibraryHasErrors
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(LibraryHasErrors));
        }
    }

    public bool OperatorHasErrors
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(OperatorHasErrors));
        }
    }

    public bool ValueHasErrors
    {
        get;
        private set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValueHasErrors));
        }
    }

    public bool HasErrors => LibraryHasErrors || OperatorHasErrors || ValueHasErrors;

    public bool ShowOperatorAndListValueSelection => Library != null;

    /// <summary>
    /// Replaces Library only when the dialog returns true; cancelling keeps the current library,
    /// grid and value.
    /// </summary>
    private async Task SelectLibrary(object commandParameter)
    {
        var selectDialogContext = new SelectFromListContext<ListLibrary>
        {
            HideFolderNavigationPane = false,                
            HideSelectedItemsPane = false
        };
        // Matches libraries whose subtype equals either of the two field list types, combined with
        // Or.
        var filter = new NorrorelFilter<ListLibrary>(NorrorelBooleanOperator.Or,
            new NorrorelFilter<ListLibrary>(
                p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.TextTypeFieldList),
            new NorrorelFilter<ListLibrary>(
                p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.TextFormattedTypeFieldList));
        var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListLibrary>(
            filter, selectDialogContext);
        
        if (await _dialogProvider.ShowDialog(dialog))
        {
            Library = dialog.SelectedItem;
        }
    }
    
    /// <summary>
    /// Builds a single-select lookup grid with one unlabeled, left-aligned column showing each list
    /// value's DisplayValue, no headers and no filter row; the grid and the lookup editor keep
    /// separate user settings.
    /// </summary>
    private static NorrorelGridContext<LibraryListValue> CreateListValuesContext(
        ListLibrary library, IUserSettingsService userSettingsService)
    {
        var gridContext = new NorrorelGridContext<LibraryListValue>()
        {
            IsMultiSelect = false,
            ShowAutoFilterRow = false
        };
        // The chain returns the added field, so the final assignment sets that column's alignment.
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Empty, x => x.DisplayValue)
            .WithWidthInStars()
            .WithIsOneWayBinding()
            .HorizontalAlignment = NorrorelGridFieldAlignment.Left;
        gridContext.ShowColumnHeaders = false;
        gridContext.IsUsedInStandaloneLookupEdit = true;
        gridContext.Items = library.ListValues;
        gridContext.LookupDisplayMember = nameof(LibraryListValue.DisplayValue);
        gridContext.UserSettings = userSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.Library_ListValue_LookupGrid);
        gridContext.UserSettingsForLookupEdit = userSettingsService.Controls.GetOrCreateUserSetting(
            UserSettingKey.Library_ListValue_Lookup);

        return gridContext;
    }

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Gives the library picker a text to show; with no library it shows the translated
    /// entity-selection label for the Library domain type in lower case.
    /// </summary>
    public class LibraryDisplayWrapper
    {
        public LibraryDisplayWrapper(ListLibrary? library)
        {
            Library = library;
            if (library == null)
            {
                DisplayValue = NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(Domain.DomainTypes.BestmixDomainType.Library)
                    .TokenTranslatedValue;
            }
            else
            {
                DisplayValue = library.DisplayValue;
            }
        }

        public ListLibrary? Library { get; }

        public string DisplayValue { get; }

        /// <summary>
        /// Returning DisplayValue lets controls that show an object directly display the library's
        /// text.
        /// </summary>
        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
