/*
 * A wizard page where the user decides where processed sample results go: into the existing
 * ingredient (or its overlay), into a new ingredient, or into a new customer-specific ingredient.
 * OnActivated builds the overlay info and header forms, picks a default target, and then refreshes
 * the sample ingredient copy, the template lists and the template selection form. The copy and the
 * template work are fully redone only on the first build or when the serialized processing
 * configuration has changed since the last activation. The menu buttons call SetProcessTo, which
 * adjusts the copy's customer foreign key and rebuilds the template form and the intermediate view
 * model. All state shared with other wizard pages lives in SharedProcessingContext. OnFinish
 * dispatches on ProcessTo to UpdateIngredientOrOverlay or CreateNewIngredient, which return false
 * on cancellation or error and put messages into Errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.ToggleImage;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Dtos.SampleProcessing;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Newtonsoft.Json;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Norrorel.Framework;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public partial class ProcessingOverviewViewModel : WizardPageViewModelBase, IWizardFinisher, IHasEntity<Ingredient>
    {
        /// <summary>
        /// Working data set whose CustomerId decides the default target in OnActivated and
        /// BuildContextIfPermissionGranted, and the customer that SetProcessTo writes onto the
        /// copy.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Supplies SystemNutrientDryMatterId for UpdateAnalysis; the `!.Value` used at each call
        /// throws when that setting has no value.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Snapshot of ProcessingConfiguration.ToJson() taken at the end of OnActivated;
        /// ParameterConfigHasPendingChanges compares against it.
        /// </summary>
        private string _parameterConfigJson;
        /// <summary>
        /// Templates that pass the create filter with the General permission version; used for the
        /// New target and for IsCreateNewButtonVisible.
        /// </summary>
        private IList<ListIngredientTemplate> _templatesForBaseCustomer;
        /// <summary>
        /// Templates that pass the create filter with the Customer permission version; used for the
        /// CustomerSpecific target and for IsCreateCustomerSpecificButtonVisible.
        /// </summary>
        private IList<ListIngredientTemplate> _templatesWithCustomerRights;

        public AuditTrailReasonForChange ReasonForChange;

        /// <summary>
        /// The toggle images and the menu are built once here. The menu's delegates read properties
        /// lazily, so they reflect SharedState and ProcessTo as they are when evaluated, not as
        /// they are at construction.
        /// </summary>
        public ProcessingOverviewViewModel(SharedProcessingContext sharedState, AuditTrailReasonForChange reasonForChange)
        {
            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);
            ReasonForChange = reasonForChange;

            SharedState = sharedState;
            Header = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;

            UpdateIngredientToggleImage = new NorrorelToggleImage(
                BestmixToken.Button_UpdateIngredient, BestmixImage.UpdateExisting,
                EProcessToIngredient.Existing);
            NewIngredientToggleImage = new NorrorelToggleImage(
                NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew,
                EProcessToIngredient.New);

            // The returned collection's button delegates close over this instance, so this call
            // must come after the fields they read are set up.
            SaveOptionsButtons = AddSaveOptionsButtons();
        }

        public SharedProcessingContext SharedState { get; }

        public NorrorelToggleImage UpdateIngredientToggleImage { get; }
        public NorrorelToggleImage NewIngredientToggleImage { get; }

        /// <summary>
        /// True whenever the serialized configuration differs from the snapshot; OnActivated then
        /// recreates the copy and rebuilds the template form, so edits made on earlier pages take
        /// effect.
        /// </summary>
        private bool ParameterConfigHasPendingChanges => _parameterConfigJson != SharedState.ProcessingConfiguration.ToJson();

        private bool _isCreateNewButtonVisible;

        /// <summary>
        /// Set only by SetButtonsPermissions: true when at least one template passed the General
        /// filter. The setter raises change notifications only when the value actually changes.
        /// </summary>
        public bool IsCreateNewButtonVisible
        {
            get => _isCreateNewButtonVisible;
            private set
            {
                if (_isCreateNewButtonVisible == value) return;

                _isCreateNewButtonVisible = value;
                OnPropertyChanged(nameof(IsCreateNewButtonVisible));
            }
        }

        private bool _isCreateCustomerSpecificButtonVisible;

        /// <summary>
        /// Set only by SetButtonsPermissions: true when at least one template passed the Customer
        /// filter. OnActivated and BuildContextIfPermissionGranted read it to choose the
        /// CustomerSpecific target.
        /// </summary>
        public bool IsCreateCustomerSpecificButtonVisible
        {
            get => _isCreateCustomerSpecificButtonVisible;
            private set
            {
                if (_isCreateCustomerSpecificButtonVisible == value) return;

                _isCreateCustomerSpecificButtonVisible = value;
                OnPropertyChanged(nameof(IsCreateCustomerSpecificButtonVisible));
            }
        }

        private NorrorelMenuItemCollection _saveOptionsButtons;

        /// <summary>
        /// Menu built by AddSaveOptionsButtons; the setter raises a notification only when a
        /// different collection is assigned.
        /// </summary>
        public NorrorelMenuItemCollection SaveOptionsButtons
        {
            get => _saveOptionsButtons;
            set
            {
                if (Equals(_saveOptionsButtons, value)) return;

                _saveOptionsButtons = value;
                OnPropertyChanged(nameof(SaveOptionsButtons));
            }
        }

        /// <summary>
        /// Shown only for an overlay configuration whose target is Existing; the ProcessTo setter
        /// raises the change for this property.
        /// </summary>
        public bool IsOverlayInfoVisible => SharedState.ProcessingConfiguration.IsOverlay &&
                                            ProcessTo == EProcessToIngredient.Existing;

        private NorrorelFormContext2<ProcessingOverviewViewModel> _overlayInfoForm;

        /// <summary>
        /// Rebuilt on every activation by CreateOverlayInfoForm; null whenever IsOverlayInfoVisible
        /// is false at that moment.
        /// </summary>
        public NorrorelFormContext2<ProcessingOverviewViewModel> OverlayInfoForm
        {
            get => _overlayInfoForm;
            set
            {
                if (Equals(_overlayInfoForm, value)) return;

                _overlayInfoForm = value;
                OnPropertyChanged(nameof(OverlayInfoForm));
            }
        }

        private NorrorelFormContext<Ingredient> _ingredientWorkingCopyFormContext;

        /// <summary>
        /// Read-only header form for the existing ingredient, built by
        /// CreateUpdateIngredientHeaderForm, or null when that method's condition fails.
        /// </summary>
        public NorrorelFormContext<Ingredient> IngredientWorkingCopyFormContext
        {
            get => _ingredientWorkingCopyFormContext;
            set
            {
                if (Equals(_ingredientWorkingCopyFormContext, value)) return;

                _ingredientWorkingCopyFormContext = value;
                OnPropertyChanged(nameof(IngredientWorkingCopyFormContext));
            }
        }

        private NorrorelFormContext<Ingredient> _selectNewIngredientTemplateForm;

        /// <summary>
        /// Template lookup form for the new copy. OnActivated treats null as "not built yet" and
        /// rebuilds templates and context in that case.
        /// </summary>
        public NorrorelFormContext<Ingredient> SelectNewIngredientTemplateForm
        {
            get => _selectNewIngredientTemplateForm;
            set
            {
                if (Equals(_selectNewIngredientTemplateForm, value)) return;

                _selectNewIngredientTemplateForm = value;
                OnPropertyChanged(nameof(SelectNewIngredientTemplateForm));
            }
        }

        private IngredientIntermediateViewModel _newIngredientIntermediateViewModel;

        /// <summary>
        /// Intermediate view model for the new copy; set to null by ClearTemplateContext when no
        /// template is selected.
        /// </summary>
        public IngredientIntermediateViewModel NewIngredientIntermediateViewModel
        {
            get => _newIngredientIntermediateViewModel;
            set
            {
                if (Equals(_newIngredientIntermediateViewModel, value)) return;

                _newIngredientIntermediateViewModel = value;
                OnPropertyChanged(nameof(NewIngredientIntermediateViewModel));
            }
        }

        private bool _isParametersVisible;

        /// <summary>
        /// Mirrors ParameterGridVisible of the intermediate view model after its initialization;
        /// false when that grid or the view model is absent.
        /// </summary>
        public bool IsParametersVisible
        {
            get => _isParametersVisible;
            set
            {
                if (_isParametersVisible == value) return;

                _isParametersVisible = value;
                OnPropertyChanged(nameof(IsParametersVisible));
            }
        }

        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;


        /// <summary>
        /// Both conditions must hold. The ProcessTo setter raises this change, but a change in
        /// ProcessToExistingEnabled alone is only announced in OnActivated.
        /// </summary>
        public bool WorkingCopyFormVisible => ProcessTo == EProcessToIngredient.Existing && ProcessToExistingEnabled;

        /// <summary>
        /// Stored in SharedState so other pages see the choice. Setting the same value returns
        /// early; otherwise every dependent flag and Entity are announced.
        /// </summary>
        public EProcessToIngredient ProcessTo
        {
            get => SharedState.ProcessTo;

            set
            {
                if (ProcessTo == value) return;

                SharedState.ProcessTo = value;

                OnPropertyChanged(nameof(IsOverlayInfoVisible));
                OnPropertyChanged(nameof(WorkingCopyFormVisible));
                OnPropertyChanged(nameof(IsProcessToExisting));
                OnPropertyChanged(nameof(IsProcessToNew));
                OnPropertyChanged(nameof(IsProcessToCustomerSpecific));
                OnPropertyChanged(nameof(Entity));
                OnPropertyChanged(nameof(ProcessTo));
            }
        }

        public bool IsProcessToExisting => ProcessTo == EProcessToIngredient.Existing;

        public bool IsProcessToNew => ProcessTo == EProcessToIngredient.New;

        public bool IsProcessToCustomerSpecific => ProcessTo == EProcessToIngredient.CustomerSpecific;

        /// <summary>
        /// For an overlay configuration the user needs an ingredient id, read permission on that
        /// ingredient and data read permission on the overlay working copy; otherwise the id plus
        /// update permission. Example: a non-overlay ingredient readable but not updatable gives
        /// false, and OnActivated then moves the target to New or CustomerSpecific.
        /// </summary>
        public bool ProcessToExistingEnabled
        {
            get
            {
                if (SharedState.ProcessingConfiguration.IsOverlay)
                {
                    return SharedState.ProcessingConfiguration.ProcessingIngredientId.HasValue &&
                           SharedState.ProcessingConfiguration.ProcessingIngredient.HasReadPermission &&
                           Permissions.HasDataPermission(SharedState.IngredientOverlayWorkingCopy,
                               EntityPermission.Read);
                }
                return SharedState.ProcessingConfiguration.ProcessingIngredientId.HasValue &&
                       SharedState.ProcessingConfiguration.ProcessingIngredient.HasUpdatePermission;
            }
        }



        /// <summary>
        /// Order matters: the forms and notifications come first, then the default target, then the
        /// copy, and last the templates that depend on the copy. The snapshot is taken at the very
        /// end.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            CreateOverlayInfoForm();
            await CreateUpdateIngredientHeaderForm();
            NotifyOfPropertyChange(nameof(ProcessToExistingEnabled));
            NotifyOfPropertyChange(nameof(WorkingCopyFormVisible));

            // IsCreateCustomerSpecificButtonVisible still holds the value from the previous
            // SetButtonsPermissions run. On the first activation it is false, so this branch picks
            // New, and BuildContextIfPermissionGranted may switch to CustomerSpecific later in the
            // same activation.
            if (!ProcessToExistingEnabled)
            {
                if (_wds.CustomerId != Constants.UnknownCustomerId && _wds.CustomerId != Constants.BaseCustomerId &&
                    IsCreateCustomerSpecificButtonVisible)
                {
                    ProcessTo = EProcessToIngredient.CustomerSpecific;
                }
                else
                {
                    ProcessTo = EProcessToIngredient.New;
                }
            }
            else
            {
                // When Existing is allowed, the target is only moved to CustomerSpecific for a
                // real (neither unknown nor base) customer with customer-specific templates;
                // otherwise the current ProcessTo is kept.
                if (_wds.CustomerId != Constants.UnknownCustomerId && _wds.CustomerId != Constants.BaseCustomerId &&
                    IsCreateCustomerSpecificButtonVisible)
                {
                    ProcessTo = EProcessToIngredient.CustomerSpecific;
                }
            }

            // The ProcessTo setter only notifies on a change, so these cover the case where the
            // value stayed the same.
            NotifyOfPropertyChange(nameof(IsProcessToExisting));
            NotifyOfPropertyChange(nameof(IsProcessToNew));

            // A fresh copy is made when none exists or the configuration changed. Otherwise the
            // existing copy gets the latest analysis and sample selection from shared state, which
            // earlier pages may have edited.
            if (SharedState.NewIngredient == null || ParameterConfigHasPendingChanges)
                await CreateSampleIngredientCopy();
            else
            {
                SharedState.NewIngredient?.UpdateAnalysis(SharedState.NewAnalysis,
                    _applicationSettings.SystemNutrientDryMatterId!.Value);
                SharedState.NewIngredient?.SampleSelectionValues.OverwriteFrom(SharedState.SampleSelection);
            }

            // SetButtonsPermissions reads the lists that SetTemplates fills, and
            // BuildContextIfPermissionGranted reads the flags that SetButtonsPermissions sets, so
            // this order must stay.
            if (SelectNewIngredientTemplateForm == null || ParameterConfigHasPendingChanges)
            {
                await SetTemplates();
                SetButtonsPermissions();
                await BuildContextIfPermissionGranted();
            }

            // Stored last so the next activation compares against the configuration that this
            // activation actually used.
            _parameterConfigJson = SharedState.ProcessingConfiguration.ToJson();
        }

        /// <summary>
        /// Each button's first delegate reads the matching IsProcessTo* flag, and its command calls
        /// SetProcessTo. The update command is additionally gated by ProcessToExistingEnabled. The
        /// last delegate is always true for the update button and follows the Create*ButtonVisible
        /// flags for the other two.
        /// </summary>
        private NorrorelMenuItemCollection AddSaveOptionsButtons()
        {
            var menu = new NorrorelMenuItemCollection();

            menu.Add(
                new NorrorelMenuButton(BestmixToken.Button_UpdateIngredient, BestmixImage.UpdateExisting,
                    () => IsProcessToExisting,
                    false,
                    CommandBuilder.Create(
                        async () => { await SetProcessTo(EProcessToIngredient.Existing); },
                        () => ProcessToExistingEnabled),
                    () => true)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal,
                    UseBorderHighLighting = true,
                    RightMargin = 100
                });
            menu.Add(
                new NorrorelMenuButton(NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew,
                    () => IsProcessToNew,
                    false,
                    CommandBuilder.Create(
                        async () => { await SetProcessTo(EProcessToIngredient.New); }),
                    () => IsCreateNewButtonVisible)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal,
                    UseBorderHighLighting = true,
                    RightMargin = 100
                });
            menu.Add(
                new NorrorelMenuButton(BestmixToken.Button_CreateCustomerSpecificIngredient,
                    BestmixImage.CreateCustomerSpecific,
                    () => IsProcessToCustomerSpecific,
                    false,
                    CommandBuilder.Create(
                        async () => { await SetProcessTo(EProcessToIngredient.CustomerSpecific); }),
                    () => IsCreateCustomerSpecificButtonVisible)
                {
                    Type = NorrorelMenuButton.ButtonType.Normal,
                    UseBorderHighLighting = true
                });

            return menu;
        }

        private async Task SetTemplates()
        {
            // Templates are fetched once and filtered twice, so both lists come from the same
            // snapshot of the list objects.
            var availableTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
            _templatesForBaseCustomer = GetIngredientTemplates(EProcessToIngredient.New, availableTemplates);
            _templatesWithCustomerRights =
                GetIngredientTemplates(EProcessToIngredient.CustomerSpecific, availableTemplates);
        }

        private void SetButtonsPermissions()
        {
            IsCreateNewButtonVisible = _templatesForBaseCustomer.Any();
            IsCreateCustomerSpecificButtonVisible = _templatesWithCustomerRights.Any();
        }

        private IList<ListIngredientTemplate> GetIngredientTemplates(EProcessToIngredient processTo,
            IList<ListIngredientTemplate> availableTemplates)
        {
            // Every branch filters by Create permission on Ingredient.TemplateId. New restricts to
            // the General permission version and passes an extra false argument; CustomerSpecific
            // restricts to the Customer version. Any other value applies no version restriction.
            return processTo switch
            {
                EProcessToIngredient.New => Permissions
                    .FilterForGivenDomainTypeSecurityProperty(availableTemplates, BestmixDomainType.Ingredient,
                        nameof(Ingredient.TemplateId), EntityPermission.Create,
                        new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name }, false),
                EProcessToIngredient.CustomerSpecific => Permissions
                    .FilterForGivenDomainTypeSecurityProperty(availableTemplates, BestmixDomainType.Ingredient,
                        nameof(Ingredient.TemplateId), EntityPermission.Create,
                        new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                    }),
                _ => Permissions.FilterForGivenDomainTypeSecurityProperty(availableTemplates,
                    BestmixDomainType.Ingredient,
                    nameof(Ingredient.TemplateId), EntityPermission.Create)
            };
        }

        /// <summary>
        /// When neither create flag is set, nothing is built and SelectNewIngredientTemplateForm
        /// keeps its previous value. If it is still null, the next activation tries again.
        /// </summary>
        private async Task BuildContextIfPermissionGranted()
        {
            /// EXISTING / NEW
            if (IsCreateNewButtonVisible)
            {
                /// EXISTING / NEW / CUSTOMER SPECIFIC
                if (_wds.CustomerId != Constants.UnknownCustomerId && _wds.CustomerId != Constants.BaseCustomerId &&
                    IsCreateCustomerSpecificButtonVisible)
                {
                    // ProcessTo is set first because ChooseIngredientFormOrigin reads it while the
                    // intermediate view model is created; setting it afterwards would give that
                    // view model the origin for the previous target.
                    ProcessTo =
                        EProcessToIngredient.CustomerSpecific; //Should be before CreateIngredientBuildContext method

                    /// CUSTOMER SPECIFIC
                    await CreateIngredientBuildContext(
                        _templatesWithCustomerRights,
                        isCustomerSpecific: true);
                }

                /// EXISTING / NEW
                else
                {
                    // Base-customer path: ProcessTo is left as OnActivated chose it, which can
                    // still be Existing.
                    await CreateIngredientBuildContext(
                        _templatesForBaseCustomer);
                }
            }

            /// EXISTING / CUSTOMER SPECIFIC
            else if (IsCreateCustomerSpecificButtonVisible)
            {
                ProcessTo = EProcessToIngredient.CustomerSpecific; //Should be before CreateIngredientBuildContext method

                /// CUSTOMER SPECIFIC
                await CreateIngredientBuildContext(
                    _templatesWithCustomerRights,
                    isCustomerSpecific: true);
            }
        }

        private void CreateOverlayInfoForm()
        {
            // The single text field is read-only and one-way, labelled by the configuration's
            // UpdateOverlaysToken, and its dynamic visibility re-reads IsOverlayInfoVisible when
            // the target changes.
            if (IsOverlayInfoVisible)
            {
                var context = new NorrorelFormContext2<ProcessingOverviewViewModel>(this);
                context
                    .AddFieldText(SharedState.ProcessingConfiguration.UpdateOverlaysToken,
                        x => x.SharedState.ProcessingConfiguration.OverlayDisplayValue,
                        DisplayWidth.ExtraLarge)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithDynamicIsVisible(() => IsOverlayInfoVisible);

                OverlayInfoForm = context;
            }
            else
            {
                OverlayInfoForm = null;
            }
        }

        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            // Any customerId of -1 or below returns true without a permission check. Otherwise the
            // create permission on the Ingredient.CustomerId foreign key is checked for that
            // customer with the Customer version, returning false instead of throwing. Example:
            // customerId 42 is checked as the string "42".
            return customerId <= -1 || Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(
                listCustomer, BestmixDomainType.Ingredient, nameof(Ingredient.CustomerId),
                customerId.ToString(), EntityPermission.Create, takePermissionFromForeignObject: false, throwExceptionIfNoPermission: false,
                new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name
            });
        }

        private async Task SetProcessTo(EProcessToIngredient processTo)
        {
            // The cached customer is used both for the permission check and for the code and
            // description in the refusal message.
            var customer = ApiClient.ListObjectCache.Get<ListCustomer>(_wds.CustomerId);

            // Only a CustomerSpecific request is gated by permission; the Existing and New
            // requests always pass.
            if (processTo != EProcessToIngredient.CustomerSpecific ||
                (processTo == EProcessToIngredient.CustomerSpecific &&
                 CanUserCreateEntityWithSpecificCustomer(_wds.CustomerId, customer)))
            {
                ProcessTo = processTo;

                if (ProcessTo == EProcessToIngredient.CustomerSpecific)
                {
                    // A selected customer (id above -1) is written onto the copy. With no customer
                    // selected, a copy whose CustomerId is -1 has its customer cleared to null
                    // instead.
                    if (_wds.CustomerId > -1)
                    {
                        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, SharedState.NewIngredient,
                            new FunctionArgument().WithInt(_wds.CustomerId).WithString(nameof(Ingredient.CustomerId)));
                    }
                    //Case, when process ingredient is base NEW, remove customer
                    else if (SharedState.NewIngredient.CustomerId == -1)
                    {
                        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, SharedState.NewIngredient,
                            new FunctionArgument().WithInt(default(int?)).WithString(nameof(Ingredient.CustomerId)));
                    }

                    // isCustomerSelectedInFilter tells the intermediate view model whether a
                    // concrete customer was set in this step.
                    await CreateIngredientBuildContext(_templatesWithCustomerRights, true,
                        isCustomerSelectedInFilter: _wds.CustomerId > -1);
                }
                else if (ProcessTo == EProcessToIngredient.New)
                {
                    // The New target uses CustomerId -1 on the copy; the foreign key is written
                    // only when it differs, avoiding a needless function call.
                    if (SharedState.NewIngredient.CustomerId != -1)
                    {
                        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, SharedState.NewIngredient,
                            new FunctionArgument().WithInt(-1).WithString(nameof(Ingredient.CustomerId)));
                    }

                    await CreateIngredientBuildContext(_templatesForBaseCustomer);
                }
            }
            else
            {
                // Refusal path: ProcessTo is left unchanged and a warning names the customer by
                // code and description.
                await Task.FromResult(DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(customer.Code,
                        customer.DescriptionOrNoDescription), BestmixToken.MsgBox_NoPermissions, MsgBoxButton.Ok,
                    MsgBoxImage.Warning));
            }
        }

        private async Task CreateIngredientBuildContext(IList<ListIngredientTemplate> availableTemplates,
            bool isCustomerSpecific = false, bool isCustomerSelectedInFilter = false)
        {
            // The template form may reset the copy's TemplateId, so the field value is read after
            // it is built. The intermediate view model then matches the template that is actually
            // set.
            var newIngredientTemplateField =
                await CreateSelectTemplateForNewIngredientForm(availableTemplates, isCustomerSpecific);
            await PrepareTemplateContext(newIngredientTemplateField.FieldValue as ListIngredientTemplate, isCustomerSpecific,
                isCustomerSelectedInFilter);
        }

        private async Task PrepareTemplateContext(ListIngredientTemplate ingredientTemplate,
            bool isCustomerSpecific = false, bool isCustomerSelectedInFilter = false)
        {
            // A null template clears the intermediate view model and hides the parameters; any
            // other template builds a new intermediate view model.
            if (ingredientTemplate is { })
            {
                await CreateNewIngredientIntermediateViewModel(isCustomerSpecific, isCustomerSelectedInFilter);
            }
            else
            {
                ClearTemplateContext();
            }
        }

        private void ClearTemplateContext()
        {
            NewIngredientIntermediateViewModel = null;
            IsParametersVisible = false;
        }

        private async Task CreateUpdateIngredientHeaderForm()
        {
            // Built when the wizard was opened from the sample overview or a processing ingredient
            // is set; otherwise the form is cleared.
            if (SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.SampleOverview || SharedState.ProcessingConfiguration.ProcessingIngredientId != null)
            {
                var headerContext = await HeaderFormContextBuilder.CreateHeaderForm(this);
                var codeField = headerContext.GetField(x => x.Code);
                // The field keys are assigned so the template field settings below can address the
                // code, description, extended description and folder fields.
                codeField.Key = FormFieldKeys.IngredientFormFieldKey.Code;
                codeField.IsReadOnly = codeField.IsOneWayBinding = true;

                // The casts assume the header builder creates the description fields as
                // MultiLanguageText fields; any other field type throws InvalidCastException here.
                var descriptionField = (NorrorelFormField<MultiLanguageText>)headerContext.GetField(x => x.Description);
                descriptionField.Key = FormFieldKeys.IngredientFormFieldKey.Descr;
                descriptionField.IsReadOnly = descriptionField.IsOneWayBinding = true;

                var extendedDescriptionField = (NorrorelFormField<MultiLanguageText>)headerContext.GetField(x => x.ExtendedDescription);
                extendedDescriptionField.Key = FormFieldKeys.IngredientFormFieldKey.ExtDescr;
                extendedDescriptionField.IsReadOnly = extendedDescriptionField.IsOneWayBinding = true;

                headerContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.IngredientFormFieldKey.Folder;

                // Settings come from the intermediate-screen settings of
                // SharedState.IngredientTemplate, which must be non-null here.
                var fieldSettings =
                    TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormFieldKeys.IngredientFormFieldKey>(
                        SharedState.IngredientTemplate.TemplateSettings.IntermediateScreenSettings,
                        BestmixDomainType.Ingredient);

                // Extends the same header context with the general fields instead of creating a
                // new form, so the header and general fields share one form.
                await IngredientHelper.CreateOrExtendGeneralFormContext(this, fieldSettings, IngredientFormOrigin.SampleProcessingUpdateIngredient,
                    formContext: headerContext);

                IngredientWorkingCopyFormContext = headerContext;
            }
            else
            {
                IngredientWorkingCopyFormContext = null;
            }
        }

        private async Task<NorrorelFormField<ListIngredientTemplate>> CreateSelectTemplateForNewIngredientForm(
            IList<ListIngredientTemplate> availableTemplates, bool isCustomerSpecific = false)
        {
            // A template not among the allowed ids is cleared on the copy. Example: the copy has
            // template 7 and the allowed ids are {3, 5}; TemplateId becomes null and the lookup
            // starts empty.
            var availableTemplatesIdHashSet = new HashSet<int>(availableTemplates.Select(t => t.Id));

            if (!availableTemplatesIdHashSet.Contains(SharedState.NewIngredient.TemplateId))
            {
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey,
                    SharedState.NewIngredient,
                    new FunctionArgument
                    {
                        String = nameof(Ingredient.TemplateId),
                        Int = null
                    });
            }

            var context = new NorrorelFormContext<Ingredient>();
            // The change callback first applies the chosen template to the copy on the server
            // side, then rebuilds or clears the intermediate view model for it.
            var templateField = context.AddFieldForeignKeyLookup(
                this, this,
                BestmixToken.Field_Template,
                x => x.IngredientTemplate,
                availableTemplates,
                null,
                NorrorelApiFunction.Nothing,
                async tp =>
                {
                    await ExecuteFunction(
                        ApiFunction.IngredientSetTemplate,
                        SharedState.NewIngredient,
                        new IngredientSetTemplateArg(tp?.Id));
                    // Here isCustomerSelectedInFilter keeps its default of false, whatever value
                    // built the form.
                    await PrepareTemplateContext(tp, isCustomerSpecific);
                });

            // The delegate reads SharedState.NewIngredient each time it runs, so a copy replaced
            // later by CreateSampleIngredientCopy is the one the form binds to.
            context.DynamicEntity = () => SharedState.NewIngredient;

            SelectNewIngredientTemplateForm = context;

            return templateField;
        }

        private async Task CreateNewIngredientIntermediateViewModel(bool isCustomerSpecific = false,
            bool isCustomerSelectedInFilter = false)
        {
            // The origin depends on the current ProcessTo, so callers must set the target before
            // this runs.
            NewIngredientIntermediateViewModel = new IngredientIntermediateViewModel(SharedState.NewIngredient,
                null, ChooseIngredientFormOrigin(), isCustomerSpecific, isCustomerSelectedInFilter);
            // Initialization must finish before the parameter grid is read, since the grid may not
            // exist until then.
            await NewIngredientIntermediateViewModel.Initialize();

            IsParametersVisible = NewIngredientIntermediateViewModel.IntermediateParameterGridViewModel
                                      ?.ParameterGridVisible ?? false;
        }

        private IngredientFormOrigin ChooseIngredientFormOrigin()
        {
            // Only New maps to SampleProcessingCreateNew; every other target, Existing included,
            // maps to CopyToNewCustomerSpecific.
            return ProcessTo == EProcessToIngredient.New ? IngredientFormOrigin.SampleProcessingCreateNew : IngredientFormOrigin.CopyToNewCustomerSpecific;
        }

        private async Task CreateSampleIngredientCopy()
        {
            // The source is the processing ingredient if set, otherwise the template ingredient;
            // with neither, the method throws before touching the current copy.
            var ingredientId = SharedState.ProcessingConfiguration.ProcessingIngredientId ??
                               SharedState.ProcessingConfiguration.TemplateIngredientId ??
                               throw new NorrorelException(
                                   NorrorelExceptionCode.ToRefactor,
                                   "Ingredient id should never be null at this stage!");

            //Close previous
            if (SharedState.NewIngredient is { })
            {
                await ApiClient.Close(SharedState.NewIngredient);
                SharedState.NewIngredient = null;
            }

            var wds = new WorkingDataSet(ClientContext);
            // An unknown customer becomes the base customer for the copy; any other customer id is
            // used as is.
            var customerIdForCopy = wds.CustomerId == Constants.UnknownCustomerId
                ? Constants.BaseCustomerId
                : wds.CustomerId;
            var copyFactory = new CopyFactory(this);

            var ingredient = ApiClient.ListObjectCache.Get<ListIngredient>(ingredientId);

            // The copy carries the configured equation, the new analysis and the sample selection
            // from shared state.
            var options = new IngredientCopyOptions(customerIdForCopy,
                SharedState.ProcessingConfiguration.EquationId, SharedState.NewAnalysis,
                SharedState.SampleSelection);

            var result = await copyFactory.CopySampleIngredient(this, ingredient, options);

            SharedState.NewIngredient = result;
        }

        public virtual Task<bool> OnFinish()
        {
            // New, CustomerSpecific and any other value all create a new ingredient; only Existing
            // updates the existing one.
            return ProcessTo switch
            {
                EProcessToIngredient.Existing => UpdateIngredientOrOverlay(),
                EProcessToIngredient.New => CreateNewIngredient(),
                EProcessToIngredient.CustomerSpecific => CreateNewIngredient(),
                _ => CreateNewIngredient(),
            };
        }

        private async Task<List<AffectedItemsRow>> GetAffectedItems(int ingredientId, int overlaySiteId, int overlayCustomerId)
        {
            List<AffectedItemsRow> retrievedFormulas = new();
            // A failed query returns an empty list, so UpdateIngredientOrOverlay skips the warning
            // dialog.
            var sqlQueryResult = await ExecuteFunction(ApiFunction.ExecuteFormulaQueryOnUsedIngredientId,
                new QueryDefinition(), new FunctionArgument().WithInt(ingredientId));
            if (sqlQueryResult.Success == false)
            {
                return new();
            }
            var typedFunctionResult =
                sqlQueryResult.Result.Json.FromJson<ExecuteFormulaQueryUsedIngredientResponse>();
            // Only readable recipes are listed. A customer overlay keeps that customer's recipes;
            // otherwise a site overlay keeps that site's base-customer recipes; with neither, all
            // remain.
            var retrievedRecipes = ApiClient.ListObjectCache.Get<ListRecipe>(typedFunctionResult.RecipeIds)
                .Where(x => x.HasReadPermission);
            if (overlayCustomerId != Constants.BaseCustomerId)
            {
                retrievedRecipes = retrievedRecipes.Where(x => x.CustomerId == overlayCustomerId);
            }
            else if (overlaySiteId != Constants.BaseSiteId)
            {
                retrievedRecipes =
                    retrievedRecipes.Where(x => x.SiteId == overlaySiteId && x.CustomerId == Constants.BaseCustomerId);
            }

            foreach (var recipe in retrievedRecipes)
            {
                retrievedFormulas.Add(new AffectedItemsRow(recipe));
            }
            // Rations are filtered by the same rules as recipes. Example: a site overlay 4 with
            // base customer keeps rations with SiteId 4 and the base customer.
            var retrievedRations = ApiClient.ListObjectCache.Get<ListRation>(typedFunctionResult.RationIds)
                .Where(x => x.HasReadPermission);

            if (overlayCustomerId != Constants.BaseCustomerId)
            {
                retrievedRations = retrievedRations.Where(x => x.CustomerId == overlayCustomerId);
            }
            else if (overlaySiteId != Constants.BaseSiteId)
            {
                retrievedRations =
                    retrievedRations.Where(x => x.SiteId == overlaySiteId && x.CustomerId == Constants.BaseCustomerId);
            }

            foreach (var ration in retrievedRations)
            {
                retrievedFormulas.Add(new AffectedItemsRow(ration));
            }
            return retrievedFormulas;
        }

        /// <summary>
        /// Saves the processed analysis on the existing ingredient, or on its overlay for an overlay
        /// configuration. The user first confirms the recipes and rations the analysis affects; the
        /// configured equation runs before the save and the sample statuses are updated after it.
        /// </summary>
        private async Task<bool> UpdateIngredientOrOverlay()
        {
            var configuration = SharedState.ProcessingConfiguration;
            // Outside an overlay configuration, and wherever an overlay id is null, the base site
            // and base customer are passed, so no filtering happens.
            var affectedItems = await GetAffectedItems(SharedState.IngredientWorkingCopy!.Id,
                configuration.IsOverlay ? configuration.SiteOverlayId ?? Constants.BaseSiteId : Constants.BaseSiteId,
                configuration.IsOverlay ? configuration.CustomerOverlayId ?? Constants.BaseCustomerId : Constants.BaseCustomerId);
            // The dialog appears only when something is affected; declining it returns false
            // before anything runs or is saved.
            if (affectedItems.Any() && !await DialogProvider.ShowDialog(new AffectedItemsWarningViewModel(affectedItems), this))
            {
                return false;
            }

            // A failing equation is handled and returns false, so nothing is saved.
            if (configuration.EquationId is { } && Permissions.HasFeature(BestmixFeature.UseEquations))
            {
                try
                {
                    await ExecuteFunctionForIngredientOrOverlay(ApiFunction.ExecuteEquation,
                        new FunctionArgument().WithInt(configuration.EquationId));
                }
                catch (NorrorelException e)
                {
                    ExceptionHandler.Handle(e);
                    return false;
                }
            }

            // The overlay working copy is saved for an overlay configuration, the ingredient
            // working copy otherwise; on failure the reason goes into Errors.
            var result = configuration.IsOverlay
                ? await ApiClient.Save(SharedState.IngredientOverlayWorkingCopy!)
                : await ApiClient.Save(SharedState.IngredientWorkingCopy);
            if (!result.Success)
            {
                Errors.Add((NorrorelTranslateToken)result.ReasonFailure!);
                return false;
            }

            // Sample statuses are updated only after a successful save; the response of this call
            // is not checked.
            await ApiClient.ExecuteFunction(ApiFunction.UpdateSampleStatus, new Sample(),
                new FunctionArgument().WithIntList(SharedState.SelectedSamples));
            return true;
        }

        private async Task<bool> CreateNewIngredient()
        {
            // The wait cursor and busy indicator cover only the equation step; they are disposed
            // before validation and saving.
            using (WaitCursor.CreateWaitCursor(false))
            {
                using (new BusyIndicator(this))
                {
                    if (SharedState.ProcessingConfiguration.EquationId is { } &&
                        Permissions.HasFeature(BestmixFeature.UseEquations))
                    {
                        try
                        {
                            // The equation runs on the existing ingredient's working copy or its
                            // overlay, chosen by IsOverlay. Sample statuses are updated here,
                            // before the save, and only when the equation runs. The analysis is
                            // then reapplied to the new copy.
                            await ExecuteFunctionForIngredientOrOverlay(ApiFunction.ExecuteEquation,
                                new FunctionArgument().WithInt(SharedState.ProcessingConfiguration.EquationId));

                            await ApiClient.ExecuteFunction(ApiFunction.UpdateSampleStatus
                                                            , new Sample()
                                                            , new FunctionArgument().WithIntList(SharedState.SelectedSamples)
                            );

                            SharedState.NewIngredient.UpdateAnalysis(SharedState.NewAnalysis!,
                                _applicationSettings.SystemNutrientDryMatterId!.Value);
                        }
                        catch (NorrorelException e)
                        {
                            ExceptionHandler.Handle(e);
                            return false;
                        }
                    }
                }
            }

            // Errors are cleared before validation. When the view model is initialized, the
            // working copy is pushed and the intermediate view model validated, so FieldErrors are
            // current.
            Errors.Clear();
            if (IsInitialized)
            {
                await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, SharedState.NewIngredient);

                if (NewIngredientIntermediateViewModel is { })
                    await NewIngredientIntermediateViewModel.Validate();
            }

            // Any field error stops the finish and lists messages built from the copy's errors.
            if (SharedState.NewIngredient.FieldErrors.HasErrors())
            {
                var errorsToDisplay = FieldErrorWizardHelper.GetErrorsToDisplay(SharedState.NewIngredient);
                Errors.AddRange(errorsToDisplay);
                return false;
            }

            // The same source-id order as in CreateSampleIngredientCopy. Analysis overlays are
            // excluded from the saved copy.
            var ingredientId = SharedState.ProcessingConfiguration.ProcessingIngredientId ??
                               SharedState.ProcessingConfiguration.TemplateIngredientId;
            var result = await ExecuteFunction(NorrorelApiFunction.SaveCopy,
                SharedState.NewIngredient,
                new FunctionArgument()
                    .WithInt(ingredientId)
                    .WithJsonObject(GenericCopyArgument.Create(new CopyIngredientArgument
                        { ExcludeAnalysisOverlays = true }))
            );
            if (!result.Success)
            {
                Errors.Add((NorrorelTranslateToken)result.ReasonFailure!);
                return false;
            }

            // The new id is published in shared state only after a successful save.
            SharedState.NewIngredientId = SharedState.NewIngredient.Id;
            return true;
        }

        private async Task<FunctionResponse> ExecuteFunctionForIngredientOrOverlay(NorrorelApiFunction apiFunction,
            FunctionArgument args)
        {
            FunctionResponse result;
            // The overlay working copy is targeted for an overlay configuration, the ingredient
            // working copy otherwise; the response is returned to the caller without being checked
            // here.
            if (SharedState.ProcessingConfiguration.IsOverlay)
            {
                result = await ExecuteFunction(apiFunction,
                    SharedState.IngredientOverlayWorkingCopy, args);
            }
            else
            {
                result = await ExecuteFunction(apiFunction,
                    SharedState.IngredientWorkingCopy, args);
            }
            return result;
        }

        #region Implementation of IWizardFinisher/IWizardFinishActionProvider

        /// <summary>
        /// The save texts are fixed, and FinishFast is false.
        /// </summary>
        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_SaveChanges;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

        public bool FinishFast => false;

        #endregion

        #region Implementation of IHasEntity<Ingredient>

        IDomainObject? IHasEntity.Entity => Entity;

        /// <summary>
        /// Existing edits the ingredient working copy; every other target uses the new copy. The
        /// ProcessTo setter raises the change for this property.
        /// </summary>
        public Ingredient Entity => ProcessTo == EProcessToIngredient.Existing
            ? SharedState.IngredientWorkingCopy
            : SharedState.NewIngredient;

        private bool _isNewlyCreatedEntity;

        /// <summary>
        /// Only stored and announced here; nothing else in this class reads or sets it.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;

                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }
        #endregion
    }
}
