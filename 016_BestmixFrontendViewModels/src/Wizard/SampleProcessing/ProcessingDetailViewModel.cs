/*
 * A wizard page for sample processing: it loads one ingredient, or a site or customer overlay of
 * it, as a working copy through the API client. It asks the server to build a row of nutrient
 * values per nutrient across the selected samples and shows those rows in a grid. Editing a final
 * value, a sample cell or running an equation sends the rows back as a function call, and the JSON
 * result replaces the whole row list. Working copies, the pending-changes flag, the sample
 * selection and the cached template live in SharedProcessingContext, so they carry over between
 * activations. OnInitialized builds the parameter form and the button once, and OnActivated
 * reloads data when needed and then clears the pending flag. EvaluatePage lets the wizard continue
 * only when the page is initialized and nothing is pending.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;

public class ProcessingDetailViewModel : WizardPageViewModelBase
{
    private bool overlayLabelsVisible;
    private bool buttonsEnabled;
    private INorrorelGridContext processingGridContext;
    private NorrorelFormContext<ParameterConfiguration> processingFormContext;
    /// <summary>
    /// Starts as an empty list so TopRows, the grid's item delegates and the Clear call in
    /// UpdateWorkingCopiesForProcessing have a list to work on before the server has filled any
    /// rows.
    /// </summary>
    private List<SampleProcessingValueRow> sampleProcessingValueRows = new List<SampleProcessingValueRow>();
    private NorrorelSequencer<SampleProcessingValueRow, int> nutrientSequencer;
    private NorrorelFormContext<Ingredient> ingredientFormContext;
    private IngredientSampleSelectionValueCollection sampleSelection;
    private NorrorelMenuItemCollection buttons;

    /// <summary>
    /// The selection is taken from the shared context so the page starts with what earlier pages
    /// stored; UpdateState writes the edited selection back.
    /// </summary>
    public ProcessingDetailViewModel(SharedProcessingContext sharedState)
    {
        this.SharedState = sharedState;
        this.Header = BestmixToken.UILabel_Processing;
        this.SampleSelection = this.SharedState.SampleSelection;
    }

    /// <summary>
    /// Holds the context passed to the constructor; this page reads and writes its working copies,
    /// flags, template and selection, so their values outlive a single activation of the page.
    /// </summary>
    private SharedProcessingContext SharedState { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Processing;

    public bool OverlayLabelsVisible
    {
        get => this.overlayLabelsVisible;
        set
        {
            // Each setter returns early when the value is unchanged, so no change notification is
            // raised for a no-op assignment.
            if (this.overlayLabelsVisible == value)
            {
                return;
            }

            this.overlayLabelsVisible = value;
            this.OnPropertyChanged(nameof(this.OverlayLabelsVisible));
        }
    }

    public INorrorelGridContext ProcessingGridContext
    {
        get => this.processingGridContext;
        set
        {
            // The static Equals returns true for the same reference or two nulls, so assigning the
            // instance already held raises nothing.
            if (Equals(this.processingGridContext, value))
            {
                return;
            }

            this.processingGridContext = value;
            this.OnPropertyChanged(nameof(this.ProcessingGridContext));
        }
    }

    public NorrorelSequencer<SampleProcessingValueRow, int> NutrientSequencer
    {
        get => this.nutrientSequencer;
        set
        {
            if (Equals(this.nutrientSequencer, value))
            {
                return;
            }

            this.nutrientSequencer = value;
            this.OnPropertyChanged(nameof(this.NutrientSequencer));
        }
    }

    public List<SampleProcessingValueRow> SampleProcessingValueRows
    {
        get => this.sampleProcessingValueRows;
        set
        {
            // A list changed in place (for example by Clear) and assigned again is the same
            // reference, so it raises nothing; new rows only reach the view because every server
            // result is deserialized into a new list.
            if (Equals(this.sampleProcessingValueRows, value))
            {
                return;
            }

            this.sampleProcessingValueRows = value;
            // TopRows is derived from this list, so its notification is raised together with the
            // list's own.
            this.OnPropertyChanged(nameof(this.TopRows));
            this.OnPropertyChanged(nameof(this.SampleProcessingValueRows));
        }
    }

    /// <summary>
    /// Builds a new filtered list on every read; the grid pulls it through DynamicTopItems, so it
    /// follows each replacement of SampleProcessingValueRows.
    /// </summary>
    public List<SampleProcessingValueRow>? TopRows => this.SampleProcessingValueRows?.Where(x => x.IsTopRow).ToList();

    public NorrorelFormContext<ParameterConfiguration> ProcessingFormContext
    {
        get => this.processingFormContext;
        set
        {
            if (Equals(this.processingFormContext, value))
            {
                return;
            }

            this.processingFormContext = value;
            this.OnPropertyChanged(nameof(this.ProcessingFormContext));
        }
    }

    public NorrorelMenuItemCollection Buttons
    {
        get => this.buttons;
        set
        {
            if (Equals(this.buttons, value))
            {
                return;
            }

            this.buttons = value;
            this.OnPropertyChanged(nameof(this.Buttons));
        }
    }
    
    public bool ButtonsEnabled
    {
        get => this.buttonsEnabled;
        set
        {
            if (this.buttonsEnabled == value)
            {
                return;
            }

            this.buttonsEnabled = value;
            this.OnPropertyChanged(nameof(this.ButtonsEnabled));
        }
    }

    public NorrorelFormContext<Ingredient> IngredientFormContext
    {
        get => this.ingredientFormContext;
        set
        {
            if (Equals(this.ingredientFormContext, value))
            {
                return;
            }

            this.ingredientFormContext = value;
            this.OnPropertyChanged(nameof(this.IngredientFormContext));
        }
    }

    /// <summary>
    /// True only when a processing ingredient id is set and the user may update that ingredient;
    /// the null-forgiving access relies on ProcessingIngredient being loaded whenever the id has a
    /// value. It is computed, so OnActivated raises its notification by hand.
    /// </summary>
    public bool IngredientFormVisible =>
        this.SharedState.ProcessingConfiguration.ProcessingIngredientId.HasValue &&
        this.SharedState.ProcessingConfiguration.ProcessingIngredient!.HasUpdatePermission;

    public ParameterConfiguration ProcessingConfiguration => this.SharedState.ProcessingConfiguration;

    /// <summary>
    /// Set by UpdateWorkingCopiesForProcessing; read before that, it would be null despite the
    /// null-forgiving operator.
    /// </summary>
    public Ingredient Ingredient => this.SharedState.IngredientWorkingCopy!;

    /// <summary>
    /// May stay null when the configuration is not an overlay; in that case
    /// ExecuteFunctionForIngredientOrOverlay and GetIngredientEquationResultDialog use Ingredient
    /// instead.
    /// </summary>
    public IngredientOverlay IngredientOverlay => this.SharedState.IngredientOverlayWorkingCopy!;

    public IngredientSampleSelectionValueCollection SampleSelection
    {
        get => this.sampleSelection;
        set
        {
            if (Equals(this.sampleSelection, value))
            {
                return;
            }

            this.sampleSelection = value;
            this.OnPropertyChanged(nameof(this.SampleSelection));
        }
    }

    /// <summary>
    /// Compares with true, so a missing configuration or equation counts as access: null config
    /// gives true, Equation.BlockedBySecurity false gives true, true gives false.
    /// </summary>
    public bool HasAccessRunEquation => this.ProcessingConfiguration?.Equation?.BlockedBySecurity != true;

    /// <summary>
    /// The processing form and the button read their data through delegates, so they are built once
    /// here and not rebuilt on later activations.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        this.CreateProcessingForm();
        this.CreateButtons();
    }


    /// <summary>
    /// Working copies are loaded before the ingredient form so the form binds the current
    /// Ingredient; HasPendingChanges is cleared only after both steps, because each of them checks
    /// it to decide whether to reload or rebuild.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        await this.UpdateWorkingCopiesForProcessing();
        await this.CreateIngredientForm();
        this.NotifyOfPropertyChange(nameof(this.IngredientFormVisible));
        this.SharedState.HasPendingChanges = false;
        // Relies on ProcessingGridContext having been created by a data refresh during this or an
        // earlier activation.
        this.ProcessingGridContext.ClearUserSorting();
    }

    /// <summary>
    /// Copies the selection, including weighing factors edited in the grid, back into the shared
    /// context so other pages see it.
    /// </summary>
    public override async Task UpdateState()
    {
        await base.UpdateState();
        this.SharedState.SampleSelection = this.SampleSelection;
    }

    /// <summary>
    /// Because OnActivated clears HasPendingChanges, the page only blocks navigation when that flag
    /// is set again after activation.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage())
        {
            return false;
        }

        return this.IsInitialized && !this.SharedState.HasPendingChanges;
    }

    /// <summary>
    /// Chooses the ingredient to process: the processing ingredient when its id is set, else the
    /// template ingredient if it is not blocked by security, else it throws. For example,
    /// ProcessingIngredientId 12 wins even when a template ingredient is also set.
    /// </summary>
    private async Task UpdateWorkingCopiesForProcessing()
    {
        int ingredientId;
        if (this.ProcessingConfiguration.ProcessingIngredientId.HasValue)
        {
            ingredientId = this.ProcessingConfiguration.ProcessingIngredientId.Value;
        }
        else if (this.ProcessingConfiguration.TemplateIngredientId.HasValue &&
                 this.ProcessingConfiguration.TemplateIngredient!.BlockedBySecurity == false)
        {
            ingredientId = this.ProcessingConfiguration.TemplateIngredientId.Value;
        }
        else
        {
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                "No ingredient found for sample processing");
        }

        // Disables the equation command while data is loading; the command's can-execute delegate
        // reads ButtonsEnabled, and it is turned on again at the end.
        this.ButtonsEnabled = false;

        // Computed before the working copies are replaced, since afterwards the null checks would
        // no longer describe the starting state. The && binds tighter than ||, so a missing
        // overlay copy only forces a refresh when the configuration is an overlay.
        var refreshData =
            this.SharedState.HasPendingChanges ||
            this.SharedState.IngredientWorkingCopy == null ||
            this.ProcessingConfiguration.IsOverlay && this.SharedState.IngredientOverlayWorkingCopy == null;

        // The ingredient is reopened when there is no working copy yet or pending changes exist;
        // an existing working copy is closed first so it is not left open on the server.
        if (this.SharedState.IngredientWorkingCopy == null || this.SharedState.HasPendingChanges)
        {
            this.SampleProcessingValueRows.Clear();
            if (this.SharedState.IngredientWorkingCopy?.HasWorkingCopy ?? false)
            {
                await this.ApiClient.Close(this.SharedState.IngredientWorkingCopy);
            }

            this.SharedState.IngredientWorkingCopy =
                await this.ApiClient.Open<Ingredient>(ingredientId);
            this.NotifyOfPropertyChange(nameof(this.Ingredient));

            // From the sample overview the selected samples are used as they are; from elsewhere
            // each selected sample is left-joined with the ingredient's stored selection values by
            // SampleId.
            if (this.SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.SampleOverview)
            {
                this.SampleSelection =
                    new IngredientSampleSelectionValueCollection(this.SharedState.SelectedSamples);
            }
            else
            {
                // Keeps the order of the selected samples. A sample with no stored value gets a
                // new value with null as second argument; for example, selected samples 5 and 7
                // with a stored value only for 7 give a new entry for 5 and the stored entry for
                // 7. Two stored values for one SampleId would both be kept.
                this.SampleSelection = new IngredientSampleSelectionValueCollection(new IngredientSampleSelectionValueCollection(this.SharedState.SelectedSamples)
                    .GroupJoin(this.Ingredient.SampleSelectionValues, selectedSampleValue => selectedSampleValue.SampleId,
                        ingredientSampleSelectionValue => ingredientSampleSelectionValue.SampleId, (selectedSampleValue, leftJoined) =>
                    new
                    {
                        selectedSampleValue,
                        leftJoined,
                    }).SelectMany(a => a.leftJoined.DefaultIfEmpty(new IngredientSampleSelectionValue(a.selectedSampleValue.SampleId, null))
                    , (a, sampleValue) => sampleValue).ToList());
            }
        }

        // Runs on the same condition as the ingredient reload; when the configuration is neither a
        // site nor a customer overlay, it only closes an open overlay copy.
        if (this.SharedState.IngredientOverlayWorkingCopy == null || this.SharedState.HasPendingChanges)
        {
            if (this.SharedState.IngredientOverlayWorkingCopy?.HasWorkingCopy ?? false)
            {
                await this.ApiClient.Close(this.SharedState.IngredientOverlayWorkingCopy);
                // The closed copy may stay in the shared context (when no overlay is found or
                // created below), so its working-copy id is reset to zero here.
                this.SharedState.IngredientOverlayWorkingCopy.WorkingCopyId = 0;
            }

            if (this.ProcessingConfiguration.IsSiteOverlay)
            {
                // Missing ids become -1 so the placeholder overlay below can still be built and
                // its DomainKey compared.
                var customerOverlayId = this.ProcessingConfiguration.CustomerOverlayId ?? -1;
                var siteOverlayId = this.ProcessingConfiguration.SiteOverlayId ?? -1;
                // This object is never sent as is; it only provides the DomainKey that identifies
                // the overlay for this ingredient, customer and site, and the ids used if a new
                // overlay must be created.
                var dummyOverlay = new IngredientSiteOverlay
                {
                    IngredientId = ingredientId, CustomerId = customerOverlayId, SiteId = siteOverlayId,
                };
                // Fetches every site overlay of the ingredient and picks the one whose DomainKey
                // matches; SingleOrDefault throws if more than one matches and returns null if
                // none does.
                var overlay = (await this.ApiClient.GetListObjects<ListIngredientSiteOverlay>(new ApiFilter
                    {
                        { "IngredientId", ingredientId.ToString() },
                    }))
                    .SingleOrDefault(x => x.DomainKey == dummyOverlay.DomainKey);

                // An existing overlay is opened; a new one is created only when the wizard was
                // opened from the sample overview. Otherwise the shared field keeps its previous
                // value.
                if (overlay != null)
                {
                    this.SharedState.IngredientOverlayWorkingCopy =
                        await this.ApiClient.Open<IngredientSiteOverlay>(overlay.Id);
                }
                else if (this.SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.SampleOverview)
                {
                    // Create dummy IngredientOverlay
                    var setIngredientId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("IngredientId").WithInt(dummyOverlay.IngredientId));
                    var setSiteId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("SiteId").WithInt(dummyOverlay.SiteId));
                    var setCustomerId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("CustomerId").WithInt(dummyOverlay.CustomerId));

                    // The three foreign keys are composed into one chained argument, so the new
                    // overlay is created with ingredient, customer and site already set.
                    this.SharedState.IngredientOverlayWorkingCopy =
                        await this.ApiClient.Create<IngredientSiteOverlay>(new ApiFunctionWithArgumentCollection([
                                setIngredientId, setCustomerId, setSiteId,
                            ])
                            .ComposeChainedFunctionArgument());
                }

                // Set whether or not an overlay was found or created; this page sets it to true
                // here and in the customer branch and never back to false.
                this.OverlayLabelsVisible = true;
            }
            else if (this.ProcessingConfiguration.IsCustomerOverlay)
            {
                // Mirrors the site branch using the customer overlay types and list objects.
                var customerOverlayId = this.ProcessingConfiguration.CustomerOverlayId ?? -1;
                var siteOverlayId = this.ProcessingConfiguration.SiteOverlayId ?? -1;
                var dummyOverlay = new IngredientCustomerOverlay
                {
                    IngredientId = ingredientId, CustomerId = customerOverlayId, SiteId = siteOverlayId,
                };
                var overlay = (await this.ApiClient.GetListObjects<ListIngredientCustomerOverlay>(new ApiFilter
                    {
                        { "IngredientId", ingredientId.ToString() },
                    }))
                    .SingleOrDefault(x => x.DomainKey == dummyOverlay.DomainKey);

                if (overlay != null)
                {
                    this.SharedState.IngredientOverlayWorkingCopy =
                        await this.ApiClient.Open<IngredientCustomerOverlay>(overlay.Id);
                }
                else if (this.SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.SampleOverview)
                {
                    // Create dummy IngredientOverlay
                    var setIngredientId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("IngredientId").WithInt(dummyOverlay.IngredientId));
                    var setSiteId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("SiteId").WithInt(dummyOverlay.SiteId));
                    var setCustomerId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument().WithString("CustomerId").WithInt(dummyOverlay.CustomerId));

                    this.SharedState.IngredientOverlayWorkingCopy =
                        await this.ApiClient.Create<IngredientCustomerOverlay>(new ApiFunctionWithArgumentCollection([
                                setIngredientId, setCustomerId, setSiteId,
                            ])
                            .ComposeChainedFunctionArgument());
                }

                this.OverlayLabelsVisible = true;
            }
        }

        // A refresh rebuilds everything that depends on the rows: the grid context is nulled
        // before being recreated because its sample columns are built from the current
        // SampleSelection.
        if (refreshData)
        {
            await this.FillSampleProcessingValueRows();
            this.ProcessingGridContext = null;

            // The automatic call passes true, so the equation result is written to the rows even
            // if the intermediate dialog is dismissed; it runs before ApplyNutrientSelection so
            // the sequence is built from the updated rows.
            if (this.ProcessingConfiguration.EquationId.HasValue && this.ProcessingConfiguration.AutomaticallyExecuteEquation)
            {
                await this.CalculateEquation(true);
            }

            await this.ApplyNutrientSelection();

            this.CreateAndSetProcessingGridContext();
        }

        this.ButtonsEnabled = true;
    }

    /// <summary>
    /// All fields are read-only one-way bindings. The two overlay fields bind the same
    /// OverlayDisplayValue under different labels, and only the one matching the overlay kind is
    /// visible. DynamicEntity reads ProcessingConfiguration each time, which is why the form is
    /// built only once.
    /// </summary>
    private void CreateProcessingForm()
    {
        NorrorelFormContext<ParameterConfiguration> ctx =
            new NorrorelFormContext<ParameterConfiguration>();

        ctx
            .AddFieldText(
                BestmixDomainType.Equation.DisplayToken,
                x => x.EquationDisplayValue,
                displayWidth: DisplayWidth.XLarge)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

        ctx.AddFieldText(BestmixToken.Field_AnalysisBase,
                x => x.IngredientAnaBase,
                displayWidth: DisplayWidth.XLarge)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);
        ctx.AddFieldText(BestmixToken.UiLabel_Site_Overlays,
                x => x.OverlayDisplayValue,
                displayWidth: DisplayWidth.XLarge)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithDynamicIsVisible(() => this.ProcessingConfiguration.IsSiteOverlay);
        ctx.AddFieldText(BestmixToken.UiLabel_Customer_Overlays,
                x => x.OverlayDisplayValue,
                displayWidth: DisplayWidth.XLarge)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithDynamicIsVisible(() => this.ProcessingConfiguration.IsCustomerOverlay);

        // Labels get a fixed width of 150.
        ctx.LabelWidth = 150;
        ctx.DynamicEntity = () => this.ProcessingConfiguration;

        this.ProcessingFormContext = ctx;
    }

    /// <summary>
    /// Reuses the existing form unless pending changes exist, so it must run before OnActivated
    /// clears HasPendingChanges.
    /// </summary>
    private async Task CreateIngredientForm()
    {
        if (this.IngredientFormContext != null && this.SharedState.HasPendingChanges == false)
        {
            return;
        }

        NorrorelFormContext<Ingredient> ctx = new NorrorelFormContext<Ingredient>();
        ctx
            .AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code,
                displayWidth: DisplayWidth.Large)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.Code);
        ctx
            .AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Description.Text,
                displayWidth: DisplayWidth.XXLarge)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.Descr);
        ctx
            .AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription.Text,
                displayWidth: DisplayWidth.XXLarge)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.ExtDescr);
        ctx
            .AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue,
                displayWidth: DisplayWidth.XLarge)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.Folder);
        ctx
            .AddFieldText(BestmixToken.Field_Customer, x => x.Customer.DisplayValue,
                displayWidth: DisplayWidth.XLarge)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.Customer);
        ctx
            .AddFieldText(BestmixToken.Field_Template, x => x.IngredientTemplate.DisplayValue, displayWidth: DisplayWidth.XLarge)
            .WithIsReadOnly(true).WithIsOneWayBinding(true).WithKey(IngredientFormFieldKey.Template);

        ctx.DynamicEntity = () => this.Ingredient;

        // From the sample overview, template settings are applied only when a processing
        // ingredient is set and its template is readable; the template is fetched only when none
        // is cached or its id differs, and then cached in the shared context.
        if (this.SharedState.OpenedFrom == SampleProcessingWizardOpenedFrom.SampleOverview)
        {
            if (this.ProcessingConfiguration.ProcessingIngredientId.HasValue &&
                this.ProcessingConfiguration.ProcessingIngredient!.IngredientTemplate.HasReadPermission)
            {
                if (this.SharedState.IngredientTemplate == null ||
                    this.ProcessingConfiguration.ProcessingIngredient!.TemplateId != this.SharedState
                        .IngredientTemplate.Id)
                {
                    this.SharedState.IngredientTemplate = await this.ApiClient.Get<IngredientTemplate>(
                        this.ProcessingConfiguration.ProcessingIngredient!.TemplateId);
                }

                // Settings are built for IngredientFormFieldKey, the same key type given to each
                // field above with WithKey.
                ctx.ApplyTemplateSettings(
                    TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(this.SharedState
                        .IngredientTemplate!.TemplateSettings.IntermediateScreenSettings,
                        BestmixDomainType.Ingredient));
            }
        }
        else
        {
            // Outside the sample overview, SharedState.IngredientTemplate must already be set, as
            // the null-forgiving access assumes.
            ctx.ApplyTemplateSettings(
                TemplateSettingsHelper.GetFormTemplateSettingsForEdit<IngredientFormFieldKey>(this.SharedState
                    .IngredientTemplate!.TemplateSettings.IntermediateScreenSettings,
                    BestmixDomainType.Ingredient));
        }

        this.IngredientFormContext = ctx;
    }

    /// <summary>
    /// Builds a fresh grid: fixed nutrient, unit and value columns, then one dynamic column per
    /// selected sample ordered by sampling date, newest first.
    /// </summary>
    private void CreateAndSetProcessingGridContext()
    {
        NorrorelGridContext<SampleProcessingValueRow> ctx = new NorrorelGridContext<SampleProcessingValueRow>();

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.NutrientCode).WithIsFixed(true);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.NutrientDescription).WithIsFixed(true);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.NutrientExtendedDescription)
            .WithIsFixed(true).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescription).WithIsFixed(true);
        // Final values are editable only on top rows and go to SetFinalValue; the decorator
        // colours them against the reference and average values.
        ctx.AddFieldNumeric(BestmixToken.Field_FinalValue, x => x.FinalValue, x => x.IsTopRow, x => x.NumberOfDecimals,
            this.SetFinalValue).WithIsFixed(true)
            .WithDecorator<SampleProcessingValueRow>(this.FinalValueDecorator);
        ctx.AddFieldNumeric(BestmixToken.Field_ReferenceValue, x => x.ReferenceValue, isEditable: false,
            numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithIsFixed(true);
        ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.Difference, isEditable: false,
            numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithIsFixed(true);
        ctx.AddFieldNumeric(BestmixToken.Field_AverageSampleValue, x => x.AverageSampleValue, isEditable: false,
            numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithIsFixed(true);

        // Column i reads SampleValues[i], so it shows the right sample only if each row's
        // SampleValues follow the same newest-first order as this loop.
        int counter = 0;
        foreach (var sampleSelectionValue in this.SampleSelection.OrderByDescending(x => x.Sample.SamplingDate))
        {
            // The loop counter is copied per iteration because the lambdas run later; capturing
            // counter itself would make every column read the final count, for example index 3 for
            // three samples.
            int tempCounter = counter;
            // The header text is the sample's code, description and sampling date on three lines.
            // Sample cells are editable on normal rows, and an edit is passed with that column's
            // SampleId to SampleFactorChanged.
            ctx.AddFieldNumeric(
                    NorrorelTranslateToken.FromText(
                        $"{sampleSelectionValue.Sample.Code}\n{sampleSelectionValue.Sample.DescriptionOrNoDescription}\n{sampleSelectionValue.Sample.SamplingDate}"),
                    x => x.SampleValues[tempCounter].Value, o => o.IsNormalRow, x => x.NumberOfDecimals,
                    o => this.SampleFactorChanged(o, sampleSelectionValue.SampleId))
                .WithDecorator<SampleProcessingValueRow>(o => this.SampleValueDecorator(o, tempCounter))
                .WithAllowMoving(false).WithIsDynamic(true);
            counter++;
        }

        // Column sorting is turned off because row order comes from NutrientSequencer; the item
        // and sequencer delegates read the current properties, so replacing the rows updates the
        // grid without rebuilding it.
        ctx.GridFields.ForEach(field => { field.IsSortable = false; });
        ctx.DynamicSequencer = () => this.NutrientSequencer;
        ctx.DynamicTopItems = () => this.TopRows!;
        ctx.DynamicItems = () => this.SampleProcessingValueRows;
        ctx.UserSettings = this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_SampleProcessing_WizardProcessGrid);
        this.ProcessingGridContext = ctx;
    }

    /// <summary>
    /// A cell value that is not a double is stored as a null weighing factor. The current rows are
    /// then sent to the server, and the returned list replaces the rows, raising notifications for
    /// both the rows and TopRows.
    /// </summary>
    private async Task SampleFactorChanged(RowCellValue rowCellValue, int sampleId)
    {
        var value = rowCellValue.CellValue as double?;
        // The selection is looked up by the sample id as a string domain key.
        this.SampleSelection.GetByDomainKey(sampleId.ToString()).WeighingFactor = value;

        this.SampleProcessingValueRows =
            (await this.ExecuteFunctionForIngredientOrOverlay(
                ApiFunction.CalculateAverageSampleValues,
                new FunctionArgument().WithJsonObject(this.SampleProcessingValueRows))).Result.Json!.FromJson<List<SampleProcessingValueRow>>()!;
    }

    /// <summary>
    /// Packs, in this order, the working ingredient's analysis base, the edited nutrient's id, the
    /// new value (null when the cell is not a double) and all current rows; the returned list
    /// replaces the rows.
    /// </summary>
    private async Task SetFinalValue(RowCellValue rowCellValue)
    {
        var cellValue = rowCellValue.CellValue as double?;
        var row = (SampleProcessingValueRow)rowCellValue.CurrentRow;

        var argument = new FunctionArgument()
            .WithEnum(Ingredient.AnalysisBase)
            .WithInt(row.NutrientId)
            .WithDouble(cellValue)
            .WithJsonObject(this.SampleProcessingValueRows);

        this.SampleProcessingValueRows = (await this.ExecuteFunctionForIngredientOrOverlay(
                ApiFunction.SetFinalSampleProcessingValue, argument))
            .Result.Json!.FromJson<List<SampleProcessingValueRow>>()!;
    }

    /// <summary>
    /// Runs the function against the overlay working copy when the configuration is an overlay,
    /// otherwise against the ingredient working copy.
    /// </summary>
    private async Task<FunctionResponse> ExecuteFunctionForIngredientOrOverlay(NorrorelApiFunction apiFunction, FunctionArgument args)
    {
        return this.ProcessingConfiguration.IsOverlay
            ? await this.ExecuteFunction(apiFunction, this.IngredientOverlay, args)
            : await this.ExecuteFunction(apiFunction, this.Ingredient, args);
    }

    /// <summary>
    /// Sends the current sample selection and replaces all rows with the server's result; called on
    /// every data refresh.
    /// </summary>
    private async Task FillSampleProcessingValueRows()
    {
        var args = new FunctionArgument().WithJsonObject(this.SampleSelection);
        this.SampleProcessingValueRows =
            (await this.ExecuteFunctionForIngredientOrOverlay(ApiFunction.CalculateSampleProcessingRows, args))
            .Result.Json!.FromJson<List<SampleProcessingValueRow>>()!;
    }

    /// <summary>
    /// Builds the ordered nutrient id list for the grid. Id 0 is added first, and the HashSet drops
    /// repeats.
    /// </summary>
    private async Task ApplyNutrientSelection()
    {
        var sequenceHashSet = new HashSet<int> { 0 };
        // With an enforced, readable, unblocked selection table, only the table's nutrients (for a
        // null animal type) follow 0.
        if (this.ProcessingConfiguration.NutrientSelectionTableId != null &&
            this.ProcessingConfiguration.EnforceNutrientSelection &&
            this.ProcessingConfiguration.NutrientSelectionTable!.BlockedBySecurity == false &&
            this.ProcessingConfiguration.NutrientSelectionTable!.HasReadPermission)
        {
            var nutrientSelectionTableForIngredient = await this.ApiClient.Get<NutrientSelectionTable>(this.ProcessingConfiguration.NutrientSelectionTableId.Value);
            var nutrientSequence = nutrientSelectionTableForIngredient.NutrientSelectionValues.GetNutrientSequenceForAnimalType(null);
            sequenceHashSet.AddRange(nutrientSequence);
        }
        else
        {
            // Otherwise: normal rows with at least one sample value, ordered by nutrient code. For
            // example, rows for codes B and A with values give A's id then B's.
            var sequence = this.SampleProcessingValueRows
                .Where(x => x.SampleValues.Any(y => y.Value.HasValue))
                .Where(x => x.IsNormalRow)
                .OrderBy(x => x.Nutrient.Code)
                .Select(x => x.NutrientId).ToList();

            sequenceHashSet.AddRange(sequence);

            // A readable, unblocked table that is not enforced still adds its nutrients after the
            // rows that have values.
            if (this.ProcessingConfiguration.NutrientSelectionTableId != null &&
                this.ProcessingConfiguration.NutrientSelectionTable!.BlockedBySecurity == false &&
                this.ProcessingConfiguration.NutrientSelectionTable!.HasReadPermission)
            {
                var nutrientSelectionTableForIngredient = await this.ApiClient.Get<NutrientSelectionTable>(this.ProcessingConfiguration.NutrientSelectionTableId.Value);
                var nutrientSequence = nutrientSelectionTableForIngredient.NutrientSelectionValues.GetNutrientSequenceForAnimalType(null);
                sequenceHashSet.AddRange(nutrientSequence);
            }
        }       

        // The sequencer orders rows by NutrientId using this list; the grid reads it through
        // DynamicSequencer.
        this.NutrientSequencer =
            new(x => x.NutrientId, sequenceHashSet.ToList());
    }

    /// <summary>
    /// Creates the single equation button. Its command is enabled only while ButtonsEnabled is
    /// true, and HasAccessRunEquation is passed as a further condition.
    /// </summary>
    private void CreateButtons()
    {
        var buttons = new NorrorelMenuItemCollection();

        buttons.Add(new NorrorelMenuButton(
            BestmixToken.Button_Equation_Calculate,
            BestmixImage.Equation,
            this.CommandBuilder.CreateAsync(
                () => this.CalculateEquation(false),
                () => this.ButtonsEnabled),
                () => this.HasAccessRunEquation));


        this.Buttons = buttons;
    }

    /// <summary>
    /// Shows a warning and stops when no equation is configured, and returns silently without
    /// access. Only NorrorelException is handled here; any other exception reaches the caller.
    /// </summary>
    public async Task CalculateEquation(bool isAutomaticallyCalled)
    {
        if (this.ProcessingConfiguration.EquationId == null)
        {
            this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoEquationSelected, BestmixToken.UILabel_SampleProcessing,
                MsgBoxButton.Ok, MsgBoxImage.Warning);
            return;
        }

        if (this.HasAccessRunEquation == false)
        {
            return;
        }

        try
        {
            var executeOnWorkingCopy = true;
            // The user setting is stored as JSON; a missing or null value counts as false, which
            // skips the preview.
            var showPreCalculated =
                this.UserSettingsService.Data.GetValueForKey(UserSettingKey
                    .UserSettingsIngredient_EquationsShowIntermediateScreen.Name).FromJson<bool?>() ??
                false;
            if (showPreCalculated)
            {
                // The preview runs ExecuteEquation with the equation id and true; its result is
                // shown in a dialog whose outcome decides whether the rows are updated.
                var operationArgument = new FunctionArgument()
                    .WithInt(this.ProcessingConfiguration.EquationId)
                    // ReSharper disable once RedundantArgumentDefaultValue this arg passes like this
                    .WithBool(value: true);

                var operationResult =
                    await this.ExecuteFunctionForIngredientOrOverlay(ApiFunction.ExecuteEquation,
                        operationArgument);

                // When the preview call fails, executeOnWorkingCopy stays true and the rows are
                // still updated.
                if (operationResult.Success)
                {
                    var resultWrapper = operationResult.Result.Json!.FromJson<IngredientEquationResultWrapper>();
                    var dialog = await this.GetIngredientEquationResultDialog(isAutomaticallyCalled, resultWrapper!);

                    executeOnWorkingCopy = await this.DialogProvider.ShowDialog(dialog, this);
                }
            }

            // An automatic call always updates the rows; a manual one does so only when no preview
            // was shown or the dialog returned true.
            if (executeOnWorkingCopy ||
                isAutomaticallyCalled)
            {
                // The wait cursor and busy indicator are disposed when the block ends, even when
                // the function throws.
                using (this.WaitCursor.CreateWaitCursor())
                using (new BusyIndicator(this))
                {
                    var args = new FunctionArgument()
                        .WithInt(this.ProcessingConfiguration.EquationId)
                        .WithJsonObject(this.SampleProcessingValueRows);

                    var function = await this.ExecuteFunctionForIngredientOrOverlay(
                        ApiFunction.ExecuteEquationForSampleProcessing, args);

                    this.SampleProcessingValueRows =
                        function.Result.Json!.FromJson<List<SampleProcessingValueRow>>()!;
                }
            }
        }
        catch (NorrorelException ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    /// <summary>
    /// Builds a per-template user setting key; for example, name X, template id 12 and type name T
    /// give X_12_T.
    /// </summary>
    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, NorrorelTypedId templateTypedId)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{templateTypedId.Id}_{templateTypedId.DomainTypeName}");
    }

    /// <summary>
    /// The configured selection table wins. Otherwise the template's possible tables are loaded,
    /// and a table is only chosen when the user has a saved value for the template-specific key;
    /// the template is fetched even when no value is saved.
    /// </summary>
    private async Task<ListNutrientSelectionTable?> GetNutrientSelectionTable(NorrorelTypedId templateTypedId)
    {
        if (this.ProcessingConfiguration?.NutrientSelectionTableId != null)
        {
            return this.ProcessingConfiguration.NutrientSelectionTable;
        }

        var nutrientSelectionViewKey = this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable, templateTypedId);
        var template = await this.ApiClient.Get<IngredientTemplate>(templateTypedId.Id);
        var nutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(template);

        return this.UserSettingsService.Data.GetValueForKey(nutrientSelectionViewKey.Name) == null ? null : await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, nutrientSelectionTables, nutrientSelectionViewKey);

    }

    private async Task<IngredientEquationOverlayResultDialogViewModel> GetIngredientEquationResultDialog(bool isAutomaticallyCalled, IngredientEquationResultWrapper resultWrapper)
    {
        // The target follows IsOverlay; analysisObject is null if that object does not implement
        // IHasAnalysis.
        var domainObject = !this.ProcessingConfiguration.IsOverlay ? (IDomainObject)this.Ingredient : this.IngredientOverlay;
        var analysisObject = domainObject as IHasAnalysis;

        // Loads all equations and takes the configured one; First throws if it is not in the list.
        var equation = (await this.ApiClient.GetListObjects<ListEquation>()).First(s => s.Id == this.ProcessingConfiguration.EquationId);
        var selectedAnimalTypeUserSettingKey = this.GetOrCreateUserTemplateKey(userSettingKey: UserSettingKey
            .UserSettingsIngredient_AnalysisView, this.Ingredient.GetTemplateTypedId());

        var label =
            BestmixToken.UiLabel_CalculatedResultWithEquationForIngredient.WithParams(equation.Code,
                equation.DescriptionOrNoDescription, domainObject.DisplayValue);

        var nutrientSelectionTable = await this.GetNutrientSelectionTable(this.Ingredient.GetTemplateTypedId());

        // The entity view defaults to All and is replaced by the user's saved view for this
        // template when one exists.
        var entityView = BestmixEntityViewFilter.All.Name;
        var selectedEntityView = this.UserSettingsService.Data.GetValueForKey(selectedAnimalTypeUserSettingKey.Name);
        if (selectedEntityView != null)
        {
            entityView = selectedEntityView;
        }

        // The negated flag passes false for automatic calls and true for manual ones.
        return new IngredientEquationOverlayResultDialogViewModel(analysisObject, resultWrapper, nutrientSelectionTable,
            entityView, !isAutomaticallyCalled, label);
    }

    /// <summary>
    /// Later checks overwrite earlier colours. Green means no average but a reference. Yellow
    /// covers a final value that differs from the reference, a final value without a reference, or
    /// an equation update without an average. For example, with no average, reference 4.0 and final
    /// 4.0 the cell stays green; final 4.5 turns it yellow.
    /// </summary>
    private NorrorelGridCellDecoration FinalValueDecorator(RowCellValue<SampleProcessingValueRow> rowCellValue)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = rowCellValue.CurrentRow;

        if (row.AverageSampleValue == null)
        {
            if (row.ReferenceValue != null)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorGreen;
            }
        }

        if (row.FinalValue != null)
        {
            if (row.ReferenceValue != null)
            {
                // Epsilon is the smallest positive double, so any real difference counts as a
                // mismatch.
                if (Math.Abs(row.FinalValue.Value - row.ReferenceValue.Value) > double.Epsilon)
                {
                    decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
                }
            }
        }

        if (row.FinalValue != null)
        {
            if (row.ReferenceValue == null)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
        }

        if (row.IsUpdatedByEquation)
        {
            if (row.AverageSampleValue == null)
            {
                decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
        }

        // Rows updated by an equation also get an equation icon with its message, whatever the
        // colour.
        if (row.IsUpdatedByEquation)
        {
            decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
        }

        return decoration;
    }

    /// <summary>
    /// Top rows stay undecorated; in normal rows the sample cell at this column's index is dark
    /// gray when it has no value and blue when it has one.
    /// </summary>
    private NorrorelGridCellDecoration SampleValueDecorator(RowCellValue<SampleProcessingValueRow> rowCellValue, int index)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = rowCellValue.CurrentRow;

        if (row.IsTopRow)
        {
            return decoration;
        }

        decoration.BackgroundColor = row.SampleValues[index].Value == null
            ? BestmixColor.GridCellColorDarkGray
            : BestmixColor.GridCellColorBlue;

        return decoration;
    }
}
