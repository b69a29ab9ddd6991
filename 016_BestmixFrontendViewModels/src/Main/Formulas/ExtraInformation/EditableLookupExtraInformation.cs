/*
 * Exposes one property of an arbitrary source object as an editable extra-information value for a
 * grid cell, along with display hints: a grid context, whether a clear button shows, and left or
 * right alignment. Reads go through reflection on the named property, and writes are handed to a
 * caller-supplied callback that returns a Task. When the source raises PropertyChanged for that
 * property, this wrapper raises its own Value change so bindings read it again. Dispose detaches
 * from the source and drops every reference.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.ExtraInformationValues;

using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ExtraInformation;

public class EditableLookupExtraInformation : PropertyChangedBase, IEditableExtraInformation, IDisposable
                                              {
      private object _sourceObject;
      private string _propertyName;
      private Func<object, Task> _setValue;
      private PropertyInfo _propertyInfo;
      private INorrorelGridContext gridContext;
      private bool showClearButton;
      private HorizontalAlignment horizontalContentAlignment;

      /// <inheritdoc />
      public INorrorelGridContext GridContext
      {
            get => gridContext;

            private set
            {
                  if (Equals(gridContext, value) == true)
                  {
                        return;
                  }

                  gridContext = value;
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(GridContext)));
            }
      }

      /// <inheritdoc />
      public bool ShowClearButton
      {
            get => showClearButton;

            private set
            {
                  if (showClearButton == value)
                  {
                        return;
                  }

                  showClearButton = value;
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowClearButton)));
            }
      }

      /// <inheritdoc />
      public HorizontalAlignment HorizontalContentAlignment
      {
            get => horizontalContentAlignment;

            private set
            {
                  if (horizontalContentAlignment == value)
                  {
                        return;
                  }

                  horizontalContentAlignment = value;
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(HorizontalContentAlignment)));
            }
      }

      /// <inheritdoc />
      public object Value
      {
            // The null-conditional makes a name that matches no public property, or a disposed
            // instance, read as null instead of throwing.
            get => _propertyInfo?.GetValue(_sourceObject);
            set
            {
                  if (Equals(_sourceObject, value) == true)
                  {
                        return;
                  }

                  // The callback does the actual write; the getter then reads whatever the
                  // callback stored on the source.
                  _setValue?.Invoke(value);
                  OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
      }

      /// <summary>
      /// sourceObject must be non-null because its runtime type is read below. Numeric values are
      /// aligned right and all others left.
      /// </summary>
      public EditableLookupExtraInformation(object sourceObject, string propertyName, Func<object, Task> setValue, INorrorelGridContext gridContext, bool isValueNumeric, bool showClearButton = true)
      {
            _sourceObject = sourceObject;
            _propertyName = propertyName;
            _setValue = setValue;
            GridContext = gridContext;
            ShowClearButton = showClearButton;
            HorizontalContentAlignment = isValueNumeric == true ? HorizontalAlignment.Right : HorizontalAlignment.Left;

            // GetProperty finds a public instance property by exact, case-sensitive name and
            // returns null when there is none.
            _propertyInfo = _sourceObject.GetType().GetProperty(propertyName);

            // Only sources that implement INotifyPropertyChanged can push updates; for any other
            // source, Value reflects the source only when it is read again.
            if (sourceObject is INotifyPropertyChanged notifyPropertyChanged)
            {
                  notifyPropertyChanged.PropertyChanged += Source_PropertyChanged;
            }
      }

      private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
            // Changes to other properties of the source are ignored.
            if (e.PropertyName == _propertyName)
            {
                  NotifyOfPropertyChange("Value");
            }
      }

      /// <summary>
      /// Unsubscribing matters because the source's event holds a reference to this wrapper and
      /// would otherwise keep it alive and keep calling it.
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
            // GridContext is cleared through its setter, which raises one final change
            // notification.
            GridContext = null;
      }
}
