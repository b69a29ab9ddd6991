/*
 * Holds one group node of a filter tree whose children are clauses or nested groups, joined by a
 * selectable logical operator. Add, Insert and Remove change the private child list and then give
 * every child this group as Parent and set which children show the operator box. Validate checks
 * every clause below the group, then checks material counts per selected operator, and stores at
 * most one error token. Prune flattens empty and single-child nested groups and then repeats on
 * each parent up to the root. Setters raise PropertyChanged for binding, including for derived
 * properties.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl
{
    public class FilterGroupViewModel : IFilterClauseOrGroupViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Only this class changes the list; the read-only wrapper built from it in the constructor
        /// shows those changes to callers.
        /// </summary>
        private readonly ObservableCollection<IFilterClauseOrGroupViewModel> _filterClauseOrGroupCollection;
        private FilterLogicalOperator _operator;

        public FilterGroupViewModel()
        {
            _filterClauseOrGroupCollection = new ObservableCollection <IFilterClauseOrGroupViewModel>();
            FilterClauseOrGroupCollection = new ReadOnlyObservableCollection<IFilterClauseOrGroupViewModel>(_filterClauseOrGroupCollection);

            OperatorValues = NorrorelEnum.GetAll<FilterLogicalOperator>().ToReadOnlyCollection();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A null Parent marks the root group; the setter also notifies GroupActionButtonsVisible
        /// because that value is read from Parent.
        /// </summary>
        public FilterGroupViewModel? Parent
        {
            get
            {
                return field;
            }
            set
            {
                if (object.Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(GroupActionButtonsVisible));
                OnPropertyChanged(nameof(Parent));
            }
        }

        public bool GroupActionButtonsVisible => Parent != null;

        /// <summary>
        /// The parent sets this during its child update: false for its first child, true for the
        /// rest.
        /// </summary>
        public bool LogicalOperatorGroupBoxVisible
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(LogicalOperatorGroupBoxVisible));
            }
        }

        public FilterLogicalOperator Operator 
        {
            get
            {
                return _operator;
            }
            set
            {
                if (object.Equals(_operator, value))
                {
                    return;
                }
                // A null value is ignored, so Operator keeps its last non-null value.
                if (value == null)
                {
                    return;
                }
                _operator = value;
                OnPropertyChanged(nameof(Operator));
            }
        }

        public ReadOnlyCollection<FilterLogicalOperator> OperatorValues{ get; }

        public ReadOnlyObservableCollection<IFilterClauseOrGroupViewModel> FilterClauseOrGroupCollection{ get; }

        public bool HasErrors => ErrorMessageToken != null;

        public NorrorelTranslateToken? ErrorMessageToken
        {
            get;
            // Only Validate assigns this, and each change also raises HasErrors, which is derived
            // from it.
            private set
            {
                if (object.Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessageToken));
            }
        }

        public void Add(IFilterClauseOrGroupViewModel clauseOrGroup)
        {
            _filterClauseOrGroupCollection.Add(clauseOrGroup);
            // Every child is updated again, so inserting at index 0 makes the former first child
            // show its operator box.
            UpdateParentChildRelatedProperties();
        }

        public void Insert(int index, IFilterClauseOrGroupViewModel clauseOrGroup)
        {
            _filterClauseOrGroupCollection.Insert(index, clauseOrGroup);
            UpdateParentChildRelatedProperties();
        }

        public void Remove(IFilterClauseOrGroupViewModel clauseOrGroup)
        {
            _filterClauseOrGroupCollection.Remove(clauseOrGroup);
            // Parent is cleared even if the item was not in the list; the remaining children then
            // get their operator box flags again.
            clauseOrGroup.Parent = null;
            UpdateParentChildRelatedProperties();
        }

        public void Validate()
        {
            // Includes clauses held directly in this group and in every nested group.
            var clauses = GetDescendantFilterClauses();

            // Every clause is validated before the check, so each one can show its own error and
            // not just the first.
            clauses.ForEach(x => x.Validate());

            //Message -> A filter clause/comparison operator is not completed
            if (clauses.Any(x => x.HasErrors))
            {
                ErrorMessageToken = BestmixToken.UILabel_TheQueryYouBuiltIsNotCompleteCompleteIt;
                return;
            }

            // Results are checked in grouping order; the first one over its limit sets the message
            // and ends validation.
            foreach (var item in ValidateMaximumMaterialCount(clauses))
            {
                if (!item.IsValid)
                {
                    //Message -> A maximum of {0} materials ({1}) can be selected with this logical operator
                    var logicalOperator = NorrorelEnum.GetByName<DialogLogicalOperator>(item.FilterLogicalOperatorName);
                    // The operator name is looked up as a DialogLogicalOperator so the message can
                    // show its translated label next to the maximum count.
                    ErrorMessageToken = new TokenWithParameters(BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials).WithParameter(item.MaximumNumberOfMaterials.ToString()).WithParameter(logicalOperator.TranslateToken);
                    return;
                }
            }
            // Reached only when no clause has errors and every operator passes its material limit.
            ErrorMessageToken = null;
        }

        //Get the FilterGroups of this class and all the FilterGroups of the child FilterGroups, recursive until no FilterGroups are found below that level. Note that this method does not include FilterClauses, or fro this method there is no difference between FilterClauses and FilterGroups to be entered, only FilterGroups that exist within his FilterGroup.
        public List<FilterGroupViewModel> GetDescendantFilterGroups()
        {
            // Direct child groups come first, then each child's descendants in turn; for A holding
            // B and C, where B holds D, A returns B, C, D.
            List<FilterGroupViewModel> childReturn = FilterClauseOrGroupCollection.OfType<FilterGroupViewModel>().ToList();

            IEnumerable<FilterGroupViewModel> subReturn = childReturn.SelectMany(child => child.GetDescendantFilterGroups());
            return childReturn.Concat(subReturn).ToList();
        }

        //Get the FilterClauses of this class and all the FilterClauses of the child FilterGroups, recursive until no FilterClauses are found below that level.
        public List<FilterClauseViewModel> GetDescendantFilterClauses()
        {
            // This group is put first so that clauses held directly in it are included.
            List<FilterGroupViewModel> allGroups = new FilterGroupViewModel[] { this }.Concat(GetDescendantFilterGroups()).ToList();
            return allGroups.SelectMany(x => x.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>()).ToList();
        }

        private void UpdateParentChildRelatedProperties()
        {
            foreach (var filterClauseOrGroup in _filterClauseOrGroupCollection)
            {
                filterClauseOrGroup.Parent = this;
                // Position comes from IndexOf, so for children X, Y, Z only X hides its operator
                // box.
                filterClauseOrGroup.LogicalOperatorGroupBoxVisible = _filterClauseOrGroupCollection.IndexOf(filterClauseOrGroup) != 0;
            }
        }

        public void Prune()
        {
            // A group holding only one nested group takes over that group's children; for example
            // [G[a, b]] becomes [a, b], and a and b get this group as Parent below.
            if (_filterClauseOrGroupCollection.Count == 1)
            {
                if (_filterClauseOrGroupCollection.Single() is FilterGroupViewModel filterGroupViewModel)
                {
                    _filterClauseOrGroupCollection.Clear();

                    _filterClauseOrGroupCollection.AddRange(filterGroupViewModel.FilterClauseOrGroupCollection);
                }
            }

            // ToList takes a snapshot so that items can be removed while the loop runs.
            foreach (var emptyGroup in _filterClauseOrGroupCollection.OfType<FilterGroupViewModel>().Where(x => x.FilterClauseOrGroupCollection.Count == 0).ToList())
            {
                _filterClauseOrGroupCollection.Remove(emptyGroup);
            }

            // Each nested group with one child is replaced at the same index by that child, so the
            // order is kept; this goes down one level per call.
            foreach (var filterGroup in _filterClauseOrGroupCollection.OfType<FilterGroupViewModel>().Where(x => x.FilterClauseOrGroupCollection.Count == 1).ToList())
            {
                int filterGroupIndex = _filterClauseOrGroupCollection.IndexOf(filterGroup);
                var filterClauseOrGroupToReplace = filterGroup.FilterClauseOrGroupCollection.Single();
                _filterClauseOrGroupCollection[filterGroupIndex] = filterClauseOrGroupToReplace;
            }

            // Parent and operator box flags are set again after the list was rebuilt or replaced
            // above.
            UpdateParentChildRelatedProperties();

            // Continues up the tree, because a parent may now hold a single group or an empty
            // group; this stops at the root, where Parent is null.
            Parent?.Prune();
        }

        /// <summary>
        /// Only clauses whose OperatorAndValue is a logical-operator view model count; their
        /// material counts are added up per operator name, so two clauses on the same operator with
        /// 3 and 4 materials give 7, which is set against that operator's maximum.
        /// </summary>
        private static List<FilterValidationResult> ValidateMaximumMaterialCount(List<FilterClauseViewModel> clauses)
        {
            var operatorAndValues = clauses
             .Where(clause => clause.OperatorAndValue is ILogicalOperatorAndValueViewModel)
             .Select(clause => clause.OperatorAndValue as ILogicalOperatorAndValueViewModel)
             .ToList();
         
             return operatorAndValues
             .GroupBy(operatorAndValue => operatorAndValue.SelectedOperatorName)
             .Select(group => new FilterValidationResult()
             {
                 FilterLogicalOperatorName = group.Key,
                 MaximumNumberOfMaterials = QueryDefinitionFilterHelper.GetMaximumNumberOfMaterialsForLogicalOperatorName(group.Key),
                 NumberOfMaterials = group.Sum(operatorAndValue => operatorAndValue.GetSelectedMaterialCount())
             })
             .ToList();
        }

        /// <summary>
        /// CallerMemberName fills the name only when it is left out; every call in this class
        /// passes the name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
