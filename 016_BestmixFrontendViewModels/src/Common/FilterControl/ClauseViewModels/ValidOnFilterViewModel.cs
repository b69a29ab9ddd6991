/*
 * Backs the valid-on clause of the filter control, holding an optional date that GetFilter copies
 * into a ValidOnFilter. DateTime.MinValue is stored as null, the clause is applied only while a
 * real date is set, and each change notifies bindings and the owning filter control.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels
{

    public class ValidOnFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
    {
        private readonly FilterControlViewModel _filterControlViewModel;

        public string Title => NorrorelTranslateToken.UILabel_ValidOn.TokenTranslatedValue;

        private DateTime? _editValue;
        public DateTime? EditValue
        {
            get => _editValue;
            set
            {
                // The comparison runs before the MinValue conversion, so assigning MinValue while
                // the value is null still gets past it, stores null again and notifies the owner.
                if (_editValue == value)
                {
                    return;
                }

                _editValue = value == DateTime.MinValue ? null : value;
                OnPropertyChanged(nameof(ShouldBeApplied));
                OnPropertyChanged(nameof(EditValue));

                _filterControlViewModel.OnFilterChanged();
            }
        }

        public RelayCommand RemoveCommand { get; }
        public ValidOnFilterViewModel(FilterControlViewModel filterControlViewModel, Domain.Dtos.QueryDefinitions.Shared.ValidOnFilter validOnFilter)
        {
            // Assigned before EditValue below because the setter calls OnFilterChanged on the
            // owner; a null validOnFilter gives a null date and an unapplied clause.
            _filterControlViewModel = filterControlViewModel;
            RemoveCommand = new RelayCommand(_ => _filterControlViewModel.RemoveFilterClause(this));
            EditValue = validOnFilter?.ValueFilter;
        }
        
        public Domain.Dtos.QueryDefinitions.Shared.ValidOnFilter GetFilter()
        {
            // A null date is passed through unchanged; no default is substituted.
            return new Domain.Dtos.QueryDefinitions.Shared.ValidOnFilter
            {
                ValueFilter = EditValue
            };
        }
        
        /// <summary>
        /// Example: null and MinValue give false, and any other date gives true.
        /// </summary>
        public bool ShouldBeApplied => EditValue is { } value && value != DateTime.MinValue;
        public bool ShouldAlwaysRevertToUserSettings => true;
        public bool ForceExecution => false;
        
        public string AutomationId => Norrorel.Framework.Helpers.AutomationIdHelper.GetAutomationIdForFilterControlButton(
            NorrorelTranslateToken.UILabel_ValidOn);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
