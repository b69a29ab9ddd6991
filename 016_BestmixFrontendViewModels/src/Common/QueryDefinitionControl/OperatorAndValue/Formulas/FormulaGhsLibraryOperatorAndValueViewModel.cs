/*
 * View model for one query-definition row that filters formulas by GHS library entries. The user
 * picks a string operator and a GHS filter type, then opens a multi-select dialog restricted to
 * the matching library subtypes. The chosen library ids, the And/Or operator and a derived display
 * text are stored on the instance. Changing the filter type discards the selection. Validate sets
 * three error flags, and each flag change also raises a change notification for HasErrors.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas
{
    public class FormulaGhsLibraryOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private StringFilterOperator _operator;
        private GhsFilterType _ghsFilterType;
        private readonly IDialogProvider _dialogProvider;

        /// <summary>
        /// The defaults go through the property setters, so their side effects run. Setting
        /// GhsFilterType clears LibraryIds, shows library selection and sets DisplayText to the
        /// selection prompt.
        /// </summary>
        public FormulaGhsLibraryOperatorAndValueViewModel(IDialogProvider dialogProvider)
        {
            _dialogProvider = dialogProvider;
            SelectLibraryCommand = new RelayCommand(SelectLibrary);
            Operators = StringFilterOperator.GetGhsLibraryOperators().ToReadOnlyCollection();
            Operator = StringFilterOperator.DoesNotContain;
            GhsFilterTypes = NorrorelEnum.GetAll<GhsFilterType>().ToReadOnlyCollection();
            GhsFilterType = GhsFilterType.HPEuhStatement;
            FilterLogicalOperatorName = DialogLogicalOperator.And.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ordinal comparison means a notification is raised only when the text actually differs.
        /// </summary>
        public string DisplayText
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the library shown as DisplayText when exactly one id is selected; SelectLibrary
        /// assigns it only in that case.
        /// </summary>
        public ListLibrary SingleSelectedListLibrary
        {
            get;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand SelectLibraryCommand
        {
            get;
        }

        /// <summary>
        /// Starts true and becomes false only when GhsFilterType is set to null.
        /// </summary>
        public bool ShowLibrarySelection
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        } = true;

        public ReadOnlyCollection<StringFilterOperator> Operators
        {
            get;
        }

        public ReadOnlyCollection<GhsFilterType> GhsFilterTypes
        {
            get;
        }

        //This is the actual Library ints behind the formula.
        public List<int>? LibraryIds
        {
            get;
            set
            {
                // List<int> does not override Equals, so this compares references. Assigning a new
                // list with the same contents still raises a notification.
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        public string FilterLogicalOperatorName
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                OnPropertyChanged();
            }
        }

        public StringFilterOperator Operator
        {
            get => _operator;
            set
            {
                if (Equals(_operator, value))
                {
                    return;
                }

                _operator = value;
                OnPropertyChanged();

                // Choosing an operator clears only its own error flag; the other flags keep their
                // values until the next Validate.
                OperatorHasErrors = false;
            }
        }

        public GhsFilterType GhsFilterType
        {
            get => _ghsFilterType;
            set
            {
                if (Equals(_ghsFilterType, value))
                {
                    return;
                }

                _ghsFilterType = value;
                OnPropertyChanged();

                // The previous ids were picked under the previous type's library filter, so they
                // are dropped along with the value and type errors.
                LibraryIds = null;
                ValueHasErrors = false;
                GhsFilterTypeHasErrors = false;

                // A null type hides library selection and skips SetDisplayText, so DisplayText
                // keeps its previous value.
                if (value == null)
                {
                    ShowLibrarySelection = false;
                    return;
                }

                ShowLibrarySelection = true;
                SetDisplayText();
            }
        }

        /// <summary>
        /// Only a null LibraryIds counts as a value error; an empty list passes.
        /// </summary>
        public void Validate()
        {
            OperatorHasErrors = Operator == null;
            GhsFilterTypeHasErrors = GhsFilterType == null;

            ValueHasErrors = LibraryIds == null;
        }

        public bool OperatorHasErrors
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                // HasErrors is computed and has no setter of its own, so each flag setter must
                // announce it.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public bool GhsFilterTypeHasErrors
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public bool ValueHasErrors
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public bool HasErrors => OperatorHasErrors || GhsFilterTypeHasErrors || ValueHasErrors;

        private async Task SelectLibrary(object commandParameter)
        {
            var selectEntityFolderIndexTree = new SelectFromListContext<ListLibrary>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false,
            };

            // Types are matched by Name. HPEuhStatement ORs the P, H and EUH statement subtypes,
            // Pictogram and SignalWord each match one subtype, and any other type throws before
            // the dialog opens.
            var filter = (GhsFilterType.Name == GhsFilterType.HPEuhStatement.Name) switch
            {
                true => new NorrorelFilter<ListLibrary>(NorrorelBooleanOperator.Or,
                [
                    new NorrorelFilter<ListLibrary>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.PStatement),
                    new NorrorelFilter<ListLibrary>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.HStatement),
                    new NorrorelFilter<ListLibrary>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.EuhStatement),
                ]),

                false when GhsFilterType.Name == GhsFilterType.Pictogram.Name =>
                    new NorrorelFilter<ListLibrary>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.Pictogram),

                false when GhsFilterType.Name == GhsFilterType.SignalWord.Name =>
                    new NorrorelFilter<ListLibrary>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixLibraryType.SignalWord),

                _ => throw new NorrorelException(NorrorelExceptionCode.Enums, $"Invalid GHS filter type ('{GhsFilterType.Name}')")
            };

            // The current ids and logical operator are passed in as the starting state, together
            // with the type's plural translate token.
            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListLibrary>(filter, selectEntityFolderIndexTree, isLogicalOperatorVisible: true, LibraryIds, null, queryDefinitions: null, isMultiSelectMode: true, FilterLogicalOperatorName, GhsFilterType.TranslateTokenPlural);

            // A cancelled dialog leaves all state unchanged.
            if (await _dialogProvider.ShowDialog(dialog))
            {
                if (LibraryIds != null)
                {
                    // Comparing as sets ignores order and duplicates. For example, old [3, 5] and
                    // new [5, 3] are equal, so the text is not cleared unless the logical operator
                    // also changed.
                    var oldLibraryIds = new HashSet<int>(LibraryIds);
                    var newLibraryIds = new HashSet<int>(dialog.SelectedItems.Select(x => x.Id));

                    //If the set of libraryIds has changed clear the display text.
                    if (!oldLibraryIds.SetEquals(newLibraryIds) || FilterLogicalOperatorName != dialog.SelectedDialogLogicalOperatorName)
                    {
                        DisplayText = null;
                        // At this point LibraryIds still holds the old ids; the SetDisplayText
                        // call at the end recomputes the text from the new ones.
                        SetDisplayText();
                    }
                }

                // A new list is always assigned, so LibraryIds raises a change even when the
                // selection is the same.
                LibraryIds = dialog.SelectedItems.Select(x => x.Id).ToList();

                // Any dialog result other than Or is stored as And.
                FilterLogicalOperatorName = dialog.SelectedDialogLogicalOperatorName == FilterLogicalOperator.Or.Name ? FilterLogicalOperator.Or.Name : FilterLogicalOperator.And.Name;

                // With several ids, SingleSelectedListLibrary keeps its earlier value, but
                // SetDisplayText does not read it in that case.
                if (LibraryIds.Count == 1)
                {
                    SingleSelectedListLibrary = dialog.SelectedItem;
                }

                SetDisplayText();
            }
        }

        /// <summary>
        /// Derives the label from the number of ids. None gives an entity-selection prompt, one
        /// gives that library's DisplayValue, and several give a count text, for example 4 ids
        /// produce the items-selected token with parameter 4.
        /// </summary>
        public void SetDisplayText()
        {
            if (LibraryIds.IsNullOrEmpty())
            {
                // HPEuhStatement spans three statement subtypes, so its prompt uses the general
                // GHS statement token; other types use their own token, lower-cased into the
                // prompt.
                DisplayText = GhsFilterType.Name == GhsFilterType.HPEuhStatement.Name ? NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(BestmixToken.UILabel_GhsStatement).TokenTranslatedValue : NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(GhsFilterType.TranslateToken).TokenTranslatedValue;
                return;
            }

            if (LibraryIds?.Count == 1)
            {
                // Relies on SingleSelectedListLibrary having been set for that one id, as
                // SelectLibrary does.
                DisplayText = SingleSelectedListLibrary.DisplayValue;
                return;
            }

            DisplayText = NorrorelTranslateToken.UILabel_NumberOfItemsSelected.WithParams(LibraryIds.Count).TokenTranslatedValue;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
