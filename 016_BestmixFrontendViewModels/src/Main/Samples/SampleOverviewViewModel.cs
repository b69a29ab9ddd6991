/*
 * Shows samples in an overview list, lets the user narrow it with saved sample view filters, and
 * starts sample processing, batch processing and creation of new samples. On initialization the
 * saved filter names are loaded from user settings, then the dropdown filter context and the
 * overview filter button are built from them, in that order. When the user edits the dropdown, the
 * callback rebuilds SampleFilters, mirrors the names back into the dropdown, saves them to user
 * settings and reapplies the overview filter built by CreateOverviewFilter. ProcessSamples fills a
 * shared context from the working data set and the selection, runs the wizard, then opens the
 * ingredient or overlay that resulted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Newtonsoft.Json;
using JsonExtensions = Norrorel.Framework.Extensions.JsonExtensions;


namespace Bestmix.Frontend.ViewModels.Main.Samples
{
    /// <summary>
    /// The view is resolved from this view model's own type. Besides the overview, the class serves
    /// as the host for the sample processing wizard.
    /// </summary>
    [UseViewFrom(typeof(SampleOverviewViewModel))]
    public class SampleOverviewViewModel : BestmixOverviewViewModel<ListSample>, ISupportSampleProcessing
    {
        /// <summary>
        /// The flag is set just before creating a customer-specific sample and cleared again once
        /// CreateNew finishes.
        /// </summary>
        private bool isCustomerSpecific;

        /// <summary>
        /// Change notification is raised only when the value actually changes.
        /// </summary>
        public bool IsCustomerSpecific
        {
            get => isCustomerSpecific;
            private set
            {
                if (isCustomerSpecific != value)
                {
                    isCustomerSpecific = value;
                    OnPropertyChanged(nameof(IsCustomerSpecific));
                }
            }
        }

        /// <summary>
        /// The base must initialize first. Blank or whitespace JSON gives an empty set; otherwise
        /// each stored name is mapped through GetByName, and repeated names collapse in the
        /// HashSet. The filter context reads SampleFilters, and the button reads the context, so
        /// the three steps must run in this order.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            string filterJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsSample_SampleFilter.Name);

            SampleFilters = string.IsNullOrWhiteSpace(filterJson)
                ? []
                : JsonExtensions.FromJson<List<string>>(filterJson).Select(BestmixSampleFilter.GetByName).ToHashSet();
            CreateFilterContext();
            BuildOverviewButtons();
        }

        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var groupedItems = await base.CreateGroupedButtons();

            // Both buttons go into group 30. Visibility is a bool worked out once while the
            // buttons are built, so a later change in permissions has no effect until they are
            // rebuilt.
            groupedItems.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.UILabel_SampleProcessing, BestmixImage.Sample, CommandBuilder.CreateAsync(ProcessSamples), () => HasAccessRead, 95)
                .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.Sample_SampleProcessing)));

            // Unlike sample processing, this button is always enabled. It is visible only with
            // both the feature and the function permission.
            groupedItems.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(ShowBatchProcessing), () => true, 100)
                .WithIsVisible(Permissions.HasFeature(BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.SampleFunction_BatchProcessing)));
            return groupedItems;
        }

        private void ShowBatchProcessing()
        {
            // Only the selected items the user may update are passed on, with this view model as
            // the second argument.
            var processingViewModel = new SelectBatchProcessingViewModel<ListSample>(GetSelectedItemsWithUpdatePermission(), this);
            DialogProvider.ShowDialog(processingViewModel, this);
        }

        protected override async Task CreateNewCustomerSpecificCommand()
        {
            // The flag is set before the base command runs, so any CreateNew reached during that
            // call sees true. CreateNew clears it again.
            IsCustomerSpecific = true;
            await base.CreateNewCustomerSpecificCommand();
        }

        public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
        {
            // The edit view model gets the current customer-specific and customer-enabled state,
            // and it shares this overview's TabManager.
            var vm = new SampleEditViewModel(IsCustomerSpecific, IsCustomerEnabled) { TabManager = TabManager };
            var currFolderId = CurrentFolder?.Id;
            // A folder id of -1 is treated like no folder. For example, folder 7 adds
            // SetInitialFolder(7), while -1 or a null CurrentFolder adds no folder constructor.
            int? newMasterDataParentId = currFolderId == -1
            ? null
            : currFolderId;
            var constructors = new List<ApiFunctionWithArgument>();

            if (newMasterDataParentId != null)
            {
                constructors.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(newMasterDataParentId)));
            }

            // A sample that is not customer-specific gets its CustomerId foreign key set to -1.
            // The Incomplete filter also matches that value.
            if (!IsCustomerSpecific)
            {
                constructors.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument
                {
                    String = nameof(ListSample.CustomerId),
                    Int = -1
                }));
            }

            // The entity is created before its tab is opened. The flag is reset afterwards, so the
            // next plain create is not customer-specific.
            await vm.CreateNew(constructors.ToArray());
            await TabManager.OpenTab(vm, vm.DomainType);
            IsCustomerSpecific = false;
            return vm.Entity;
        }

        public async Task ProcessSamples()
        {
            var wizardConductor = new SampleProcessingWizardConductor<SampleOverviewViewModel>(this);
            // A working data set CustomerId of -2 gives no sample filter (null). A value of -1
            // gives CustomerId Is -1. Any other value, such as 42, gives a filter built from -1
            // and 42.
            var sampleFilter = WorkingDataSet.CustomerId != -2
                ? WorkingDataSet.CustomerId != -1
                    ? new NorrorelFilter<ListSample>(x => x.CustomerId, -1, WorkingDataSet.CustomerId)
                    : new NorrorelFilter<ListSample>(x => x.CustomerId, NorrorelFilterOperator.Is, -1)
                : null;
            var selectedSamples = GetSelectedListObjects();
            var wizardCtx = new SharedProcessingContext
            {
                OpenedFrom = SampleProcessingWizardOpenedFrom.SampleOverview,
                SampleFilter = sampleFilter,
                SelectedSamples = [.. selectedSamples.Select(static s => s.Id)]
            };
            // The ingredient of the selected sample with the latest SamplingDate seeds the
            // template ingredient, equation and coefficient set. With no selection, or no
            // ingredient, all three stay null. The nutrient selection table always comes from the
            // working data set.
            var ingr = selectedSamples.OrderByDescending(x => x.SamplingDate).FirstOrDefault()?.Ingredient;
            wizardCtx.ProcessingConfiguration.TemplateIngredientId = ingr?.Id;
            wizardCtx.ProcessingConfiguration.EquationId = ingr?.EquationId;
            wizardCtx.ProcessingConfiguration.CoefficientSetId = ingr?.CoefficientSetId;
            wizardCtx.ProcessingConfiguration.NutrientSelectionTableId = WorkingDataSet.NutrientSelectionTableId;
            // Nothing below runs unless the wizard reports success.
            var success = await wizardConductor.ShowSampleProcessingWizard(wizardCtx);

            if (success)
            {
                // The new ingredient's tab is opened first, and then the entity is loaded into it.
                if ((wizardCtx.ProcessTo == EProcessToIngredient.New || wizardCtx.ProcessTo == EProcessToIngredient.CustomerSpecific) && wizardCtx.NewIngredientId != null)
                {
                    var ingrEditPage = new IngredientEditViewModel { TabManager = TabManager };
                    await TabManager.OpenTab(ingrEditPage, ingrEditPage.DomainType);
                    await ingrEditPage.OpenEntity(wizardCtx.NewIngredientId.Value);
                }
                else if (wizardCtx.ProcessingConfiguration.IsOverlay && wizardCtx.IngredientOverlayWorkingCopy?.Id != null)
                {
                    if (wizardCtx.ProcessingConfiguration.IsCustomerOverlay)
                    {
                        // A locked analysis shows a message and returns at once, which also skips
                        // the RefreshData call below.
                        if (IsLockedAnalysis(BestmixDomainType.Customer, wizardCtx.IngredientOverlayWorkingCopy.Ingredient))
                        {
                            return;
                        }

                        // The overlay dialog is keyed to the ingredient's template as an
                        // IngredientTemplate typed id, scoped to the overlay's customer.
                        var vm = new IngredientOverlayDialogViewModel<ListCustomer, IngredientCustomerOverlay, ListIngredientCustomerOverlay>(wizardCtx.IngredientOverlayWorkingCopy.Ingredient.Id, wizardCtx.IngredientOverlayWorkingCopy.Ingredient.Code, wizardCtx.IngredientOverlayWorkingCopy.Ingredient.DescriptionOrNoDescription, new NorrorelTypedId
                        {
                            DomainTypeName = BestmixDomainType.IngredientTemplate.Name,
                            Id = wizardCtx.IngredientOverlayWorkingCopy.Ingredient.TemplateId,
                        }, wizardCtx.IngredientOverlayWorkingCopy.CustomerId)
                        { TabManager = TabManager };
                        await DialogProvider.ShowWindow(vm, true, this);
                    }
                    else
                    {
                        if (IsLockedAnalysis(BestmixDomainType.Site, wizardCtx.IngredientOverlayWorkingCopy.Ingredient))
                        {
                            return;
                        }

                        // Same as the customer case, but scoped to the overlay's site.
                        var vm = new IngredientOverlayDialogViewModel<ListSite, IngredientSiteOverlay, ListIngredientSiteOverlay>(wizardCtx.IngredientOverlayWorkingCopy.Ingredient.Id, wizardCtx.IngredientOverlayWorkingCopy.Ingredient.Code, wizardCtx.IngredientOverlayWorkingCopy.Ingredient.DescriptionOrNoDescription, new NorrorelTypedId
                        {
                            DomainTypeName = BestmixDomainType.IngredientTemplate.Name,
                            Id = wizardCtx.IngredientOverlayWorkingCopy.Ingredient.TemplateId
                        }, wizardCtx.IngredientOverlayWorkingCopy.SiteId)
                        { TabManager = TabManager };
                        await DialogProvider.ShowWindow(vm, true, this);
                    }
                }

                // Reached after a successful wizard run unless a lock check returned early.
                await RefreshData(true, true);
            }
        }

        /// <summary>
        /// Types are compared by Name. Site uses the site lock and the site ignore permission, and
        /// every other domain type uses the customer ones. The method returns true, after showing a
        /// message, only when the ingredient is locked and the user lacks the matching ignore
        /// permission.
        /// </summary>
        private bool IsLockedAnalysis(NorrorelDomainType domainType, ListIngredient ingredient)
        {
            var isLocked = domainType.Name == BestmixDomainType.Site.Name ? ingredient.LockSiteAnalysis : ingredient.LockCustomerAnalysis;
            var permission = domainType.Name == BestmixDomainType.Site.Name ? BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis : BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis;
            if (isLocked && !Permissions.HasFunctionPermission(permission))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LockOverlays.WithParams(domainType.TranslateToken), BestmixToken.MsgBox_LockOverlaysTitle);
                return true;
            }

            return false;
        }

        protected override INorrorelFilter CreateOverviewFilter()
        {
            // additional filters
            var sampleViewFilters = new List<INorrorelFilter>();
            // My matches the session username. Incomplete is one OR group: the advisor is null, or
            // CustomerId is -1, or there is no ingredient. Unprocessed matches status New by name.
            SampleFilters?.ForEach(sampleFilter =>
            {
                if (sampleFilter == BestmixSampleFilter.My)
                {
                    sampleViewFilters.Add(new NorrorelFilter<ListSample>(x => x.AdvisorCode, NorrorelFilterOperator.Is, ClientContext.Session.Username));
                }

                if (sampleFilter == BestmixSampleFilter.Incomplete)
                {
                    var filter = new NorrorelFilter<ListSample>();
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AdvisorCode, NorrorelFilterOperator.IsNull);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Is, -1);
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IngredientId, NorrorelFilterOperator.IsNull);
                    sampleViewFilters.Add(filter);
                }

                if (sampleFilter == BestmixSampleFilter.Unprocessed)
                {
                    sampleViewFilters.Add(new NorrorelFilter<ListSample>(x => x.Status.Name, NorrorelFilterOperator.Is, BestmixSampleStatus.New.Name));
                }
            });
            // The base overview filter is always kept as the first part.
            List<INorrorelFilter> filters = [
                new NorrorelFilter<ListSample>(NorrorelBooleanOperator.And, base.CreateOverviewFilter())
            ];

            // The selected view filters are joined with And. The advisor restriction below is
            // added only when at least one view filter is selected.
            if (sampleViewFilters.Any())
            {
                filters.Add(new NorrorelFilter<ListSample>(NorrorelBooleanOperator.And, sampleViewFilters.ToArray()));

                if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.Sample_AllAuthorizedSamples))
                {
                    NorrorelFilter<ListSample> filter = new();
                    // The parentheses keep "advisor is null OR advisor is the user" together as
                    // one term against the surrounding And.
                    filter.AddFilterField(NorrorelBooleanOperator.And, x => x.AdvisorCode, NorrorelFilterOperator.IsNull, filterValue: NorrorelFilterFieldParenthesisMode.OpeningParenthesis);
                    // The username is passed bare here, like the "My" filter above.
                    filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AdvisorCode, NorrorelFilterOperator.Is, ClientContext.Session.Username, NorrorelFilterFieldParenthesisMode.ClosingParenthesis);
                    filters.Add(filter);
                }
            }

            // For example, My plus Unprocessed without the all-samples permission gives base AND
            // (advisor = user AND status New) AND (advisor null OR advisor = user).
            return new NorrorelFilter<ListSample>(NorrorelBooleanOperator.And, [.. filters]);
        }

        /// <summary>
        /// Equals compares the HashSet by reference, so assigning a new set raises the notification
        /// even when its contents are the same. Adding to the existing set does not raise it.
        /// </summary>
        public HashSet<BestmixSampleFilter> SampleFilters
        {
            get => sampleFilters;
            set
            {
                if (Equals(sampleFilters, value))
                {
                    return;
                }

                sampleFilters = value;
                OnPropertyChanged(nameof(SampleFilters));
            }
        }

        /// <summary>
        /// Serves as the key under which the chosen filter names are stored in the dropdown's
        /// SelectedFilterValues.
        /// </summary>
        public NorrorelEnum SampleViewToken
        {
            get => sampleViewToken;
            private set
            {
                if (Equals(sampleViewToken, value))
                {
                    return;
                }

                sampleViewToken = value;
                OnPropertyChanged(nameof(SampleViewToken));
            }
        }

        /// <summary>
        /// ApplyFilterAnalysis expects this collection to hold a NorrorelMenuFilterButton.
        /// </summary>
        public NorrorelMenuItemCollection OverviewButtons
        {
            get => overviewButtons;
            set
            {
                if (Equals(overviewButtons, value))
                {
                    return;
                }

                overviewButtons = value;
                OnPropertyChanged(nameof(OverviewButtons));
            }
        }

        /// <summary>
        /// Created by CreateFilterContext and wrapped by the filter button from
        /// BuildOverviewButtons.
        /// </summary>
        public NorrorelFilterDropdownContext SampleFilterDropdownContext
        {
            get => sampleFilterDropdownContext;
            private set
            {
                if (Equals(sampleFilterDropdownContext, value))
                {
                    return;
                }

                sampleFilterDropdownContext = value;
                OnPropertyChanged(nameof(SampleFilterDropdownContext));
            }
        }

        private void BuildOverviewButtons()
        {
            // FilterEdited is called once right away, so the button reflects the filters loaded at
            // startup.
            var filterButton = new NorrorelMenuFilterButton(SampleFilterDropdownContext);
            filterButton.Filtercontext.FilterEdited();
            OverviewButtons = new NorrorelMenuItemCollection
            {
                filterButton
            };
        }

        /// <summary>
        /// Backing fields for the notifying properties above.
        /// </summary>
        private HashSet<BestmixSampleFilter> sampleFilters;
        private NorrorelEnum sampleViewToken;
        private NorrorelMenuItemCollection overviewButtons;
        private NorrorelFilterDropdownContext sampleFilterDropdownContext;

        private void CreateFilterContext()
        {
            var ctx = new NorrorelFilterDropdownContext();
            // Every sample filter is offered as a check field, the current SampleFilters are
            // pre-checked, and edits are routed to OnSampleFiltersEdited.
            ctx.AddEnumFilterCheckFieldsAnd(BestmixSampleFilter.GetAll(), SampleFilters, BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Sample), OnSampleFiltersEdited);
            SampleViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Sample);
            // The selected-values entry is keyed by SampleViewToken and starts with the names of
            // the loaded filters.
            ctx.SelectedFilterValues.Add(SampleViewToken, []);
            ctx.SelectedFilterValues[SampleViewToken].AddRange(SampleFilters.Select(static x => x.Name));
            SampleFilterDropdownContext = ctx;
        }

        /// <summary>
        /// Only the field names of the edited arguments are passed on; the work is synchronous.
        /// </summary>
        private Task OnSampleFiltersEdited(IList<FilterArgs> arg)
        {
            ApplyFilterAnalysis([.. arg.Select(static x => x.FilterFieldName)]);
            return Task.CompletedTask;
        }

        private void ApplyFilterAnalysis(List<string> sampleFilterNames)
        {
            // A new set is assigned so the change notification fires, and the set is then filled
            // by name.
            SampleFilters = [];
            sampleFilterNames.ForEach(filterName =>
            {
                SampleFilters.Add(BestmixSampleFilter.GetByName(filterName));
            });
            // The dropdown's stored selection is replaced with the names in the set, so it matches
            // SampleFilters.
            SampleFilterDropdownContext.SelectedFilterValues[SampleViewToken].Clear();
            SampleFilterDropdownContext.SelectedFilterValues[SampleViewToken].AddRange(SampleFilters.Select(static x => x.Name));
            // First throws if OverviewButtons holds no filter button.
            OverviewButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            // The raw name list is saved as JSON under the same key OnInitialized reads.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsSample_SampleFilter.Name, sampleFilterNames.ToJson(), false);

            // The overview filter is rebuilt from the new set and applied, with false passed to
            // UpdateFilter.
            UpdateFilter(CreateOverviewFilter(), false);
        }
    }
}
