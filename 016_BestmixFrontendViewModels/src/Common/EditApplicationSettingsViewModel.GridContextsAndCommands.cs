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
        private NorrorelFormContext<ApplicationSettings> _globalReportingFormContext;
        private NorrorelFormContext<ApplicationSettings> _onPremiseFormContext;
        private NorrorelFormContext<ApplicationSettings> _recipeDeclarationSettingsFormContext;
        private NorrorelFormContext<ApplicationSettings> _productMasterFormContext;
        private NorrorelFormContext<ApplicationSettings> _productVersionFormContext;
        private NorrorelFormContext<ApplicationSettings> _productTagFormContext;
        private NorrorelGridContext<ProductMasterDetailsSettingValue> _productMasterDetailSettingsGridContext;
        private NorrorelFormContext<ApplicationSettings> _skipDotNetFrameworkComplianceContext;
        private INorrorelFormContext _selectProductMasterDetailsFormContext;
        private NorrorelGridContext<EvaluationOptimizationSettingValue> _evaluationOptimizationSettingsGridContext;
        private NorrorelTranslateToken _priceWeightUnitToken;
        private ApplicationSettings _workingCopy;
        private ApplicationSettings _originalCopy;
        private WorkingDataSet _wds;
        private bool _enableHelpdeskReporting;
        private ICommand _userInfoCommand;
        private ICommand _bulkBlendingCommand;
        private ICommand _publicAPICommand;
        private ICommand _tableParameterCleanupCommand;
        private ICommand _parameterValuesCleanupCommand;
        private ICommand _updateRefMapsCommand;
        private ICommand _verifyBackendNotificationsCommand;
        private ICommand _cancelVerifyBackendNotificationsCommand;
        private int _verifyBackendNotificationsProgressPercentage;
        private ICommand _verifyQueuedBackendNotificationsCommand;
        private ICommand _cancelVerifyQueuedBackendNotificationsCommand;
        private int _verifyQueuedBackendNotificationsProgressPercentage;
        private ICommand _updateReadDataCommand;
        private ICommand _readTableVerificationCommand;
        private ICommand _recalculateAnalysisBatch;
        private ICommand _recalculateConsolidatedCompositionBatch;
        private ICommand _auditTrailCleanUpCommand;
        private ICommand _compareIngredientAnalysisOverlayReadData;
        private ICommand _activateGurobiCommand;
        private string _lastRefMapGenerateDate;
        private NorrorelTranslateToken _onPremiseLabel;
        private bool _isOnPremiseAvailable;
        private bool _isGurobiOnpremiseEnabled;
        private bool _isEnableGurobiVisible;
        private bool _calvariaUseValidityDates;

        #region Forms

        #region GlobalReportingFormContext

        /// <summary>
        /// Gets or sets the global reporting form context.
        /// </summary>
        /// <value>The global reporting form context.</value>
        /// <returns>The form context for the global reporting settings.</returns>
        public NorrorelFormContext<ApplicationSettings> GlobalReportingFormContext
        {
            get { return this._globalReportingFormContext; }
            set
            {
                // Form contexts are compared with Equals, so assigning the same instance again
                // raises no notifications. Editing fields inside the current context also raises
                // nothing here.
                if (Equals(this._globalReportingFormContext, value))
                {
                    return;
                }

                this._globalReportingFormContext = value;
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
            get { return this._onPremiseFormContext; }
            set
            {
                // The equality guard stops a same-value assignment from re-raising the three
                // notifications below.
                if (Equals(this._onPremiseFormContext, value))
                {
                    return;
                }

                this._onPremiseFormContext = value;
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
            get { return this._recipeDeclarationSettingsFormContext; }
            set
            {
                if (Equals(this._recipeDeclarationSettingsFormContext, value))
                {
                    return;
                }

                this._recipeDeclarationSettingsFormContext = value;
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
            get { return this._productMasterFormContext; }
            set
            {
                if (Equals(this._productMasterFormContext, value))
                {
                    return;
                }

                this._productMasterFormContext = value;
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
            get { return this._productVersionFormContext; }
            set
            {
                if (Equals(this._productVersionFormContext, value))
                {
                    return;
                }

                this._productVersionFormContext = value;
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
            get { return this._productTagFormContext; }
            set
            {
                if (Equals(this._productTagFormContext, value))
                {
                    return;
                }

                this._productTagFormContext = value;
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
            get { return this._productMasterDetailSettingsGridContext; }
            set
            {
                if (Equals(this._productMasterDetailSettingsGridContext, value))
                {
                    return;
                }

                this._productMasterDetailSettingsGridContext = value;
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
            get { return this._productMasterDetailsSettingValues; }
            set
            {
                // The collection is compared with Equals. Adding or removing items in place never
                // reaches this setter, so it raises no notification.
                if (Equals(this._productMasterDetailsSettingValues, value))
                {
                    return;
                }

                this._productMasterDetailsSettingValues = value;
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
            get { return this._codeSettingsGridContext; }
            // The setter is private, so only this class can replace the code settings grid.
            private set
            {
                if (Equals(this._codeSettingsGridContext, value))
                {
                    return;
                }

                // IsValidCodeSettingsGridContext is not raised here; it is refreshed only when
                // WorkingCopy changes.
                this._codeSettingsGridContext = value;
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
            get { return this._skipDotNetFrameworkComplianceContext; }
            set
            {
                if (Equals(this._skipDotNetFrameworkComplianceContext, value))
                {
                    return;
                }
                this._skipDotNetFrameworkComplianceContext = value;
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
            get { return this._selectProductMasterDetailsFormContext; }
            set
            {
                if (Equals(this._selectProductMasterDetailsFormContext, value))
                {
                    return;
                }
                this._selectProductMasterDetailsFormContext = value;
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
            get { return this._evaluationOptimizationSettingsGridContext; }
            set
            {
                if (Equals(this._evaluationOptimizationSettingsGridContext, value))
                {
                    return;
                }

                this._evaluationOptimizationSettingsGridContext = value;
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
            get { return this._evaluationOptimizationSettingValues; }
            set
            {
                if (Equals(this._evaluationOptimizationSettingValues, value))
                {
                    return;
                }

                this._evaluationOptimizationSettingValues = value;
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
            get { return this._priceWeightUnitToken; }
            set
            {
                // A null token and the same token instance both pass through this equality guard
                // without notifying.
                if (Equals(this._priceWeightUnitToken, value))
                {
                    return;
                }

                this._priceWeightUnitToken = value;
                OnPropertyChanged(() => PriceWeightUnitToken);
            }
        }

        /// <summary>
        /// Gets or sets the working copy of <see cref="ApplicationSettings"/>.
        /// </summary>
        /// <value>The working copy.</value>
        public ApplicationSettings WorkingCopy
        {
            get { return this._workingCopy; }
            set
            {
                // WorkingCopy is the edited settings instance. Replacing it invalidates every
                // value derived from it.
                if (Equals(this._workingCopy, value))
                {
                    return;
                }
                this._workingCopy = value;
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
            get { return this._originalCopy; }
            set
            {
                // OriginalCopy holds the unedited settings, kept separately from WorkingCopy.
                if (Equals(this._originalCopy, value))
                {
                    return;
                }
                this._originalCopy = value;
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
            get { return this._wds; }
            set
            {
                if (Equals(this._wds, value))
                {
                    return;
                }
                this._wds = value;
                OnPropertyChanged(() => Wds);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable helpdesk reporting].
        /// </summary>
        /// <value><c>true</c> if [enable helpdesk reporting]; otherwise, <c>false</c>.</value>
        public bool EnableHelpdeskReporting
        {
            get { return this._enableHelpdeskReporting; }
            set
            {
                // Booleans use == directly. Setting the same value raises nothing.
                if (this._enableHelpdeskReporting == value)
                {
                    return;
                }
                this._enableHelpdeskReporting = value;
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
            get { return this._userInfoCommand; }
            set
            {
                // Command setters follow the same guard. Reassigning the same command instance
                // leaves bound buttons untouched.
                if (Equals(this._userInfoCommand, value))
                {
                    return;
                }
                this._userInfoCommand = value;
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
            get { return this._bulkBlendingCommand; }
            set
            {
                if (Equals(this._bulkBlendingCommand, value))
                {
                    return;
                }
                this._bulkBlendingCommand = value;
                OnPropertyChanged(() => BulkBlendingCommand);
            }
        }

        /// <summary>
        /// Gets or sets the public API command.
        /// </summary>
        /// <value>The public API command.</value>
        public ICommand PublicAPICommand
        {
            get { return this._publicAPICommand; }
            set
            {
                if (Equals(this._publicAPICommand, value))
                {
                    return;
                }
                this._publicAPICommand = value;
                OnPropertyChanged(() => PublicAPICommand);
            }
        }

        /// <summary>
        /// Gets or sets the table parameter cleanup command.
        /// </summary>
        /// <value>The table parameter cleanup command.</value>
        public ICommand TableParameterCleanupCommand
        {
            get { return this._tableParameterCleanupCommand; }
            set
            {
                if (Equals(this._tableParameterCleanupCommand, value))
                {
                    return;
                }
                this._tableParameterCleanupCommand = value;
                OnPropertyChanged(() => TableParameterCleanupCommand);
            }
        }


        /// <summary>
        /// Gets or sets the parameter values cleanup command.
        /// </summary>
        /// <value>The parameter values cleanup command.</value>
        public ICommand ParameterValuesCleanupCommand
        {
            get { return this._parameterValuesCleanupCommand; }
            set
            {
                if (Equals(this._parameterValuesCleanupCommand, value))
                {
                    return;
                }
                this._parameterValuesCleanupCommand = value;
                OnPropertyChanged(() => ParameterValuesCleanupCommand);
            }
        }

        /// <summary>
        /// Gets or sets the regenerate ref map tables command.
        /// </summary>
        /// <value>The regenerate ref map tables command.</value>
        public ICommand UpdateRefMapsCommand
        {
            get { return this._updateRefMapsCommand; }
            set
            {
                if (Equals(this._updateRefMapsCommand, value))
                {
                    return;
                }
                this._updateRefMapsCommand = value;
                OnPropertyChanged(() => UpdateRefMapsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify backend notifications command.
        /// </summary>
        /// <value>The verify backend notifications command.</value>
        public ICommand VerifyBackendNotificationsCommand
        {
            get { return this._verifyBackendNotificationsCommand; }
            set
            {
                if (Equals(this._verifyBackendNotificationsCommand, value))
                {
                    return;
                }
                this._verifyBackendNotificationsCommand = value;
                OnPropertyChanged(() => VerifyBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the cancel verify backend notifications command.
        /// </summary>
        /// <value>The cancel verify backend notifications command.</value>
        public ICommand CancelVerifyBackendNotificationsCommand
        {
            get { return this._cancelVerifyBackendNotificationsCommand; }
            set
            {
                if (Equals(this._cancelVerifyBackendNotificationsCommand, value))
                {
                    return;
                }
                this._cancelVerifyBackendNotificationsCommand = value;
                OnPropertyChanged(() => CancelVerifyBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify backend notifications progress percentage.
        /// </summary>
        /// <value>The verify backend notifications progress percentage.</value>
        public int VerifyBackendNotificationsProgressPercentage
        {
            get { return this._verifyBackendNotificationsProgressPercentage; }
            set
            {
                // The progress value is stored exactly as given. A change of any size, including a
                // step back, raises a notification; an equal value raises none.
                if (this._verifyBackendNotificationsProgressPercentage == value)
                {
                    return;
                }
                this._verifyBackendNotificationsProgressPercentage = value;
                OnPropertyChanged(() => VerifyBackendNotificationsProgressPercentage);
            }
        }

        /// <summary>
        /// Gets or sets the verify queued backend notifications command.
        /// </summary>
        /// <value>The verify queued backend notifications command.</value>
        public ICommand VerifyQueuedBackendNotificationsCommand
        {
            get { return this._verifyQueuedBackendNotificationsCommand; }
            set
            {
                if (Equals(this._verifyQueuedBackendNotificationsCommand, value))
                {
                    return;
                }
                this._verifyQueuedBackendNotificationsCommand = value;
                OnPropertyChanged(() => VerifyQueuedBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the cancel verify queued backend notifications command.
        /// </summary>
        /// <value>The cancel verify queued backend notifications command.</value>
        public ICommand CancelVerifyQueuedBackendNotificationsCommand
        {
            get { return this._cancelVerifyQueuedBackendNotificationsCommand; }
            set
            {
                if (Equals(this._cancelVerifyQueuedBackendNotificationsCommand, value))
                {
                    return;
                }
                this._cancelVerifyQueuedBackendNotificationsCommand = value;
                OnPropertyChanged(() => CancelVerifyQueuedBackendNotificationsCommand);
            }
        }

        /// <summary>
        /// Gets or sets the verify queued backend notifications progress percentage.
        /// </summary>
        /// <value>The verify queued backend notifications progress percentage.</value>
        public int VerifyQueuedBackendNotificationsProgressPercentage
        {
            get { return this._verifyQueuedBackendNotificationsProgressPercentage; }
            set
            {
                // This progress value is independent of the unqueued verification progress; each
                // notifies only its own property.
                if (this._verifyQueuedBackendNotificationsProgressPercentage == value)
                {
                    return;
                }
                this._verifyQueuedBackendNotificationsProgressPercentage = value;
                OnPropertyChanged(() => VerifyQueuedBackendNotificationsProgressPercentage);
            }
        }

        /// <summary>
        /// Gets or sets the update read data command.
        /// </summary>
        /// <value>The update read data command.</value>
        public ICommand UpdateReadDataCommand
        {
            get { return this._updateReadDataCommand; }
            set
            {
                if (Equals(this._updateReadDataCommand, value))
                {
                    return;
                }
                this._updateReadDataCommand = value;
                OnPropertyChanged(() => UpdateReadDataCommand);
            }
        }

        /// <summary>
        /// Gets or sets the read table verification command.
        /// </summary>
        /// <value>The read table verification command.</value>
        public ICommand ReadTableVerificationCommand
        {
            get { return this._readTableVerificationCommand; }
            set
            {
                if (Equals(this._readTableVerificationCommand, value))
                {
                    return;
                }
                this._readTableVerificationCommand = value;
                OnPropertyChanged(() => ReadTableVerificationCommand);
            }
        }

        /// <summary>
        /// Gets or sets the recalculate analysis batch command.
        /// </summary>
        /// <value>The recalculate analysis batch command.</value>
        public ICommand RecalculateAnalysisBatch
        {
            get { return this._recalculateAnalysisBatch; }
            set
            {
                if (Equals(this._recalculateAnalysisBatch, value))
                {
                    return;
                }
                this._recalculateAnalysisBatch = value;
                OnPropertyChanged(() => RecalculateAnalysisBatch);
            }
        }

        /// <summary>
        /// Gets or sets the recalculate consolidated composition batch command.
        /// </summary>
        /// <value>The recalculate consolidated composition batch command.</value>
        public ICommand RecalculateConsolidatedCompositionBatch
        {
            get { return this._recalculateConsolidatedCompositionBatch; }
            set
            {
                if (Equals(this._recalculateConsolidatedCompositionBatch, value))
                {
                    return;
                }
                this._recalculateConsolidatedCompositionBatch = value;
                OnPropertyChanged(() => RecalculateConsolidatedCompositionBatch);
            }
        }

        /// <summary>
        /// Gets or sets the audit trail clean up command.
        /// </summary>
        /// <value>The audit trail clean up command.</value>
        public ICommand AuditTrailCleanUpCommand
        {
            get { return this._auditTrailCleanUpCommand; }
            set
            {
                if (Equals(this._auditTrailCleanUpCommand, value))
                {
                    return;
                }
                this._auditTrailCleanUpCommand = value;
                OnPropertyChanged(() => AuditTrailCleanUpCommand);
            }
        }



        /// <summary>
        /// Gets or sets the compare ingredient analysis overlay read data.
        /// </summary>
        /// <value>The compare ingredient analysis overlay read data.</value>
        public ICommand CompareIngredientAnalysisOverlayReadData
        {
            get { return this._compareIngredientAnalysisOverlayReadData; }
            set
            {
                if (Equals(this._compareIngredientAnalysisOverlayReadData, value))
                {
                    return;
                }
                this._compareIngredientAnalysisOverlayReadData = value;
                OnPropertyChanged(() => CompareIngredientAnalysisOverlayReadData);
            }
        }

        /// <summary>
        /// Gets or sets the activate gurobi command.
        /// </summary>
        /// <value>The activate gurobi command.</value>
        public ICommand ActivateGurobiCommand
        {
            get { return this._activateGurobiCommand; }
            set
            {
                if (Equals(this._activateGurobiCommand, value))
                {
                    return;
                }
                this._activateGurobiCommand = value;
                OnPropertyChanged(() => ActivateGurobiCommand);
            }
        }

        /// <summary>
        /// Gets or sets the last reference map generate date.
        /// </summary>
        /// <value>The last date the reference maps where refreshed.</value>
        public string LastRefMapGenerateDate
        {
            get { return this._lastRefMapGenerateDate; }
            set
            {
                // The comparison is ordinal, so a text that differs only in case counts as a
                // change and notifies.
                if (string.Equals(this._lastRefMapGenerateDate, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._lastRefMapGenerateDate = value;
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
            get { return this._connectorSettings; }
            set
            {
                // List equality is by reference. Mutating the current list in place raises no
                // notification; a new list instance must be assigned for bindings to refresh.
                if (Equals(this._connectorSettings, value))
                {
                    return;
                }

                this._connectorSettings = value;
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
            get { return this._onPremiseLabel; }
            set
            {
                if (Equals(this._onPremiseLabel, value))
                {
                    return;
                }
                this._onPremiseLabel = value;
                OnPropertyChanged(() => OnPremiseLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the on-premise is available.
        /// </summary>
        /// <value><c>true</c> if on-premise; otherwise, <c>false</c>.</value>
        public bool IsOnPremiseAvailable
        {
            get { return this._isOnPremiseAvailable; }
            set
            {
                // Availability flags are plain booleans with no dependent properties; each
                // notifies only itself.
                if (this._isOnPremiseAvailable == value)
                {
                    return;
                }
                this._isOnPremiseAvailable = value;
                OnPropertyChanged(() => IsOnPremiseAvailable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gurobi is available.
        /// </summary>
        /// <value><c>true</c> if gurobi is available; otherwise, <c>false</c>.</value>
        public bool IsGurobiOnpremiseEnabled
        {
            get { return this._isGurobiOnpremiseEnabled; }
            set
            {
                // Gurobi enablement and the visibility of its enable button are separate flags.
                // Setting one never updates the other.
                if (this._isGurobiOnpremiseEnabled == value)
                {
                    return;
                }
                this._isGurobiOnpremiseEnabled = value;
                OnPropertyChanged(() => IsGurobiOnpremiseEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gurobi enable button is visible.
        /// </summary>
        /// <value><c>true</c> if the gurobi enable button is visible; otherwise, <c>false</c>.</value>
        public bool IsEnableGurobiVisible
        {
            get { return this._isEnableGurobiVisible; }
            set
            {
                if (this._isEnableGurobiVisible == value)
                {
                    return;
                }
                this._isEnableGurobiVisible = value;
                OnPropertyChanged(() => IsEnableGurobiVisible);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether validity dates are used.
        /// </summary>
        /// <value><c>true</c> if validity dates are used; otherwise, <c>false</c>.</value>
        public bool CalvariaUseValidityDates
        {
            get { return this._calvariaUseValidityDates; }
            set
            {
                // This flag is kept on the view model, not the working copy, and notifies only
                // itself.
                if (this._calvariaUseValidityDates == value)
                {
                    return;
                }
                this._calvariaUseValidityDates = value;
                OnPropertyChanged(() => CalvariaUseValidityDates);
            }
        }

        #endregion
    }
}
