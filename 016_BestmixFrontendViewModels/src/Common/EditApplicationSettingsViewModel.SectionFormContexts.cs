/*
 * Holds the display flags and the per-section form contexts of the application settings dialog,
 * each kept in a backing field behind a property that raises change notifications. Fourteen
 * boolean flags cover section visibility, environment, scope, mandatory retention fields and two
 * options, and only code inside the class can change them; ProcisionUseValidityDates is the one
 * flag with a public setter. Every setter compares the incoming value with the stored one and
 * returns silently when they match, and it stores the new value before raising anything. Seventeen
 * of the thirty-six form-context setters also raise HasValidationErrors and ValidationErrors ahead
 * of their own name, so bindings on the dialog-wide validation summary re-read it when one of
 * those sections gets a new context. The other nineteen raise only their own name.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region Properties

        /// <summary>
        /// Backing field that is read and written only through GlobalReportingVisible. Assigning
        /// the field directly would skip both the equality check and the notification, and bindings
        /// would keep showing the old visibility.
        /// </summary>
        private bool _globalReportingVisible;
        /// <summary>
        /// Visibility and mode flags are read-only to bindings: each has a private setter, so only
        /// this class decides when a section appears. Every setter returns early when the value is
        /// unchanged, so PropertyChanged fires only on a real transition. Setting the same value
        /// repeatedly does not cause the UI to refresh.
        /// </summary>
        public bool GlobalReportingVisible
        {
            get => _globalReportingVisible;
            // Kept private so that a two-way binding cannot toggle the section on from the view.
            private set
            {
                if (_globalReportingVisible == value)
                    return;
                // The value is stored before OnPropertyChanged runs, so a handler that reads
                // GlobalReportingVisible while handling the notification already gets the new
                // value.
                _globalReportingVisible = value;
                // nameof keeps the raised name tied to the property through a rename. A literal
                // string could drift from the property name, and bindings would then stop
                // refreshing without any error.
                OnPropertyChanged(nameof(GlobalReportingVisible));
            }
        }

        /// <summary>
        /// Example: with the field at false, setting OnPremiseVisible to true stores true and
        /// raises one OnPremiseVisible change. Setting true a second time stops at the equality
        /// check and raises nothing.
        /// </summary>
        private bool _onPremiseVisible;
        public bool OnPremiseVisible
        {
            get => _onPremiseVisible;
            private set
            {
                if (_onPremiseVisible == value)
                    return;
                _onPremiseVisible = value;
                OnPropertyChanged(nameof(OnPremiseVisible));
            }
        }

        /// <summary>
        /// This flag only holds the visibility of the connector area. The connector form contexts
        /// further down are assigned through their own setters, and changing this flag raises
        /// nothing for them or for the validation summary.
        /// </summary>
        private bool _connectorsVisible;
        public bool ConnectorsVisible
        {
            get => _connectorsVisible;
            private set
            {
                if (_connectorsVisible == value)
                    return;
                _connectorsVisible = value;
                OnPropertyChanged(nameof(ConnectorsVisible));
            }
        }

        /// <summary>
        /// This flag is separate from HelpdeskFormContext, and neither setter touches the other.
        /// Hiding the section here leaves its context assigned, and the validation notifications
        /// tied to that context are not raised.
        /// </summary>
        private bool _helpdeskVisible;
        public bool HelpdeskVisible
        {
            get => _helpdeskVisible;
            private set
            {
                if (_helpdeskVisible == value)
                    return;
                _helpdeskVisible = value;
                OnPropertyChanged(nameof(HelpdeskVisible));
            }
        }

        /// <summary>
        /// Like every bool field here it starts as false, so a binding reads false until code
        /// inside the class sets the flag to true.
        /// </summary>
        private bool _systemInfoVisible;
        public bool SystemInfoVisible
        {
            get => _systemInfoVisible;
            private set
            {
                if (_systemInfoVisible == value)
                    return;
                _systemInfoVisible = value;
                OnPropertyChanged(nameof(SystemInfoVisible));
            }
        }

        /// <summary>
        /// Environment flag that raises only its own name. A view element that depends on it must
        /// bind to IsDevEnvironment itself to be refreshed when the value changes.
        /// </summary>
        private bool _isDevEnvironment;
        /// <summary>
        /// The environment and scope flags follow the same pattern: they change only from inside
        /// this class and notify on a real change only.
        /// </summary>
        public bool IsDevEnvironment
        {
            get => _isDevEnvironment;
            private set
            {
                if (_isDevEnvironment == value)
                    return;
                _isDevEnvironment = value;
                OnPropertyChanged(nameof(IsDevEnvironment));
            }
        }

        /// <summary>
        /// Scope flag, kept apart from IsDevEnvironment, so the two values can differ. Each raises
        /// only its own name when it changes.
        /// </summary>
        private bool _isInternalScope;
        public bool IsInternalScope
        {
            get => _isInternalScope;
            private set
            {
                if (_isInternalScope == value)
                    return;
                // The field is written before the notification, so a handler reading
                // IsInternalScope during the change sees the new value.
                _isInternalScope = value;
                OnPropertyChanged(nameof(IsInternalScope));
            }
        }

        /// <summary>
        /// Backing field for the swing period visibility. It starts as false and changes only
        /// through the private setter below.
        /// </summary>
        private bool _recipeSwingPeriodVisible;
        /// <summary>
        /// The two recipe swing flags are separate properties, so each can be shown or hidden on
        /// its own.
        /// </summary>
        public bool RecipeSwingPeriodVisible
        {
            get => _recipeSwingPeriodVisible;
            private set
            {
                if (_recipeSwingPeriodVisible == value)
                    return;
                _recipeSwingPeriodVisible = value;
                OnPropertyChanged(nameof(RecipeSwingPeriodVisible));
            }
        }

        /// <summary>
        /// Starts as false and is set independently of RecipeSwingPeriodVisible. Changing one never
        /// raises a notification for the other.
        /// </summary>
        private bool _recipeSwingBasedOnVisible;
        public bool RecipeSwingBasedOnVisible
        {
            get => _recipeSwingBasedOnVisible;
            private set
            {
                if (_recipeSwingBasedOnVisible == value)
                    return;
                _recipeSwingBasedOnVisible = value;
                OnPropertyChanged(nameof(RecipeSwingBasedOnVisible));
            }
        }

        /// <summary>
        /// Backing field for the ingredient mandatory flag. The flag lives outside
        /// AuditTrailIngredientFormContext, so swapping that context leaves this value and its
        /// binding unchanged.
        /// </summary>
        private bool _ingredientAuditTrailKeepInformationForIsMandatory;
        /// <summary>
        /// Mandatory flags for the audit trail retention fields, one each for ingredients, recipes
        /// and production orders. They have no effect on the combined validation notifications.
        /// Changing a flag raises only the flag's own name.
        /// </summary>
        public bool IngredientAuditTrailKeepInformationForIsMandatory
        {
            get => _ingredientAuditTrailKeepInformationForIsMandatory;
            private set
            {
                if (_ingredientAuditTrailKeepInformationForIsMandatory == value)
                    return;
                _ingredientAuditTrailKeepInformationForIsMandatory = value;
                OnPropertyChanged(nameof(IngredientAuditTrailKeepInformationForIsMandatory));
            }
        }

        /// <summary>
        /// Recipe counterpart of the ingredient mandatory flag. It is independent of
        /// AuditTrailRecipeFormContext and raises only
        /// RecipeAuditTrailKeepInformationForIsMandatory.
        /// </summary>
        private bool _recipeAuditTrailKeepInformationForIsMandatory;
        public bool RecipeAuditTrailKeepInformationForIsMandatory
        {
            get => _recipeAuditTrailKeepInformationForIsMandatory;
            private set
            {
                if (_recipeAuditTrailKeepInformationForIsMandatory == value)
                    return;
                _recipeAuditTrailKeepInformationForIsMandatory = value;
                OnPropertyChanged(nameof(RecipeAuditTrailKeepInformationForIsMandatory));
            }
        }

        /// <summary>
        /// Production order counterpart. Setting it to the value it already holds returns early and
        /// raises nothing.
        /// </summary>
        private bool _productionOrderAuditTrailKeepInformationForIsMandatory;
        public bool ProductionOrderAuditTrailKeepInformationForIsMandatory
        {
            get => _productionOrderAuditTrailKeepInformationForIsMandatory;
            private set
            {
                if (_productionOrderAuditTrailKeepInformationForIsMandatory == value)
                    return;
                _productionOrderAuditTrailKeepInformationForIsMandatory = value;
                OnPropertyChanged(nameof(ProductionOrderAuditTrailKeepInformationForIsMandatory));
            }
        }

        /// <summary>
        /// Starts as false, so the analysis values option reads as unchecked until code inside the
        /// class sets it.
        /// </summary>
        private bool _isRecipeAuditTrailAnalysisValuesChecked;
        /// <summary>
        /// Checked state for the recipe audit trail analysis values option. It is private to set
        /// like the visibility flags, so the view can read it but not write it through this
        /// property.
        /// </summary>
        public bool IsRecipeAuditTrailAnalysisValuesChecked
        {
            get => _isRecipeAuditTrailAnalysisValuesChecked;
            private set
            {
                if (_isRecipeAuditTrailAnalysisValuesChecked == value)
                    return;
                _isRecipeAuditTrailAnalysisValuesChecked = value;
                OnPropertyChanged(nameof(IsRecipeAuditTrailAnalysisValuesChecked));
            }
        }

        /// <summary>
        /// Starts as false, so until code inside the class sets it the default tag folder is
        /// reported as neither shown nor required.
        /// </summary>
        private bool _defaultTagFolderIsVisibleAndRequired;
        /// <summary>
        /// A single flag governs both whether the default tag folder is shown and whether it is
        /// required. The two cannot be set apart through this property.
        /// </summary>
        public bool DefaultTagFolderIsVisibleAndRequired
        {
            get => _defaultTagFolderIsVisibleAndRequired;
            private set
            {
                if (_defaultTagFolderIsVisibleAndRequired == value)
                    return;
                _defaultTagFolderIsVisibleAndRequired = value;
                OnPropertyChanged(nameof(DefaultTagFolderIsVisibleAndRequired));
            }
        }

        /// <summary>
        /// Starts as null. Until a context is assigned the getter returns null, and the first
        /// assignment of any non-null context passes the equality check and raises all three
        /// notifications.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _generalFormContext;
        /// <summary>
        /// Form context for the general section, bound to ApplicationSettings. It is one of the
        /// sections whose replacement also changes the combined validation state. Assigning a new
        /// context raises HasValidationErrors and ValidationErrors before the property's own name,
        /// so bindings on the summary re-read it whenever this section's context is swapped.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralFormContext
        {
            get => _generalFormContext;
            set
            {
                // The static object.Equals accepts null on either side, so clearing the context to
                // null, or setting null again, needs no extra guard. The same instance assigned
                // twice raises nothing. The combined validation notifications then also stay
                // silent, even if that context's own state has changed since.
                if (Equals(_generalFormContext, value))
                    return;
                // The context is stored before the three notifications, so a handler that reads
                // HasValidationErrors or ValidationErrors in response finds the new context
                // already in place.
                _generalFormContext = value;
                // These two notifications are what ties this section into the dialog-wide
                // validation summary. A new section whose errors must count toward the summary
                // needs the same pair in its setter; otherwise the summary keeps showing the state
                // of the previous context.
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                // The section's own name is raised last. By then both summary properties have
                // already been announced for the new context.
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        /// <summary>
        /// Counts toward the validation summary the same way as GeneralFormContext. A new instance
        /// raises HasValidationErrors, then ValidationErrors, then GeneralAdditionalFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _generalAdditionalFormContext;
        public NorrorelFormContext<ApplicationSettings> GeneralAdditionalFormContext
        {
            get => _generalAdditionalFormContext;
            set
            {
                if (Equals(_generalAdditionalFormContext, value))
                    return;
                _generalAdditionalFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(GeneralAdditionalFormContext));
            }
        }

        /// <summary>
        /// Example: replacing context A with null evaluates Equals(A, null), which is false, so the
        /// field becomes null and all three notifications still fire. A second null assignment
        /// evaluates Equals(null, null), which is true, and stops at once.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _maintenanceFormContext;
        public NorrorelFormContext<ApplicationSettings> MaintenanceFormContext
        {
            get => _maintenanceFormContext;
            set
            {
                if (Equals(_maintenanceFormContext, value))
                    return;
                _maintenanceFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MaintenanceFormContext));
            }
        }

        /// <summary>
        /// Validating section for the single blend solver settings. Its replacement refreshes the
        /// summary the same way as the other general sections.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _generalSingleblendSolverFormContext;
        public NorrorelFormContext<ApplicationSettings> GeneralSingleblendSolverFormContext
        {
            get => _generalSingleblendSolverFormContext;
            set
            {
                if (Equals(_generalSingleblendSolverFormContext, value))
                    return;
                _generalSingleblendSolverFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(GeneralSingleblendSolverFormContext));
            }
        }

        /// <summary>
        /// Last of the five general sections that raise the summary notifications. The general
        /// recipe section that follows does not raise them.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _baseUnitsFormContext;
        public NorrorelFormContext<ApplicationSettings> BaseUnitsFormContext
        {
            get => _baseUnitsFormContext;
            set
            {
                if (Equals(_baseUnitsFormContext, value))
                    return;
                _baseUnitsFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(BaseUnitsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> _generalRecipeFormContext;
        /// <summary>
        /// This section's setter raises only its own name. Swapping this context does not tell
        /// bindings on HasValidationErrors or ValidationErrors to re-evaluate. The same holds for
        /// every setter below that raises a single name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralRecipeFormContext
        {
            get => _generalRecipeFormContext;
            set
            {
                if (Equals(_generalRecipeFormContext, value))
                    return;
                _generalRecipeFormContext = value;
                // Only this name is raised. A binding on HasValidationErrors therefore keeps its
                // last value after this context is replaced, until a validating setter raises it
                // again.
                OnPropertyChanged(nameof(GeneralRecipeFormContext));
            }
        }

        /// <summary>
        /// Holds the recipe form for saving ingredient prices. The ration form of the same name
        /// further down uses a separate field and setter.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _recipeSavingOptionsForIngredientPricesFormContext;
        /// <summary>
        /// Recipe option sections raise only their own name when replaced. They are not part of the
        /// combined validation notifications.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> RecipeSavingOptionsForIngredientPricesFormContext
        {
            get => _recipeSavingOptionsForIngredientPricesFormContext;
            set
            {
                if (Equals(_recipeSavingOptionsForIngredientPricesFormContext, value))
                    return;
                _recipeSavingOptionsForIngredientPricesFormContext = value;
                OnPropertyChanged(nameof(RecipeSavingOptionsForIngredientPricesFormContext));
            }
        }

        /// <summary>
        /// Recipe section for the action taken when an ingredient price is missing. Replacing it
        /// raises one notification only.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _recipeActionWhenNoIngredientPriceFormContext;
        public NorrorelFormContext<ApplicationSettings> RecipeActionWhenNoIngredientPriceFormContext
        {
            get => _recipeActionWhenNoIngredientPriceFormContext;
            set
            {
                if (Equals(_recipeActionWhenNoIngredientPriceFormContext, value))
                    return;
                _recipeActionWhenNoIngredientPriceFormContext = value;
                OnPropertyChanged(nameof(RecipeActionWhenNoIngredientPriceFormContext));
            }
        }

        /// <summary>
        /// Recipe section for using production parameters as constraints. Its ration counterpart
        /// sits in RationUseProductionParametersAsConstraintsFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _recipeUseProductionParametersAsConstraintsFormContext;
        public NorrorelFormContext<ApplicationSettings> RecipeUseProductionParametersAsConstraintsFormContext
        {
            get => _recipeUseProductionParametersAsConstraintsFormContext;
            set
            {
                if (Equals(_recipeUseProductionParametersAsConstraintsFormContext, value))
                    return;
                _recipeUseProductionParametersAsConstraintsFormContext = value;
                OnPropertyChanged(nameof(RecipeUseProductionParametersAsConstraintsFormContext));
            }
        }

        /// <summary>
        /// Last of the recipe option contexts. Like the rest of that group, it leaves the
        /// validation summary unannounced when replaced.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _recipeCostConstraintOptimizationFormContext;
        public NorrorelFormContext<ApplicationSettings> RecipeCostConstraintOptimizationFormContext
        {
            get => _recipeCostConstraintOptimizationFormContext;
            set
            {
                if (Equals(_recipeCostConstraintOptimizationFormContext, value))
                    return;
                _recipeCostConstraintOptimizationFormContext = value;
                OnPropertyChanged(nameof(RecipeCostConstraintOptimizationFormContext));
            }
        }

        /// <summary>
        /// Backing field for the general ingredient section. It starts as null and changes only
        /// through the public setter.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _generalIngredientFormContext;
        /// <summary>
        /// Ingredient sections, like the recipe ones, notify only their own property on
        /// replacement.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralIngredientFormContext
        {
            get => _generalIngredientFormContext;
            set
            {
                if (Equals(_generalIngredientFormContext, value))
                    return;
                _generalIngredientFormContext = value;
                OnPropertyChanged(nameof(GeneralIngredientFormContext));
            }
        }

        /// <summary>
        /// Replacing this context raises only SaveAsIngredientFormContext. The equality check
        /// applies as in every other setter.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _saveAsIngredientFormContext;
        public NorrorelFormContext<ApplicationSettings> SaveAsIngredientFormContext
        {
            get => _saveAsIngredientFormContext;
            set
            {
                if (Equals(_saveAsIngredientFormContext, value))
                    return;
                _saveAsIngredientFormContext = value;
                OnPropertyChanged(nameof(SaveAsIngredientFormContext));
            }
        }

        /// <summary>
        /// Holds the ingredient price list settings form. Reassigning the same instance raises
        /// nothing.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _ingredientsPriceListsSettingsFormContext;
        public NorrorelFormContext<ApplicationSettings> IngredientsPriceListsSettingsFormContext
        {
            get => _ingredientsPriceListsSettingsFormContext;
            set
            {
                if (Equals(_ingredientsPriceListsSettingsFormContext, value))
                    return;
                _ingredientsPriceListsSettingsFormContext = value;
                OnPropertyChanged(nameof(IngredientsPriceListsSettingsFormContext));
            }
        }

        /// <summary>
        /// Holds the form for calculated ingredient settings. It notifies only its own name when a
        /// different instance is assigned.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _calculateIngredientSettingsFormContext;
        public NorrorelFormContext<ApplicationSettings> CalculateIngredientSettingsFormContext
        {
            get => _calculateIngredientSettingsFormContext;
            set
            {
                if (Equals(_calculateIngredientSettingsFormContext, value))
                    return;
                _calculateIngredientSettingsFormContext = value;
                OnPropertyChanged(nameof(CalculateIngredientSettingsFormContext));
            }
        }

        /// <summary>
        /// Multiblend settings context. It raises no summary notifications, unlike the single blend
        /// solver context in the general group.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _multiblendSettingsFormContext;
        public NorrorelFormContext<ApplicationSettings> MultiblendSettingsFormContext
        {
            get => _multiblendSettingsFormContext;
            set
            {
                if (Equals(_multiblendSettingsFormContext, value))
                    return;
                _multiblendSettingsFormContext = value;
                OnPropertyChanged(nameof(MultiblendSettingsFormContext));
            }
        }

        /// <summary>
        /// The only section between the ingredient and ration groups that feeds the validation
        /// summary. Its neighbours MultiblendSettingsFormContext and ProcisionSettingsFormContext
        /// do not.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _evaluationOptimizationSettingsFormContext;
        /// <summary>
        /// Validating section: replacing it raises the combined validation notifications as well as
        /// its own name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> EvaluationOptimizationSettingsFormContext
        {
            get => _evaluationOptimizationSettingsFormContext;
            set
            {
                if (Equals(_evaluationOptimizationSettingsFormContext, value))
                    return;
                _evaluationOptimizationSettingsFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(EvaluationOptimizationSettingsFormContext));
            }
        }

        /// <summary>
        /// Procision settings context. It raises only its own name, and replacing it does not touch
        /// ProcisionUseValidityDates.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _procisionSettingsFormContext;
        public NorrorelFormContext<ApplicationSettings> ProcisionSettingsFormContext
        {
            get => _procisionSettingsFormContext;
            set
            {
                if (Equals(_procisionSettingsFormContext, value))
                    return;
                _procisionSettingsFormContext = value;
                OnPropertyChanged(nameof(ProcisionSettingsFormContext));
            }
        }

        /// <summary>
        /// Plain bool kept beside the procision context rather than inside it. Changing it raises
        /// only ProcisionUseValidityDates and leaves the context and the summary alone.
        /// </summary>
        private bool _procisionUseValidityDates;
        public bool ProcisionUseValidityDates
        {
            get => _procisionUseValidityDates;
            // Unlike the visibility, scope and mandatory flags, this setter is public, so a
            // two-way binding in the view can change the value directly.
            set
            {
                if (_procisionUseValidityDates == value)
                    return;
                _procisionUseValidityDates = value;
                OnPropertyChanged(nameof(ProcisionUseValidityDates));
            }
        }

        /// <summary>
        /// Backing field for the general ration section. It starts as null until a context is
        /// assigned.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _generalRationFormContext;
        /// <summary>
        /// Ration sections notify only their own property and leave the validation summary
        /// untouched.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralRationFormContext
        {
            get => _generalRationFormContext;
            set
            {
                if (Equals(_generalRationFormContext, value))
                    return;
                _generalRationFormContext = value;
                OnPropertyChanged(nameof(GeneralRationFormContext));
            }
        }

        /// <summary>
        /// Ration counterpart of RecipeSavingOptionsForIngredientPricesFormContext, held in its own
        /// field with its own notification name.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _rationSavingOptionsForIngredientPricesFormContext;
        public NorrorelFormContext<ApplicationSettings> RationSavingOptionsForIngredientPricesFormContext
        {
            get => _rationSavingOptionsForIngredientPricesFormContext;
            set
            {
                if (Equals(_rationSavingOptionsForIngredientPricesFormContext, value))
                    return;
                _rationSavingOptionsForIngredientPricesFormContext = value;
                OnPropertyChanged(nameof(RationSavingOptionsForIngredientPricesFormContext));
            }
        }

        /// <summary>
        /// Ration section for the action taken when an ingredient price is missing. Replacing it
        /// raises one notification.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _rationActionWhenNoIngredientPriceFormContext;
        public NorrorelFormContext<ApplicationSettings> RationActionWhenNoIngredientPriceFormContext
        {
            get => _rationActionWhenNoIngredientPriceFormContext;
            set
            {
                if (Equals(_rationActionWhenNoIngredientPriceFormContext, value))
                    return;
                _rationActionWhenNoIngredientPriceFormContext = value;
                OnPropertyChanged(nameof(RationActionWhenNoIngredientPriceFormContext));
            }
        }

        /// <summary>
        /// Last of the ration contexts. None of the ration group raises HasValidationErrors or
        /// ValidationErrors.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _rationUseProductionParametersAsConstraintsFormContext;
        public NorrorelFormContext<ApplicationSettings> RationUseProductionParametersAsConstraintsFormContext
        {
            get => _rationUseProductionParametersAsConstraintsFormContext;
            set
            {
                if (Equals(_rationUseProductionParametersAsConstraintsFormContext, value))
                    return;
                _rationUseProductionParametersAsConstraintsFormContext = value;
                OnPropertyChanged(nameof(RationUseProductionParametersAsConstraintsFormContext));
            }
        }

        /// <summary>
        /// Backing field for the first connector context that feeds the validation summary. It
        /// starts as null.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _mySfrConnectorFormContext;
        /// <summary>
        /// Connector section that counts toward the combined validation state, so its setter raises
        /// HasValidationErrors and ValidationErrors before its own name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> MySfrConnectorFormContext
        {
            get => _mySfrConnectorFormContext;
            set
            {
                if (Equals(_mySfrConnectorFormContext, value))
                    return;
                _mySfrConnectorFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MySfrConnectorFormContext));
            }
        }

        /// <summary>
        /// Sits among the connector sections but raises only its own name, so replacing it does not
        /// refresh the validation summary.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _importSamplesFormContext;
        public NorrorelFormContext<ApplicationSettings> ImportSamplesFormContext
        {
            get => _importSamplesFormContext;
            set
            {
                if (Equals(_importSamplesFormContext, value))
                    return;
                _importSamplesFormContext = value;
                OnPropertyChanged(nameof(ImportSamplesFormContext));
            }
        }

        /// <summary>
        /// Backing field that starts as null. Its first non-null assignment raises the summary pair
        /// and then CalveTixFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _calveTixFormContext;
        /// <summary>
        /// Raises the combined validation notifications along with its own change, like the
        /// connector sections.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> CalveTixFormContext
        {
            get => _calveTixFormContext;
            set
            {
                if (Equals(_calveTixFormContext, value))
                    return;
                _calveTixFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(CalveTixFormContext));
            }
        }

        /// <summary>
        /// Validating section: the field is stored first, then HasValidationErrors,
        /// ValidationErrors and SustellFormContext are raised in that order.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _sustellFormContext;
        public NorrorelFormContext<ApplicationSettings> SustellFormContext
        {
            get => _sustellFormContext;
            set
            {
                if (Equals(_sustellFormContext, value))
                    return;
                _sustellFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(SustellFormContext));
            }
        }

        /// <summary>
        /// Typed on object, so it cannot be assigned a
        /// NorrorelFormContext&lt;ApplicationSettings&gt;. Replacing it raises a single
        /// notification.
        /// </summary>
        private NorrorelFormContext<object> _diagnosticsContext;
        /// <summary>
        /// The only context typed on object rather than ApplicationSettings. It does not take part
        /// in the validation notifications.
        /// </summary>
        public NorrorelFormContext<object> DiagnosticsContext
        {
            get => _diagnosticsContext;
            set
            {
                if (Equals(_diagnosticsContext, value))
                    return;
                _diagnosticsContext = value;
                OnPropertyChanged(nameof(DiagnosticsContext));
            }
        }

        /// <summary>
        /// Backing field for the helpdesk context. It is independent of the HelpdeskVisible flag,
        /// and neither property's setter changes the other.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _helpdeskFormContext;
        public NorrorelFormContext<ApplicationSettings> HelpdeskFormContext
        {
            get => _helpdeskFormContext;
            set
            {
                if (Equals(_helpdeskFormContext, value))
                    return;
                // Like the other validating sections, this setter raises a change for both
                // HasValidationErrors and ValidationErrors. A binding on ValidationErrors
                // is told to re-read when this context is replaced.
                _helpdeskFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(HelpdeskFormContext));
            }
        }

        /// <summary>
        /// Validating connector context. A new instance raises the summary pair and then
        /// MyAfzConnectorFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _myAfzConnectorFormContext;
        public NorrorelFormContext<ApplicationSettings> MyAfzConnectorFormContext
        {
            get => _myAfzConnectorFormContext;
            set
            {
                if (Equals(_myAfzConnectorFormContext, value))
                    return;
                _myAfzConnectorFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyAfzConnectorFormContext));
            }
        }

        /// <summary>
        /// Same three-step notification as the other validating connectors, ending with
        /// MyCvbConnectorFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _myCvbConnectorFormContext;
        public NorrorelFormContext<ApplicationSettings> MyCvbConnectorFormContext
        {
            get => _myCvbConnectorFormContext;
            set
            {
                if (Equals(_myCvbConnectorFormContext, value))
                    return;
                _myCvbConnectorFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyCvbConnectorFormContext));
            }
        }

        /// <summary>
        /// Validating connector context. Reassigning the instance already held raises nothing, so
        /// the summary is not refreshed by a repeat assignment.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _myLivestockConnectorFormContext;
        public NorrorelFormContext<ApplicationSettings> MyLivestockConnectorFormContext
        {
            get => _myLivestockConnectorFormContext;
            set
            {
                if (Equals(_myLivestockConnectorFormContext, value))
                    return;
                _myLivestockConnectorFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyLivestockConnectorFormContext));
            }
        }

        /// <summary>
        /// Last of the consecutive validating connector contexts. The two that follow raise only
        /// their own names.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _myFeedPrintFormContext;
        public NorrorelFormContext<ApplicationSettings> MyFeedPrintFormContext
        {
            get => _myFeedPrintFormContext;
            set
            {
                if (Equals(_myFeedPrintFormContext, value))
                    return;
                _myFeedPrintFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyFeedPrintFormContext));
            }
        }

        /// <summary>
        /// Backing field for a connector context outside the validation summary. It starts as null.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _exessConnectorFormContext;
        /// <summary>
        /// These connector contexts raise only their own name. Unlike the other connector sections,
        /// they do not update the combined validation state.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> ExessConnectorFormContext
        {
            get => _exessConnectorFormContext;
            set
            {
                if (Equals(_exessConnectorFormContext, value))
                    return;
                _exessConnectorFormContext = value;
                OnPropertyChanged(nameof(ExessConnectorFormContext));
            }
        }

        /// <summary>
        /// Replacing this context raises BestmixConnectFormContext alone. Bindings on the summary
        /// are not prompted to re-read.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _bestmixConnectFormContext;
        public NorrorelFormContext<ApplicationSettings> BestmixConnectFormContext
        {
            get => _bestmixConnectFormContext;
            set
            {
                if (Equals(_bestmixConnectFormContext, value))
                    return;
                _bestmixConnectFormContext = value;
                OnPropertyChanged(nameof(BestmixConnectFormContext));
            }
        }

        /// <summary>
        /// Backing field for the ingredient audit trail context. It starts as null, and its first
        /// assignment raises the summary pair.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _auditTrailIngredientFormContext;
        /// <summary>
        /// The three audit trail contexts all raise the combined validation notifications. Their
        /// mandatory flags above are separate properties and do not raise these notifications
        /// themselves.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> AuditTrailIngredientFormContext
        {
            get => _auditTrailIngredientFormContext;
            set
            {
                if (Equals(_auditTrailIngredientFormContext, value))
                    return;
                _auditTrailIngredientFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(AuditTrailIngredientFormContext));
            }
        }

        /// <summary>
        /// Recipe audit trail context. Its setter raises HasValidationErrors and ValidationErrors
        /// before AuditTrailRecipeFormContext.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _auditTrailRecipeFormContext;
        public NorrorelFormContext<ApplicationSettings> AuditTrailRecipeFormContext
        {
            get => _auditTrailRecipeFormContext;
            set
            {
                if (Equals(_auditTrailRecipeFormContext, value))
                    return;
                _auditTrailRecipeFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(AuditTrailRecipeFormContext));
            }
        }

        /// <summary>
        /// Production order audit trail context. It is the last of the seventeen contexts whose
        /// replacement prompts bindings on the validation summary to re-read it.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> _auditTrailProductionOrderFormContext;
        public NorrorelFormContext<ApplicationSettings> AuditTrailProductionOrderFormContext
        {
            get => _auditTrailProductionOrderFormContext;
            set
            {
                if (Equals(_auditTrailProductionOrderFormContext, value))
                    return;
                _auditTrailProductionOrderFormContext = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                // As in every validating setter, the section's own name comes after the two
                // summary names.
                OnPropertyChanged(nameof(AuditTrailProductionOrderFormContext));
            }
        }

        #endregion
    }
}
