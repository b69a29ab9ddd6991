/*
 * Backs the site overlay of an ingredient's analysis. It shows nutrient rows in a grid that has
 * one pair of editable value columns, on product and on dry matter, for each allowed list object,
 * and it lets the user pick a site through a lookup form. InitializeOverlay sets the image and
 * watermark, runs the base initialization, then loads rows from the overlay manager. Changing the
 * site can first offer to save pending edits, then rebuilds the rows and the whole grid context
 * and stores the chosen id in user settings. OverlayEnabled follows the site-analysis lock unless
 * the user holds the ignore-lock permission, and OnActivated, AnalysisLockChanged and the
 * constructor keep it in step.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

[UseViewFrom(typeof(IngredientOverlayAnalysisViewModel))]
public class IngredientSiteOverlayAnalysisViewModel : IngredientOverlayAnalysisViewModel
{
    /// <summary>
    /// Replaced wholesale by CreateGridContext and briefly null while OverlayListObjectChanged
    /// rebuilds, so code reading it must tolerate a fresh instance or null.
    /// </summary>
    private INorrorelGridContext<AnalysisOverlayRow> _analysisContext;

    public override BestmixOverlayType OverlayType => BestmixOverlayType.Site;
    public override INorrorelGridContext AnalysisContext => _analysisContext;
    /// <summary>
    /// The setter casts to ListSite, so assigning any other IListObjectWithCodeDesc throws
    /// InvalidCastException; null passes through.
    /// </summary>
    public override IListObjectWithCodeDesc OverlayListObject { get => SiteOverlayListObject; protected set => SiteOverlayListObject = (ListSite)value; }

    private ListSite _siteOverlayListObject;

    /// <summary>
    /// The grid pulls this list through its DynamicItems delegate; assigning the same list instance
    /// is ignored and raises no notification.
    /// </summary>
    public List<AnalysisOverlayRow> ContextRows
    {
        get => _contextRows;
        set
        {
            if (Equals(_contextRows, value))
            {
                return;
            }

            _contextRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Raises change notifications for OverlayListObject as well, because that property reads
    /// through to this one.
    /// </summary>
    public ListSite SiteOverlayListObject
    {
        get => _siteOverlayListObject;
        set
        {
            if (Equals(_siteOverlayListObject, value))
            {
                return;
            }

            _siteOverlayListObject = value;
            OnPropertyChanged(nameof(OverlayListObject));
            OnPropertyChanged();
        }
    }
    public bool HasFunctionIgnoreLockSiteAnalysis => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis);

    /// <summary>
    /// Starts as an empty list so the grid and SyncRows never see null before the first BuildRows
    /// completes.
    /// </summary>
    private List<AnalysisOverlayRow> _contextRows =new();

    public IngredientSiteOverlayAnalysisViewModel(IIngredientAnalysisViewModel ingredientAnalysisViewModel, IManageOverlaysData overlayAnalysisManager, bool lockSiteAnalysis)
        : base(ingredientAnalysisViewModel, overlayAnalysisManager)
    {
        // Example: lockSiteAnalysis true and no ignore-lock permission gives false; holding the
        // permission gives true whatever the lock says.
        OverlayEnabled = HasFunctionIgnoreLockSiteAnalysis
                         || lockSiteAnalysis == false;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        // A disabled overlay must not keep showing a site, so the selection is cleared through the
        // normal change path, which also rebuilds rows for no site.
        if (OverlayEnabled == false && OverlayListObject != null)
        {
            await OverlayListObjectChanged(null);
        }
    }

    public override void AnalysisLockChanged(bool value)
    {
        // Same rule as the constructor, reapplied whenever the lock flag changes.
        OverlayEnabled = HasFunctionIgnoreLockSiteAnalysis || value == false;
    }

    public override async Task<INorrorelFormContext> BuildOverlayLookupContext()
    {
        var allowedSites = await GetAllowedSitesForOverlay();

        // Excludes the list object with Id -1, which the grid shows as the general band, so it
        // cannot be picked as the overlay site.
        var predicate = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualTo, -1);
        var formContext = new NorrorelFormContext<IngredientSiteOverlayAnalysisViewModel>
        {
            ShowLabels = false,
            Entity = this
        };

        // The lookup writes SiteOverlayListObject and then calls OverlayListObjectChanged. Its
        // enabled state is re-read from OverlayEnabled, so lock changes take effect without
        // rebuilding the form.
        formContext
            .AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Empty, x => x.SiteOverlayListObject, allowedSites, predicate, additionalOnSelectItemChanged: OverlayListObjectChanged)
            .WithWatermarkToken(WatermarkToken)
            .WithDynamicIsEnabled(() => OverlayEnabled)
            .HideBorder = true;

        return formContext;
    }

    public override void OnFoldersChanged(List<int> folderIds)
    {
        if (AnalysisContext != null)
        {
            var filterOnFolderIds = new NorrorelFilter<AnalysisOverlayRow>(x => x.Nutrient.FolderId, folderIds, false);
            var filterOnHasPersistedValue = new NorrorelFilter<AnalysisOverlayRow>();
            // Only the WithValues view hides rows without a persisted value. In any other view
            // this filter stays empty and adds no condition.
            if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
            {
                filterOnHasPersistedValue.AddFilterField
                (
                    NorrorelBooleanOperator.And,
                    filterProperty: x => x.HasPersistedValue,
                    operation: NorrorelFilterOperator.EqualTo,
                    filterValue: true,
                    parenthesisMode: NorrorelFilterFieldParenthesisMode.None
                );
            }
            // Both filters are ANDed into the grid's fixed filter. OverlayListObjectChanged
            // carries this fixed filter over when it swaps in a new grid context.
            _analysisContext.FixedFilter = new NorrorelFilter<AnalysisOverlayRow>(NorrorelBooleanOperator.And, filterOnFolderIds, filterOnHasPersistedValue);
        }
    }

    public override void ApplyNutrientSequence(List<int> sequence)
    {
        // Orders rows by NutrientId following the given id sequence; the grid reads it lazily
        // through DynamicSequencer.
        AnalysisContextSequencer = new NorrorelSequencer<AnalysisOverlayRow, int>(x => x.NutrientId, sequence, null, true);
    }

    /// <summary>
    /// Builds a new grid: fixed descriptive columns in an unnamed, immovable band, then one dynamic
    /// band per allowed list object holding its on-product and dry-matter columns.
    /// </summary>
    protected override void CreateGridContext()
    {
        var analysisGridContext = new NorrorelGridContext<AnalysisOverlayRow>();

        analysisGridContext.AddSubEntityOverviewFields(anaValue => anaValue.Nutrient);
        analysisGridContext.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
        analysisGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.WeightBaseUnitDescription);
        // The decimals column is added only in internal scope, letting NumberOfDecimals be edited
        // directly.
        if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            analysisGridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NumberOfDecimals, isEditable: true);
        }

        // Only the fields added so far are placed in this band; the per-site columns added below
        // get their own bands.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        analysisGridContext.GridFields.ForEach(x =>
        {
            x.Band = emptyBand;
        });
        analysisGridContext.GridBands.Add(emptyBand);

        foreach (var bestmixListObject in OverlayAnalysisManager.GetAllowedListObjects())
        {
            // Example: Code "S1" with description "North" gives "S1 - North"; Id -1 gets the
            // translated general label instead.
            var siteDescription = bestmixListObject.Id != -1
                                      ? $"{bestmixListObject.Code} - {bestmixListObject.DescriptionOrNoDescription}"
                                      : BestmixToken.Field_General.TokenTranslatedValue;

            var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(siteDescription)).WithAllowMoving(false).WithIsDynamic(true);
            analysisGridContext.GridBands.Add(band);

            // Every lambda below indexes OverlaysByOverlayEntityId with this id, so each row must
            // have an entry for every allowed list object or the grid's bindings fail.
            var entityId = bestmixListObject.Id;
            analysisGridContext.AddFieldNumeric
                               (
                                   BestmixToken.Field_ValueOnProduct,
                                   x => x.OverlaysByOverlayEntityId[entityId].CurrentValueOnProduct,
                                   isEditable: true,
                                   numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                                   onGridCellsUserEdited: x =>
                                  {
                                      // Edits go through ValuesEdited, tagged with the on-product
                                      // basis and this column's site id.
                                      return ValuesEdited(x, BestmixAnalysisBase.OnProduct, entityId);
                                  }).WithDynamicIsReadonly<AnalysisOverlayRow>(x => x.OverlaysByOverlayEntityId[entityId].IsReadonly)
                                    .WithIsSortable(false)
                                    .WithAllowMoving(false)
                                    .WithDynamicIsVisible(() => VisibleColumnOnProduct)
                                    .WithBand(band)
                                    .WithDecorator<AnalysisOverlayRow>(
                                        x =>
                                        {
                                            // The decorator looks up the same site cell as the
                                            // binding and styles it by its on-product state. The
                                            // second delegate names OverlayModeOnProduct as the
                                            // property to watch.
                                            var value = x.CurrentRow.OverlaysByOverlayEntityId[entityId];
                                            return ValueDecorating(value, BestmixAnalysisBase.OnProduct);
                                        },
                                        x =>x.OverlaysByOverlayEntityId[entityId].OverlayModeOnProduct)
                                    .WithAutomationId($"{nameof(AnalysisOverlayRow.OverlaysByOverlayEntityId)}.{bestmixListObject.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");

            analysisGridContext.AddFieldNumeric
                               (
                                   BestmixToken.Field_ValueOnDryMatter,
                                   x => x.OverlaysByOverlayEntityId[entityId].CurrentValueOnDryMatter,
                                   isEditable: true,
                                   numberOfDecimalsBindingPath: x => x.NumberOfDecimals,
                                   onGridCellsUserEdited: x =>
                                  {
                                      // Same as the on-product column, but the edit is tagged with
                                      // the dry-matter basis.
                                      return ValuesEdited(x, BestmixAnalysisBase.OnDryMatter, entityId);
                                  }).WithDynamicIsReadonly<AnalysisOverlayRow>(x => x.OverlaysByOverlayEntityId[entityId].IsReadonly)
                                    .WithIsSortable(false)
                                    .WithAllowMoving(false)
                                    .WithDynamicIsVisible(() => VisibleColumnOnDm)
                                    .WithBand(band)
                                    .WithDecorator<AnalysisOverlayRow>(
                                        x =>
                                        {
                                            // Styles the cell by its dry-matter state and watches
                                            // OverlayModeOnDryMatter.
                                            var value = x.CurrentRow.OverlaysByOverlayEntityId[entityId];
                                            return ValueDecorating(value, BestmixAnalysisBase.OnDryMatter);
                                        },
                                        x =>x.OverlaysByOverlayEntityId[entityId].OverlayModeOnDryMatter)
                                    .WithAutomationId($"{nameof(AnalysisOverlayRow.OverlaysByOverlayEntityId)}.{bestmixListObject.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
        }

        // Delegates rather than values, so the grid always sees the latest ContextRows and
        // sequencer without being rebuilt.
        analysisGridContext.DynamicItems = () => ContextRows;
        analysisGridContext.DynamicSequencer = () => AnalysisContextSequencer;
        analysisGridContext.ShowAutoFilterRow = true;
        analysisGridContext.HideEntitiesBlockedBySecurity = true;
        // Grid layout settings are stored under a key derived from the ingredient edit template
        // key and the AnalysisOverlayRow overview grid key.
        analysisGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisOverlayRow>()));
        analysisGridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.S48));
        // Assigned only after full configuration, so AnalysisContext never exposes a half-built
        // grid.
        _analysisContext = analysisGridContext;

        // Because the WHOLE AnalysisContext is replaced after SiteIds changes, we have to notify.
        NotifyOfPropertyChange(nameof(AnalysisContext));
    }

    /// <summary>
    /// Copies refreshed server values into the existing row objects, matched by DomainKey, instead
    /// of replacing them. Grid bindings and any user selection stay attached. ToDictionary throws
    /// if two current rows share a DomainKey.
    /// </summary>
    protected override void SyncRows(List<AnalysisOverlayRow> updatedRows)
    {
        var currentByName = ContextRows.ToDictionary(r => r.DomainKey);
        foreach (var srvRow in updatedRows)
        {
            var currentRow = currentByName.GetValueForKey(srvRow.DomainKey);
            foreach (var cell in srvRow.OverlaysByOverlayEntityId)
            {
                // Each server cell is matched to the current row's cell by the same overlay entity
                // id; only values, persisted flag and overlay modes are copied.
                var currentOverlayContainer = currentRow.OverlaysByOverlayEntityId.GetValueForKey(cell.Key);
                currentOverlayContainer.CurrentValueOnProduct = cell.Value.CurrentValueOnProduct;
                currentOverlayContainer.CurrentValueOnDryMatter = cell.Value.CurrentValueOnDryMatter;
                currentOverlayContainer.HasPersistedValue = cell.Value.HasPersistedValue;
                currentOverlayContainer.OverlayModeOnProduct = cell.Value.OverlayModeOnProduct;
                currentOverlayContainer.OverlayModeOnDryMatter = cell.Value.OverlayModeOnDryMatter;
            }
        }
        // Every row is notified after all copies, so the site cells re-read the mutated overlay
        // values.
        ContextRows.ForEach(x => x.NotifyOfPropertyChange(nameof(AnalysisOverlayRow.OverlaysByOverlayEntityId)));
    }

    public override async Task InitializeOverlay(WorkingDataSet wds, IngredientEditViewModel ingredientEditViewModel, NorrorelUserSettingKey listObjectFilterKey)
    {
        OverlayImage = BestmixImage.Site;
        WatermarkToken = BestmixToken.Field_Site;
        // The image and watermark are set before the base initialization runs, then rows load once
        // that has finished.
        await base.InitializeOverlay(wds, ingredientEditViewModel, listObjectFilterKey);
        ContextRows = await BuildRows();
    }

    private async Task<List<AnalysisOverlayRow>> BuildRows()
    {
        // OverlayListObject may be null here, for example after the selection is cleared; the
        // manager then supplies the rows for that case.
        var rows = await OverlayAnalysisManager.GetIngredientOverlayAnalysisRows(OverlayListObject);
        return rows;
    }

    private async Task<IList<ListSite>> GetAllowedSitesForOverlay()
    {
        // The API is asked only for sites with read permission. The list is then narrowed again by
        // the SiteId security property of the ingredient-site-overlay domain type and sorted by
        // Id.
        var filter = new ApiFilter
        {
            { nameof(ListSite.HasReadPermission), "True" },
        };
        var allowedSites = (await ApiClient.GetListObjects<ListSite>(filter)).ToList();
        allowedSites = Permissions.FilterForGivenDomainTypeSecurityProperty(
                                                                            allowedSites,
                                                                            BestmixDomainType.IngredientSiteOverlay,
                                                                            "SiteId");
        return allowedSites
                .OrderBy(s => s.Id)
                .ToList();
    }

    public async Task OverlayListObjectChanged(ListSite arg)
    {
        // Ids are compared null-safely; if both old and new are null, or the ids match, nothing
        // happens.
        if (SiteOverlayListObject?.Id != arg?.Id)
        {
            // The save prompt appears only when leaving a selected site while the manager reports
            // pending changes; picking a first site never prompts.
            if (SiteOverlayListObject != null && OverlayAnalysisManager.HasPendingChanges)
            {
                var result = DialogProvider.ShowMessageBox
                (
                    this,
                    BestmixToken.MsgBox_SaveOverlays,
                    NorrorelTranslateToken.MsgBox_SavePendingChangesTitle,
                    MsgBoxButton.YesNo,
                    MsgBoxImage.Question,
                    showAsPopup: false,
                    disableOwner: false,
                    defaultButton: MsgBoxResult.Yes
                );

                if (result.HasValue == false)
                {
                    // Re-raising the notification makes the lookup re-read the unchanged
                    // selection, so its display reverts to the old site.
                    NotifyOfPropertyChange(nameof(SiteOverlayListObject));
                    return;
                }

                // Answering No leaves pending changes unsaved and still switches site; they are
                // not carried over because the rows are rebuilt from the manager. When Yes was
                // answered but the save did not happen, the switch is abandoned as above so the
                // edits stay pending.
                if (result.Value)
                {
                    // The busy indicator covers only the save and the post-save step, not the
                    // rebuild below.
                    using (new BusyIndicator(this, AnalysisContext))
                    {
                        if (await SaveCurrentOverlay(reasonForChangeAsked: false))
                        {
                            await OverlayListObjectChangesSaved();
                        }
                        else
                        {
                            NotifyOfPropertyChange(nameof(SiteOverlayListObject));
                            return;
                        }
                    }
                }
            }

            // Order matters. The site is set before BuildRows because BuildRows reads
            // OverlayListObject. CreateGridContext must then run before ContextRows is assigned
            // and the saved fixed filter is restored onto the new context.
            var oldFilter = _analysisContext.FixedFilter;
            _analysisContext.FixedFilter = null;
            SiteOverlayListObject = arg;
            OverlayListObject = arg;
            // While null, OnFoldersChanged skips its filter update because AnalysisContext is
            // null.
            _analysisContext = null;
            var analysisOverlayRows = await BuildRows();
            CreateGridContext();
            ContextRows = analysisOverlayRows;
            _analysisContext.FixedFilter = oldFilter;
            UpdateOverlayButtons();
            // Stores the id as a string, or null when the selection was cleared, for
            // GetInitialOverlayListObject to read back.
            UserSettingsService.Controls.SetValueForKey(ListObjectFilterKey.Name, arg?.Id.ToString());
        }
    }
    /// <summary>
    /// When the overlay is disabled, no site id is chosen and the current SiteOverlayListObject is
    /// returned unchanged.
    /// </summary>
    protected override IListObjectWithCodeDesc GetInitialOverlayListObject(NorrorelUserSettingKey filterKey)
    {
        int? siteIdToUse = null;
        if (OverlayEnabled)
        {
            //When we open the overlay in the formula scope, we should always used the site selected in the formula.
            if (IngredientEditViewModel.IsOpenedFromWithinFormula)
            {
                // This early return hands back the formula's site without assigning
                // SiteOverlayListObject.
                return ApiClient.ListObjectCache.Get<ListSite>(IngredientEditViewModel.FormulaSiteId);
            }
            // Working data set site ids of -2 or below fall back to the stored user setting; -1
            // and above, including the general -1, are used directly.
            if (Wds.SiteId > -2)
            {
                siteIdToUse = Wds.SiteId;
            }
            else
            {
                var storedSite = UserSettingsService.Controls.GetValueForKey(filterKey.Name);
                if (storedSite != null)
                {
                    // The stored value is the id string written by OverlayListObjectChanged; a
                    // non-numeric value makes Convert.ToInt32 throw FormatException.
                    siteIdToUse = Convert.ToInt32(storedSite);
                }
            }
        }

        if (siteIdToUse.HasValue)
        {
            SiteOverlayListObject = ApiClient.ListObjectCache.Get<ListSite>(siteIdToUse.Value);
        }
        else
        {
            return SiteOverlayListObject;
        }

        return SiteOverlayListObject;
    }
}
