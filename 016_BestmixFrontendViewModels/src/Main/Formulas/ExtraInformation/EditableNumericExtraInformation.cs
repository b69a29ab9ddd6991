/*
 * Wraps one property of a source object as an editable numeric extra-information value. It reads
 * the property by reflection and writes it through a caller-supplied callback that returns a Task.
 * When the source reports a change to that property, a Value change is raised so bindings read it
 * again, and Dispose detaches from the source and clears all references.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;

using Bestmix.Domain.Dtos.ExtraInformationValues;

using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;

public class EditableNumericExtraInformation : PropertyChangedBase, IEditableExtraInformation, IDisposable
                                              {
      private object _sourceObject;
      private string _propertyName;
      private Func<object, Task> _setValue;
      private PropertyInfo _propertyInfo;

      /// <inheritdoc />
      public object Value
      {
            // Throws NullReferenceException when the property name matched nothing, or after
            // Dispose.
            get => _propertyInfo.GetValue(_sourceObject);
            set
            {
                  if (Equals(_sourceObject, value) == true)
                  {
                        return;
                  }

                  _setValue.Invoke(value);
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
      }

      public EditableNumericExtraInformation(object sourceObject, string propertyName, Func<object, Task> setValue)
      {
            _sourceObject = sourceObject;
            _propertyName = propertyName;
            _setValue = setValue;
            // sourceObject must be non-null, and the name must exactly match a public property.
            _propertyInfo = _sourceObject.GetType().GetProperty(propertyName);

            if (sourceObject is INotifyPropertyChanged notifyPropertyChanged)
            {
                  notifyPropertyChanged.PropertyChanged += Source_PropertyChanged;
            }
      }

      /// <summary>
      /// Changes to other properties of the source are ignored.
      /// </summary>
      private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
            if (e.PropertyName == _propertyName)
            {
                  NotifyOfPropertyChange("Value");
            }
      }

      /// <summary>
      /// Unsubscribing stops the source from keeping this wrapper alive through its event.
      /// </summary>
      public void Dispose()
      {
            if (_sourceObject is INotifyPropertyChanged notifyPropertyChanged)
            {
                  notifyPropertyChanged.PropertyChanged -= Source_PropertyChanged;
            }

            _sourceObject = null;
            _propertyName = null;
            _setValue = null;
            _propertyInfo = null;
      }
}
