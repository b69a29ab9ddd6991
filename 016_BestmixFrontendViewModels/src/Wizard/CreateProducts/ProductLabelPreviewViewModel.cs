/*
 * Previews the labels held in shared wizard state: the user picks a label in a grid, can filter
 * its preview by language, and can edit its list of ingredients. OnInitialized and every
 * OnActivated call PrepareGridAndSelection, which selects the first shared label through
 * SelectedLabelChanged. SelectedLabelChanged calls UpdateLabelPreview, which builds or reuses the
 * label's CachedLabelDefinition, publishes it as PreviewLabel and writes prnx and XML data back
 * onto the label. The language filter form is rebuilt by CreateFilterFormContext whenever the
 * selection or its edited state changes. Its callback previews a separate label built for the
 * chosen languages, leaving the selected label's own languages unchanged.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using System;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Reporting.Helpers;
using Bestmix.Reporting.Labeling.Builders;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

public class ProductLabelPreviewViewModel : WizardExPageViewModelBase, ICanHaveMultipleViews
{
    /// <summary>
    /// Supplies the labels, the products in Entity and the kind of wizard flow (through
    /// ISharedCreateLabels) to every method below; it is set only in the constructor.
    /// </summary>
    private readonly ICommonCreateProductOrLabels _sharedState;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_LabelPreview.WithParams(BestmixDomainType.Label.TranslateToken);

    public NorrorelFormContext<ProductLabelPreviewViewModel> PreviewLanguagesFormContext
    {
        get;
        set
        {
            // The guard skips OnPropertyChanged when the stored value already equals the new one,
            // so assigning the same context again does not make the bound view rebind; the
            // properties below use the same pattern.
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<IPreviewLabel> LabelsGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelGridContext<IPreviewLabel> EmptyStateContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public List<IPreviewLabel> Labels
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken EditListOfIngredientsToken
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelImage EditListOfIngredientsImage
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelCompositeReport Reports
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public IPreviewLabel SelectedLabel
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            // SelectedLabelToken is computed from SelectedLabel and has no setter of its own, so
            // its change must be raised here or the view would keep showing the previous label's
            // name.
            OnPropertyChanged(nameof(SelectedLabelToken));
            OnPropertyChanged();
        }
    }

    public bool ShowLabelsGrid
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public LabelDefinition PreviewLabel
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    public bool IsPreviewVisible
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as true so the page does not show an empty state before PrepareGridAndSelection has
    /// counted the shared labels; a null label list and an empty one both make it false.
    /// </summary>
    public bool HasLabels
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    } = true;

    public bool IsLanguageFilterVisible
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public bool IsLabelBasedOnRecipeLabel
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public bool IsLabelEdited
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Joins the translated label type, " - " and the selected label's DisplayValue; with no
    /// selection the third part passed is null.
    /// </summary>
    public virtual NorrorelTranslateToken SelectedLabelToken => NorrorelTranslateToken.FromText(
        BestmixDomainType.Label.TranslateToken!.TokenTranslatedValue,
        " - ",
        SelectedLabel?.DisplayValue);

    public IEnumerable<IListObject> SelectedLanguages
    {
        get;
        set
        {
            if (Equals(field, value)) return;

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set to true by SelectedLabelChanged while it clears SelectedLanguages and rebuilds the
    /// filter form, so the combo box callback stores the selection but returns before generating a
    /// preview.
    /// </summary>
    public bool SuppressLanguageUpdate
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public List<IListObject> LanguageCollection
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelUserSettingKey LayoutControlWithLabelsGridUserSettingKey => UserSettingKey.CP_ProductLabelPreviewStep_LayoutControlWithLabelsGrid;

    public IControlUserSetting LayoutControlWithLabelsGridUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public NorrorelUserSettingKey LabelPreviewZoomUserSettingKey => UserSettingKey.CP_ProductLabelPreviewStep_LabelPreviewZoom;

    public IControlUserSetting LabelPreviewZoomUserSetting
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds an EProductsView name as text; PrepareGridAndSelection switches it between SingleView
    /// and MultiView, and changes are detected with an ordinal string comparison.
    /// </summary>
    public string CurrentView
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    } = EProductsView.SingleView.ToString();

    /// <summary>
    /// Exposes the base class Views dictionary through the ICanHaveMultipleViews interface.
    /// </summary>
    IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

    #region Ctor

    public ProductLabelPreviewViewModel(ICommonCreateProductOrLabels sharedState)
    {
        _sharedState = sharedState;
        // Uses the same token as DisplayToken, so header and navigation text match.
        Header = BestmixToken.Navigation_LabelPreview.WithParams(BestmixDomainType.Label.TranslateToken);

        EditListOfIngredientsToken = BestmixToken.UiLabel_EditListOfIngredients;
        EditListOfIngredientsImage = NorrorelImage.Edit;
    }

    #endregion

    #region Command Properties

    /// <summary>
    /// The expression-bodied getter calls CommandBuilder.Create on every read; the lambda awaits
    /// OpenLoIDialog so the whole dialog flow runs before the command's task completes.
    /// </summary>
    public ICommand OpenLoIDialogCommand => CommandBuilder.Create(async () => await OpenLoIDialog());

    /// <summary>
    /// Returns before opening the dialog when the user lacks the edit permission; the dialog
    /// receives SelectedLabel itself, so edits it saves apply to the label shown in the grid.
    /// </summary>
    public virtual async Task OpenLoIDialog()
    {
        if (!ValidateFunctionalPermission())
        {
            return;
        }

        var loiDialogViewModel = new EditListOfIngredientsDialogViewModel(SelectedLabel);
        if (await DialogProvider.ShowDialog(loiDialogViewModel))
        {
            // Clearing the cache makes UpdateLabelPreview rebuild the definition from the edited
            // label instead of reusing the old one.
            SelectedLabel.CachedLabelDefinition = null;
            // ignoreSelectedCheck is needed because the label's DomainKey is unchanged, and
            // SelectedLabelChanged would otherwise return without redrawing.
            await SelectedLabelChanged(SelectedLabel, ignoreSelectedCheck: true);
        }
    }

    #endregion

    #region Command Implementations

    /// <summary>
    /// Returns true as soon as the PostProcessing_EditListOfIngredients permission is present;
    /// otherwise it shows an OK-only message box and returns false so the caller stops.
    /// </summary>
    protected virtual bool ValidateFunctionalPermission()
    {
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.PostProcessing_EditListOfIngredients, false))
        {
            return true;
        }

        DialogProvider.ShowMessageBox(
            this,
            BestmixToken.MsgBox_EditListOfIngredientsNoPermission,
            BestmixToken.MsgBox_EditListOfIngredientsTitle,
            MsgBoxButton.Ok,
            MsgBoxImage.None);

        return false;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// The order matters: the labels grid must exist before PrepareGridAndSelection, because that
    /// method only sets grid selection, view and empty state when LabelsGridContext is not null.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Both user settings are looked up, or created, under the CreateProducts category, using
        // the names of this page's keys.
        LayoutControlWithLabelsGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, LayoutControlWithLabelsGridUserSettingKey!.Name));
        LabelPreviewZoomUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, LabelPreviewZoomUserSettingKey!.Name));

        CreateAndSetLabelsGridContext();

        await PrepareGridAndSelection();

        // The delegate reads _sharedState.Labels each time the grid asks, so the grid follows the
        // shared list rather than a snapshot taken here.
        LabelsGridContext.DynamicItems = () => _sharedState.Labels;

        IsLanguageFilterVisible = false;
        // IsLabelBasedOnRecipeLabel has already been set by UpdateLabelPreview during
        // PrepareGridAndSelection, so labels saved as recipe labels get no language filter form.
        if (!IsLabelBasedOnRecipeLabel && SelectedLabel != null)
        {
            PreviewLanguagesFormContext = CreateFilterFormContext();
        }

        // Three shared labels give true; one, none or a null list give false, because a lifted
        // comparison with null is false.
        ShowLabelsGrid = _sharedState.Labels?.Count > 1;
    }

    /// <summary>
    /// Runs the selection again on every activation; SelectedLabelChanged returns early when the
    /// first label has the same DomainKey as the current selection, so returning to the page does
    /// not regenerate an unchanged preview.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        await PrepareGridAndSelection();
    }

    private async Task PrepareGridAndSelection()
    {
        // Selection is only attempted when there is at least one label, so SelectedLabelChanged
        // never receives null from here.
        if (!_sharedState.Labels.IsNullOrEmpty())
        {
            await SelectedLabelChanged(_sharedState.Labels?.FirstOrDefault(), ignoreSelectedCheck: false);
        }

        if (LabelsGridContext != null)
        {
            LabelsGridContext.SelectedItem = _sharedState.Labels?.FirstOrDefault();
            LabelsGridContext.SelectedItems.Add(_sharedState.Labels?.FirstOrDefault());
            // For example, 3 labels give MultiView, while 1 label, 0 labels or a null list give
            // SingleView.
            CurrentView = _sharedState.Labels?.Count > 1 ? EProductsView.MultiView.ToString() : EProductsView.SingleView.ToString();
            HasLabels = _sharedState.Labels?.Count > 0;
            // The stripped empty-state grid is only built when there are no labels; it is not
            // removed if labels appear on a later activation.
            if (!HasLabels)
            {
                CreateEmptyStateGridContext();
            }
        }
    }

    /// <summary>
    /// Builds a grid with lines, headers, footer, indicator and filter row turned off, bound to the
    /// shared labels, whose only job is to show an empty-state message in small size.
    /// </summary>
    private void CreateEmptyStateGridContext()
    {
        NorrorelGridContext<IPreviewLabel> gridContext = new NorrorelGridContext<IPreviewLabel>
        {
            ShowGridLines = false,
            ShowIndicator = false,
            ShowAutoFilterRow = false,
            AlternateRowColor = NorrorelColor.None,
            IsMultiSelect = false,
            ShowFooter = false,
            ShowTotalOnFooter = false,
            ShowColumnHeaders = false,
            Items = _sharedState.Labels
        };

        gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Small));
        EmptyStateContext = gridContext;
    }

    /// <summary>
    /// Leaves the state alone while the manager holds it; otherwise an empty grid with active
    /// filters shows NoResults and an empty grid without filters shows Empty.
    /// </summary>
    public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        ctx.EmptyStatesManager.UpdateState(gridFiltersActive ? NorrorelViewEmptyState.NoResults : NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Builds a single column of DisplayLabelDetails that fills the width (one star), with
    /// DisplayValue shown as the tooltip, and no headers, grid lines or filter row.
    /// </summary>
    private void CreateAndSetLabelsGridContext()
    {
        var gridContext = new NorrorelGridContext<IPreviewLabel>();
        gridContext.AddFieldLabel(BestmixDomainType.Label.TranslateTokenPlural, x => x.DisplayLabelDetails)
            .WithWidthInStars(1)
            .WithDynamicTooltipBindingPath<IPreviewLabel>(x => x.DisplayValue);

        // Uses the default ignoreSelectedCheck of false, so clicking the label that is already
        // selected does not regenerate its preview.
        gridContext.SelectedItemChanged = selectedLabel => SelectedLabelChanged(selectedLabel);
        gridContext.ShowAutoFilterRow = false;
        gridContext.ShowGridLines = false;
        gridContext.ShowColumnHeaders = false;

        LabelsGridContext = gridContext;
    }

    /// <summary>
    /// Reads SelectedLabel through GetSelectedLanguages, so it may only run while a label is
    /// selected; both callers check this before calling it.
    /// </summary>
    private NorrorelFormContext<ProductLabelPreviewViewModel> CreateFilterFormContext()
    {
        var form = new NorrorelFormContext<ProductLabelPreviewViewModel>();
        var productIcon = BestmixImage.Label;
        // Refreshed on every rebuild, so the combo box offers only the selected label's main
        // language and extra languages.
        LanguageCollection = GetSelectedLanguages();

        // Edited labels get a read-only combo box, since WithDynamicIsReadOnly returns
        // IsLabelEdited, which is true in this branch, plus an information dialog; only the other
        // branch has a selection callback that regenerates the preview.
        if (IsLabelEdited)
        {
            form.AddFieldTokenCheckedComboBox(BestmixToken.Field_Languages, x => x.SelectedLanguages, DisplayWidth.W300, () => LanguageCollection)
                .WithDynamicIsReadOnly(() => IsLabelEdited)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    productIcon,
                    BestmixToken.Tooltip_LanguageFilter,
                    BestmixToken.Tooltip_FilterOnLanguage,
                    this));
        }
        else
        {
            // The callback receives the checked items as an untyped list and turns them into the
            // list objects used to build the filtered preview.
            form.AddFieldTokenCheckedComboBox(BestmixToken.Field_Languages, x => x.SelectedLanguages, DisplayWidth.W300, () => LanguageCollection, async selectedLanguages =>
                {
                    // Added as TokenOnlyComboboxControl uses CheckComboBoxEditEx from devexpress-control which needs to pass the
                    // selected items as IList which is implicitly implemented by the EntityListObjectList for some reason
                    if (selectedLanguages?.OfType<IListObject>().ToList() is not { } validSelectedLanguages)
                    {
                        // A selection that cannot be read as a list redraws the preview of the
                        // selected label without any language filter.
                        await UpdateLabelPreview(SelectedLabel);
                        return;
                    }

                    // The selection is stored before the suppress check, so the bound property
                    // stays in step even while updates are suppressed.
                    SelectedLanguages = validSelectedLanguages;
                    if (SuppressLanguageUpdate)
                    {
                        return;
                    }

                    if (validSelectedLanguages.Count == 0)
                    {
                        await UpdateLabelPreview(SelectedLabel);
                        return;
                    }

                    // The first selected id becomes the label's main LanguageId and the rest
                    // become ExtraLanguages. Selecting A, B, C gives LanguageId A and
                    // ExtraLanguages [B, C]. An empty selection redraws the unfiltered preview.
                    var languageIds = validSelectedLanguages.Select(lo => lo.Id);

                    // Ensure that the primary language is the first in the ExtraLanguages
                    var labelType = SelectedLabel.ExtraLanguages?.DomainTypeName ?? BestmixDomainType.DataLanguage.Name;

                    // Only the fields listed are copied into the new label; CachedLabelDefinition
                    // and RawData are not set in the initializer, and SelectedLabel itself keeps
                    // its own languages.
                    if (SelectedLabel is Label productLabel)
                    {
                        // Generate new instance of Label instead of casting or cloning the IPreviewLabel
                        var filteredLanguageLabel = new Label
                        {
                            Code = productLabel.Code,
                            Description = productLabel.Description,
                            ExtendedDescription = productLabel.ExtendedDescription,
                            SiteId = productLabel.SiteId,
                            CustomerId = productLabel.CustomerId,
                            LabelDefinitionId = productLabel.LabelDefinitionId,
                            LanguageId = languageIds.First(),
                            ProductMasterId = productLabel.ProductMasterId,
                            ServingIds = productLabel.ServingIds,
                            DeclarationSetId = productLabel.DeclarationSetId,
                            FolderId = productLabel.FolderId,
                            TentativeProductVersion = productLabel.TentativeProductVersion
                        };

                        // The extra languages keep the domain type of the selected label's
                        // ExtraLanguages collection and fall back to DataLanguage when that
                        // collection is null.
                        if (languageIds.Count() > 1)
                        {
                            filteredLanguageLabel.ExtraLanguages = new EntityIdBlobCollection(labelType, languageIds.Skip(1));
                        }

                        // Only the preview shows the filtered label; SelectedLabel is not
                        // replaced, so choosing another grid row still uses its original
                        // languages.
                        await UpdateLabelPreview(filteredLanguageLabel);
                    }
                    else if (SelectedLabel is RecipeLabel recipeLabel)
                    {
                        // Get the product for which the label should be generated
                        var product = _sharedState.Entity.Products.SingleOrDefault(x => x.ProductMasterId == recipeLabel.ProductMasterId);

                        // The recipe path fetches the definition and has the server build a new
                        // RecipeLabel for the chosen language ids instead of copying fields on the
                        // client.
                        var definition = await ApiClient.Get<LabelDefinition>(recipeLabel.LabelDefinitionId);

                        // The product comes from SingleOrDefault, so it is null when no product
                        // has the label's ProductMasterId, and the lookup throws when more than
                        // one does.
                        var arg = new GenerateRecipeLabelPreviewArg(recipeLabel, definition, product, languageIds);

                        // The function runs against a new Recipe object; the JSON in its result is
                        // read back as a RecipeLabel and previewed.
                        var generatedLabel = (await ExecuteFunction(ApiFunction.GenerateRecipeLabelPreview, new Recipe(), arg))
                            .Result.Json.FromJson<RecipeLabel>();

                        await UpdateLabelPreview(generatedLabel);
                    }
                }
            );
        }

        // Setting Entity to this view model is what lets the x => x.SelectedLanguages binding read
        // and write this class.
        form.Entity = this;
        IsLanguageFilterVisible = true;

        return form;
    }

    /// <summary>
    /// Starts a collection with the main LanguageId, then adds the extra language ids; for main
    /// language 5 and extras [7], the list objects with ids 5 and 7 are returned.
    /// </summary>
    private List<IListObject> GetSelectedLanguages()
    {
        var languages = new EntityIdBlobCollection(SelectedLabel.ExtraLanguages?.DomainTypeName ?? BestmixDomainType.DataLanguage.Name, [SelectedLabel.LanguageId]);
        EntityIdBlobCollectionHelper.AddIdsToEntityIdBlobCollection(languages, SelectedLabel.ExtraLanguages?.EntityIds.ToList());

        var selectedLanguageIds = languages.EntityIds;
        var selectedLanguages = languages.ListObjects
            .Where(lo => selectedLanguageIds.Contains(lo.Id))
            .ToList();

        return selectedLanguages;
    }

    /// <summary>
    /// With ignoreSelectedCheck false the method returns when the new and current labels have equal
    /// DomainKeys, which includes both being null; a null label otherwise clears SelectedLabel and
    /// skips the preview.
    /// </summary>
    private async Task SelectedLabelChanged(IPreviewLabel label, bool ignoreSelectedCheck = false)
    {
        if (!ignoreSelectedCheck)
        {
            // Do not start update if we already selected the same preview
            if (SelectedLabel?.DomainKey == label?.DomainKey)
            {
                return;
            }
        }

        // Save selected item
        SelectedLabel = label;

        if (SelectedLabel != null)
        {
            // The preview is produced first because UpdateLabelPreview may fill RawData, which the
            // edited check below reads.
            await UpdateLabelPreview(SelectedLabel);

            if (PreviewLanguagesFormContext != null)
            {
                // A label counts as edited when its raw data has manual composition components;
                // each change in that state rebuilds the form so the combo box switches between
                // read-only and editable.
                if (SelectedLabel.RawData != null && !SelectedLabel.RawData.LayoutComponentData.ManualCompositionComponentsDictionary.IsNullOrEmpty())
                {
                    if (!IsLabelEdited)
                    {
                        IsLabelEdited = true;
                        PreviewLanguagesFormContext = CreateFilterFormContext();
                    }
                }
                else if (IsLabelEdited)
                {
                    IsLabelEdited = false;
                    PreviewLanguagesFormContext = CreateFilterFormContext();
                }

                // Temporarily disable update of the languages when the filter empties
                SuppressLanguageUpdate = true;
                SelectedLanguages = [];
                // The form is rebuilt here even after a rebuild above, so LanguageCollection
                // always reflects the newly selected label.
                PreviewLanguagesFormContext = CreateFilterFormContext();
                SuppressLanguageUpdate = false;
            }
        }
    }

    /// <summary>
    /// Shows a wait cursor and hides the preview while it works. A product Label with no cached
    /// definition has it rebuilt from RawData when present, or has RawData filled from its product
    /// otherwise. A RecipeLabel is prepared by the raw data helper. The preview is published only
    /// when a cached definition exists at the end.
    /// </summary>
    private async Task UpdateLabelPreview(IPreviewLabel label)
    {
        using (WaitCursor.CreateWaitCursor())
        {
            // The preview stays hidden when no definition can be produced, because the method
            // returns before the line that sets it visible again.
            IsPreviewVisible = false;
            var prnxHelper = new PrnxPdfHelper();
            var xmlHelper = new ExportXmlLayoutHelper(Permissions.IsProductSpecification());

            // Check if the LabelDefinition is null
            if (label.CachedLabelDefinition == null && label is Label productLabel)
            {
                // Fill Raw Data on the Selected Label
                if (label.RawData != null)
                {
                    // This flag is what keeps OnInitialized from creating the language filter
                    // form.
                    IsLabelBasedOnRecipeLabel = label.RawData.ProductData.SavedAsRecipeLabel;

                    var labelHelper = new LabelRawDataHelper(ApiClient, Permissions.IsProductSpecification(), ClientContext.ApplicationSettings, Permissions);
                    var labelDefinition = await ApiClient.Get<LabelDefinition>(label.LabelDefinitionId);
                    // The product passed to the helper is a clone of the one DetermineProduct
                    // picks.
                    var product = NorrorelCloner.Clone(DetermineProduct(productLabel));
                    label.CachedLabelDefinition = await labelHelper.ReconstructLabelDefinitionFromRecipeLabelRawData(label, labelDefinition, product);

                    label.PrnxDataBase64 = prnxHelper.GetPrnxFromLabelDefinitionAndDataSource(label.CachedLabelDefinition, label.CachedLabelDefinition.DataSource);
                    label.XmlData = xmlHelper.CreateXmlContentForLabelDefinition(label.CachedLabelDefinition);
                }
                else
                {
                    // When no matching product is found, or the clone is null, nothing is
                    // generated and the label keeps no cached definition, so no preview is shown.
                    if (DetermineProduct(productLabel) is { } determinedProduct && NorrorelCloner.Clone(determinedProduct) is { } clonedProduct)
                    {
                        try
                        {
                            // Starts as true, so raw data is filled when the product is already
                            // consolidated or when this is the product-label flow, where
                            // consolidation is skipped.
                            var consolidatedCompositionIsCorrect = true;
                            // Consolidate here when the product has not been consolidated previously, but not when we are dealing with a step within the productLabel flow
                            // Otherwise the consolidation process will take place during these steps, no need to perform it again
                            if (!clonedProduct.IsConsolidatedCompositionRecalculated)
                            {
                                // Consolidation runs only for the cloned product's id, and never
                                // in the ProductLabel flow of shared create-labels state.
                                if (_sharedState is not ISharedCreateLabels sharedLabels || sharedLabels.CreateLabelType != CreateLabelType.ProductLabel)
                                {
                                    consolidatedCompositionIsCorrect = await CreateProductsViewModelHelper.ConsolidateProducts(_sharedState, this, true, [clonedProduct.Id]);
                                }
                            }

                            // When consolidation reports a wrong composition, no definition is
                            // fetched and RawData is not filled.
                            if (consolidatedCompositionIsCorrect)
                            {
                                var labelDefinition = await ApiClient.Get<LabelDefinition>(label.LabelDefinitionId);
                                var rawDataHelper = new LabelRawDataHelper(ApiClient, Permissions.IsProductSpecification(), ClientContext.ApplicationSettings, Permissions);
                                await rawDataHelper.FillRawDataInLabel(productLabel, labelDefinition, clonedProduct);
                            }
                        }
                        catch (NorrorelException functionException) when (functionException.Code == BestmixExceptionCode.PublicApiConnectionError || functionException.Code == NorrorelExceptionCode.LabelEquationError)
                        {
                            // Catch exceptions that are related to the Equations, this is hardcoded because they can't be excluded from ClientException Handling
                            Norrorel.Framework.Exceptions.ExceptionHandler.Handle(functionException);
                        }
                    }
                }
            }
            else if (label is RecipeLabel recipeLabel)
            {
                // Recipe labels reach this branch whether or not they already hold a cached
                // definition, because the first branch only handles product Labels.
                var labelDefinition = await ApiClient.Get<LabelDefinition>(label.LabelDefinitionId);

                var rawDataHelper = new LabelRawDataHelper(ApiClient, Permissions.IsProductSpecification(), ClientContext.ApplicationSettings, Permissions);
                rawDataHelper.PrepareRecipeLabelPreview(recipeLabel, labelDefinition);
            }

            // Every path reads CachedLabelDefinition.DataSource, so a label that still has no
            // cached definition shows no preview.
            if (label.CachedLabelDefinition == null)
            {
                // Clearing PreviewLabel stops a previous label's preview from staying bound while
                // this label has none.
                PreviewLabel = null;
                return;
            }

            // Prnx and XML data are regenerated from the cached definition on every successful
            // call, including when the definition was reused unchanged.
            PreviewLabel = label.CachedLabelDefinition;
            label.PrnxDataBase64 = prnxHelper.GetPrnxFromLabelDefinitionAndDataSource(label.CachedLabelDefinition, label.CachedLabelDefinition.DataSource);
            label.XmlData = xmlHelper.CreateXmlContentForLabelDefinition(label.CachedLabelDefinition);

            IsPreviewVisible = true;
        }
    }

    /// <summary>
    /// In the ProductLabel flow the shared entity itself is the product. Otherwise the product must
    /// match both ProductMasterId and the label's TentativeProductVersion; the result is null when
    /// none matches, and SingleOrDefault throws when several do.
    /// </summary>
    private Product DetermineProduct(Label productLabel) => _sharedState is ISharedCreateLabels { CreateLabelType: CreateLabelType.ProductLabel }
        ? (Product)_sharedState.Entity
        : _sharedState.Entity.Products.SingleOrDefault(x => x.ProductMasterId == productLabel.ProductMasterId && x.Version == productLabel.TentativeProductVersion);

    #endregion

    #region Overrides

    /// <summary>
    /// Returns false without running the base evaluation when the wizard's current page comes
    /// before this one, the flow has a compliance step and compliance is not initialized. For
    /// example, current page 2, this page 4 and an uninitialized compliance step give false.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        // Only toggle this flow when the wizard is rewinding
        if (Wizard.CurrentPage.PageIndex < PageIndex && _sharedState.HasComplianceStep && !_sharedState.ComplianceIsInitialized)
        {
            return false;
        }

        return await base.EvaluatePage();
    }

    #endregion
}
