/*
 * Shows a wizard page with a grid of parameter/value-type rows, built from the selections on two
 * other pages of the same wizard. Rows already in the existing collection are left out. On
 * initialization the rows and a multi-select control over them are created. After the view loads,
 * every row's domain key is passed to the control's checked-state method. The shared
 * pending-changes flag links this page to the others: when it is set at activation, the rows are
 * rebuilt, the grid is repopulated and the checks are applied again, and then the flag is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Bestmix.Frontend.ViewModels.Wizard.ParameterExtraInformation
{
    /// <summary>
    /// Acts as both a wizard page and the wizard's finisher, so the finish-button texts and the
    /// OnFinish result come from this class.
    /// </summary>
    public class ParameterWizardOverviewViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        private readonly NorrorelTranslateToken _displayToken;
        private readonly ISharedPendingChanges _sharedState;
        private readonly ExtraParameterInformationValueCollection _existingParameterInformationValues;
        /// <summary>
        /// Holds the rows currently shown in the grid. It stays null until OnInitialized, which
        /// OnViewLoaded and RepopulateRows depend on, and each recalculation replaces it.
        /// </summary>
        private List<ExtraParameterInformationValue> _filteredRows;

        public override NorrorelTranslateToken DisplayToken => _displayToken;

        private SelectCustomFromListControlViewModel<ListParameter, ExtraParameterInformationValue> _selectCustomFromListControlViewModel;

        public SelectCustomFromListControlViewModel<ListParameter, ExtraParameterInformationValue> SelectCustomFromListControlViewModel
        {
            get => _selectCustomFromListControlViewModel;
            private set
            {
                // Assigning the same instance again raises no notifications. SelectedItems is
                // notified as well because it reads through this control.
                if (Equals(_selectCustomFromListControlViewModel, value))
                {
                    return;
                }

                _selectCustomFromListControlViewModel = value;
                OnPropertyChanged(nameof(SelectedItems));
                OnPropertyChanged(nameof(SelectCustomFromListControlViewModel));
            }
        }

        /// <summary>
        /// Stays null until OnInitialized assigns the control.
        /// </summary>
        public IEnumerable<ExtraParameterInformationValue> SelectedItems => SelectCustomFromListControlViewModel?.SelectedItems;

        public ParameterWizardOverviewViewModel(
            ISharedPendingChanges sharedState,
            ExtraParameterInformationValueCollection existingParameterInformationValues,
            NorrorelTranslateToken displayToken)
        {
            if (sharedState == null || existingParameterInformationValues == null)
            {
                throw new ArgumentNullException();
            }

            _sharedState = sharedState;
            _displayToken = displayToken;
            _existingParameterInformationValues = existingParameterInformationValues;
        }

        private NorrorelGridContext<ExtraParameterInformationValue> CreateItemsContext(
            List<ExtraParameterInformationValue> extraParameterInformationValues)
        {
            var itemsContext = new NorrorelGridContext<ExtraParameterInformationValue>();

            itemsContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
            itemsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
            // The column is still defined, but it starts hidden in the grid.
            itemsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
                .WithIsVisible(false);
            itemsContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Parameter.DataType);
            itemsContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription);
            itemsContext.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.ParameterValueTypeEnum.DisplayValue);
            return itemsContext;
        }

        /// <summary>Creates the grid rows (selected parameters × selected types, without the already saved rows) and the selection control showing them.</summary>
        private SelectCustomFromListControlViewModel<ListParameter, ExtraParameterInformationValue>
            CreateSelectFromListControlViewModel()
        {
            // The rows are kept in a field so that the checked state can be applied to them later,
            // in OnViewLoaded.
            _filteredRows = CalculateParameterInformationValueRows(_existingParameterInformationValues);

            var symwizSF_Context = new SelectFromListContext<ExtraParameterInformationValue>
            {
                CustomItems = _filteredRows,
                CustomContext = CreateItemsContext(_filteredRows)
            };

            // No query definitions, executor or filter are given, so the control works only over
            // the custom rows. Each row maps back to its parameter entity.
            return new SelectCustomFromListControlViewModel<ListParameter, ExtraParameterInformationValue>(
                multiSelectMode: true,
                rowToEntity: row => row.Parameter,
                selectContext: symwizSF_Context,
                selections: null,
                queryDefinitions: null,
                queryExecutor: null,
                filter: null);
        }

        /// <summary>
        /// Builds the list of rows for the grid: every selected parameter × every selected value type.
        /// Minimum and Maximum value types are only used for parameters whose type has a meaningful difference.
        /// Rows that already exist in <paramref name="extraParameterInformationValues"/> are left out.
        /// </summary>
        private List<ExtraParameterInformationValue> CalculateParameterInformationValueRows(
            ExtraParameterInformationValueCollection extraParameterInformationValues)
        {
            // Both pages are looked up by type, so the wizard must contain a parameter selection
            // page and a page that offers value-type enum choices.
            var selectWithListControlViewModel = Wizard.GetPage<SelectWithListControlViewModel<ListParameter>>();
            var typePage = Wizard.GetPage<IHasEnumSelectionValues<BestmixParameterValueType>>();

            var selectedParameters = selectWithListControlViewModel.ListControlViewModel?.SelectedItems;
            // Value types are handled as names and compared by string. Example: with Minimum,
            // Maximum and one other type selected, a parameter with a meaningful difference gets
            // three rows, and any other parameter gets one row.
            var valueTypes = typePage.EnumSelectionValues.Where(x => x.IsSelected).Select(x => x.Value.Name).ToArray();

            var allPossibleValues = new List<ExtraParameterInformationValue>();

            foreach (var selectedParameter in selectedParameters)
            {
                // For parameters without a meaningful difference, the Minimum and Maximum names
                // are filtered out below.
                if (selectedParameter.TypeHasMeaningfulDifference)
                {
                    foreach (var valueTypeItem in valueTypes)
                    {
                        allPossibleValues.Add(new ExtraParameterInformationValue
                        {
                            ParameterId = selectedParameter.Id,
                            ParameterValueType = valueTypeItem
                        });
                    }
                }
                else
                {
                    foreach (var valueTypeItem in valueTypes.Where(type => type != BestmixParameterValueType.Maximum.Name && type != BestmixParameterValueType.Minimum.Name))
                    {
                        allPossibleValues.Add(new ExtraParameterInformationValue
                        {
                            ParameterId = selectedParameter.Id,
                            ParameterValueType = valueTypeItem
                        });
                    }
                }
            }

            // Except depends on the row type's equality to match saved rows. Because it is
            // set-based, it also drops duplicates within the computed list.
            return allPossibleValues.Except(extraParameterInformationValues).ToList();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Assigning through the property setter raises change notifications for the control
            // and for SelectedItems.
            SelectCustomFromListControlViewModel = CreateSelectFromListControlViewModel();

            // The rows were just built from the current selections, so the flag is cleared and a
            // later OnActivated does not rebuild them again.
            _sharedState.HasPendingChanges = false;
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            // Checks every row computed during initialization.
            ApplyCheckedStateForRows(_filteredRows);
        }

        public override Task OnActivated()
        {
            // Rows are rebuilt only when another user of the same shared state has set the flag.
            // Otherwise the current grid and its checks are kept.
            if (_sharedState.HasPendingChanges)
            {
                RepopulateRows();
                _sharedState.HasPendingChanges = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Recalculates the grid rows from the current parameter / type selection,
        /// repopulates the grid with them, and re-applies the checked state for the new rows.
        /// </summary>
        private void RepopulateRows()
        {
            _filteredRows = CalculateParameterInformationValueRows(_existingParameterInformationValues);

            // Repopulating comes before applying checks, so that the keys refer to rows that are
            // actually in the grid.
            SelectCustomFromListControlViewModel.Repopulate(_filteredRows);

            ApplyCheckedStateForRows(_filteredRows);
        }

        /// <summary>
        /// Collects the DomainKey of each of <paramref name="rows"/> and passes the keys
        /// to the selection control to mark those rows as checked.
        /// </summary>
        private void ApplyCheckedStateForRows(List<ExtraParameterInformationValue> rows)
        {
            // The domain keys of the given rows are what the control uses to find the rows to
            // check.
            var domainKeysToFind = rows.Select(row => row.DomainKey).ToList();

            SelectCustomFromListControlViewModel.ApplyCheckedStateForSelection(domainKeysToFind);
        }

        /// <summary>
        /// Finishing always succeeds here. The method is virtual so that derived pages can add
        /// work.
        /// </summary>
        public virtual Task<bool> OnFinish() => Task.FromResult(true);

        /// <summary>
        /// The button that leads to the finish reuses this page's display token, while the finish
        /// button itself shows the Add token.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Add;
        public bool FinishFast => false;
    }
}
