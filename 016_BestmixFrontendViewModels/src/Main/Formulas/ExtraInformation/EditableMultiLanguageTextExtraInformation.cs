/*
 * Exposes one property of a source object as an editable multi-language text value, labelled by a
 * translate token for the field. Reads use reflection on the named property, and writes go to a
 * caller-supplied callback that returns a Task. Source change events for that property are passed
 * on as Value changes. Dispose detaches from the source and clears all references, including the
 * token.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.ExtraInformationValues;

using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;

public class EditableMultiLanguageTextExtraInformation : PropertyChangedBase, IEditableExtraInformation, IDisposable
                                                     {
      private object _sourceObject;
      private string _propertyName;
      private Func<object, Task> _setValue;
      private PropertyInfo _propertyInfo;
      private NorrorelTranslateToken fieldToken;

      /// <inheritdoc />
      public NorrorelTranslateToken FieldToken
      {
            get => fieldToken;

            private set
            {
                  if (Equals(fieldToken, value) == true)
                  {
                        return;
                  }

                  fieldToken = value;
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(FieldToken)));
            }
      }

      /// <inheritdoc />
      public object Value
      {
            // There is no null-conditional here, so a property name with no match, or a read after
            // Dispose, throws NullReferenceException.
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

      public EditableMultiLanguageTextExtraInformation(object sourceObject, NorrorelTranslateToken fieldToken, string propertyName, Func<object, Task> setValue)
      {
            _sourceObject = sourceObject;
            _propertyName = propertyName;
            _setValue = setValue;

            FieldToken = fieldToken;
            // sourceObject must be non-null, and the property is matched by its exact public name.
            _propertyInfo = _sourceObject.GetType().GetProperty(propertyName);

            if (sourceObject is INotifyPropertyChanged notifyPropertyChanged)
            {
                  notifyPropertyChanged.PropertyChanged += Source_PropertyChanged;
            }
      }

      /// <summary>
      /// Only the named property of the source counts; any other change is ignored.
      /// </summary>
      private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
            if (e.PropertyName == _propertyName)
            {
                  NotifyOfPropertyChange("Value");
            }
      }

      /// <summary>
      /// Removing the handler stops the source from keeping this wrapper alive. FieldToken is
      /// cleared through its setter, which raises one last change.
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
            FieldToken = null;
      }
}
