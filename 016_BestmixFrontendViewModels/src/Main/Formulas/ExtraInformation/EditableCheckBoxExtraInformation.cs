/*
 * Exposes one named property of a source object as a bindable Value for a check box. Reads go
 * through reflection on that property, and writes go to the setter delegate supplied by the
 * creator, followed by a change notice. When the source implements INotifyPropertyChanged, its
 * change events for the same property name are relayed as changes of Value. Dispose detaches that
 * handler and clears every field, so Value must not be used after it.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Helpers;
using Caliburn.Micro;
using System.ComponentModel;
using System.Reflection;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;

public class EditableCheckBoxExtraInformation : PropertyChangedBase, IEditableExtraInformation
{
    private object _sourceObject;
    private string _propertyName;
    private Func<object, Task> _setValue;
    private PropertyInfo _propertyInfo;

    public object Value
    {
        // The PropertyInfo is looked up once in the constructor; if the name matched no public
        // property it is null and this getter throws.
        get => _propertyInfo.GetValue(_sourceObject);
        set
        {
            if (Equals(_sourceObject, value)) return;

            // The returned task is not awaited, so the change notice below is raised as soon as
            // the delegate returns, possibly before its work completes.
            _setValue(value);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    public EditableCheckBoxExtraInformation(object sourceObject, string propertyName, Func<object, Task> setValue)
    {
        this._sourceObject = sourceObject;
        this._propertyName = propertyName;
        this._setValue = setValue;
        // GetProperty runs on the runtime type of the source, so properties of a derived type are
        // found too.
        this._propertyInfo = this._sourceObject.GetType().GetProperty(propertyName);
        if (sourceObject is INotifyPropertyChanged notifyPropertyChanged)
        {
            // This subscription keeps the wrapper reachable from the source until Dispose removes
            // it.
            notifyPropertyChanged.PropertyChanged += Source_PropertyChanged;
        }
    }
    private void Source_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Events for any other property name are ignored.
        if (e.PropertyName == _propertyName)
        {
            NotifyOfPropertyChange(nameof(Value));
        }
    }
    public void Dispose()
    {
        if (_sourceObject is INotifyPropertyChanged notifyPropertyChanged)
        {
            notifyPropertyChanged.PropertyChanged -= Source_PropertyChanged;
        }
        // Clearing the references lets the source, delegate and metadata be collected even while
        // the wrapper is still referenced.
        _sourceObject = null;
        _propertyName = null;
        _setValue = null;
        _propertyInfo = null;
    }
}
