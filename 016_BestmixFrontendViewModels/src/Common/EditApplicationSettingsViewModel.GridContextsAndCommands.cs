using System;
using System.Collections.Generic;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private NorrorelFormContext<ApplicationSettings> dlru;
        private NorrorelFormContext<ApplicationSettings> dlrv;
        private NorrorelFormContext<ApplicationSettings> dlrw;
        private NorrorelFormContext<ApplicationSettings> dlrx;
        private NorrorelFormContext<ApplicationSettings> dlry;
        private NorrorelFormContext<ApplicationSettings> dlrz;
        private NorrorelGridContext<ProductMasterDetailsSettingValue> dlsa;
        private ProductMasterDetailsSettingValueCollection dlsb;
        private NorrorelGridContext<CodeSettingsValue> dlsc;
        private NorrorelFormContext<ApplicationSettings> dlsd;
        private INorrorelFormContext dlse;
        private NorrorelGridContext<EvaluationOptimizationSettingValue> dlsf;
        private EvaluationOptimizationSettingValueCollection dlsg;
        private NorrorelTranslateToken dlsh;
        private ApplicationSettings dlsi;
        private ApplicationSettings dlsj;
        private WorkingDataSet dlsk;
        private bool dlsl;
        private ICommand dlsm;
        private ICommand dlsn;
        private ICommand dlso;
        private ICommand dlsp;
        private ICommand dlsq;
        private ICommand dlsr;
        private ICommand dlss;
        private ICommand dlst;
        private int dlsu;
        private ICommand dlsv;
        private ICommand dlsw;
        private int dlsx;
        private ICommand dlsy;
        private ICommand dlsz;
        private ICommand dlta;
        private ICommand dltb;
        private ICommand dltc;
        private ICommand dltd;
        private ICommand dlte;
        private string dltf;
        private List<ConnectorSettingsDto> dltg;
        private NorrorelTranslateToken dlth;
        private bool dlti;
        private bool dltj;
        private bool dltk;
        private bool dltl;

        #region Forms

        #region GlobalReportingFormContext

        /// <summary>
        /// Gets or sets the global reporting form context.
        /// </summary>
        /// <value>The global reporting form context.</value>
        /// <returns>The form context for the global reporting settings.</returns>
        public NorrorelFormContext<ApplicationSettings> GlobalReportingFormContext
        {
            get { return this.dlru; }
            set
            {
                // Form contexts are compared with Equals, so assigning the same instance again
                // raises no notifications. Editing fields inside the current context also raises
                // nothing here.
                if (Equals(this.dlru, value))
                {
                    return;
                }

                this.dlru = value;
                // HasValidationErrors and ValidationErrors are raised before the property itself.
                // Bindings that depend on this form's validation state re-read it when a new
                // context is assigned.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => ValidationErrors);
                OnPropertyChanged(() => GlobalReportingFormContext);
            }
        }

        #endregion

        #region OnPremiseFormContext

        /// <summary>
        /// Gets or sets the on-premise form context.
        /// </summary>
        /// <value>The on-premise form context.</value>
        /// <returns>The on-premise form context.</returns>
        public NorrorelFormContext<ApplicationSettings> OnPremiseFormContext
        {
            get { return this.dlrv; }
            set
            {
                // The equality guard stops a same-value assignment from re-raising the three
                // notifications below.
                if (Equals(this.dlrv, value))
                {
                    return;
                }

                this.dlrv = value;
                // A new on-premise context can change the overall validation state, so both
                // validation properties are refreshed.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => ValidationErrors);
                OnPropertyChanged(() => OnPremiseFormContext);
            }
        }


        #endregion

        #region RecipeDeclarationSettingsFormContext

        /// <summary>
        /// Gets or sets the recipe declaration settings form context.
        /// </summary>
        /// <value>The recipe declaration settings form context.</value>
        public NorrorelFormContext<ApplicationSettings> RecipeDeclarationSettingsFormContext
        {
            get { return this.dlrw; }
            set
            {
                if (Equals(this.dlrw, value))
                {
                    return;
                }

                this.dlrw = value;
                // Only HasValidationErrors is refreshed here, not ValidationErrors. Bindings on
                // ValidationErrors do not update when this context is replaced.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => RecipeDeclarationSettingsFormContext);
            }
        }

        #endregion

        #region ProductMasterFormContext

        /// <summary>
        /// Gets or sets the product master form context.
        /// </summary>
        /// <value>The product master form context.</value>
        public NorrorelFormContext<ApplicationSettings> ProductMasterFormContext
        {
            get { return this.dlrx; }
            set
            {
                if (Equals(this.dlrx, value))
                {
                    return;
                }

                this.dlrx = value;
                // This context raises no validation notification, so replacing it does not refresh
                // HasValidationErrors.
                OnPropertyChanged(() => ProductMasterFormContext);
            }
        }

        #endregion

        #region ProductVersionFormContext

        /// <summary>
        /// Gets or sets the product version form context.
        /// </summary>
        /// <value>The product version form context.</value>
        public NorrorelFormContext<ApplicationSettings> ProductVersionFormContext
        {
            get { return this.dlry; }
            set
            {
                if (Equals(this.dlry, value))
                {
                    return;
                }

                this.dlry = value;
                // Like ProductMasterFormContext, replacing this context leaves the validation
                // properties unrefreshed.
                OnPropertyChanged(() => ProductVersionFormContext);
            }
        }

        #endregion

        #region ProductTagFormContext

        /// <summary>
        /// Gets or sets the product tag form context.
        /// </summary>
        /// <value>The product tag form context.</value>
        public NorrorelFormContext<ApplicationSettings> ProductTagFormContext
        {
            get { return this.dlrz; }
            set
            {
                if (Equals(this.dlrz, value))
                {
                    return;
                }

                this.dlrz = value;
                // Replacing the tag form re-evaluates HasValidationErrors but not
                // ValidationErrors.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => ProductTagFormContext);
            }
        }

        #endregion

        #region ProductMasterDetailSettingsGridContext

        /// <summary>
        /// Gets or sets the product master detail settings grid context.
        /// </summary>
        /// <value>The product master detail settings grid context.</value>
        public NorrorelGridContext<ProductMasterDetailsSettingValue> ProductMasterDetailSettingsGridContext
        {
            get { return this.dlsa; }
            set
            {
                if (Equals(this.dlsa, value))
                {
                    return;
                }

                this.dlsa = value;
                // CanSelectAllProductMasterDetailSettings depends on the grid context, so it is
                // re-announced whenever the grid is swapped.
                OnPropertyChanged(() => CanSelectAllProductMasterDetailSettings);
                OnPropertyChanged(() => ProductMasterDetailSettingsGridContext);
            }
        }

        #endregion

        #region ProductMasterDetailsSettingValues

        /// <summary>
        /// Gets or sets the product master details setting values.
        /// </summary>
        /// <value>The product master details setting values.</value>
        public ProductMasterDetailsSettingValueCollection ProductMasterDetailsSettingValues
        {
            get { return this.dlsb; }
            set
            {
                // The collection is compared with Equals. Adding or removing items in place never
                // reaches this setter, so it raises no notification.
                if (Equals(this.dlsb, value))
                {
                    return;
                }

                this.dlsb = value;
                OnPropertyChanged(() => ProductMasterDetailsSettingValues);
            }
        }

        #endregion


        #region CodeSettingsGridContext

        /// <summary>
        /// Gets or sets the code settings grid context.
        /// </summary>
        /// <value>The code settings grid context.</value>
        public NorrorelGridContext<CodeSettingsValue> CodeSettingsGridContext
        {
            get { return this.dlsc; }
            // The setter is private, so only this class can replace the code settings grid.
            private set
            {
                if (Equals(this.dlsc, value))
                {
                    return;
                }

                // IsValidCodeSettingsGridContext is not raised here; it is refreshed only when
                // WorkingCopy changes.
                this.dlsc = value;
                OnPropertyChanged(() => CodeSettingsGridContext);
            }
        }

        #endregion


        #region SkipDotNetFrameworkCompliance

        /// <summary>
        /// Gets or sets the skip .NET framework compliance form context.
        /// </summary>
        /// <value>The skip .NET framework compliance form context.</value>
        public NorrorelFormContext<ApplicationSettings> SkipDotNetFrameworkComplianceContext
        {
            get { return this.dlsd; }
            set
            {
                if (Equals(this.dlsd, value))
                {
                    return;
                }
                this.dlsd = value;
                OnPropertyChanged(() => SkipDotNetFrameworkComplianceContext);
            }
        }
        #endregion


        #region SelectProductMasterDetailsFormContext

        /// <summary>
        /// Gets or sets the select product master details.
        /// </summary>
        /// <value>The select product master details.</value>
        public INorrorelFormContext SelectProductMasterDetailsFormContext
        {
            get { return this.dlse; }
            set
            {
                if (Equals(this.dlse, value))
                {
                    return;
                }
                this.dlse = value;
                OnPropertyChanged(() => SelectProductMasterDetailsFormContext);
            }
        }

        #endregion

        #region EvaluationOptimizationSettingsGridContext

        /// <summary>
        /// Gets or sets the evaluation optimization settings grid context.
        /// </summary>
        /// <value>The evaluation optimization settings grid context.</value>
        public NorrorelGridContext<EvaluationOptimizationSettingValue> EvaluationOptimizationSettingsGridContext
        {
            get { return this.dlsf; }
            set
            {
                if (Equals(this.dlsf, value))
                {
                    return;
                }

                this.dlsf = value;
                OnPropertyChanged(() => EvaluationOptimizationSettingsGridContext);
            }
        }

        #endregion

        #region EvaluationOptimizationSettingValues

        /// <summary>
        /// Gets or sets the evaluation optimization setting values.
        /// </summary>
        /// <value>The evaluation optimization setting values.</value>
        public EvaluationOptimizationSettingValueCollection EvaluationOptimizationSettingValues
        {
            get { return this.dlsg; }
            set
            {
                if (Equals(this.dlsg, value))
                {
                    return;
                }

                this.dlsg = value;
                OnPropertyChanged(() => EvaluationOptimizationSettingValues);
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Expression-bodied tokens are read fresh on each access and never raise change
        /// notifications.
        /// </summary>
        public NorrorelTranslateToken CompoundRecipeToken => BestmixRecipeSubType.PercentualRecipe.TranslateToken;

        public NorrorelTranslateToken AbsoluteRationToken => BestmixRationSubType.AbsoluteRation.TranslateToken;

        public NorrorelTranslateToken PercentualRationToken => BestmixRationSubType.PercentualRation.TranslateToken;

        /// <summary>
        /// Gets or sets the weight unit.
        /// </summary>
        /// <value>The weight unit.</value>
        public NorrorelTranslateToken PriceWeightUnitToken
        {
            get { return this.dlsh; }
            set
            {
                // A null token and the same token instance both pass through this equality guard
                // without notifying.
                if (Equals(this.dlsh, value))
                {
                    return;
                }

                this.dlsh = value;
                OnPropertyChanged(() => PriceWeightUnitToken);
            }
        }

        /// <summary>
        /// Gets or sets the working copy of <see cref="ApplicationSettings"/>.
        /// </summary>
        /// <value>The working copy.</value>
        public ApplicationSettings WorkingCopy
        {
            get { return this.dlsi; }
            set
            {
                // WorkingCopy is the edited settings instance. Replacing it invalidates every
                // value derived from it.
                if (Equals(this.dlsi, value))
                {
                    return;
                }
                this.dlsi = value;
                // HasValidationErrors and IsValidCodeSettingsGridContext both depend on the
                // working copy, so they are raised before WorkingCopy itself.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => IsValidCodeSettingsGridContext);
                OnPropertyChanged(() => WorkingCopy);
            }
        }

        /// <summary>
        /// Gets or sets the original copy of <see cref="ApplicationSettings"/>.
        /// </summary>
        /// <value>The original copy.</value>
        public ApplicationSettings OriginalCopy
        {
            get { return this.dlsj; }
            set
            {
                // OriginalCopy holds the unedited settings, kept separately from WorkingCopy.
                if (Equals(this.dlsj, value))
                {
                    return;
                }
                this.dlsj = value;
                // IsUseRecipeVersionsAllowed depends on the original copy, not the working copy,
                // so it is refreshed only here.
                OnPropertyChanged(() => IsUseRecipeVersionsAllowed);
                OnPropertyChanged(() => OriginalCopy);
            }
        }

        /// <summary>
        /// Gets or sets the wds.
        /// </summary>
        /// <value>The wds.</value>
        public WorkingDataSet Wds
        {
            get { return this.dlsk; }
            set
            {
                if (Equals(this.dlsk, value))
                {
                    return;
                }
                this.dlsk = value;
                OnPropertyChanged(() => Wds);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable helpdesk reporting].
        /// </summary>
        /// <value><c>true</c> if [enable helpdesk reporting]; otherwise, <c>false</c>.</value>
        public bool EnableHelpdeskReporting
        {
            get { return this.dlsl; }
            set
            {
                // Booleans use == directly. Setting the same value raises nothing.
                if (this.dlsl == value)
                {
                    return;
                }
                this.dlsl = value;
                // Toggling helpdesk reporting can change the validation state, so
                // HasValidationErrors is raised with it.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => EnableHelpdeskReporting);
            }
        }


        /// <summary>
        /// Gets or sets the user information command.
        /// </summary>
        /// <value>The user information command.</value>
        public ICommand UserInfoCommand
        {
            get { return this.dlsm; }
            set
            {
                // Command setters follow the same guard. Reassigning the same command instance
                // leaves bound buttons untouched.
                if (Equals(this.dlsm, value))
                {
                    return;
                }
                this.dlsm = value;
                OnPropertyChanged(() => UserInfoCommand);
            }
        }

        #endregion


        /// <summary>
        /// Gets or sets the bulk blending command.
        /// </summary>
        /// <value>The bulk blending command.</value>
        public ICommand BulkBlendingCommand
        {
            get { return this.dlsn; }
            set
            {
                if (Equals(this.dlsn, value))
                {
                    return;
                }
                this.dlsn = value;
                OnPropertyChanged(() => BulkBlendingCommand);
            }
        }

        /// <summary>
        /// Gets or sets the public API command.
        /// </summary>
        /// <value>The public API command.</value>
        public ICommand PublicAPICommand
        {
            get { return this.dlso; }
            set
            {
                if (Equals(this.dlso, value))
                {
                    return;
                }
                this.dlso = value;
                OnPropertyChanged(() => PublicAPICommand);
            }
        }

        /// <summary>
        /// Gets or sets the table parameter cleanup command.
        /// </summary>
        /// <value>The table parameter cleanup command.</value>
        public ICommand TableParameterCleanupCommand
        {
            get { return this.dlsp; }
            set
            {
                if (Equals(this.dlsp, value))
                {
                    return;
                }
                this.dlsp = value;
                OnPropertyChanged(() => TableParameterCleanupCommand);
            }
        }


        /// <summary>
        /// Gets or sets the parameter values cleanup command.
        /// </summary>
        /// <value>The parameter values cleanup command.</value>
        public ICommand ParameterValuesCleanupCommand
        {
            get { return this.dlsq; }
            set
            {
                if (Equals(this.dlsq, value))
                {
                    return;
                }
                this.dlsq = value;
                OnPropertyChanged(() => ParameterValuesCleanupCommand);
            }
        }

        /// <summary>
        /// Gets or sets the regenerate ref map tables command.
        /// </summary>
        /// <value>The regenerate ref map tables command.</value>
        public ICommand UpdateRefMapsCommand
        {
            get { return this.dlsr; }
            set
            {
                if (Equals(this.dlsr, value))
                {
                    return;
                }
                this.dlsr = value;
                OnPropertyChanged(() => UpdateRefMapsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify backend notifications command.
        /// </summary>
        /// <value>The verify backend notifications command.</value>
        public ICommand VerifyBackendNotificationsCommand
        {
            get { return this.dlss; }
            set
            {
                if (Equals(this.dlss, value))
                {
                    return;
                }
                this.dlss = value;
                OnPropertyChanged(() => VerifyBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the cancel verify backend notifications command.
        /// </summary>
        /// <value>The cancel verify backend notifications command.</value>
        public ICommand CancelVerifyBackendNotificationsCommand
        {
            get { return this.dlst; }
            set
            {
                if (Equals(this.dlst, value))
                {
                    return;
                }
                this.dlst = value;
                OnPropertyChanged(() => CancelVerifyBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify backend notifications progress percentage.
        /// </summary>
        /// <value>The verify backend notifications progress percentage.</value>
        public int VerifyBackendNotificationsProgressPercentage
        {
            get { return this.dlsu; }
            set
            {
                // The progress value is stored exactly as given. A change of any size, including a
                // step back, raises a notification; an equal value raises none.
                if (this.dlsu == value)
                {
                    return;
                }
                this.dlsu = value;
                OnPropertyChanged(() => VerifyBackendNotificationsProgressPercentage);
            }
        }

        /// <summary>
        /// Gets or sets the verify queued backend notifications command.
        /// </summary>
        /// <value>The verify queued backend notifications command.</value>
        public ICommand VerifyQueuedBackendNotificationsCommand
        {
            get { return this.dlsv; }
            set
            {
                if (Equals(this.dlsv, value))
                {
                    return;
                }
                this.dlsv = value;
                OnPropertyChanged(() => VerifyQueuedBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the cancel verify queued backend notifications command.
        /// </summary>
        /// <value>The cancel verify queued backend notifications command.</value>
        public ICommand CancelVerifyQueuedBackendNotificationsCommand
        {
            get { return this.dlsw; }
            set
            {
                if (Equals(this.dlsw, value))
                {
                    return;
                }
                this.dlsw = value;
                OnPropertyChanged(() => CancelVerifyQueuedBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify queued backend notifications progress percentage.
        /// </summary>
        /// <value>The verify queued backend notifications progress percentage.</value>
        public int VerifyQueuedBackendNotificationsProgressPercentage
        {
            get { return this.dlsx; }
            set
            {
                // This progress value is independent of the unqueued verification progress; each
                // notifies only its own property.
                if (this.dlsx == value)
                {
                    return;
                }
                this.dlsx = value;
                OnPropertyChanged(() => VerifyQueuedBackendNotificationsProgressPercentage);
            }
        }

        /// <summary>
        /// Gets or sets the update read data command.
        /// </summary>
        /// <value>The update read data command.</value>
        public ICommand UpdateReadDataCommand
        {
            get { return this.dlsy; }
            set
            {
                if (Equals(this.dlsy, value))
                {
                    return;
                }
                this.dlsy = value;
                OnPropertyChanged(() => UpdateReadDataCommand);
            }
        }

        /// <summary>
        /// Gets or sets the read table verification command.
        /// </summary>
        /// <value>The read table verification command.</value>
        public ICommand ReadTableVerificationCommand
        {
            get { return this.dlsz; }
            set
            {
                if (Equals(this.dlsz, value))
                {
                    return;
                }
                this.dlsz = value;
                OnPropertyChanged(() => ReadTableVerificationCommand);
            }
        }

        /// <summary>
        /// Gets or sets the recalculate analysis batch command.
        /// </summary>
        /// <value>The recalculate analysis batch command.</value>
        public ICommand RecalculateAnalysisBatch
        {
            get { return this.dlta; }
            set
            {
                if (Equals(this.dlta, value))
                {
                    return;
                }
                this.dlta = value;
                OnPropertyChanged(() => RecalculateAnalysisBatch);
            }
        }

        /// <summary>
        /// Gets or sets the recalculate consolidated composition batch command.
        /// </summary>
        /// <value>The recalculate consolidated composition batch command.</value>
        public ICommand RecalculateConsolidatedCompositionBatch
        {
            get { return this.dltb; }
            set
            {
                if (Equals(this.dltb, value))
                {
                    return;
                }
                this.dltb = value;
                OnPropertyChanged(() => RecalculateConsolidatedCompositionBatch);
            }
        }

        /// <summary>
        /// Gets or sets the audit trail clean up command.
        /// </summary>
        /// <value>The audit trail clean up command.</value>
        public ICommand AuditTrailCleanUpCommand
        {
            get { return this.dltc; }
            set
            {
                if (Equals(this.dltc, value))
                {
                    return;
                }
                this.dltc = value;
                OnPropertyChanged(() => AuditTrailCleanUpCommand);
            }
        }



        /// <summary>
        /// Gets or sets the compare ingredient analysis overlay read data.
        /// </summary>
        /// <value>The compare ingredient analysis overlay read data.</value>
        public ICommand CompareIngredientAnalysisOverlayReadData
        {
            get { return this.dltd; }
            set
            {
                if (Equals(this.dltd, value))
                {
                    return;
                }
                this.dltd = value;
                OnPropertyChanged(() => CompareIngredientAnalysisOverlayReadData);
            }
        }

        /// <summary>
        /// Gets or sets the activate gurobi command.
        /// </summary>
        /// <value>The activate gurobi command.</value>
        public ICommand ActivateGurobiCommand
        {
            get { return this.dlte; }
            set
            {
                if (Equals(this.dlte, value))
                {
                    return;
                }
                this.dlte = value;
                OnPropertyChanged(() => ActivateGurobiCommand);
            }
        }

        /// <summary>
        /// Gets or sets the last reference map generate date.
        /// </summary>
        /// <value>The last date the reference maps where refreshed.</value>
        public string LastRefMapGenerateDate
        {
            get { return this.dltf; }
            set
            {
                // The comparison is ordinal, so a text that differs only in case counts as a
                // change and notifies.
                if (string.Equals(this.dltf, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.dltf = value;
                OnPropertyChanged(() => LastRefMapGenerateDate);
            }
        }

        #region ConnectorSettings

        /// <summary>
        /// Gets or sets the connector settings.
        /// </summary>
        /// <value>The connector settings.</value>
        public List<ConnectorSettingsDto> ConnectorSettings
        {
            get { return this.dltg; }
            set
            {
                // List equality is by reference. Mutating the current list in place raises no
                // notification; a new list instance must be assigned for bindings to refresh.
                if (Equals(this.dltg, value))
                {
                    return;
                }

                this.dltg = value;
                OnPropertyChanged(() => ConnectorSettings);
            }
        }

        #endregion

        /// <summary>
        /// Gets the Application Settings Display Name Token
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.ApplicationSetting.TranslateTokenPlural;

        #endregion

        #region on-premise properties

        /// <summary>
        /// Gets or sets the on-premise label.
        /// </summary>
        /// <value>The on-premise label.</value>
        public NorrorelTranslateToken OnPremiseLabel
        {
            get { return this.dlth; }
            set
            {
                if (Equals(this.dlth, value))
                {
                    return;
                }
                this.dlth = value;
                OnPropertyChanged(() => OnPremiseLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the on-premise is available.
        /// </summary>
        /// <value><c>true</c> if on-premise; otherwise, <c>false</c>.</value>
        public bool IsOnPremiseAvailable
        {
            get { return this.dlti; }
            set
            {
                // Availability flags are plain booleans with no dependent properties; each
                // notifies only itself.
                if (this.dlti == value)
                {
                    return;
                }
                this.dlti = value;
                OnPropertyChanged(() => IsOnPremiseAvailable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gurobi is available.
        /// </summary>
        /// <value><c>true</c> if gurobi is available; otherwise, <c>false</c>.</value>
        public bool IsGurobiOnpremiseEnabled
        {
            get { return this.dltj; }
            set
            {
                // Gurobi enablement and the visibility of its enable button are separate flags.
                // Setting one never updates the other.
                if (this.dltj == value)
                {
                    return;
                }
                this.dltj = value;
                OnPropertyChanged(() => IsGurobiOnpremiseEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gurobi enable button is visible.
        /// </summary>
        /// <value><c>true</c> if the gurobi enable button is visible; otherwise, <c>false</c>.</value>
        public bool IsEnableGurobiVisible
        {
            get { return this.dltk; }
            set
            {
                if (this.dltk == value)
                {
                    return;
                }
                this.dltk = value;
                OnPropertyChanged(() => IsEnableGurobiVisible);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether validity dates are used.
        /// </summary>
        /// <value><c>true</c> if validity dates are used; otherwise, <c>false</c>.</value>
        public bool CalvariaUseValidityDates
        {
            get { return this.dltl; }
            set
            {
                // This flag is kept on the view model, not the working copy, and notifies only
                // itself.
                if (this.dltl == value)
                {
                    return;
                }
                this.dltl = value;
                OnPropertyChanged(() => CalvariaUseValidityDates);
            }
        }

        #endregion
    }
}
