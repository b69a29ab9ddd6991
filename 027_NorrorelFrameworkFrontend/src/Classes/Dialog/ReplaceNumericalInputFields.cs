/*
 * Form state for a replace dialog on numeric values: the chosen replace option, the row selection,
 * new int and double inputs, and the old values. The option and the row selection are stored as
 * name strings, which are serialized; the typed properties are resolved from those names on each
 * read and kept out of JSON. Every setter returns early on an equal value and otherwise raises
 * PropertyChanged. A name setter also raises the change for its typed property, so bindings to
 * either form stay in step.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Newtonsoft.Json;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Dialog;

[AddINotifyPropertyChangedInterface]
public class ReplaceNumericalInputFields : IHasFieldErrors, IReplaceInputFields, INotifyPropertyChanged
{
    public ReplaceNumericalInputFields()
    {
        // Assigns through the typed setters, which store the Add and AllRows names.
        SelectedReplaceOption = NorrorelReplaceDialogOption.Add;
        NorrorelReplaceRowSelection = NorrorelReplaceRowSelection.AllRows;

        FieldErrors = new NorrorelFieldErrors();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Ignored by JSON because the state persists through SelectedReplaceOptionName.
    /// </summary>
    [JsonIgnore]
    public NorrorelReplaceDialogOption SelectedReplaceOption
    {
        get { return NorrorelReplaceDialogOption.GetByName(SelectedReplaceOptionName); }
        set
        {
            // Compares against the value resolved from the current name, so setting the same
            // option again stores nothing and raises nothing.
            if (Equals(SelectedReplaceOption, value))
            {
                return;
            }

            // A null option stores a null name.
            SelectedReplaceOptionName = value?.Name;
            OnPropertyChanged(nameof(SelectedReplaceOption));
        }
    }

    [JsonIgnore]
    public NorrorelReplaceRowSelection NorrorelReplaceRowSelection
    {
        get { return NorrorelReplaceRowSelection.GetByName(NorrorelReplaceRowSelectionName); }
        set
        {
            if (Equals(NorrorelReplaceRowSelection, value))
            {
                return;
            }

            NorrorelReplaceRowSelectionName = value?.Name;
            OnPropertyChanged(nameof(NorrorelReplaceRowSelection));
        }
    }

    [RequiredField]
    public string SelectedReplaceOptionName
    {
        get { return _selectedReplaceOptionName; }
        set
        {
            if (_selectedReplaceOptionName == value)
            {
                return;
            }

            _selectedReplaceOptionName = value;
            // The typed property is derived from this name, so it is announced as changed too.
            OnPropertyChanged(nameof(SelectedReplaceOption));
            OnPropertyChanged(nameof(SelectedReplaceOptionName));
        }
    }

    public string NorrorelReplaceRowSelectionName
    {
        get { return _norrorelReplaceRowSelectionName; }
        set
        {
            if (_norrorelReplaceRowSelectionName == value)
            {
                return;
            }

            _norrorelReplaceRowSelectionName = value;
            // Same pairing as for the option: the typed row selection is derived from this name.
            OnPropertyChanged(nameof(NorrorelReplaceRowSelection));
            OnPropertyChanged(nameof(NorrorelReplaceRowSelectionName));
        }
    }

    public int? NumericIntInput
    {
        get { return _numericIntInput; }
        set
        {
            // Lifted == on int? treats two nulls as equal, so null to null raises nothing.
            if (_numericIntInput == value)
            {
                return;
            }

            _numericIntInput = value;
            OnPropertyChanged(nameof(NumericIntInput));
        }
    }

    public double? NumericDoubleInput
    {
        get { return _numericDoubleInput; }
        set
        {
            // Nullable.Equals uses double.Equals, which treats NaN as equal to NaN. With == a
            // repeated NaN would count as a change and raise the event each time.
            if (Nullable.Equals(_numericDoubleInput, value))
            {
                return;
            }

            _numericDoubleInput = value;
            OnPropertyChanged(nameof(NumericDoubleInput));
        }
    }

    public int? NumericIntOldValue
    {
        get { return _numericIntOldValue; }
        set
        {
            if (_numericIntOldValue == value)
            {
                return;
            }

            _numericIntOldValue = value;
            OnPropertyChanged(nameof(NumericIntOldValue));
        }
    }

    public double? NumericDoubleOldValue
    {
        get { return _numericDoubleOldValue; }
        set
        {
            if (Nullable.Equals(_numericDoubleOldValue, value))
            {
                return;
            }

            _numericDoubleOldValue = value;
            OnPropertyChanged(nameof(NumericDoubleOldValue));
        }
    }

    /// <summary>
    /// Created once in the constructor and never replaced; only its contents can change.
    /// </summary>
    public NorrorelFieldErrors FieldErrors { get; }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private string _selectedReplaceOptionName;
    private string _norrorelReplaceRowSelectionName;
    private int? _numericIntInput;
    private double? _numericDoubleInput;
    private int? _numericIntOldValue;
    private double? _numericDoubleOldValue;
}
