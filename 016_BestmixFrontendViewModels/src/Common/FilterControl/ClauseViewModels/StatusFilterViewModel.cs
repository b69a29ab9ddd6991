/*
 * Backs one status clause of the filter control: it offers the statuses sorted by code, holds the
 * chosen ones and turns them into an IsIn status filter. The constructor restores a saved IsIn
 * selection, every later change to the selection notifies bindings and the owning filter control,
 * and GetFilter reads the selection back as status IDs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels
{
    public class StatusFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
    {
        private readonly FilterControlViewModel _filterControlViewModel;
        public string Title => BestmixDomainType.Status.TranslateToken.TokenTranslatedValue;
        
        private List<ListStatus> _statusValues;

        public List<ListStatus> StatusValues
        {
            get => _statusValues;
            set
            {
                if (Equals(_statusValues, value))
                {
                    return;
                }

                _statusValues = value;
                OnPropertyChanged(nameof(StatusValues));
            }
        }

        private List<object> _editValue;

        /// <summary>
        /// Selected statuses, expected to be ListStatus items because GetFilter and ShouldBeApplied
        /// cast them. Only a different list instance counts as a change. A change raises
        /// ShouldBeApplied and EditValue and then notifies the owner.
        /// </summary>
        public List<object> EditValue
        {
            get => _editValue;
            set
            {
                if (Equals(_editValue, value))
                {
                    return;
                }

                _editValue = value;
                OnPropertyChanged(nameof(ShouldBeApplied));
                OnPropertyChanged(nameof(EditValue));

                _filterControlViewModel.OnFilterChanged();
            }
        }

        public RelayCommand RemoveCommand { get; }
        
        public StatusFilterViewModel(FilterControlViewModel filterControlViewModel, IEnumerable<ListStatus> statuses, Domain.Dtos.QueryDefinitions.Shared.StatusFilter statusFilter)
        {
            StatusValues = statuses.OrderBy(x => x.Code).ToList();

            // Stored before EditValue is set below, because that setter calls OnFilterChanged on
            // the owner.
            _filterControlViewModel = filterControlViewModel;
            
            RemoveCommand = new RelayCommand(_ => _filterControlViewModel.RemoveFilterClause(this));

            // Any operator other than IsIn leaves EditValue null, so the clause starts unapplied.
            if (statusFilter.OperatorName != Domain.Dtos.QueryDefinitions.Shared.Enums.ForeignKeyFilterOperator.IsIn.Name)
            {
                return;
            }
            if (!statusFilter.StatusIds.IsNullOrEmpty())
            {
                // Saved IDs 3 and 7 select the statuses with those IDs; IDs without a matching
                // status are dropped.
                EditValue = statuses.Where(x => statusFilter.StatusIds != null && statusFilter.StatusIds.Contains(x.Id)).ToList<object>();
            }
        }

        public Domain.Dtos.QueryDefinitions.Shared.StatusFilter GetFilter()
        {
            // Always written as IsIn; a selection with IDs 3 and 7 gives StatusIds [3, 7], and a
            // null selection gives null StatusIds.
            return new Domain.Dtos.QueryDefinitions.Shared.StatusFilter
            {
                OperatorName = Domain.Dtos.QueryDefinitions.Shared.Enums.ForeignKeyFilterOperator.IsIn.Name,
                StatusIds = EditValue?.Cast<ListStatus>()
                    .Select(x => x.Id).ToList()
            };
        }

        /// <summary>
        /// False for a null selection, where null == true fails, and also for an empty one.
        /// </summary>
        public bool ShouldBeApplied => EditValue?.Cast<ListStatus>().Any() == true;
        public bool ShouldAlwaysRevertToUserSettings => true;
        public bool ForceExecution => false;

        public string AutomationId => Norrorel.Framework.Helpers.AutomationIdHelper.GetAutomationIdForFilterControlButton(
            BestmixDomainType.Status.TranslateToken);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
