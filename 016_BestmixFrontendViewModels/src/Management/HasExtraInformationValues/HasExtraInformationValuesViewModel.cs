/*
 * Provides the editing part for an entity that carries extra "information on top" values: a
 * general parameter grid, an optional parameter grid with form and add button, an optional
 * nutrient grid with add button, and a sequence grid that orders every information row.
 * OnInitialized builds these contexts once, reading the entity flags, the user setting keys and
 * the two column visibility flags at that moment, so all of them must be set beforehand. Every
 * change goes to the server through an API function, and the grids re-read the entity's
 * collections through DynamicItems lambdas. Sequence rows come from the injected factory and are
 * rebuilt after each entity refresh and whenever the sequence tab is selected. Dragging rows
 * renumbers them and sends the whole ordered list back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.FunctionArguments.RecipeTemplates;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.NutrientExtraInformation;
using Bestmix.Frontend.ViewModels.Wizard.ParameterExtraInformation;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Management.HasExtraInformationValues
{
    /// <summary>
    /// TEntity must be a DomainObject that implements IHasExtraInformationValues and has a
    /// parameterless constructor. Its flags HasExtraParameterInformation,
    /// HasExtraNutrientInformation, HasConcentrateOption and LiquidRecipe decide which grids,
    /// columns and filters get built.
    /// </summary>
    public class HasExtraInformationValuesViewModel<TEntity> : EditViewModelPartBase<TEntity>, IHasExtraInformationValuesViewModel where TEntity : DomainObject, IHasExtraInformationValues, new()
    {
        /// <summary>
        /// Turns the current Entity into sequence rows in BuildExtraInformationSequenceRows; it is
        /// injected and never replaced.
        /// </summary>
        private readonly ExtraInformationSequenceRowFactory _sequenceRowFactory;
        /// <summary>
        /// Holds the constraint types offered by the nutrient wizard; the add-nutrient button reads
        /// it when clicked, not when the button is created.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _possibleConstraintTypes;
        private int _extraInformationSelectedIndex;
        private NorrorelMenuItemCollection _extraParameterInformationButtons;
        private NorrorelMenuItemCollection _extraNutrientInformationButtons;
        private NorrorelGridContext<ExtraGeneralParameterInformationValue> _generalParameterInformationGridContext;
        private NorrorelGridContext<ExtraParameterInformationValue> _extraParameterInformationGridContext;
        private NorrorelGridContext<ExtraNutrientInformationValue> _extraNutrientInformationGridContext;
        private NorrorelGridContext<ExtraInformationSequenceRow> _extraInformationSequenceGridContext;
        private NorrorelFormContext<TEntity> _extraParameterInformationFormContext;
        private NorrorelUserSettingKey _extraGeneralParameterInformationGridSettingKey;
        private NorrorelUserSettingKey _extraParameterInformationGridSettingKey;
        private NorrorelUserSettingKey _extraNutrientInformationGridSettingKey;
        private NorrorelUserSettingKey _addNutrientWizardSettingKey;
        private NorrorelUserSettingKey _addParameterWizardSettingKey;
        private NorrorelUserSettingKey _extraInformationSequenceGridSettingKey;
        /// <summary>
        /// The Additional column is shown and the Edit column hidden by default. Both values are
        /// read only when the sequence grid is created.
        /// </summary>
        private bool _isAdditionalFieldVisible = true;
        private bool _isEditFieldVisible = false;
        /// <summary>
        /// Backs _appSettings; only its UseApprovalRoles flag is consulted, when the general grid
        /// filter is built.
        /// </summary>
        private ApplicationSettings _applicationSettings;
        /// <summary>
        /// Queried through SwingEnabled both by the general grid filter and by
        /// BuildExtraInformationSequenceRows, so the swing row is hidden consistently in both
        /// grids.
        /// </summary>
        private readonly WorkingDataSet _workingDataSet;

        /// <summary>
        /// Tab position of the sequence grid; ExtraInformationTabChanged compares
        /// ExtraInformationSelectedIndex with it.
        /// </summary>
        private readonly int _extraInformationTabIndexSequence = 3;

        /// <summary>
        /// Selected tab of the extra information area. Setting the same value again raises no
        /// notification.
        /// </summary>
        public int ExtraInformationSelectedIndex
        {
            get => _extraInformationSelectedIndex;
            set
            {
                if (_extraInformationSelectedIndex == value) return;

                _extraInformationSelectedIndex = value;
                OnPropertyChanged(nameof(ExtraInformationSelectedIndex));
            }
        }

        /// <summary>
        /// Stays null unless the entity has extra parameter information, because only then does
        /// OnInitialized call CreateExtraParameterInformationButtons.
        /// </summary>
        public NorrorelMenuItemCollection ExtraParameterInformationButtons
        {
            get => _extraParameterInformationButtons;
            private set
            {
                if (Equals(_extraParameterInformationButtons, value)) return;

                _extraParameterInformationButtons = value;
                OnPropertyChanged(nameof(ExtraParameterInformationButtons));
            }
        }

        /// <summary>
        /// Stays null unless the entity has extra nutrient information.
        /// </summary>
        public NorrorelMenuItemCollection ExtraNutrientInformationButtons
        {
            get => _extraNutrientInformationButtons;
            private set
            {
                if (Equals(_extraNutrientInformationButtons, value)) return;

                _extraNutrientInformationButtons = value;
                OnPropertyChanged(nameof(ExtraNutrientInformationButtons));
            }
        }

        /// <summary>
        /// Always assigned during OnInitialized, whatever the entity flags are.
        /// </summary>
        public NorrorelGridContext<ExtraGeneralParameterInformationValue> GeneralParameterInformationGridContext
        {
            get => _generalParameterInformationGridContext;
            private set
            {
                if (Equals(_generalParameterInformationGridContext, value)) return;

                _generalParameterInformationGridContext = value;
                OnPropertyChanged(nameof(GeneralParameterInformationGridContext));
            }
        }

        /// <summary>
        /// Stays null when HasExtraParameterInformation is false.
        /// </summary>
        public NorrorelGridContext<ExtraParameterInformationValue> ExtraParameterInformationGridContext
        {
            get => _extraParameterInformationGridContext;
            private set
            {
                if (Equals(_extraParameterInformationGridContext, value)) return;

                _extraParameterInformationGridContext = value;
                OnPropertyChanged(nameof(ExtraParameterInformationGridContext));
            }
        }

        /// <summary>
        /// Stays null when HasExtraNutrientInformation is false.
        /// </summary>
        public NorrorelGridContext<ExtraNutrientInformationValue> ExtraNutrientInformationGridContext
        {
            get => _extraNutrientInformationGridContext;
            private set
            {
                if (Equals(_extraNutrientInformationGridContext, value)) return;

                _extraNutrientInformationGridContext = value;
                OnPropertyChanged(nameof(ExtraNutrientInformationGridContext));
            }
        }

        /// <summary>
        /// Always assigned during OnInitialized, as the last context built.
        /// </summary>
        public NorrorelGridContext<ExtraInformationSequenceRow> ExtraInformationSequenceGridContext
        {
            get => _extraInformationSequenceGridContext;
            private set
            {
                if (Equals(_extraInformationSequenceGridContext, value)) return;

                _extraInformationSequenceGridContext = value;
                OnPropertyChanged(nameof(ExtraInformationSequenceGridContext));
            }
        }

        /// <summary>
        /// Form holding the single display-unit checkbox, built only for entities with extra
        /// parameter information.
        /// </summary>
        public NorrorelFormContext<TEntity> ExtraParameterInformationFormContext
        {
            get => _extraParameterInformationFormContext;
            private set
            {
                if (Equals(_extraParameterInformationFormContext, value)) return;

                _extraParameterInformationFormContext = value;
                OnPropertyChanged(nameof(ExtraParameterInformationFormContext));
            }
        }

        /// <summary>
        /// Besides storing the list, the setter prunes ExtraInformationSequenceRows to the types it
        /// contains, matching a row's NutrientTypeName against each type's Name. Assigning the same
        /// list instance returns early and does no pruning.
        /// </summary>
        public List<BestmixFormulaNutrientValueType> PossibleConstraintTypes
        {
            get => _possibleConstraintTypes;
            set
            {
                if (Equals(_possibleConstraintTypes, value)) return;

                _possibleConstraintTypes = value;
                OnPropertyChanged(nameof(PossibleConstraintTypes));

                // Walks backwards so removing a row does not shift the rows still to visit.
                // Example: rows [A, B, C] with types A and C allowed: i=2 keeps C, i=1 removes B,
                // i=0 keeps A.
                for (var i = ExtraInformationSequenceRows.Count - 1; i >= 0; i--)
                {
                    var sequenceToRemove = ExtraInformationSequenceRows[i];
                    if (_possibleConstraintTypes.FirstOrDefault(x => x.Name == sequenceToRemove.NutrientTypeName) == null)
                        ExtraInformationSequenceRows.Remove(sequenceToRemove);
                }
            }
        }

        /// <summary>
        /// Looked up in UserSettingsService when the general grid is created. A key set later does
        /// not reach a grid that already exists.
        /// </summary>
        public NorrorelUserSettingKey ExtraGeneralParameterInformationGridSettingKey
        {
            get => _extraGeneralParameterInformationGridSettingKey;
            set
            {
                if (Equals(_extraGeneralParameterInformationGridSettingKey, value)) return;

                _extraGeneralParameterInformationGridSettingKey = value;
                OnPropertyChanged(nameof(ExtraGeneralParameterInformationGridSettingKey));
            }
        }

        /// <summary>
        /// Used once, when the parameter grid is created.
        /// </summary>
        public NorrorelUserSettingKey ExtraParameterInformationGridSettingKey
        {
            get => _extraParameterInformationGridSettingKey;
            set
            {
                if (Equals(_extraParameterInformationGridSettingKey, value)) return;

                _extraParameterInformationGridSettingKey = value;
                OnPropertyChanged(nameof(ExtraParameterInformationGridSettingKey));
            }
        }

        /// <summary>
        /// Used once, when the nutrient grid is created.
        /// </summary>
        public NorrorelUserSettingKey ExtraNutrientInformationGridSettingKey
        {
            get => _extraNutrientInformationGridSettingKey;
            set
            {
                if (Equals(_extraNutrientInformationGridSettingKey, value)) return;

                _extraNutrientInformationGridSettingKey = value;
                OnPropertyChanged(nameof(ExtraNutrientInformationGridSettingKey));
            }
        }

        /// <summary>
        /// Identifies the stored window settings of the add-nutrient wizard, which default to 1400
        /// by 800.
        /// </summary>
        public NorrorelUserSettingKey AddNutrientWizardSettingKey
        {
            get => _addNutrientWizardSettingKey;
            set
            {
                if (Equals(_addNutrientWizardSettingKey, value)) return;

                _addNutrientWizardSettingKey = value;
                OnPropertyChanged(nameof(AddNutrientWizardSettingKey));
            }
        }

        /// <summary>
        /// Identifies the stored window settings of the add-parameter wizard, which default to 1400
        /// by 800.
        /// </summary>
        public NorrorelUserSettingKey AddParameterWizardSettingKey
        {
            get => _addParameterWizardSettingKey;
            set
            {
                if (Equals(_addParameterWizardSettingKey, value)) return;

                _addParameterWizardSettingKey = value;
                OnPropertyChanged(nameof(AddParameterWizardSettingKey));
            }
        }

        /// <summary>
        /// Used once, when the sequence grid is created.
        /// </summary>
        public NorrorelUserSettingKey ExtraInformationSequenceGridSettingKey
        {
            get => _extraInformationSequenceGridSettingKey;
            set
            {
                if (Equals(_extraInformationSequenceGridSettingKey, value)) return;

                _extraInformationSequenceGridSettingKey = value;
                OnPropertyChanged(nameof(ExtraInformationSequenceGridSettingKey));
            }
        }

        /// <summary>
        /// Decides whether the sequence grid gets an Additional checkbox column. It only has an
        /// effect if set before OnInitialized.
        /// </summary>
        public bool IsAdditionalFieldVisible
        {
            get => _isAdditionalFieldVisible;
            set
            {
                if (_isAdditionalFieldVisible == value) return;

                _isAdditionalFieldVisible = value;
                OnPropertyChanged(nameof(IsAdditionalFieldVisible));
            }
        }

        /// <summary>
        /// Decides whether the sequence grid gets an Edit checkbox column whose cells are read-only
        /// per row through IsEditReadonly. It only has an effect if set before OnInitialized.
        /// </summary>
        public bool IsEditFieldVisible
        {
            get => _isEditFieldVisible;
            set
            {
                if (_isEditFieldVisible == value) return;

                _isEditFieldVisible = value;
                OnPropertyChanged(nameof(IsEditFieldVisible));
            }
        }
        
        /// <summary>
        /// Private wrapper around _applicationSettings that still raises PropertyChanged under its
        /// own name; it is assigned once, in the constructor.
        /// </summary>
        private ApplicationSettings _appSettings
        {
            get => _applicationSettings;
            set
            {
                if (Equals(_applicationSettings, value)) return;

                _applicationSettings = value;
                OnPropertyChanged(nameof(_appSettings));
            }
        }

        /// <summary>
        /// Always the same collection instance, refilled in place, so the sequence grid's
        /// DynamicItems lambda and the pruning in PossibleConstraintTypes keep working on the list
        /// that is displayed.
        /// </summary>
        public NorrorelObservableCollection<ExtraInformationSequenceRow> ExtraInformationSequenceRows { get; } = new();

        /// <summary>
        /// Both settings objects are built from ApplicationServices.ClientContext when the view
        /// model is constructed.
        /// </summary>
        public HasExtraInformationValuesViewModel(ExtraInformationSequenceRowFactory sequenceRowFactory)
        {
            _sequenceRowFactory = sequenceRowFactory;
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            _workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);
        }

        /// <summary>
        /// Base initialization runs first, then the contexts are built. The general and sequence
        /// grids are created in every case; the parameter and nutrient parts only when the entity
        /// flags ask for them. The sequence grid comes last and also reads those flags to choose
        /// its columns.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            CreateExtraGeneralInformationGridContext();

            if (Entity.HasExtraParameterInformation)
            {
                CreateExtraParameterInformationButtons();
                CreateExtraParameterInformationGridContext();
                CreateExtraParameterInformationFormContext();
            }

            if (Entity.HasExtraNutrientInformation)
            {
                CreateExtraNutrientInformationButtons();
                CreateExtraNutrientInformationGridContext();
            }

            CreateExtraInformationSequenceGridContext();
        }

        /// <summary>
        /// Rebuilding here means the sequence grid reflects the server state after each add, remove
        /// or update call has refreshed the entity.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            BuildExtraInformationSequenceRows();
        }

        /// <summary>
        /// The view calls this on tab change. The rows are rebuilt only when the sequence tab
        /// (index 3) becomes selected, so edits made in the other tabs appear there.
        /// </summary>
        public void ExtraInformationTabChanged()
        {
            if (ExtraInformationSelectedIndex == _extraInformationTabIndexSequence)
                BuildExtraInformationSequenceRows();
        }

        #region ExtraGeneralInformation

        /// <summary>
        /// The Total checkbox column is always present. With HasConcentrateOption it also becomes
        /// read-only per row, and Basis and Concentrate columns are added. Each checkbox posts its
        /// change together with the matching BestmixAnalysisSet.
        /// </summary>
        private void CreateExtraGeneralInformationGridContext()
        {
            var ctx = new NorrorelGridContext<ExtraGeneralParameterInformationValue>();
            ctx.AddFieldLabel(BestmixToken.Field_Parameters, x => x.ParameterTranslated);
            var fieldTotal = ctx.AddFieldCheckBox(BestmixToken.Field_ShowOnTop, x => x.ShowOnTop, true, arg => UpdateExtraGeneralParameterInformation(arg, BestmixAnalysisSet.Total));

            if (Entity.HasConcentrateOption)
            {
                fieldTotal.WithDynamicIsReadonly<ExtraGeneralParameterInformationValue>(x => x.IsReadonlyTotalBasis);
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowOnTopBasis, x => x.ShowOnTopBasis, true, arg => UpdateExtraGeneralParameterInformation(arg, BestmixAnalysisSet.Basis)).WithDynamicIsReadonly<ExtraGeneralParameterInformationValue>(x => x.IsReadonlyBasis);
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowOnTopConcentrate, x => x.ShowOnTopConcentrate, true, arg => UpdateExtraGeneralParameterInformation(arg, BestmixAnalysisSet.Concentrate)).WithDynamicIsReadonly<ExtraGeneralParameterInformationValue>(x => x.IsReadonlyBasisConcentrate);
            }

            // The lambda reads the entity's collection on every evaluation, so values replaced by
            // an entity refresh show without rebuilding the grid.
            ctx.DynamicItems = () => Entity.ExtraGeneralParameterInformationValues;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ExtraGeneralParameterInformationGridSettingKey);

            // Swing
            if (!_workingDataSet.SwingEnabled())
                ctx.FixedFilter = new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.UseSwingConstraints.Name);
            // Approval
            if (!_appSettings.UseApprovalRoles)
            {
                // With approval roles off, the ApprovalStatus row is hidden by matching
                // InformationPropertyName.
                var approvalFilter = new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.ApprovalStatus.Name);
                // Combines this filter with an existing one. Example: when swing is disabled too,
                // the result is And(not UseSwingConstraints, not ApprovalStatus); otherwise the
                // approval filter stands alone.
                ctx.FixedFilter = ctx.FixedFilter == null
                    ? approvalFilter
                    : new NorrorelFilter<ExtraGeneralParameterInformationValue>(NorrorelBooleanOperator.And, [ctx.FixedFilter, approvalFilter]);
            }
            // Evaporation 
            if (!Permissions.HasFeature(BestmixFeature.Evaporation))
                ctx.FixedFilter = new NorrorelFilter<ExtraGeneralParameterInformationValue>(NorrorelBooleanOperator.And,
                    [ctx.FixedFilter, new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.Evaporation.Name)]);
            // UseProducts 
            if (!Permissions.HasFeature(BestmixFeature.UseProducts))
                ctx.FixedFilter = new NorrorelFilter<ExtraGeneralParameterInformationValue>(NorrorelBooleanOperator.And,
                    [ctx.FixedFilter,
                        new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.ProductVersion.Name),
                        new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.ProductCreatedOn.Name)
                    ]);
            // Liquid Recipe
            if (!Entity.LiquidRecipe)
                ctx.FixedFilter = new NorrorelFilter<ExtraGeneralParameterInformationValue>(NorrorelBooleanOperator.And, [ctx.FixedFilter,
                    new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.Density.Name),
                    new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.TotalVolume.Name),
                    new NorrorelFilter<ExtraGeneralParameterInformationValue>(x => x.InformationPropertyName, NorrorelFilterOperator.Unequals, FormulaTemplateInformationOnTopProperty.ReferenceNutrientOnVolume.Name)]
                );

            // By this point each missing feature or non-liquid recipe has wrapped the filter built
            // so far in a new And, adding one Unequals condition per hidden property name.
            GeneralParameterInformationGridContext = ctx;
        }

        /// <summary>
        /// Sends only the row's InformationPropertyName and the analysis set of the clicked column;
        /// the checkbox value itself is not part of the argument.
        /// </summary>
        private async Task UpdateExtraGeneralParameterInformation(RowCellValue rowCellValue, BestmixAnalysisSet analysisSet)
        {
            var arg = (ExtraGeneralParameterInformationValue)rowCellValue.CurrentRow;
            await ApiClient.ExecuteFunction(ApiFunction.UpdateExtraGeneralParameterInformation, Entity, new FunctionArgument().WithString(arg.InformationPropertyName).WithEnum(analysisSet));
        }

        #endregion

        #region ExtraParameterInformation

        /// <summary>
        /// One Add button that opens the parameter wizard; the HasAccessRead lambda is handed to
        /// the button as a callback.
        /// </summary>
        private void CreateExtraParameterInformationButtons()
        {
            ExtraParameterInformationButtons = [
                new NorrorelMenuButton(BestmixToken.UiLabel_AddParameter, NorrorelImage.Plus, CommandBuilder.CreateAsync(AddParameterExtraInformation), () => HasAccessRead)
            ];
        }

        /// <summary>
        /// Opens a three-page wizard and, when it is confirmed, adds the parameter/value-type pairs
        /// chosen on its overview page. All pages receive the same SharedPendingChanges instance.
        /// </summary>
        private async Task AddParameterExtraInformation()
        {
            var sharedState = new SharedPendingChanges();

            // Parameters of the Table data type and report parameters are not offered.
            var parameters = (await ApiClient.GetListObjects<ListParameter>())
                .Where(param => param.DataType != NorrorelDataType.Table && !param.IsReportParameter)
                .ToList();

            var valueTypes = BestmixParameterValueType.GetAll();
            // A set holding only the Value type, passed to the value-type page.
            var valueTypeHashSet = valueTypes.Where(x => x.Name == BestmixParameterValueType.Value.Name).ToHashSet();
            var hasExtraInformations = Entity.ExtraParameterInformationValues; // compare on dispatcher thread

            List<IWizardPageViewModel> pages =
            [
                new SelectWithListControlViewModel<ListParameter>(sharedState, parameters),
                new SelectEnumViewModel<BestmixParameterValueType>(sharedState, valueTypes, NorrorelTranslateToken.Field_Value, BestmixToken.Field_Values, valueTypeHashSet),
                new ParameterWizardOverviewViewModel(sharedState, hasExtraInformations, NorrorelTranslateToken.Navigation_Overview),
            ];

            var settings = new WizardSettings(BestmixToken.UILabel_InformationOnTopParameters, BestmixImage.Parameter,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(AddParameterWizardSettingKey, 1400, 800),
                UserSettingKey.WizardProgressBarIsCollapsed);
            var context = new WizardContext(pages, settings);

            // The wizard result is a bool; on cancel nothing is sent to the server.
            var result = await DialogProvider.ShowWizard(context, this, true);
            if (result)
            {
                // Fetches the overview page by its type, so the page order in the list does not
                // matter here.
                var lastPage = context.GetPage<ParameterWizardOverviewViewModel>();
                var selectedTypes = lastPage.SelectedItems;

                await AddParameterExtraInformation(selectedTypes);
            }
        }

        /// <summary>
        /// Lists the entity's parameter rows with a parameter lookup, a ShowInReport checkbox and a
        /// read-only, unsortable value-type label.
        /// </summary>
        private void CreateExtraParameterInformationGridContext()
        {
            var ctx = new NorrorelGridContext<ExtraParameterInformationValue>();
            ctx.AddSubEntityLookupEditFields(x => x.Parameter, null, true);
            ctx.AddFieldCheckBox(BestmixToken.Field_ShowInReport, x => x.ShowInReport, true);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.ParameterValueType).WithIsEditable(false).WithIsSortable(false);

            ctx.DynamicItems = () => Entity.ExtraParameterInformationValues;
            // Context menu remove action, also bound to the Delete key; the lambda captures this
            // same ctx so removal acts on its selection.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection([
                new NorrorelMenuButton(BestmixToken.Button_RemoveParameters, NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(async() => { await RemoveExtraParameterInformation(ctx); }, null, Key.Delete),
                    () => HasAccessRead),
            ]);

            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ExtraParameterInformationGridSettingKey);

            ExtraParameterInformationGridContext = ctx;
        }

        /// <summary>
        /// Binds the checkbox directly to the entity's ShowDisplayUnitOnTop through ctx.Entity.
        /// </summary>
        private void CreateExtraParameterInformationFormContext()
        {
            var ctx = new NorrorelFormContext<TEntity>();

            ctx.AddFieldCheckBox(BestmixToken.Field_DisplayUnit, x => x.ShowDisplayUnitOnTop);

            ctx.Entity = Entity;
            ExtraParameterInformationFormContext = ctx;
        }

        /// <summary>
        /// Does nothing when nothing is selected. Otherwise it asks for confirmation, removes the
        /// rows by DomainKey through one API call and clears the grid selection.
        /// </summary>
        private async Task RemoveExtraParameterInformation(NorrorelGridContext<ExtraParameterInformationValue> extraParameterInformationGridContext)
        {
            var selectedItems = extraParameterInformationGridContext?.SelectedItems;
            if (selectedItems.IsNullOrEmpty()) return;

            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedParameters, BestmixToken.MsgBox_RemoveSelectedParametersTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);
            // The message box result is a nullable bool; a null result counts as No.
            if (result ?? false)
            {
                var keys = selectedItems.Select(x => x.DomainKey).ToList();
                await ExecuteFunction(ApiFunction.RemoveValuesFromExtraParameterInformationValues, Entity, new FunctionArgument().WithStringList(keys));

                // Resets selection on the property's context, which is the same instance passed in
                // from the context menu.
                ExtraParameterInformationGridContext.ResetSelectedItem();
            }
        }

        /// <summary>
        /// Each selected value becomes a key of ParameterId and ParameterValueType; an empty
        /// selection returns early and makes no API call.
        /// </summary>
        private async Task AddParameterExtraInformation(IEnumerable<ExtraParameterInformationValue> parameterInformationValues)
        {
            if (!parameterInformationValues.Any())
                return;

            var args = new AddParameterExtraInformationArgs(parameterInformationValues.Select(x => new TemplateParameterExtraInformationKey(x.ParameterId, x.ParameterValueType)));
            await ExecuteFunction(ApiFunction.AddValuesToExtraParameterInformationValues, Entity, args);
        }

        #endregion

        #region ExtraNutrientInformation

        /// <summary>
        /// The lambda reads PossibleConstraintTypes when clicked, so a list assigned after
        /// initialization is still used by the wizard.
        /// </summary>
        private void CreateExtraNutrientInformationButtons()
        {
            ExtraNutrientInformationButtons = [new NorrorelMenuButton(BestmixToken.UiLabel_AddNutrient, NorrorelImage.Plus, CommandBuilder.CreateAsync(async() => { await AddNutrientExtraInformation(PossibleConstraintTypes); }), () => HasAccessRead)];
        }

        /// <summary>
        /// Lists nutrient rows with a lookup and two translated, unsortable labels for constraint
        /// type and information property; the Delete key and context menu remove the selected rows.
        /// </summary>
        private void CreateExtraNutrientInformationGridContext()
        {
            var ctx = new NorrorelGridContext<ExtraNutrientInformationValue>();
            ctx.AddSubEntityLookupEditFields(x => x.Nutrient, null, false);
            ctx.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.ConstraintType.TranslateToken.TokenTranslatedValue).WithIsSortable(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.InformationProperty.TranslateToken.TokenTranslatedValue).WithIsSortable(false);
            ctx.ContextMenuItems = new NorrorelMenuItemCollection([new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(() => RemoveNutrientValues(ctx), null, Key.Delete), () => HasAccessRead)]);
            ctx.DynamicItems = () => Entity.ExtraNutrientInformationValues;

            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ExtraNutrientInformationGridSettingKey);

            ExtraNutrientInformationGridContext = ctx;
        }

        /// <summary>
        /// Opens a four-page wizard (nutrient, constraint type, value property, overview) sharing
        /// one SharedPendingChanges. On confirmation the overview page's selected items are added.
        /// </summary>
        private async Task AddNutrientExtraInformation(List<BestmixFormulaNutrientValueType> possibleConstraintTypes)
        {
            var sharedState = new SharedPendingChanges();

            var nutrients = (await ApiClient.GetListObjects<ListNutrient>()).ToList();
            var valueTypes = BestmixNutrientConstraintProperty.GetAllExceptProductValue();

            if (!Permissions.HasFeature(BestmixFeature.UseProducts))
                valueTypes.RemoveAll(x => x == BestmixNutrientConstraintProperty.ProductValue);

            // The existing values are collected with
            // ExtraNutrientInformationValue.CustomValueComparer, so equality in this set follows
            // that comparer rather than reference identity.
            var hasExtraInformations = Entity.ExtraNutrientInformationValues.ToHashSet(ExtraNutrientInformationValue.CustomValueComparer); // compare on dispatcher thread

            List<IWizardPageViewModel> pages =
            [
                new SelectWithListControlViewModel<ListNutrient>(sharedState, nutrients),
                new SelectEnumViewModel<BestmixFormulaNutrientValueType>(sharedState, possibleConstraintTypes, NorrorelTranslateToken.Field_Type, BestmixToken.Field_Types),
                new SelectEnumViewModel<BestmixNutrientConstraintProperty>(sharedState, valueTypes, NorrorelTranslateToken.Field_Value, BestmixToken.Field_Values),
                new NutrientOverviewViewModel(sharedState, hasExtraInformations, NorrorelTranslateToken.Navigation_Overview),
            ];

            var settings = new WizardSettings(BestmixToken.UILabel_InformationOnTopNutrients, BestmixImage.Nutrient,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(AddNutrientWizardSettingKey, 1400, 800),
                UserSettingKey.WizardProgressBarIsCollapsed);
            var context = new WizardContext(pages, settings);

            var result = await DialogProvider.ShowWizard(context, this, true);
            if (result)
            {
                var lastPage = context.GetPage<NutrientOverviewViewModel>();
                var selectedTypes = lastPage.SelectedItems;

                await AddNutrientExtraInformation(selectedTypes);
            }
        }

        /// <summary>
        /// Each value becomes a key of NutrientId, ConstraintTypeName and InformationPropertyName;
        /// an empty selection makes no API call.
        /// </summary>
        private async Task AddNutrientExtraInformation(IEnumerable<ExtraNutrientInformationValue> nutrientInformationValues)
        {
            if (!nutrientInformationValues.Any()) return;
            var args = new AddNutrientExtraInformationArg(nutrientInformationValues.Select(x => new TemplateNutrientExtraInformationKey(x.NutrientId, x.ConstraintTypeName, x.InformationPropertyName)));
            await ExecuteFunction(ApiFunction.AddValuesToExtraNutrientInformationValues, Entity, args);
        }

        /// <summary>
        /// Unlike parameter removal, nutrient rows are identified by the same three-part key used
        /// when adding, not by DomainKey. A null dialog result counts as No.
        /// </summary>
        private async Task RemoveNutrientValues(NorrorelGridContext<ExtraNutrientInformationValue> extraNutrientInformationGridContext)
        {
            var selectedItems = extraNutrientInformationGridContext.SelectedItems;
            if (selectedItems.IsNullOrEmpty()) return;

            var result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);
            if (result ?? false)
            {
                var args = new RemoveNutrientExtraInformationArg(selectedItems.Select(item => new TemplateNutrientExtraInformationKey(item.NutrientId, item.ConstraintTypeName, item.InformationPropertyName)));
                await ExecuteFunction(ApiFunction.RemoveValuesFromExtraNutrientInformationValues, Entity, args);

                ExtraNutrientInformationGridContext.ResetSelectedItem();
            }
        }

        #endregion

        #region ExtraInformationSequence

        /// <summary>
        /// Rows come fresh from the factory each time, so any local order or flag edits not yet
        /// reflected in Entity are replaced.
        /// </summary>
        private void BuildExtraInformationSequenceRows()
        {
            var rows = _sequenceRowFactory.CreateRows(Entity);
            // Drops the UseSwingConstraints row when swing is disabled, matching the filter on the
            // general grid.
            if (HasUseSwingConstraintsRow(rows) && !_workingDataSet.SwingEnabled())
                rows.RemoveAll(row => row.InformationPropertyName == FormulaTemplateInformationOnTopProperty.UseSwingConstraints.Name);

            // Notifications are suspended across Clear and AddRange so the bound grid is not
            // notified per item; EnableNotification(true) is called once the full set is in place.
            ExtraInformationSequenceRows.DisableNotification();
            ExtraInformationSequenceRows.Clear();
            ExtraInformationSequenceRows.AddRange(rows);
            ExtraInformationSequenceRows.EnableNotification(true);
        }

        /// <summary>
        /// Code and Description columns are always present, and ExtendedDescription starts hidden.
        /// Unit, Type and Value columns depend on the entity flags, or appear anyway for a
        /// multiblend recipe project template. The ShowType, Additional and Edit checkbox columns
        /// are chosen from the current flags.
        /// </summary>
        private void CreateExtraInformationSequenceGridContext()
        {
            var ctx = new NorrorelGridContext<ExtraInformationSequenceRow>();
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithIsSortable(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description).WithIsSortable(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false).WithIsSortable(false);

            // Null for any entity that is not a RecipeProjectTemplate, so the multiblend
            // comparisons below are then false.
            var recipeTemplate = Entity as RecipeProjectTemplate;

            if (Entity.HasExtraParameterInformation || recipeTemplate?.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
                ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit).WithIsSortable(false);

            if (Entity.HasExtraParameterInformation || Entity.HasExtraNutrientInformation || recipeTemplate?.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
            {
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type).WithIsSortable(false);
                ctx.AddFieldLabel(NorrorelTranslateToken.Field_Value, x => x.Value).WithIsSortable(false);
            }

            if (Entity.HasExtraNutrientInformation)
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowType, x => x.ShowType, true, SetExtraInformationValueProperty).WithDynamicIsReadonly<ExtraInformationSequenceRow>(x => x.IsShowTypeReadonly).WithIsSortable(false);

            if (IsAdditionalFieldVisible)
                ctx.AddFieldCheckBox(BestmixToken.Field_Additional, x => x.Additional, true, SetExtraInformationValueProperty).WithIsSortable(false);

            if (IsEditFieldVisible)
                ctx.AddFieldCheckBox(BestmixToken.Field_Edit, x => x.Edit, true, SetExtraInformationValueProperty).WithDynamicIsReadonly<ExtraInformationSequenceRow>(x => x.IsEditReadonly);

            ctx.DynamicItems = () => ExtraInformationSequenceRows;
            // Rows can only be moved, including a multi-row selection. The grid control relocates
            // them itself, so ExtraInformationSequenceRows already holds the new order when
            // ItemsAfterDropped runs.
            ctx.DragDropMode = NorrorelGridDragDropMode.Rows | NorrorelGridDragDropMode.Move | NorrorelGridDragDropMode.MoveWithinSelection;
            ctx.DragDropRelocationHandledByGridControl = true;
            ctx.ItemsDropping = ExtraInformationSequenceDropping;
            ctx.ItemsAfterDropped = ExtraInformationSequenceDragDropped;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ExtraInformationSequenceGridSettingKey);

            ExtraInformationSequenceGridContext = ctx;
        }

        /// <summary>
        /// Posts the whole edited row as JSON, so the server gets all its flags, not only the
        /// changed cell.
        /// </summary>
        private async Task SetExtraInformationValueProperty(RowCellValue arg)
        {
            var arr = (ExtraInformationSequenceRow)arg.CurrentRow;
            await ApiClient.ExecuteFunction(ApiFunction.SetExtraInformationValueProperty, Entity, new FunctionArgument().WithJsonObject(arr));
        }

        /// <summary>
        /// Only drops started from this same grid are accepted; rows dragged in from elsewhere are
        /// rejected.
        /// </summary>
        private Task<bool> ExtraInformationSequenceDropping(IList<object> items, ExtraInformationSequenceRow row, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            return Task.FromResult(isSelfOriginated);
        }

        /// <summary>
        /// Numbers rows 0 to n-1 in their current order and sends the whole list. Example: [X, Y,
        /// Z] with Z dragged to the top becomes Z=0, X=1, Y=2.
        /// </summary>
        private async Task ExtraInformationSequenceDragDropped(IList<object> objects, ExtraInformationSequenceRow row, DragDropTargetMode mode, INorrorelGridContext source)
        {
            var sequence = 0;
            ExtraInformationSequenceRows.ForEach(x => x.Sequence = sequence++);
            await ApiClient.ExecuteFunction(ApiFunction.UpdateExtraInformationSequence, Entity, new FunctionArgument().WithJsonObject(ExtraInformationSequenceRows.ToList()));
        }

        /// <summary>
        /// Compares by InformationPropertyName with the UseSwingConstraints name, the same test the
        /// RemoveAll call uses.
        /// </summary>
        private bool HasUseSwingConstraintsRow(List<ExtraInformationSequenceRow> rows)
        {
            return rows.Any(row => row.InformationPropertyName == FormulaTemplateInformationOnTopProperty.UseSwingConstraints.Name);
        }

        #endregion
    }
}
