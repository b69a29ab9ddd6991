/*
 * Holds the usage filter operator chosen for a ration composition query and whether its dropdown
 * is shown, raising PropertyChanged only when a value actually changes. The constructor fills the
 * operator list, the default operator and the dropdown visibility from the query definition type
 * and the material type, and validation never reports an error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.NorrorelEnums;


namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations
{
    public class RationCompositionUsageViewModel : IRationCompositionSubViewModel, INotifyPropertyChanged
    {
        private bool _isDropdownVisible;
        private bool _useAsLabel;

        public bool IsDropdownVisible
        {
            get => _isDropdownVisible;
            set
            {
                if (_isDropdownVisible == value)
                    return;

                _isDropdownVisible = value;
                OnPropertyChanged();
            }
        }
        public bool UseAsLabel
        {
            get => _useAsLabel;
            set
            {
                if (_useAsLabel == value)
                    return;

                _useAsLabel = value;
                OnPropertyChanged();
            }
        }

        public IReadOnlyCollection<UsageFilterOperator> UsageOperators { get; }


        /// <summary>
        /// Each assignment here goes through its property setter, so PropertyChanged is raised,
        /// though no handler can be attached yet while the object is being constructed.
        /// </summary>
        public RationCompositionUsageViewModel(RationCompositionMaterialType materialType, BestmixQueryDefinitionType queryDefinitionType)

        {
            UsageOperator = UsageFilterOperator.GetDefaultForType(queryDefinitionType);
            UsageOperators = UsageFilterOperator.GetForType(queryDefinitionType);
            IsDropdownVisible = UsageFilterOperator.IsDropdownVisible(queryDefinitionType, materialType);
        }

        private UsageFilterOperator _usageOperator;
        public UsageFilterOperator UsageOperator
        {
            get => _usageOperator;
            set
            {
                // The static object.Equals treats two nulls as equal and does not throw on a null
                // current operator, so assigning the same operator again raises no event.
                if (Equals(_usageOperator, value))
                    return;

                _usageOperator = value;
                OnPropertyChanged();
            }
        }


        #region Validation

        /// <summary>
        /// Nothing here can be invalid: HasErrors is always false and Validate does nothing.
        /// </summary>
        public bool HasErrors => false;
        public void Validate()
        {
        }


        #endregion Validation

        #region PropertyChanged

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call
        /// OnPropertyChanged() with no argument and still report the right property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion PropertyChanged
    }
}
