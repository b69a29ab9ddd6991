using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region Properties

        private bool dlpw;
        /// <summary>
        /// Visibility and mode flags are read-only to bindings: each has a private setter, so only
        /// this class decides when a section appears. Every setter returns early when the value is
        /// unchanged, so PropertyChanged fires only on a real transition. Setting the same value
        /// repeatedly does not cause the UI to refresh.
        /// </summary>
        public bool GlobalReportingVisible
        {
            get => dlpw;
            // Kept private so that a two-way binding cannot toggle the section on from the view.
            private set
            {
                if (dlpw == value)
                    return;
                dlpw = value;
                OnPropertyChanged(nameof(GlobalReportingVisible));
            }
        }

        private bool dlpx;
        public bool OnPremiseVisible
        {
            get => dlpx;
            private set
            {
                if (dlpx == value)
                    return;
                dlpx = value;
                OnPropertyChanged(nameof(OnPremiseVisible));
            }
        }

        private bool dlpy;
        public bool ConnectorsVisible
        {
            get => dlpy;
            private set
            {
                if (dlpy == value)
                    return;
                dlpy = value;
                OnPropertyChanged(nameof(ConnectorsVisible));
            }
        }

        private bool dlpz;
        public bool HelpdeskVisible
        {
            get => dlpz;
            private set
            {
                if (dlpz == value)
                    return;
                dlpz = value;
                OnPropertyChanged(nameof(HelpdeskVisible));
            }
        }

        private bool dlqa;
        public bool SystemInfoVisible
        {
            get => dlqa;
            private set
            {
                if (dlqa == value)
                    return;
                dlqa = value;
                OnPropertyChanged(nameof(SystemInfoVisible));
            }
        }

        private bool dlqb;
        /// <summary>
        /// The environment and scope flags follow the same pattern: they change only from inside
        /// this class and notify on a real change only.
        /// </summary>
        public bool IsDevEnvironment
        {
            get => dlqb;
            private set
            {
                if (dlqb == value)
                    return;
                dlqb = value;
                OnPropertyChanged(nameof(IsDevEnvironment));
            }
        }

        private bool dlqc;
        public bool IsInternalScope
        {
            get => dlqc;
            private set
            {
                if (dlqc == value)
                    return;
                dlqc = value;
                OnPropertyChanged(nameof(IsInternalScope));
            }
        }

        private bool dlqd;
        /// <summary>
        /// The two recipe swing flags are separate properties, so each can be shown or hidden on
        /// its own.
        /// </summary>
        public bool RecipeSwingPeriodVisible
        {
            get => dlqd;
            private set
            {
                if (dlqd == value)
                    return;
                dlqd = value;
                OnPropertyChanged(nameof(RecipeSwingPeriodVisible));
            }
        }

        private bool dlqe;
        public bool RecipeSwingBasedOnVisible
        {
            get => dlqe;
            private set
            {
                if (dlqe == value)
                    return;
                dlqe = value;
                OnPropertyChanged(nameof(RecipeSwingBasedOnVisible));
            }
        }

        private bool dlqf;
        /// <summary>
        /// Mandatory flags for the audit trail retention fields, one each for ingredients, recipes
        /// and production orders. They have no effect on the combined validation notifications.
        /// Changing a flag raises only the flag's own name.
        /// </summary>
        public bool IngredientAuditTrailKeepInformationForIsMandatory
        {
            get => dlqf;
            private set
            {
                if (dlqf == value)
                    return;
                dlqf = value;
                OnPropertyChanged(nameof(IngredientAuditTrailKeepInformationForIsMandatory));
            }
        }

        private bool dlqg;
        public bool RecipeAuditTrailKeepInformationForIsMandatory
        {
            get => dlqg;
            private set
            {
                if (dlqg == value)
                    return;
                dlqg = value;
                OnPropertyChanged(nameof(RecipeAuditTrailKeepInformationForIsMandatory));
            }
        }

        private bool dlqh;
        public bool ProductionOrderAuditTrailKeepInformationForIsMandatory
        {
            get => dlqh;
            private set
            {
                if (dlqh == value)
                    return;
                dlqh = value;
                OnPropertyChanged(nameof(ProductionOrderAuditTrailKeepInformationForIsMandatory));
            }
        }

        private bool dlqi;
        /// <summary>
        /// Checked state for the recipe audit trail analysis values option. It is private to set
        /// like the visibility flags, so the view can read it but not write it through this
        /// property.
        /// </summary>
        public bool IsRecipeAuditTrailAnalysisValuesChecked
        {
            get => dlqi;
            private set
            {
                if (dlqi == value)
                    return;
                dlqi = value;
                OnPropertyChanged(nameof(IsRecipeAuditTrailAnalysisValuesChecked));
            }
        }

        private bool dlqj;
        /// <summary>
        /// A single flag governs both whether the default tag folder is shown and whether it is
        /// required. The two cannot be set apart through this property.
        /// </summary>
        public bool DefaultTagFolderIsVisibleAndRequired
        {
            get => dlqj;
            private set
            {
                if (dlqj == value)
                    return;
                dlqj = value;
                OnPropertyChanged(nameof(DefaultTagFolderIsVisibleAndRequired));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqk;
        /// <summary>
        /// Form context for the general section, bound to ApplicationSettings. It is one of the
        /// sections whose replacement also changes the combined validation state. Assigning a new
        /// context raises HasValidationErrors and ValidationErrors before the property's own name,
        /// so bindings on the summary re-read it whenever this section's context is swapped.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralFormContext
        {
            get => dlqk;
            set
            {
                // The static object.Equals accepts null on either side, so clearing the context to
                // null, or setting null again, needs no extra guard. The same instance assigned
                // twice raises nothing. The combined validation notifications then also stay
                // silent, even if that context's own state has changed since.
                if (Equals(dlqk, value))
                    return;
                dlqk = value;
                // These two notifications are what ties this section into the dialog-wide
                // validation summary. A new section whose errors must count toward the summary
                // needs the same pair in its setter; otherwise the summary keeps showing the state
                // of the previous context.
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlql;
        public NorrorelFormContext<ApplicationSettings> GeneralAdditionalFormContext
        {
            get => dlql;
            set
            {
                if (Equals(dlql, value))
                    return;
                dlql = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(GeneralAdditionalFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqm;
        public NorrorelFormContext<ApplicationSettings> MaintenanceFormContext
        {
            get => dlqm;
            set
            {
                if (Equals(dlqm, value))
                    return;
                dlqm = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MaintenanceFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqn;
        public NorrorelFormContext<ApplicationSettings> GeneralSingleblendSolverFormContext
        {
            get => dlqn;
            set
            {
                if (Equals(dlqn, value))
                    return;
                dlqn = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(GeneralSingleblendSolverFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqo;
        public NorrorelFormContext<ApplicationSettings> BaseUnitsFormContext
        {
            get => dlqo;
            set
            {
                if (Equals(dlqo, value))
                    return;
                dlqo = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(BaseUnitsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqp;
        /// <summary>
        /// This section's setter raises only its own name. Swapping this context does not tell
        /// bindings on HasValidationErrors or ValidationErrors to re-evaluate. The same holds for
        /// every setter below that raises a single name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralRecipeFormContext
        {
            get => dlqp;
            set
            {
                if (Equals(dlqp, value))
                    return;
                dlqp = value;
                OnPropertyChanged(nameof(GeneralRecipeFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqq;
        /// <summary>
        /// Recipe option sections raise only their own name when replaced. They are not part of the
        /// combined validation notifications.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> RecipeSavingOptionsForIngredientPricesFormContext
        {
            get => dlqq;
            set
            {
                if (Equals(dlqq, value))
                    return;
                dlqq = value;
                OnPropertyChanged(nameof(RecipeSavingOptionsForIngredientPricesFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqr;
        public NorrorelFormContext<ApplicationSettings> RecipeActionWhenNoIngredientPriceFormContext
        {
            get => dlqr;
            set
            {
                if (Equals(dlqr, value))
                    return;
                dlqr = value;
                OnPropertyChanged(nameof(RecipeActionWhenNoIngredientPriceFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqs;
        public NorrorelFormContext<ApplicationSettings> RecipeUseProductionParametersAsConstraintsFormContext
        {
            get => dlqs;
            set
            {
                if (Equals(dlqs, value))
                    return;
                dlqs = value;
                OnPropertyChanged(nameof(RecipeUseProductionParametersAsConstraintsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqt;
        public NorrorelFormContext<ApplicationSettings> RecipeCostConstraintOptimizationFormContext
        {
            get => dlqt;
            set
            {
                if (Equals(dlqt, value))
                    return;
                dlqt = value;
                OnPropertyChanged(nameof(RecipeCostConstraintOptimizationFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqu;
        /// <summary>
        /// Ingredient sections, like the recipe ones, notify only their own property on
        /// replacement.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralIngredientFormContext
        {
            get => dlqu;
            set
            {
                if (Equals(dlqu, value))
                    return;
                dlqu = value;
                OnPropertyChanged(nameof(GeneralIngredientFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqv;
        public NorrorelFormContext<ApplicationSettings> SaveAsIngredientFormContext
        {
            get => dlqv;
            set
            {
                if (Equals(dlqv, value))
                    return;
                dlqv = value;
                OnPropertyChanged(nameof(SaveAsIngredientFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqw;
        public NorrorelFormContext<ApplicationSettings> IngredientsPriceListsSettingsFormContext
        {
            get => dlqw;
            set
            {
                if (Equals(dlqw, value))
                    return;
                dlqw = value;
                OnPropertyChanged(nameof(IngredientsPriceListsSettingsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqx;
        public NorrorelFormContext<ApplicationSettings> CalculateIngredientSettingsFormContext
        {
            get => dlqx;
            set
            {
                if (Equals(dlqx, value))
                    return;
                dlqx = value;
                OnPropertyChanged(nameof(CalculateIngredientSettingsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqy;
        public NorrorelFormContext<ApplicationSettings> MultiblendSettingsFormContext
        {
            get => dlqy;
            set
            {
                if (Equals(dlqy, value))
                    return;
                dlqy = value;
                OnPropertyChanged(nameof(MultiblendSettingsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlqz;
        /// <summary>
        /// Validating section: replacing it raises the combined validation notifications as well as
        /// its own name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> EvaluationOptimizationSettingsFormContext
        {
            get => dlqz;
            set
            {
                if (Equals(dlqz, value))
                    return;
                dlqz = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(EvaluationOptimizationSettingsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlra;
        public NorrorelFormContext<ApplicationSettings> ProcisionSettingsFormContext
        {
            get => dlra;
            set
            {
                if (Equals(dlra, value))
                    return;
                dlra = value;
                OnPropertyChanged(nameof(ProcisionSettingsFormContext));
            }
        }

        private bool _procisionUseValidityDates;
        public bool ProcisionUseValidityDates
        {
            get => _procisionUseValidityDates;
            set
            {
                if (_procisionUseValidityDates == value)
                    return;
                _procisionUseValidityDates = value;
                OnPropertyChanged(nameof(ProcisionUseValidityDates));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrb;
        /// <summary>
        /// Ration sections notify only their own property and leave the validation summary
        /// untouched.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> GeneralRationFormContext
        {
            get => dlrb;
            set
            {
                if (Equals(dlrb, value))
                    return;
                dlrb = value;
                OnPropertyChanged(nameof(GeneralRationFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrc;
        public NorrorelFormContext<ApplicationSettings> RationSavingOptionsForIngredientPricesFormContext
        {
            get => dlrc;
            set
            {
                if (Equals(dlrc, value))
                    return;
                dlrc = value;
                OnPropertyChanged(nameof(RationSavingOptionsForIngredientPricesFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrd;
        public NorrorelFormContext<ApplicationSettings> RationActionWhenNoIngredientPriceFormContext
        {
            get => dlrd;
            set
            {
                if (Equals(dlrd, value))
                    return;
                dlrd = value;
                OnPropertyChanged(nameof(RationActionWhenNoIngredientPriceFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlre;
        public NorrorelFormContext<ApplicationSettings> RationUseProductionParametersAsConstraintsFormContext
        {
            get => dlre;
            set
            {
                if (Equals(dlre, value))
                    return;
                dlre = value;
                OnPropertyChanged(nameof(RationUseProductionParametersAsConstraintsFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrf;
        /// <summary>
        /// Connector section that counts toward the combined validation state, so its setter raises
        /// HasValidationErrors and ValidationErrors before its own name.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> MySfrConnectorFormContext
        {
            get => dlrf;
            set
            {
                if (Equals(dlrf, value))
                    return;
                dlrf = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MySfrConnectorFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrg;
        public NorrorelFormContext<ApplicationSettings> ImportSamplesFormContext
        {
            get => dlrg;
            set
            {
                if (Equals(dlrg, value))
                    return;
                dlrg = value;
                OnPropertyChanged(nameof(ImportSamplesFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrh;
        /// <summary>
        /// Raises the combined validation notifications along with its own change, like the
        /// connector sections.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> CalveTixFormContext
        {
            get => dlrh;
            set
            {
                if (Equals(dlrh, value))
                    return;
                dlrh = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(CalveTixFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlri;
        public NorrorelFormContext<ApplicationSettings> SustellFormContext
        {
            get => dlri;
            set
            {
                if (Equals(dlri, value))
                    return;
                dlri = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(SustellFormContext));
            }
        }

        private NorrorelFormContext<object> dlrj;
        /// <summary>
        /// The only context typed on object rather than ApplicationSettings. It does not take part
        /// in the validation notifications.
        /// </summary>
        public NorrorelFormContext<object> DiagnosticsContext
        {
            get => dlrj;
            set
            {
                if (Equals(dlrj, value))
                    return;
                dlrj = value;
                OnPropertyChanged(nameof(DiagnosticsContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrk;
        public NorrorelFormContext<ApplicationSettings> HelpdeskFormContext
        {
            get => dlrk;
            set
            {
                if (Equals(dlrk, value))
                    return;
                // Like the other validating sections, this setter raises a change for both
                // HasValidationErrors and ValidationErrors. A binding on ValidationErrors
                // is told to re-read when this context is replaced.
                dlrk = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(HelpdeskFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrl;
        public NorrorelFormContext<ApplicationSettings> MyAfzConnectorFormContext
        {
            get => dlrl;
            set
            {
                if (Equals(dlrl, value))
                    return;
                dlrl = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyAfzConnectorFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrm;
        public NorrorelFormContext<ApplicationSettings> MyCvbConnectorFormContext
        {
            get => dlrm;
            set
            {
                if (Equals(dlrm, value))
                    return;
                dlrm = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyCvbConnectorFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrn;
        public NorrorelFormContext<ApplicationSettings> MyLivestockConnectorFormContext
        {
            get => dlrn;
            set
            {
                if (Equals(dlrn, value))
                    return;
                dlrn = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyLivestockConnectorFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlro;
        public NorrorelFormContext<ApplicationSettings> MyFeedPrintFormContext
        {
            get => dlro;
            set
            {
                if (Equals(dlro, value))
                    return;
                dlro = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(MyFeedPrintFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrp;
        /// <summary>
        /// These connector contexts raise only their own name. Unlike the other connector sections,
        /// they do not update the combined validation state.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> ExessConnectorFormContext
        {
            get => dlrp;
            set
            {
                if (Equals(dlrp, value))
                    return;
                dlrp = value;
                OnPropertyChanged(nameof(ExessConnectorFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrq;
        public NorrorelFormContext<ApplicationSettings> BestmixConnectFormContext
        {
            get => dlrq;
            set
            {
                if (Equals(dlrq, value))
                    return;
                dlrq = value;
                OnPropertyChanged(nameof(BestmixConnectFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrr;
        /// <summary>
        /// The three audit trail contexts all raise the combined validation notifications. Their
        /// mandatory flags above are separate properties and do not raise these notifications
        /// themselves.
        /// </summary>
        public NorrorelFormContext<ApplicationSettings> AuditTrailIngredientFormContext
        {
            get => dlrr;
            set
            {
                if (Equals(dlrr, value))
                    return;
                dlrr = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(AuditTrailIngredientFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrs;
        public NorrorelFormContext<ApplicationSettings> AuditTrailRecipeFormContext
        {
            get => dlrs;
            set
            {
                if (Equals(dlrs, value))
                    return;
                dlrs = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(AuditTrailRecipeFormContext));
            }
        }

        private NorrorelFormContext<ApplicationSettings> dlrt;
        public NorrorelFormContext<ApplicationSettings> AuditTrailProductionOrderFormContext
        {
            get => dlrt;
            set
            {
                if (Equals(dlrt, value))
                    return;
                dlrt = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(AuditTrailProductionOrderFormContext));
            }
        }

        #endregion
    }
}
