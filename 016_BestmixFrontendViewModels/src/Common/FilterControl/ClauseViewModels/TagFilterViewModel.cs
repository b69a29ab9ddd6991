/*
 * Backs one tag clause of the filter control: it offers the tags sorted by code, keeps the chosen
 * ones and builds an IsIn tag filter from them. A saved IsIn filter seeds the selection at
 * construction, each later change notifies bindings and the owning filter control, and GetFilter
 * turns the selection back into tag IDs.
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
    public class TagFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
    {
        private readonly FilterControlViewModel _filterControlViewModel;
        public string Title => BestmixDomainType.Tag.TranslateToken.TokenTranslatedValue;
        
        private List<ListTag> _tagValues;

        public List<ListTag> TagValues
        {
            get => _tagValues;
            set
            {
                if (Equals(_tagValues, value))
                {
                    return;
                }

                _tagValues = value;
                OnPropertyChanged(nameof(TagValues));
            }
        }

        private List<object> _editValue;

        /// <summary>
        /// Chosen tags, expected to be ListTag items since GetFilter and ShouldBeApplied cast them.
        /// Assigning the same list instance is ignored. A new list raises ShouldBeApplied and
        /// EditValue and then notifies the owner.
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
        
        public TagFilterViewModel(FilterControlViewModel filterControlViewModel, IEnumerable<ListTag> tags, Domain.Dtos.QueryDefinitions.Shared.TagFilter tagFilter)
        {
            TagValues = tags.OrderBy(x => x.Code).ToList();

            // Must be set before EditValue below, because the EditValue setter calls
            // OnFilterChanged on the owner.
            _filterControlViewModel = filterControlViewModel;
            
            RemoveCommand = new RelayCommand(_ => _filterControlViewModel.RemoveFilterClause(this));

            // A non-IsIn operator keeps EditValue null, so the clause starts unapplied.
            if (tagFilter.OperatorName != Domain.Dtos.QueryDefinitions.Shared.Enums.ForeignKeyFilterOperator.IsIn.Name)
            {
                return;
            }

            if (!tagFilter.TagIds.IsNullOrEmpty())
            {
                // Saved IDs 2 and 5 select the tags with those IDs; an ID with no matching tag is
                // skipped.
                EditValue = tags.Where(x => tagFilter.TagIds != null && tagFilter.TagIds.Contains(x.Id)).ToList<object>();
            }
        }

        public Domain.Dtos.QueryDefinitions.Shared.TagFilter GetFilter()
        {
            // Always IsIn; selected tags with IDs 2 and 5 give TagIds [2, 5], and a null selection
            // gives null TagIds.
            return new Domain.Dtos.QueryDefinitions.Shared.TagFilter
            {
                OperatorName = Domain.Dtos.QueryDefinitions.Shared.Enums.ForeignKeyFilterOperator.IsIn.Name,
                TagIds = EditValue?.Cast<ListTag>()
                    .Select(x => x.Id).ToList()
            };
        }

        /// <summary>
        /// False when nothing is selected, whether the list is null or empty.
        /// </summary>
        public bool ShouldBeApplied => EditValue?.Cast<ListTag>().Any() == true;
        public bool ShouldAlwaysRevertToUserSettings => true;
        public bool ForceExecution => false;
        
        public string AutomationId => Norrorel.Framework.Helpers.AutomationIdHelper.GetAutomationIdForFilterControlButton(
            BestmixDomainType.Tag.TranslateToken);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
