/*
 * Wraps a select-entity list view model, built by a factory in single- or multi-select mode, and
 * adds an optional and/or operator picker plus confirm-time checks. The constructor stores the
 * options, defaults the operator to Or and builds the inner list. OnInitialized builds the
 * operator form only when the operator is visible, and OnViewLoaded then applies preselected ids.
 * Confirm enforces a per-operator maximum count when limiting is on, then runs an optional
 * external check, and calls SaveSelectionInUserSettings on the inner list only if both pass. The
 * subclass fixes the list type to ingredients and reuses the generic view.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs
{
    /// <summary>
    /// Used in query definition when adding a new dynamic query definition. 
    /// Either to select one value directly or to alter the value held in a stored selection of values.
    /// </summary>
    public class QueryDefinitionSelectEntityFromListDialogViewModel<TList> : DialogViewModelBase, IHasSelectedItems<TList>, ICanConfirm, ICanCancel
        where TList : class, IListObject
    {
        /// <summary>
        /// Kept until the view has loaded; may be null, which OnViewLoaded treats the same as
        /// empty.
        /// </summary>
        private readonly IEnumerable<int> _preselectedIds;
        private readonly bool _isMultiSelectMode;
        /// <summary>
        /// When true, Confirm rejects selections larger than the maximum allowed for the chosen
        /// operator.
        /// </summary>
        private readonly bool _limitNumberOfMaterials;

        public ISelectEntityViewModel<TList> SelectFromListViewModel { get; }

        private bool _isLogicalOperatorVisible;
        public bool IsLogicalOperatorVisible
        {
            get => _isLogicalOperatorVisible;
            set
            {
                // Equal values return early so bindings get no redundant change notifications.
                if (_isLogicalOperatorVisible == value)
                    return;

                _isLogicalOperatorVisible = value;
                OnPropertyChanged(nameof(IsLogicalOperatorVisible));
            }
        }
        private string _selectedDialogLogicalOperatorName;
        public string SelectedDialogLogicalOperatorName
        {
            get => _selectedDialogLogicalOperatorName;
            set
            {
                if (string.Equals(_selectedDialogLogicalOperatorName, value, StringComparison.Ordinal))
                    return;

                _selectedDialogLogicalOperatorName = value;
                // SelectedDialogLogicalOperator is derived from the name, so it is notified too;
                // otherwise bindings to the operator would show a stale value.
                OnPropertyChanged(nameof(SelectedDialogLogicalOperator));
                OnPropertyChanged(nameof(SelectedDialogLogicalOperatorName));
            }
        }
        /// <summary>
        /// Resolved from the stored name on every read; the constructor guarantees an initial name
        /// by falling back to Or.
        /// </summary>
        public DialogLogicalOperator SelectedDialogLogicalOperator => NorrorelEnum.GetByName<DialogLogicalOperator>(SelectedDialogLogicalOperatorName);

        private NorrorelFormContext<QueryDefinitionSelectEntityFromListDialogViewModel<TList>> _logicalOperatorFormContext;
        public NorrorelFormContext<QueryDefinitionSelectEntityFromListDialogViewModel<TList>> LogicalOperatorFormContext
        {
            get => _logicalOperatorFormContext;
            set
            {
                if (Equals(_logicalOperatorFormContext, value))
                    return;

                _logicalOperatorFormContext = value;
                OnPropertyChanged(nameof(LogicalOperatorFormContext));
            }
        }

        /// <summary>
        /// Null means no extra check; Confirm and TryCloseDialog both treat a null delegate as
        /// passing.
        /// </summary>
        private Func<bool> _canProceedFurtherOnConfirm;

        /// <summary>
        /// To be set when validation depends on open LogicalOperatorForm input field
        /// </summary>
        public Func<bool> CanProceedFurtherOnConfirm
        {
            get => _canProceedFurtherOnConfirm;
            set
            {
                if (Equals(_canProceedFurtherOnConfirm, value))
                    return;

                _canProceedFurtherOnConfirm = value;
                OnPropertyChanged(nameof(CanProceedFurtherOnConfirm));
            }
        }
        private NorrorelTranslateToken _errorMessage;
        public NorrorelTranslateToken ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (Equals(_errorMessage, value))
                    return;

                _errorMessage = value;
                // HasErrors is derived from ErrorMessage, so both are notified whenever the
                // message changes.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Looked up from the type argument on each access, so both labels and the image follow
        /// TList.
        /// </summary>
        protected NorrorelDomainType DomainType => NorrorelDomainType.GetByType<TList>();

        public NorrorelTranslateToken OverrideDisplayToken { get; }
        /// <summary>
        /// The label parameter is chosen in order: the override token's translated text, else the
        /// plural type name in multi-select mode, else the singular type token; it is inserted
        /// lowercased.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(OverrideDisplayToken != null ? OverrideDisplayToken.TokenTranslatedValue : _isMultiSelectMode ? DomainType.TranslateTokenPlural.TokenTranslatedValue : DomainType.TranslateToken);
        /// <summary>
        /// Uses the same precedence as DisplayToken, so both labels always name the same thing.
        /// </summary>
        public NorrorelTranslateToken SelectToken => BestmixToken.UILabel_SelectTheItems.WithParamsToLower(OverrideDisplayToken != null ? OverrideDisplayToken.TokenTranslatedValue : _isMultiSelectMode ? DomainType.TranslateTokenPlural.TokenTranslatedValue : DomainType.TranslateToken);
        public override NorrorelImage Image => DomainType.Image;
        public bool HasErrors => ErrorMessage != null;

        public override async Task<bool> Confirm()
        {
            // The base result is ignored; the checks below decide whether the dialog may close.
            await base.Confirm();

            // The maximum depends on the current operator name and is looked up even when limiting
            // is off.
            var maximumNumberOfMaterial = QueryDefinitionFilterHelper.GetMaximumNumberOfMaterialsForLogicalOperatorName(SelectedDialogLogicalOperatorName);
            // Example: with limiting on, a maximum of 2 and three selected items, an error naming
            // 2 and the operator is set and Confirm returns false.
            if (_limitNumberOfMaterials && SelectFromListViewModel.SelectedItems.Count > maximumNumberOfMaterial)
            {
                ErrorMessage = new TokenWithParameters(BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials).WithParameter(maximumNumberOfMaterial.ToString()).WithParameter(SelectedDialogLogicalOperator.TranslateToken);
            }
            else
            {
                // Clearing an earlier error lets a corrected selection pass on the next attempt.
                ErrorMessage = null;
            }

            // && binds tighter than ||, so this fails when an error exists, or when a check is set
            // and returns false.
            if (HasErrors || CanProceedFurtherOnConfirm != null && !CanProceedFurtherOnConfirm.Invoke())
                return false;

            // Reached only after both checks pass, so a rejected selection is not written to
            // settings.
            SelectFromListViewModel.SaveSelectionInUserSettings();

            return true;
        }
        /// <summary>
        /// Confirm stays disabled until at least one item is selected.
        /// </summary>
        public override bool CanConfirm => SelectedItems.Any();
        public IEnumerable<TList> SelectedItems => SelectFromListViewModel.SelectedItems;
        public TList SelectedItem => SelectFromListViewModel.SelectedItem;

        /// <param name="selectContext">Context to pass to access database for fetching list</param>
        /// <param name="isLogicalOperatorVisible">Determines the logical and/or operator is shown</param>
        /// <param name="selections">Should narrow the select options to eg only ingredients from a defined selection</param>
        /// <param name="isMultiSelectMode">True uses checkbox for selection, false a single click to pick</param>
        public QueryDefinitionSelectEntityFromListDialogViewModel(NorrorelFilter<TList> filter, SelectFromListContext<TList> selectContext, bool isLogicalOperatorVisible = false, IEnumerable<int> preselectedIds = null, IEnumerable<ISelection> selections = null, IEnumerable<IQueryDefinition> queryDefinitions = null, bool isMultiSelectMode = true, string selectedDialogLogicalOperatorName = null, NorrorelTranslateToken overrideDisplayToken = null, bool limitNumberOfMaterials = false)
        {
            _preselectedIds = preselectedIds;
            _isMultiSelectMode = isMultiSelectMode;
            _limitNumberOfMaterials = limitNumberOfMaterials;
            IsLogicalOperatorVisible = isLogicalOperatorVisible;
            // A null or empty name falls back to Or, so the operator lookup always starts from a
            // value.
            SelectedDialogLogicalOperatorName = selectedDialogLogicalOperatorName.IsNotNullOrEmpty() ? selectedDialogLogicalOperatorName : DialogLogicalOperator.Or.Name;
            OverrideDisplayToken = overrideDisplayToken;

            // The helper is built from ApiClient and supplies the query executor that is handed to
            // the list factory.
            var helper = new QueryDefinitionSelectionHelper(ApiClient);
            SelectFromListViewModel = SelectEntityViewModelFactory.CreateInstance(isMultiSelectMode, filter, selections, queryDefinitions, helper.QueryExecutor, selectContext: selectContext);
            // In single-select mode, picking an item closes the dialog through TryCloseDialog; on
            // this path Confirm's count check and the settings save are not run.
            if (!isMultiSelectMode)
            {
                SelectFromListViewModel.OnItemSelected = o => this.TryCloseDialog();
            }

            UseModernStyle = false;
            // The window setting is fetched, or created with the values 800 and 600, under a key
            // specific to this dialog.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.QueryDefinition_Query_SelectEntityFromListDialog, 800, 600);
        }

        public override Task OnInitialized()
        {
            // Without a visible operator no form is built and LogicalOperatorFormContext stays
            // null.
            if (IsLogicalOperatorVisible)
            {
                CreateLogicalOperatorFromContext();
            }

            return base.OnInitialized();
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            // Preselection runs only after the base view load has completed; null or empty ids
            // skip it.
            if (!_preselectedIds.IsNullOrEmpty())
            {
                await SelectFromListViewModel.ApplyCheckedStateForSelection(_preselectedIds.ToList());
            }
        }

        private void CreateLogicalOperatorFromContext()
        {
            var dialogLogicalOperatorList = NorrorelEnum.GetAll<DialogLogicalOperator>();
            // The entity is passed as null here and assigned once the field has been added.
            var formContext = new NorrorelFormContext<QueryDefinitionSelectEntityFromListDialogViewModel<TList>>(null);
            // The lookup field reads the current name and writes a picked name back through the
            // callback; the property setter raises the notifications, and the callback reports
            // success with true.
            formContext.AddFieldEnumLookup(BestmixToken.UILabel_LogicalOperator, x => x.SelectedDialogLogicalOperatorName, 
                    dialogLogicalOperatorList, logicalOperatorName =>
                        {
                            SelectedDialogLogicalOperatorName = logicalOperatorName;
                            return Task.FromResult(true);
                        }, displayWidth: DisplayWidth.Standard150);
            // Binding to this dialog makes the field show and edit this instance's operator name.
            formContext.Entity = this;
            LogicalOperatorFormContext = formContext;
        }

        private void TryCloseDialog()
        {
            // A null check counts as passing; the dialog closes with a positive result.
            if (CanProceedFurtherOnConfirm == null || CanProceedFurtherOnConfirm())
                CloseDialog(true);
        }
    }

    /// <summary>
    /// Used in query definition when adding a new dynamic query definition. 
    /// Either to select one value directly or to alter the value held in a stored selection of values.
    /// </summary>
    [UseViewFrom(typeof(QueryDefinitionSelectEntityFromListDialogViewModel<ListIngredient>))]
    public class QueryDefinitionSelectIngredientFromListDialogViewModel : QueryDefinitionSelectEntityFromListDialogViewModel<ListIngredient>
    {
        /// <summary>
        /// All arguments are forwarded except an override token, so the labels are always derived
        /// from the ingredient type.
        /// </summary>
        public QueryDefinitionSelectIngredientFromListDialogViewModel(
            NorrorelFilter<ListIngredient> filter,
            SelectFromListContext<ListIngredient> selectContext,
            bool isLogicalOperatorVisible, 
            IEnumerable<int> preselectedIds = null, 
            IEnumerable<ISelection> selections = null, 
            IEnumerable<IQueryDefinition> queryDefinitions = null, 
            bool isMultiSelectMode = true, 
            string selectedDialogLogicalOperatorName = null,
            bool limitNumberOfMaterials = false) 
            : base(filter, selectContext, isLogicalOperatorVisible, preselectedIds, selections, queryDefinitions, isMultiSelectMode, selectedDialogLogicalOperatorName, limitNumberOfMaterials: limitNumberOfMaterials)
        {
        }
    }
}
