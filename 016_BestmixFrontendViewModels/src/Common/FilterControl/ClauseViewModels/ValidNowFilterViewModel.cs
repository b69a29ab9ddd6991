/*
 * Backs the valid-now clause of the filter control, holding a single date that GetFilter writes
 * into a ValidNowFilter. The clause is always applied and forces execution, and each change to the
 * date notifies bindings and the owning filter control.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels
{
    public class ValidNowFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
    {
        private readonly FilterControlViewModel _filterControlViewModel;

        public string Title => NorrorelTranslateToken.UILabel_ValidNow.TokenTranslatedValue;

        private DateTime? _editValue;
        public DateTime? EditValue
        {
            get => _editValue;
            set
            {
                // The comparison runs before the null substitution, so null assigned while the
                // value is already null returns here and leaves it null.
                if (_editValue == value)
                {
                    return;
                }

                // Clearing a date that is set stores the current time instead of null.
                _editValue = value ?? DateTime.Now;
                OnPropertyChanged(nameof(EditValue));
                _filterControlViewModel.OnFilterChanged();
            }
        }

        public RelayCommand RemoveCommand { get; }
        public ValidNowFilterViewModel(FilterControlViewModel filterControlViewModel, Domain.Dtos.QueryDefinitions.Shared.ValidNowFilter validNowFilter)
        {
            // Stored before EditValue is assigned below, since the setter calls OnFilterChanged on
            // the owner.
            _filterControlViewModel = filterControlViewModel;
            RemoveCommand = new RelayCommand(_ => _filterControlViewModel.RemoveFilterClause(this));

            EditValue = validNowFilter.ValueFilter;
        }
        
        public Domain.Dtos.QueryDefinitions.Shared.ValidNowFilter GetFilter()
        {
            // A null EditValue, left when the saved filter had no date, becomes the current time
            // at the moment of the call.
            return new Domain.Dtos.QueryDefinitions.Shared.ValidNowFilter
            {
                ValueFilter = EditValue ?? DateTime.Now
            };
        }
        
        public bool ShouldBeApplied => true;
        public bool ShouldAlwaysRevertToUserSettings => true;
        public bool ForceExecution => true;
        
        public string AutomationId => Norrorel.Framework.Helpers.AutomationIdHelper.GetAutomationIdForFilterControlButton(
            NorrorelTranslateToken.UILabel_ValidNow);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
