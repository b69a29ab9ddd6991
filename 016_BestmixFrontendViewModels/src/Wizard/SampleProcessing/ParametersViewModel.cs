/*
 * Edits a working copy of the sample-processing parameters (template and target ingredient,
 * nutrient selection table, equation, overlay type and overlay site or customer) as one page of a
 * wizard. The constructor clones the shared configuration, and OnInitialized restores the user's
 * last checkbox choices before building the form. Lookup callbacks go through OnFieldLookupChanged
 * and SetProperty. These write ids into the copy and derive the equation, coefficient set and
 * overlay state, while FillOverlayTypes and OverlayTypeChanged keep the overlay choices and the
 * visibility of the site and customer lookups in step. EvaluatePage validates the copy, and
 * UpdateState writes it back to the shared context and picks an existing or new target ingredient.
 * OnDeactivated stores the copy as JSON in the user settings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;


using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public class ParametersViewModel : WizardPageViewModelBase, IHasFieldErrors
    {
        /// <summary>
        /// Key under which the configuration is stored as JSON in user settings. When it is null,
        /// OnDeactivated saves nothing, and AdjustParameterSelection passes a null name to
        /// GetValueForKey.
        /// </summary>
        private readonly NorrorelUserSettingKey _userSettingKey;

        /// <summary>
        /// Context shared with the other wizard pages. This page reads OpenedFrom,
        /// IngredientTemplate and the configuration from it, and writes to it only in UpdateState.
        /// </summary>
        private SharedProcessingContext SharedState { get; }

        /// <summary>
        /// This page's own clone of the shared configuration. Edits stay here until UpdateState
        /// copies them back, and the form reads it through DynamicEntity.
        /// </summary>
        public ParameterConfiguration ProcessingConfiguration { get; }

        private List<BestmixOverlayType> _overlayTypes;

        /// <summary>
        /// Overlay types offered by the overlay lookup, which reads this property through a
        /// delegate. FillOverlayTypes rebuilds it whenever an ingredient changes.
        /// </summary>
        public List<BestmixOverlayType> OverlayTypes
        {
            get { return _overlayTypes; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a new
                // list with identical contents still raises the notification.
                if (Equals(_overlayTypes, value)) return;
                _overlayTypes = value;
                OnPropertyChanged(nameof(OverlayTypes));
            }
        }


        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Parameters;


        private INorrorelFormContext _parametersFormContext;

        /// <summary>
        /// Null until CreateAndSetParametersFormContext finishes, which is why EvaluatePage checks
        /// it before adding field errors.
        /// </summary>
        public INorrorelFormContext ParametersFormContext
        {
            get => _parametersFormContext;
            set
            {
                if (Equals(_parametersFormContext, value)) return;
                _parametersFormContext = value;
                OnPropertyChanged(nameof(ParametersFormContext));
            }
        }

        private INorrorelFormContext _overlaysLookupContext;

        /// <summary>
        /// In the shown code this is only ever cleared, by OverlayTypeChanged.
        /// </summary>
        public INorrorelFormContext OverlaysLookupContext
        {
            get { return _overlaysLookupContext; }
            set
            {
                if (Equals(_overlaysLookupContext, value)) return;
                _overlaysLookupContext = value;
                OnPropertyChanged(nameof(OverlaysLookupContext));
            }
        }

        private bool _isEnforceNutrientSelectionEnabled;

        /// <summary>
        /// Bound as the dynamic enabled state of the enforce-nutrient-selection checkbox. The
        /// private setter means only AdjustParameterSelection and OnFieldLookupChanged change it,
        /// both tying it to whether a nutrient selection table is chosen.
        /// </summary>
        public bool IsEnforceNutrientSelectionEnabled
        {
            get => _isEnforceNutrientSelectionEnabled;
            private set
            {
                if (_isEnforceNutrientSelectionEnabled == value)
                {
                    return;
                }

                _isEnforceNutrientSelectionEnabled = value;
                OnPropertyChanged(nameof(IsEnforceNutrientSelectionEnabled));
            }
        }

        private bool _isAutomaticallyExecuteEquationEnabled;

        /// <summary>
        /// Bound as the dynamic enabled state of the auto-execute checkbox. It follows whether an
        /// equation is set, or whether the picked ingredient carries an EquationId.
        /// </summary>
        public bool IsAutomaticallyExecuteEquationEnabled
        {
            get => _isAutomaticallyExecuteEquationEnabled;

            private set
            {
                if (_isAutomaticallyExecuteEquationEnabled == value)
                {
                    return;
                }

                _isAutomaticallyExecuteEquationEnabled = value;
                OnPropertyChanged(nameof(IsAutomaticallyExecuteEquationEnabled));
            }
        }

        private bool _siteOverlayIsVisible;

        /// <summary>
        /// Makes the site lookup both visible and required. OverlayTypeChanged sets it true only
        /// for the Site overlay type.
        /// </summary>
        public bool SiteOverlayIsVisible
        {
            get => _siteOverlayIsVisible;
            set
            {
                if (_siteOverlayIsVisible == value)
                {
                    return;
                }

                _siteOverlayIsVisible = value;
                OnPropertyChanged(nameof(SiteOverlayIsVisible));
            }
        }

        private bool _customerOverlayIsVisible;

        /// <summary>
        /// Makes the customer lookup both visible and required. OverlayTypeChanged sets it true
        /// only for the Customer overlay type.
        /// </summary>
        public bool CustomerOverlayIsVisible
        {
            get => _customerOverlayIsVisible;
            set
            {
                if (_customerOverlayIsVisible == value)
                {
                    return;
                }

                _customerOverlayIsVisible = value;
                OnPropertyChanged(nameof(CustomerOverlayIsVisible));
            }
        }

        /// <summary>
        /// Per-field errors filled by EvaluatePage and pushed into the form through
        /// ProcessFieldErrors. OverlayTypeChanged also clears them.
        /// </summary>
        public NorrorelFieldErrors FieldErrors { get; } = new();

        public ParametersViewModel(SharedProcessingContext sharedState, NorrorelUserSettingKey userSettingKey)
        {
            SharedState = sharedState;
            _userSettingKey = userSettingKey;
            // Cloning keeps edits on this page away from the shared configuration until
            // UpdateState runs OverwriteFrom.
            ProcessingConfiguration = SharedState.ProcessingConfiguration.Clone();
            Header = BestmixToken.UiLabel_SetParameters;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Restores the saved checkbox values and enable flags before the form is built, so the
            // form starts from the adjusted configuration.
            AdjustParameterSelection();

            await CreateAndSetParametersFormContext();
        }

        public override async Task UpdateState()
        {
            await base.UpdateState();

            // Compares the serialized copies, so any differing property counts as a change. A
            // change reverted before this call produces equal JSON. HasPendingChanges is only ever
            // set true here, never reset.
            if (ProcessingConfiguration.ToJson() != SharedState.ProcessingConfiguration.ToJson())
            {
                SharedState.HasPendingChanges = true;
            }


            SharedState.ProcessingConfiguration.OverwriteFrom(ProcessingConfiguration);
            // An ingredient is processed into as an existing one if the user may update it, or if
            // the run is an overlay and the user may read it. Example: an ingredient with read
            // permission but no update permission and no overlay falls through to New.
            if (SharedState.ProcessingConfiguration.ProcessingIngredientId.HasValue&& SharedState.ProcessingConfiguration.ProcessingIngredient.HasUpdatePermission)
            {
                SharedState.ProcessTo = EProcessToIngredient.Existing;
            }
            else if (SharedState.ProcessingConfiguration.ProcessingIngredientId.HasValue && SharedState.ProcessingConfiguration.IsOverlay &&SharedState.ProcessingConfiguration.ProcessingIngredient.HasReadPermission)
            {
                SharedState.ProcessTo = EProcessToIngredient.Existing;
            }
            else
            {
                SharedState.ProcessTo = EProcessToIngredient.New;
            }
        }

        public override Task OnDeactivated(bool close)
        {
            // Saves on every deactivation, whatever the value of close, so the next opening of the
            // page can restore these choices.
            if (_userSettingKey != null)
            {
                this.UserSettingsService.Data.SetValueForKey(_userSettingKey.Name, ProcessingConfiguration.ToJson());
            }

            return base.OnDeactivated(close);
        }
        void AdjustParameterSelection()
        {
            // Only the two checkbox flags are taken from the saved JSON; every other value stays
            // as cloned from the shared state.
            string json = this.UserSettingsService.Data.GetValueForKey(_userSettingKey?.Name);
            if (json != null)
            {
                var lastSelection = json.FromJson<ParameterConfiguration>();
                // Each restored flag also requires its id in the current configuration. Example:
                // saved EnforceNutrientSelection true, but no NutrientSelectionTableId now, gives
                // false.
                ProcessingConfiguration.EnforceNutrientSelection = lastSelection.EnforceNutrientSelection &&
                                                                   ProcessingConfiguration.NutrientSelectionTableId.HasValue;
                ProcessingConfiguration.AutomaticallyExecuteEquation =
                    lastSelection.AutomaticallyExecuteEquation && ProcessingConfiguration.EquationId.HasValue;
            }

            // Runs whether or not settings existed, so the checkboxes are enabled exactly when
            // their table or equation id is present.
            IsEnforceNutrientSelectionEnabled = ProcessingConfiguration.NutrientSelectionTableId.HasValue;
            IsAutomaticallyExecuteEquationEnabled = ProcessingConfiguration.EquationId.HasValue;
        }

        /// <summary>
        /// Returns false at once if the base check fails. Otherwise every rule below is checked, so
        /// all problems are reported together, and the page is valid only if Errors ends up empty.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            if (!await base.EvaluatePage())
            {
                return false;
            }

            Errors.Clear();
            FieldErrors.Clear();

            // Fails when a required template ingredient or a required processing ingredient has no
            // id.
            if ((ProcessingConfiguration.TemplateIngredientRequired && !ProcessingConfiguration.TemplateIngredientId.HasValue)||(ProcessingConfiguration.IngredientRequired && !ProcessingConfiguration.ProcessingIngredientId.HasValue))
            {
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAnIngredient);
            }

            if (ProcessingConfiguration.OverlayType.Name == BestmixOverlayType.Site.Name && !ProcessingConfiguration.SiteOverlayId.HasValue)
            {
                Errors.Add(BestmixToken.UILabel_YouNeedToSelect.WithParamsToLower(BestmixDomainType.Site.TranslateToken));
                if (ParametersFormContext != null)
                {
                    // The key matches the SiteForOverlay property the site lookup is bound to,
                    // which lets the form mark that field. It is skipped before the form exists.
                    FieldErrors.AddError(this, "SiteForOverlay", NorrorelTranslateToken.RequiredValue);
                }
            }

            if (ProcessingConfiguration.OverlayType.Name == BestmixOverlayType.Customer.Name && !ProcessingConfiguration.CustomerOverlayId.HasValue)
            {
                Errors.Add(BestmixToken.UILabel_YouNeedToSelect.WithParamsToLower(BestmixDomainType.Customer.TranslateToken));
                if (ParametersFormContext != null)
                {
                    // The key matches the CustomerForOverlay property bound by the customer
                    // lookup.
                    FieldErrors.AddError(this, "CustomerForOverlay", NorrorelTranslateToken.RequiredValue);
                }
            }

            if (!ClientContext.Permissions.IsPermittedBySubscription(ProcessingConfiguration.Equation))
            {
                this.Errors.Add(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
            }

            // Hands the collected field errors to the form so the affected fields show them.
            ParametersFormContext?.ProcessFieldErrors(FieldErrors);

            return Errors.IsNullOrEmpty();
        }

        /// <summary>
        /// The layout depends on where the wizard was opened. From an ingredient, the ingredients
        /// are editable lookups and the lock and overlay fields are added. Otherwise, the
        /// ingredient fields are read-only text and the nutrient selection tables are narrowed to
        /// those possible for the shared ingredient template.
        /// </summary>
        private async Task CreateAndSetParametersFormContext()
        {
            // Built with no entity; DynamicEntity is set at the end so the form always reads the
            // current ProcessingConfiguration.
            var ctx = new NorrorelFormContext<ParameterConfiguration>(null);

            if (SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.Ingredient)
            {
                var listIngredientFilter = new NorrorelFilter<ListIngredient>(x =>x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                var filterEntityFilter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

                // Ingredients must be readable and also pass the site filters, joined with And.
                var entityFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, new List<INorrorelFilter>
                {
                    listIngredientFilter, filterEntityFilter
                });

                // The as-cast yields null when the stored value is not an int, and that leaves the
                // list unfiltered.
                var wdsCustomerId = ((INorrorelContext)ClientContext).WorkingDataset.FirstOrDefault(x => x.Key == BestmixWorkingDatasetKey.CustomerId).Value as int?;

                var ingredients = await this.ApiClient.GetListObjects<ListIngredient>();

                // Only a customer id other than -1 and -2 narrows the list: ingredients of that
                // customer are kept along with those whose CustomerId is -1.
                if (wdsCustomerId is not null and not -1 and not -2)
                {
                    ingredients = ingredients.Where(x => x.CustomerId == wdsCustomerId || x.CustomerId == -1).ToList();
                }

                // The template lookup calls SetProperty directly, so unlike the processing
                // ingredient it never changes IsAutomaticallyExecuteEquationEnabled.
                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_TemplateIngredient, x => x.TemplateIngredient,
                    ingredients, entityFilter, null, async o => await this.SetProperty(o, "TemplateIngredient"),
                    synchronizeSingleSelectFromListWithLookupSelectedItem: false, disableSelectFromList: false).WithDisplayWidth(DisplayWidth.Large);

                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Ingredient, x => x.ProcessingIngredient, ingredients,
                    entityFilter, null, async o => await this.OnFieldLookupChanged(o, "ProcessingIngredient", "Ingredient"), synchronizeSingleSelectFromListWithLookupSelectedItem: false, disableSelectFromList: false)
                    .WithCustomHandler(new SiteChangedHelper(this.EventAggregator, () =>
                    {
                        // Callback given to SiteChangedHelper, which sets TemplateIngredientId to
                        // 0. It is paired with an accessor for the current template ingredient.
                        ProcessingConfiguration.TemplateIngredientId = 0;
                    }, () => ProcessingConfiguration.TemplateIngredient)).WithDisplayWidth(DisplayWidth.Large);
            }
            else
            {
                // Outside the ingredient entry point these values are only shown, bound one way
                // and read-only.
                ctx.AddFieldText(BestmixToken.Field_TemplateIngredient, x => x.TemplateIngredient)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithDisplayWidth(DisplayWidth.Large);
                ctx.AddFieldText(BestmixToken.Field_Ingredient, x => x.IngredientDescription).WithIsReadOnly(true)
                    .WithIsOneWayBinding(true).WithDisplayWidth(DisplayWidth.Large);
            }

            // Unreadable tables are removed on the client before any filter applies.
            var nstList = (await ApiClient.GetListObjects<ListNutrientSelectionTable>())
                .Where(x => x.HasReadPermission).ToList();

            NorrorelFilter<ListNutrientSelectionTable> filter = null;

            if (SharedState.OpenedFrom != SampleProcessingWizardOpenedFrom.Ingredient)
            {
                var availableNstIds = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(SharedState.IngredientTemplate).Select(nst => nst.EntityId).ToList();
                // The table list is restricted to the ids possible for the shared ingredient
                // template. When opened from an ingredient, filter stays null and every readable
                // table is offered.
                filter = new NorrorelFilter<ListNutrientSelectionTable>(x => x.Id, availableNstIds);
                if (!ClientContext.Permissions.HasFullDataPermission ||
                    !ClientContext.Permissions.HasFullFunctionPermission)
                {
                    // During impersonation the impersonated user's id is used, so the extra tables
                    // are those of the user being acted as.
                    int userId = ClientContext.Session.IsRunningInImpersonationMode
                        ? ClientContext.Session.LoggedInAsUserId
                        : ClientContext.Session.LoggedInUserId;

                    // Or-ed onto the id list: users lacking full data or full function permission
                    // also see tables whose UserId is theirs.
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.UserId, NorrorelFilterOperator.Equal, userId);
                }
                else
                {
                    // Users with both full permissions instead also see every private table.
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsPrivate, NorrorelFilterOperator.Equal, true);
                }
            }

            // Routed through OnFieldLookupChanged so that choosing or clearing a table also
            // updates the enforce checkbox.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientSelectionTable,
                x => x.NutrientSelectionTable, nstList, filter, null,
                async o => await this.OnFieldLookupChanged(o, "NutrientSelectionTable", "NutrientSelectionTable"),
                false, false, null, true);

            // Indented under the table lookup and enabled only while a table is chosen.
            ctx.AddFieldCheckBox(BestmixToken.Field_EnforceNutrientSelection, x => x.EnforceNutrientSelection)
                .WithDynamicIsEnabled(() => IsEnforceNutrientSelectionEnabled).WithIndentation(25);

            var ingEquationFilter = new NorrorelFilter<ListEquation>();
            // Only equations of the ingredient-equation subtype are offered.
            ingEquationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixEquationType.IngredientEquation.Name);

            var equationList = await this.ApiClient.GetListObjects<ListEquation>();

            // Picking or clearing an equation goes through OnFieldLookupChanged, which enables or
            // disables and clears the auto-execute checkbox.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Equation, x => x.Equation,
                equationList, ingEquationFilter, null,
                async o => await this.OnFieldLookupChanged(o, "Equation", "Equation"));

            ctx.AddFieldCheckBox(BestmixToken.Field_AutomaticallyExecuteEquation,
                    x => x.AutomaticallyExecuteEquation)
                .WithDynamicIsEnabled(() => IsAutomaticallyExecuteEquationEnabled).WithIndentation(25);

            // Display only; SetProperty fills CoefficientSetId from the chosen ingredient.
            ctx.AddFieldText(BestmixToken.Field_CoefficientSet, x => x.CoefficientSet).WithIsReadOnly()
                .WithIsOneWayBinding();

            if (SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.Ingredient)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_LockSiteAnalysis, x => x.SiteAnalysisLocked).WithIsReadOnly()
                    .WithIsOneWayBinding();
                ctx.AddFieldCheckBox(BestmixToken.Field_LockCustomerAnalysis, x => x.CustomerAnalysisLocked)
                    .WithIsReadOnly().WithIsOneWayBinding();

                // Must run before the overlay lookup is added, because that lookup reads
                // OverlayTypes. It may also reset the current overlay type to None.
                await FillOverlayTypes();

                // The overlay choice is locked whenever the configuration reports
                // CannotHaveOverlay.
                ctx.AddFieldEnumLookup(BestmixToken.Field_Overlays, x => x.OverlayTypeName,
                        () => OverlayTypes, async x => await OverlayTypeChanged(x), DisplayWidth.Auto)
                    .WithDynamicIsReadOnly(() => ProcessingConfiguration.CannotHaveOverlay);


                var siteFilter = new NorrorelFilter<ListSite>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

                // Besides readability, the site with Id -1 is excluded.
                siteFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1);

                var sites = await this.ApiClient.GetListObjects<ListSite>();

                // Sites are further limited to those on which the user has update permission for
                // the site-overlay domain type, matched through SiteId.
                sites = this.Permissions.FilterForGivenDomainTypeSecurityProperty<ListSite>(sites,
                    BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Update);

                // Visible and required only while Site is the overlay type, via
                // SiteOverlayIsVisible.
                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Site, x => x.SiteForOverlay, sites,
                    siteFilter, null, async o => await SetProperty(o, "SiteForOverlay"),synchronizeSingleSelectFromListWithLookupSelectedItem:false, disableSelectFromList: false)
                .WithDynamicIsRequired(() => SiteOverlayIsVisible)
                .WithDynamicIsVisible(() => SiteOverlayIsVisible).WithIndentation(25);

                var customerFilter = new NorrorelFilter<ListCustomer>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);

                customerFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEqual, -1);

                var customers = await this.ApiClient.GetListObjects<ListCustomer>();

                // Customers are limited the same way, by update permission for the
                // customer-overlay domain type through CustomerId.
                customers = this.Permissions.FilterForGivenDomainTypeSecurityProperty<ListCustomer>(customers,
                    BestmixDomainType.IngredientCustomerOverlay, "CustomerId", EntityPermission.Update);

                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Customer, x => x.CustomerForOverlay, customers,
                    customerFilter, null, async o => await SetProperty(o, "CustomerForOverlay"), synchronizeSingleSelectFromListWithLookupSelectedItem:false, disableSelectFromList: false)
                .WithDynamicIsRequired(() => CustomerOverlayIsVisible)
                .WithDynamicIsVisible(() => CustomerOverlayIsVisible).WithIndentation(25);
            }

            ctx.DynamicEntity = () => ProcessingConfiguration;

            // Assigned last, so listeners see a fully built form.
            ParametersFormContext = ctx;
        }

        /// <summary>
        /// Updates the dependent checkbox's enable flag and, when the selection was cleared, its
        /// value, and then lets SetProperty store the id. fieldName picks the property; lookupName
        /// picks the checkbox logic.
        /// </summary>
        private async Task OnFieldLookupChanged(IListObject listObject, string fieldName, string lookupName)
        {
            if (lookupName == "Ingredient")
            {
                // Enabled only if the picked ingredient has an EquationId. The checkbox value
                // itself is reset only when the selection is cleared.
                IsAutomaticallyExecuteEquationEnabled =
                    listObject is ListIngredient { EquationId: not null };
                if (listObject == null)
                {
                    ProcessingConfiguration.AutomaticallyExecuteEquation = false;
                }


            }
            else if (lookupName == "NutrientSelectionTable")
            {
                IsEnforceNutrientSelectionEnabled = listObject != null;
                if (listObject == null)
                {
                    ProcessingConfiguration.EnforceNutrientSelection = false;
                   
                }
            }
            else if (lookupName == "Equation")
            {
                IsAutomaticallyExecuteEquationEnabled = listObject != null;
                if (listObject == null)
                {
                    ProcessingConfiguration.AutomaticallyExecuteEquation = false;
                   
                }
            }


            // Runs for every lookup name, so the id is stored even when no branch above matched.
            await SetProperty(listObject, fieldName);
        }

        /// <summary>
        /// Stores the id under the property named by fieldName; a null or non-IHasId selection
        /// stores null. For either ingredient field, it then rebuilds the overlay types and derives
        /// the equation, coefficient set and overlay state, giving the processing ingredient
        /// precedence over the template.
        /// </summary>
        private async Task SetProperty(IListObject listObject, string fieldName)
        {
            if (fieldName == "TemplateIngredient")
            {
                ProcessingConfiguration.TemplateIngredientId = (listObject as IHasId)?.Id;
            }
            else if (fieldName == "ProcessingIngredient")
            {
                ProcessingConfiguration.ProcessingIngredientId = (listObject as IHasId)?.Id;
            }
            else if (fieldName == "NutrientSelectionTable")
            {
                ProcessingConfiguration.NutrientSelectionTableId = (listObject as IHasId)?.Id;
            }
            else if (fieldName == "Equation")
            {
                ProcessingConfiguration.EquationId = (listObject as IHasId)?.Id;
            }
            else if (fieldName == "CustomerForOverlay")
            {
                ProcessingConfiguration.CustomerOverlayId = (listObject as IHasId)?.Id;
            }
            else if (fieldName == "SiteForOverlay")
            {
                ProcessingConfiguration.SiteOverlayId = (listObject as IHasId)?.Id;
            }


            if (fieldName == "TemplateIngredient" || fieldName == "ProcessingIngredient")
            {
                // Runs after the new id is stored, so the offered overlay types follow the newly
                // selected ingredient.
                await FillOverlayTypes();

                if (ProcessingConfiguration.ProcessingIngredientId != null)
                {
                    ProcessingConfiguration.EquationId = ProcessingConfiguration.ProcessingIngredient.EquationId;
                    ProcessingConfiguration.CoefficientSetId = ProcessingConfiguration.ProcessingIngredient.CoefficientSetId;

                    // Example: a processing ingredient with CustomerId 5 resets the overlay to
                    // None and clears both overlay ids, while CustomerId -1 keeps the current
                    // overlay.
                    if (ProcessingConfiguration.ProcessingIngredient.CustomerId != -1)
                    {
                        ProcessingConfiguration.OverlayTypeName = BestmixOverlayType.None.Name;
                        ProcessingConfiguration.CustomerOverlayId = null;
                        ProcessingConfiguration.SiteOverlayId = null;

                    }


                }
                else
                {
                    if (ProcessingConfiguration.ProcessingIngredientId == null && ProcessingConfiguration.TemplateIngredientId != null)
                    {
                        // With only a template chosen, its equation and coefficient set are used,
                        // and the same CustomerId rule applies to the overlay.
                        ProcessingConfiguration.EquationId = ProcessingConfiguration.TemplateIngredient.EquationId;
                        ProcessingConfiguration.CoefficientSetId = ProcessingConfiguration.TemplateIngredient.CoefficientSetId;

                        if (ProcessingConfiguration.TemplateIngredient.CustomerId != -1)
                        {
                            ProcessingConfiguration.OverlayTypeName = BestmixOverlayType.None.Name;
                            ProcessingConfiguration.CustomerOverlayId = null;
                            ProcessingConfiguration.SiteOverlayId = null;
                        }

                    }
                    else
                    {
                        // With neither ingredient set, all derived values and the overlay are
                        // cleared.
                        ProcessingConfiguration.EquationId = null;
                        ProcessingConfiguration.CoefficientSetId = null;
                        ProcessingConfiguration.OverlayTypeName = BestmixOverlayType.None.Name;
                        ProcessingConfiguration.CustomerOverlayId = null;
                        ProcessingConfiguration.SiteOverlayId = null;
                    }
                }
                
                // Derived values changed outside the fields, so the form is asked to recompute
                // validity.
                ParametersFormContext.CalculateValidity(true);
            }
        }

        /// <summary>
        /// Derives the allowed overlay types from the processing ingredient, or else the template.
        /// None is always allowed. Site and Customer are allowed when the ingredient's analysis is
        /// not locked or the user holds the matching ignore-lock permission. Example:
        /// LockSiteAnalysis true without that permission gives [None, Customer].
        /// </summary>
        private async Task FillOverlayTypes()
        {
            List<BestmixOverlayType> overlayTypes = new();

            ListIngredient listIngredient = null;

            if (ProcessingConfiguration.ProcessingIngredientId != null)
            {
                listIngredient = ProcessingConfiguration.ProcessingIngredient;
            }
            else if (ProcessingConfiguration.TemplateIngredientId != null)
            {
                listIngredient = ProcessingConfiguration.TemplateIngredient;
            }

            if (listIngredient != null)
            {
                overlayTypes.Add(BestmixOverlayType.None);

                if (listIngredient.LockSiteAnalysis == false || Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis))
                {
                    overlayTypes.Add(BestmixOverlayType.Site);
                }

                if (listIngredient.LockCustomerAnalysis == false || Permissions.HasFunctionPermission(
                        BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis))
                {
                    overlayTypes.Add(BestmixOverlayType.Customer);
                }
            }

            // Because None is always added for an ingredient, this fallback to all types applies
            // only when no ingredient is chosen.
            if (!overlayTypes.Any())
            {
                overlayTypes = BestmixOverlayType.GetAll();
            }


            // A current overlay type outside the new list is reset to None first, which also
            // clears the overlay ids and hides both lookups.
            if (!overlayTypes.Exists(x => x.Name == ProcessingConfiguration.OverlayTypeName))
            {
                await OverlayTypeChanged(BestmixOverlayType.None.Name);
            }

            OverlayTypes = overlayTypes;
        }


        /// <summary>
        /// Clears field errors and stores the new type. None hides both lookups and clears both
        /// ids; Site or Customer shows its own lookup, hides and clears the other, and pre-fills
        /// from the working dataset. Any other name only stores the name.
        /// </summary>
        private async Task OverlayTypeChanged(string overlayTypeName)
        {
            FieldErrors.Clear();
            ProcessingConfiguration.OverlayTypeName = overlayTypeName;
            OverlaysLookupContext = null;
            if (overlayTypeName == BestmixOverlayType.None.Name)
            {
                ProcessingConfiguration.CustomerOverlayId = null;
                ProcessingConfiguration.SiteOverlayId = null;
                SiteOverlayIsVisible = false;
                CustomerOverlayIsVisible = false;
            }

            if (overlayTypeName == BestmixOverlayType.Site.Name)
            {
                CustomerOverlayIsVisible = false;
                ProcessingConfiguration.CustomerOverlayId = null;
                var wds = new WorkingDataSet(ClientContext);
                int siteId = wds.SiteId;
                // Negative working-dataset ids are not used, so SiteOverlayId keeps its previous
                // value. Example: SiteId -1 leaves it unchanged.
                if (siteId >= 0)
                {
                    ProcessingConfiguration.SiteOverlayId = siteId;
                }

                SiteOverlayIsVisible = true;
            }

            if (overlayTypeName == BestmixOverlayType.Customer.Name)
            {
                SiteOverlayIsVisible = false;
                ProcessingConfiguration.SiteOverlayId = null;
                var wds = new WorkingDataSet(ClientContext);
                int customerId = wds.CustomerId;
                // Same rule for customers: a negative CustomerId leaves CustomerOverlayId as it
                // was.
                if (customerId >= 0)
                {
                    ProcessingConfiguration.CustomerOverlayId = customerId;
                }

                CustomerOverlayIsVisible = true;
            }

            // The method has no other await, so this lets it keep the async Task shape that the
            // lookup callbacks await.
            await Task.CompletedTask;

        }
    }
}
