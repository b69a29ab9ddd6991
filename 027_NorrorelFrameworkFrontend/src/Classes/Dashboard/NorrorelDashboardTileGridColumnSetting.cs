using System;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace Norrorel.Framework.Frontend.Classes.Dashboard
{
    /// <summary>
    /// The single-letter JSON names keep saved payloads small; renaming a JsonProperty breaks
    /// reading data that is already stored.
    /// </summary>
    [SuppressMessage("ReSharper", "EmptyConstructor")]
    public class NorrorelDashboardTileGridColumnSetting :IHasSequence, IHasDisplayValue, INotifyPropertyChanged
    {
        private string _columnName;
        private int _columnWidth;
        private bool _isEnabled;
        private string _bindingPath;
        private int _sequence;

        //
        // =================================================
        /// <summary>
        ///     Notice that <see cref="Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.TokenName" /> for the selected
        ///     <see cref="Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken" /> is considered to be the
        ///     value given when being set.
        /// </summary>
        [JsonProperty("N")]
        public string ColumnName
        {
            get => _columnName;
            set
            {
                if (string.Equals(_columnName, value, StringComparison.Ordinal))
                    return;


                _columnName = value;
                // DisplayValue is computed from ColumnName, so its listeners are notified too.
                OnPropertyChanged(nameof(DisplayValue));
                OnPropertyChanged(nameof(ColumnName));
            }
        }

        //
        // =================================================
        [JsonProperty("W")]
        public int ColumnWidth
        {
            get => _columnWidth;
            set
            {
                if (_columnWidth == value)
                    return;
                _columnWidth = value;
                OnPropertyChanged(nameof(ColumnWidth));
            }
        }

        //
        // =================================================
        [JsonProperty("E")]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        //
        // =================================================
        /// <summary>
        ///     The path (property) that the GridColumn shall bind to.
        ///     <example>
        ///         "PlanningCase.Progress" if the ObservableGridObjectsCollection holds ObservableProfilePerfTestRow,
        ///         where ObservableProfilePerfTestRow consists of a IBidirectionalObject called PlanningCase which has a
        ///         property called Progress.
        ///     </example>
        /// </summary>
        [JsonProperty("B")]
        public string BindingPath
        {
            get => _bindingPath;
            set
            {
                if (string.Equals(_bindingPath, value, StringComparison.Ordinal))
                    return;
                _bindingPath = value;
                OnPropertyChanged(nameof(BindingPath));
            }
        }

        //
        // =================================================
        /// <summary>
        ///     The position in which the column shall be placed
        /// </summary>
        [JsonProperty("S")]
        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value)
                    return;
                _sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }
    
        /// <summary>
        /// The translation is looked up again on each read, and it is null when no token matches
        /// ColumnName.
        /// </summary>
        [JsonIgnore]
        public string DisplayValue => NorrorelTranslateToken.GetByName(ColumnName)?.TokenTranslatedValue;


        /// <summary>
        ///     Default constructor. The Json-deserializer needs a default constructor to use.
        /// </summary>
        public NorrorelDashboardTileGridColumnSetting()
        {
        }


        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        ///     Raises <see cref="PropertyChanged" /> for the given property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
