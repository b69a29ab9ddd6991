/*
 * Lets the user view and edit the analysis values of the selected ingredients in a
 * batch-processing wizard step, in one of three layouts: per overlay entity, per nutrient, or per
 * ingredient. The current view option picks two grids. The navigation grid lists overlays,
 * nutrients or ingredients, and selecting one sets a fixed filter. The processing grid shows rows
 * pivoted from the inherited BaseProcessingRows. Any edit is packed into one set-values argument
 * and sent through SetValueBatchProcessing, after which only the edited ingredients' rows are
 * recalculated. Grid contexts and row lists are cached, and they are dropped when data is
 * refreshed or overlays are reset. Save runs the inherited save inside an ingredient audit session
 * and can first ask for a reason for change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;

using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// TOverlay is the overlay entity type and overlayType is its domain type, both supplied by the
    /// creator, so the same class serves any overlay list object. The base row type holds one
    /// analysis value per ingredient, nutrient and overlay entity, as returned by the
    /// calculate-rows API function.
    /// </summary>
    public class IngredientOverlayAnalysisProcessingViewModel<TOverlay> : BatchProcessingBaseViewModel<BatchProcessingIngredientAnalysisBaseRow>
        where TOverlay : class, IListObject, new()
    {
        /// <summary>
        /// Its Name is compared with ViewOptionName to recognise the overlay view in both grid
        /// dispatchers.
        /// </summary>
        private readonly NorrorelDomainType _overlayType;
        /// <summary>
        /// Processing grid contexts are built lazily on first use of their view.
        /// SetProcessingGridContext nulls them on refresh or reset, so their columns are rebuilt
        /// from the new row layout.
        /// </summary>
        private NorrorelGridContext<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>> _overlayProcessingGridContext;
        private NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow> _nutrientProcessingGridContext;
        private NorrorelGridContext<BatchProcessingIngredientAnalysisPerIngredientRow> _ingredientProcessingGridContext;
        /// <summary>
        /// Navigation contexts are created once and then kept. They read their items through
        /// lambdas over Overlays, Nutrients and Ingredients, so reloading those lists does not
        /// require a new context.
        /// </summary>
        private NorrorelGridContext<TOverlay> _overlayNavigationContext;
        private NorrorelGridContext<ListNutrient> _nutrientNavigationContext;
        private NorrorelGridContext<ListIngredient> _ingredientNavigationContext;
        /// <summary>
        /// Set by ResetOverlays when the user confirms. SetProcessingGridContext reads it, clears
        /// it and calls the reset API function, so each confirmation triggers exactly one reset.
        /// </summary>
        private bool _resetOverlaysConfirmed;
        private readonly ApplicationSettings _applicationSettings;
        private readonly AuditSessionHelper _auditSessionHelper;

        /// <summary>
        /// API functions the inherited batch-processing logic calls to calculate the base rows,
        /// execute the batch and set edited values.
        /// </summary>
        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientOverlayAnalysisRows;
        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientOverlayAnalysis;
        protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetIngredientOverlayAnalysisValuesBatchProcessing;

        /// <summary>
        /// The three pivoted row lists are filled and cleared in place, never replaced, by the
        /// Calculate*Rows methods. The grids read them through DynamicItems lambdas.
        /// </summary>
        private List<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>> _overlayProcessingRows = new List<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>();
        private List<BatchProcessingIngredientAnalysisPerNutrientRow> _nutrientProcessingRows = new List<BatchProcessingIngredientAnalysisPerNutrientRow>();
        private List<BatchProcessingIngredientAnalysisPerIngredientRow> _ingredientProcessingRows = new List<BatchProcessingIngredientAnalysisPerIngredientRow>();
        /// <summary>
        /// Entity lists for the navigation grids. Null means not loaded yet; the
        /// Create*NavigationGridContext methods load them on demand from Configuration.
        /// </summary>
        private List<TOverlay> _overlays;
        private List<ListNutrient> _nutrients;
        private List<ListIngredient> _ingredients;
        /// <summary>
        /// Fixed filters for the processing grids. Each one is replaced when the user selects an
        /// item in the matching navigation grid and is read through DynamicFixedFilter.
        /// </summary>
        private NorrorelFilter<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>> _overlayFilter;
        private NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> _nutrientFilter;
        private NorrorelFilter<BatchProcessingIngredientAnalysisPerIngredientRow> _ingredientFilter;
        /// <summary>
        /// Decide whether value-on-product and value-on-dry-matter columns are created; they are
        /// read when the processing grids are built.
        /// </summary>
        private bool _visibleColumnOnProduct;
        private bool _visibleColumnOnDm;


        public List<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>> OverlayProcessingRows
        {
            get { return _overlayProcessingRows; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning the
                // same list instance raises no notification, but a new list with identical content
                // does.
                if (Equals(_overlayProcessingRows, value))
                {
                    return;
                }
                _overlayProcessingRows = value;
                OnPropertyChanged(nameof(OverlayProcessingRows));
            }
        }

        public List<BatchProcessingIngredientAnalysisPerNutrientRow> NutrientProcessingRows
        {
            get { return _nutrientProcessingRows; }
            set
            {
                if (Equals(_nutrientProcessingRows, value))
                {
                    return;
                }
                _nutrientProcessingRows = value;
                OnPropertyChanged(nameof(NutrientProcessingRows));
            }
        }

        public List<BatchProcessingIngredientAnalysisPerIngredientRow> IngredientProcessingRows
        {
            get { return _ingredientProcessingRows; }
            set
            {
                if (Equals(_ingredientProcessingRows, value))
                {
                    return;
                }
                _ingredientProcessingRows = value;
                OnPropertyChanged(nameof(IngredientProcessingRows));
            }
        }

        public List<TOverlay> Overlays
        {
            get { return _overlays; }
            set
            {
                if (Equals(_overlays, value))
                {
                    return;
                }
                _overlays = value;
                OnPropertyChanged(nameof(Overlays));
            }
        }

        public List<ListNutrient> Nutrients
        {
            get { return _nutrients; }
            set
            {
                if (Equals(_nutrients, value))
                {
                    return;
                }
                _nutrients = value;
                OnPropertyChanged(nameof(Nutrients));
            }
        }

        public List<ListIngredient> Ingredients
        {
            get { return _ingredients; }
            set
            {
                if (Equals(_ingredients, value))
                {
                    return;
                }
                _ingredients = value;
                OnPropertyChanged(nameof(Ingredients));
            }
        }

        public NorrorelFilter<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>> OverlayFilter {
            get { return _overlayFilter; }
            set
            {
                if (Equals(_overlayFilter, value))
                {
                    return;
                }
                _overlayFilter = value;
                OnPropertyChanged(nameof(OverlayFilter));
            }
        }

        public NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow> NutrientFilter
        {
            get { return _nutrientFilter; }
            set
            {
                if (Equals(_nutrientFilter, value))
                {
                    return;
                }
                _nutrientFilter = value;
                OnPropertyChanged(nameof(NutrientFilter));
            }
        }

        public NorrorelFilter<BatchProcessingIngredientAnalysisPerIngredientRow> IngredientFilter
        {
            get { return _ingredientFilter; }
            set
            {
                if (Equals(_ingredientFilter, value))
                {
                    return;
                }
                _ingredientFilter = value;
                OnPropertyChanged(nameof(IngredientFilter));
            }
        }

        public bool VisibleColumnOnProduct
        {
            get { return _visibleColumnOnProduct; }
            set
            {
                if (_visibleColumnOnProduct == value)
                {
                    return;
                }
                _visibleColumnOnProduct = value;
                OnPropertyChanged(nameof(VisibleColumnOnProduct));
            }
        }

        public bool VisibleColumnOnDm
        {
            get { return _visibleColumnOnDm; }
            set
            {
                if (_visibleColumnOnDm == value)
                {
                    return;
                }
                _visibleColumnOnDm = value;
                OnPropertyChanged(nameof(VisibleColumnOnDm));
            }
        }

        public NorrorelImage ResetOverlayImage => BestmixImage.ResetOverlay;
        public NorrorelTranslateToken ResetOverlayToken => BestmixToken.UILabel_ResetOverlays;
        /// <summary>
        /// Evaluated on every read. The permission checked depends on the configuration's composed
        /// type; see CheckResetOverlaysAccess.
        /// </summary>
        public bool HasFunctionResetOverlays => CheckResetOverlaysAccess();

        /// <summary>
        /// The expression body builds a new async command on every read of the property, each
        /// wrapping ResetOverlays.
        /// </summary>
        public ICommand ResetOverlaysCommand => CommandBuilder.CreateAsync(ResetOverlays);

        public IngredientOverlayAnalysisProcessingViewModel(
            ISharedConfiguration sharedState,
            NorrorelDomainType overlayType,
            NorrorelUserSettingKey processingUserSettingKey)
            : base(sharedState)
        {
            _overlayType = overlayType;
            // Hands the grid user-setting key to the base view model.
            ProcessingUserSettingKey = processingUserSettingKey;

            // These are the view options the user can pick. Every name listed here must have a
            // branch in SetNavigationGridContext and SetProcessingGridContext, otherwise both
            // throw for it.
            OptionViewDomainTypes = new List<NorrorelDomainType>
            {
                overlayType,
                BestmixDomainType.Nutrient,
                BestmixDomainType.Ingredient
            };

            // When the user has no stored value for the show-analysis-values key, the name of
            // OnProductAndDm is used as the setting.
            var analysisSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name)
                                  ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

            VisibleColumnOnProduct = BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(analysisSetting);
            VisibleColumnOnDm = BestmixShowAnalysisValues.ShowAnalysisValueOnDm(analysisSetting);

            // Created after the base constructor because they need ClientContext and
            // SharedBusinessServices from the base. Save and both grid builders read the settings,
            // and Save uses the audit helper.
            _applicationSettings = new ApplicationSettings(ClientContext);
            _auditSessionHelper = new AuditSessionHelper(SharedBusinessServices, _applicationSettings);
        }

        /// <summary>
        /// With refreshData the entity lists are nulled so the next Create* call reloads them from
        /// Configuration. The cached navigation contexts stay, and because their item lambdas read
        /// the lists they pick up the reload.
        /// </summary>
        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            if (refreshData)
            {
                Overlays = null;
                Nutrients = null;
                Ingredients = null;
            }

            if (ViewOptionName == _overlayType.Name)
            {
                return CreateOverlayNavigationGridContext();
            }

            if (ViewOptionName == BestmixDomainType.Nutrient.Name)
            {
                return CreateNutrientNavigationGridContext();
            }

            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                return CreateIngredientNavigationGridContext();
            }

            // Any view option name other than the three registered ones ends here.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        private INorrorelGridContext CreateOverlayNavigationGridContext()
        {
            if (Overlays == null)
            {
                // Overlays come from configuration index Index3, nutrients from Index2 and
                // ingredients from Main. CalculateOverlayRows and the nutrient and ingredient row
                // calculations read the same indexes.
                Overlays = Configuration.GetEntities<TOverlay>(ConfigurationObjectIndex.Index3);
            }

            if (_overlayNavigationContext == null)
            {
                _overlayNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Overlays);

                // The handler is attached only once, when the context is created. A selection
                // replaces OverlayFilter with an equality filter on the row's OverlayId. The work
                // is synchronous; awaiting a completed task only satisfies the async delegate
                // shape.
                _overlayNavigationContext.SelectedItemChanged = async (overlay) =>
                {
                    OverlayFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>(x => x.OverlayId, overlay.Id);
                    await Task.CompletedTask;
                };
            }

            return _overlayNavigationContext;
        }

        private INorrorelGridContext CreateNutrientNavigationGridContext()
        {
            if (Nutrients == null)
            {
                Nutrients = Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
            }

            if (_nutrientNavigationContext == null)
            {
                // Nutrients use the navigation context variant that also shows a unit; overlays
                // and ingredients use the plain one.
                _nutrientNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Nutrients);

                _nutrientNavigationContext.SelectedItemChanged = async (nutrient) =>
                {
                    NutrientFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerNutrientRow>(x => x.NutrientId, nutrient.Id);
                    await Task.CompletedTask;
                };
            }

            return _nutrientNavigationContext;
        }

        private INorrorelGridContext CreateIngredientNavigationGridContext()
        {
            if (Ingredients == null)
            {
                Ingredients = Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);
            }

            if (_ingredientNavigationContext == null)
            {
                _ingredientNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Ingredients);

                _ingredientNavigationContext.SelectedItemChanged = async (ingredient) =>
                {
                    IngredientFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisPerIngredientRow>(x => x.IngredientId, ingredient.Id);
                    await Task.CompletedTask;
                };
            }

            return _ingredientNavigationContext;
        }

        /// <summary>
        /// The reason dialog appears only when both ask-reason and audit-analysis-values settings
        /// are on; cancelling it returns false before any audit session or save starts. The session
        /// covers the distinct ingredients of changed base rows. For example, changed rows (5, A)
        /// and (5, B) plus an unchanged row (7, A) give a session for ingredient 5 only. Then the
        /// inherited save runs, the session is stopped, and the save result is returned.
        /// </summary>
        public override async Task<bool> Save()
        {
            if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
            {
                var viewModel = new ReasonForChangeViewModel(ReasonForChange);
                if (!await DialogProvider.ShowDialog(viewModel, this))
                {
                    return false;
                }
            }

            await _auditSessionHelper.StartIngredientSession(BaseProcessingRows
                .Where(x => x.HasChanges)
                .Select(x => x.IngredientId)
                .Distinct());

            var saveResult = await base.Save();

            await _auditSessionHelper.StopSession();

            return saveResult;
        }

        /// <summary>
        /// Finishing the wizard step saves, including the reason dialog and audit session.
        /// </summary>
        public override Task<bool> OnFinish()
        {
            return Save();
        }

        /// <summary>
        /// Delegates the pivot to the shared helper, which receives the nutrients from Index2, the
        /// base rows and the target list it updates for the given ingredients.
        /// </summary>
        private void CalculateNutrientRows(List<int> ingredientIds)
        {
            BatchProcessingViewModelHelper.CalculateNutrientRows(ingredientIds, Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2), BaseProcessingRows, NutrientProcessingRows);
        }

        /// <summary>
        /// Builds the per-nutrient grid, where each row is one ingredient for one nutrient.
        /// Ingredient label columns sit in a fixed unnamed band, and the helper adds the value
        /// columns using the first row as the layout template. The status column is added only when
        /// statuses are in use and starts hidden.
        /// </summary>
        private void CreateNutrientProcessingGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingIngredientAnalysisPerNutrientRow>();
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            if (_applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            // Only the label fields exist at this point, so only they are moved into the fixed
            // band; value columns added by the helper afterwards are not affected.
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);

            // The visibility flags are passed as lambdas, not values, so the helper reads them
            // when it needs them.
            BatchProcessingViewModelHelper.AddOverlayFieldsForNutrientGridContext(gridContext, NutrientProcessingRows.FirstOrDefault(), NutrientProcessingValueEdited, () => VisibleColumnOnProduct, () => VisibleColumnOnDm);

            gridContext.ShowAutoFilterRow = true;

            gridContext.DynamicItems =
                    () => NutrientProcessingRows;

            gridContext.DynamicFixedFilter = () => NutrientFilter;

            gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerNutrient_Grid);

            _nutrientProcessingGridContext = gridContext;
        }

        /// <summary>
        /// Each edited cell becomes one ingredient entry with a single value for that row's
        /// nutrient. For example, editing column 1 for ingredients 5 and 7 yields two entries with
        /// one value each. The overlay id comes from the first edited row's DisplayValues at the
        /// column position counter, so listRowCell must not be empty. After the API call, only the
        /// edited ingredients' nutrient rows are recalculated.
        /// </summary>
        private async Task NutrientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int counter)
        {
            var ingredientIds = listRowCell.Select(x => ((BatchProcessingIngredientAnalysisPerNutrientRow)x.CurrentRow).IngredientId).ToList();

            var items = listRowCell
                .Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
                {
                    IngredientId = ((BatchProcessingIngredientAnalysisPerNutrientRow)x.CurrentRow).IngredientId,
                    ValueArgs = new List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg>
                        {
                            new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
                            {
                                // The cell value is unboxed to a nullable double, so a null cell
                                // becomes a null edit value.
                                NutrientId = ((BatchProcessingIngredientAnalysisPerNutrientRow)x.CurrentRow).NutrientId,
                                EditValue = (double?)x.CellValue
                            }
                        }
                })
                .ToList();

            var setValueArg = new SetIngredientAnalysisValuesBatchProcessingArg(((BatchProcessingIngredientAnalysisPerNutrientRow)listRowCell.First().CurrentRow).DisplayValues[counter].OverlayEntityId, analysisBaseName, items);

            await SetValueBatchProcessing(setValueArg);

            CalculateNutrientRows(ingredientIds);
        }

        /// <summary>
        /// Pivots base rows into one row per ingredient and overlay, each holding one display value
        /// per nutrient. An ingredient and overlay pair with no base rows and no existing row is
        /// skipped. DisplayValues keeps the order in which nutrients first appear in the base rows,
        /// and the grid columns index into it by position. For example, ingredient 5 with overlay 3
        /// and base rows for nutrients A and B gives row (5, 3) with entries [A, B]; a second run
        /// updates those two entries in place.
        /// </summary>
        private void CalculateOverlayRows(List<int> ingredientIds)
        {
            var overlays = Configuration.GetEntities<TOverlay>(ConfigurationObjectIndex.Index3);

            foreach (var ingredientId in ingredientIds)
            {
                foreach (var overlay in overlays)
                {
                    var overlayBaseRows = BaseProcessingRows
                        .Where(x => x.IngredientId == ingredientId && x.OverlayEntityId == overlay.Id)
                        .ToList();

                    var overlayRow = OverlayProcessingRows
                        .FirstOrDefault(x => x.IngredientId == ingredientId && x.OverlayId == overlay.Id);

                    // Rows found from an earlier run are reused, so the row objects the grid
                    // already shows remain the same instances.
                    if (overlayRow == null)
                    {
                        var anyRow = overlayBaseRows.FirstOrDefault();
                        if (anyRow == null)
                        {
                            continue;
                        }

                        overlayRow = new BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>
                        {
                            IngredientId = anyRow.IngredientId,
                            OverlayId = anyRow.OverlayEntityId
                        };

                        OverlayProcessingRows.Add(overlayRow);
                    }

                    foreach (var overlayBaseRow in overlayBaseRows)
                    {
                        var displayValue = overlayRow.DisplayValues.FirstOrDefault(x => x.NutrientId == overlayBaseRow.NutrientId);

                        if (displayValue == null)
                        {
                            // A new entry is created only for a nutrient this row has not seen
                            // yet, copying its ids, read-only flag, analysis base and unit system
                            // from the base row.
                            overlayRow.DisplayValues.Add(new NutrientAnalysisDisplayValue
                            {
                                NutrientId = overlayBaseRow.NutrientId,
                                IsReadOnly = overlayBaseRow.IsReadonly,
                                AnalysisBaseName = overlayBaseRow.AnalysisBaseName,
                                UnitSystemId = overlayBaseRow.UnitSystemId,
                                DisplayValueOnDryMatter = overlayBaseRow.DisplayValueOnDryMatter,
                                DisplayValueOnProduct = overlayBaseRow.DisplayValueOnProduct,
                            });
                        }
                        else
                        {
                            // Existing entries are updated through OverwriteFrom rather than
                            // replaced, so each entry keeps its position in DisplayValues and the
                            // column indices captured by the grid still match.
                            displayValue.DisplayValueOnDryMatter.OverwriteFrom(overlayBaseRow.DisplayValueOnDryMatter);
                            displayValue.DisplayValueOnProduct.OverwriteFrom(overlayBaseRow.DisplayValueOnProduct);
                        }
                    }

                    overlayRow.NotifyOfPropertyChange(nameof(CalculateOverlayRows));
                }
            }
        }

        /// <summary>
        /// Site-analysis batch processing checks the per-site reset permission; every other
        /// composed type checks the per-customer one.
        /// </summary>
        private bool CheckResetOverlaysAccess()
        {
            if (Configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis.Name)
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_ResetOverlays);
            }
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays);
        }

        /// <summary>
        /// ShowMessageBox returns a nullable result, and null (the box closed without an answer)
        /// counts as No. On Yes the processing grid is rebuilt; the set flag makes
        /// SetProcessingGridContext clear everything and call the reset API before recalculating.
        /// </summary>
        private async Task ResetOverlays()
        {
            _resetOverlaysConfirmed = DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_ResetOverlaysOfAllNutrients,
                BestmixToken.MsgBox_ResetOverlaysTitle,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question) ?? false;
            if (!_resetOverlaysConfirmed)
            {
                return;
            }

            ProcessingGridContext = await SetProcessingGridContext(_sharedState.HasPendingChanges);
        }

        /// <summary>
        /// Builds the per-overlay grid, where each row is one ingredient for one overlay. Label
        /// columns go in a fixed unnamed band. Then, for each position in the first row's
        /// DisplayValues, a nutrient band is added holding a product column, a dry-matter column,
        /// or both, depending on the visibility flags. Columns are defined by position, so every
        /// row must list its nutrients in the same order as the first row.
        /// </summary>
        private void CreateOverlayProcessingGridContext()
        {
            var gridContext = new NorrorelGridContext<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
            if (_applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription);
            }

            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(false).WithIsFixed(true);
            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);

            var calculateOverlayRow = OverlayProcessingRows.FirstOrDefault();
            if (calculateOverlayRow != null)
            {
                for (var counter = 0; counter < calculateOverlayRow.DisplayValues.Count; counter++)
                {
                    // A for-loop variable is a single variable shared by all iterations. Without
                    // this per-iteration copy, every getter, handler and decorator would read the
                    // final counter value and index past the end of DisplayValues.
                    var index = counter;

                    // The band caption joins nutrient code, description and weight base unit with
                    // " - ". For example, code X1, description Y and unit Z give "X1 - Y - Z".
                    var nutrientDescriptionLabel =
                        $"{calculateOverlayRow.DisplayValues[counter].Nutrient.Code} - {calculateOverlayRow.DisplayValues[counter].Nutrient.DescriptionOrNoDescription} - {calculateOverlayRow.DisplayValues[counter].NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription}";

                    var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(nutrientDescriptionLabel)).WithAllowMoving(false).WithIsDynamic(true);
                    gridContext.GridBands.Add(band);

                    if (VisibleColumnOnProduct)
                    {
                        var gridField = gridContext.AddFieldNumeric(
                            BestmixToken.Field_ValueOnProduct,
                            x => x.DisplayValues[index].DisplayValueOnProduct.Value,
                            true, x => x.DisplayValues[index].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                                                   .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>(x => x.DisplayValues[index].IsReadOnly)
                                                   .WithIsSortable(false)
                                                   .WithAllowMoving(false);

                        // The edit handler receives the analysis base of this column and the
                        // nutrient position, which OverlayProcessingValueEdited uses to find the
                        // nutrient id.
                        gridField.OnGridCellsUserEdited = (x) => OverlayProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name, index);

                        // The cell colour is computed from the display value at this column's
                        // position, and the second lambda selects the OverlayMode value passed
                        // along with the decorator.
                        gridField.WithDecorator<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>(x => OverlayProcessingValueDecorating(x.CurrentRow.DisplayValues[index]), y => y.DisplayValues[index].DisplayValueOnProduct.OverlayMode);

                        gridField.Band = band;
                    }

                    if (VisibleColumnOnDm)
                    {
                        var gridField = gridContext.AddFieldNumeric(
                            BestmixToken.Field_ValueOnDryMatter,
                            x => x.DisplayValues[index].DisplayValueOnDryMatter.Value,
                            true, x => x.DisplayValues[index].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                                                   .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>(x => x.DisplayValues[index].IsReadOnly)
                                                   .WithIsSortable(false)
                                                   .WithAllowMoving(false);

                        gridField.OnGridCellsUserEdited = (x) => OverlayProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, index);

                        gridField.WithDecorator<BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>>(x => OverlayProcessingValueDecorating(x.CurrentRow.DisplayValues[index]), y => y.DisplayValues[index].DisplayValueOnDryMatter.OverlayMode);

                        gridField.Band = band;
                    }
                }

                // These settings are applied only when at least one overlay row exists. With no
                // rows, the context holds only the label fields and their band.
                gridContext.ShowAutoFilterRow = true;

                gridContext.DynamicItems =
                    () => OverlayProcessingRows;

                gridContext.DynamicFixedFilter = () => OverlayFilter;

                gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerOverlay_Grid);
            }

            _overlayProcessingGridContext = gridContext;
        }

        /// <summary>
        /// Each edited cell becomes one ingredient entry with a single value, whose nutrient is
        /// taken from that row's DisplayValues at the column position counter. The overlay id sent
        /// is the OverlayId of the first edited row, so listRowCell must not be empty. Afterwards
        /// only the edited ingredients' overlay rows are recalculated, updating their display
        /// values in place.
        /// </summary>
        private async Task OverlayProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int counter)
        {
            var ingredientIds = listRowCell.Select(x => ((BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>)x.CurrentRow).IngredientId).ToList();

            var items = listRowCell
                .Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
                {
                    IngredientId = ((BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>)x.CurrentRow).IngredientId,
                    ValueArgs = new List<SetIngredientAnalysisValuesBatchProcessingArg.ValueArg>
                    {
                        new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
                        {
                            NutrientId = ((BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>)x.CurrentRow).DisplayValues[counter].NutrientId,
                            EditValue = (double?)x.CellValue
                        }
                    }
                })
                .ToList();

            var setValueArg = new SetIngredientAnalysisValuesBatchProcessingArg(((BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay>)listRowCell.First().CurrentRow).OverlayId, analysisBaseName, items);

            await SetValueBatchProcessing(setValueArg);

            CalculateOverlayRows(ingredientIds);
        }

        /// <summary>
        /// Reads the product value when the display value's AnalysisBaseName equals the OnProduct
        /// name; any other name reads the dry-matter value. A value with neither flag gets a
        /// decoration with no background colour set.
        /// </summary>
        private NorrorelGridCellDecoration OverlayProcessingValueDecorating(NutrientAnalysisDisplayValue displayValue)
        {
            var result = new NorrorelGridCellDecoration();
            var analysisDisplayValue = displayValue.AnalysisBaseName == BestmixAnalysisBase.OnProduct.Name
                                        ? displayValue.DisplayValueOnProduct
                                        : displayValue.DisplayValueOnDryMatter;

            // An own overlay takes priority: when both flags are set, the cell is shown in
            // yellow.
            if (analysisDisplayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Overlay))
            {
                result.BackgroundColor = BestmixColor.GridCellColorYellow;
            }
            else if (analysisDisplayValue.OverlayMode.HasFlag(AnalysisOverlayMode.Inherited))
            {
                result.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
            }
            return result;
        }

        /// <summary>
        /// A refresh or a confirmed reset drops all three cached grid contexts and clears the row
        /// lists in place. After any reset, the active view recalculates its rows for the selected
        /// ingredients in ObjectCollection1 on every call, even when its grid context is cached, so
        /// the grid always reflects the current BaseProcessingRows. A context is built only when
        /// missing.
        /// </summary>
        protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            if (refreshData || _resetOverlaysConfirmed)
            {
                _overlayProcessingGridContext = null;
                _nutrientProcessingGridContext = null;
                _ingredientProcessingGridContext = null;

                OverlayProcessingRows.Clear();
                NutrientProcessingRows.Clear();
                IngredientProcessingRows.Clear();
            }

            if (_resetOverlaysConfirmed)
            {
                // The flag is cleared before the call, so a later rebuild does not repeat the
                // reset.
                _resetOverlaysConfirmed = false;
                var ingredientSelectionsResult = await ExecuteFunction(
                    ApiFunction.ResetIngredientOverlayValuesBatchProcessing,
                    Configuration,
                    new FunctionArgument().WithBool(true));

                // The reset call returns the recalculated base rows as JSON. They replace
                // BaseProcessingRows, which the pivot below then reads.
                BaseProcessingRows = ingredientSelectionsResult.Result.Json.FromJson<List<BatchProcessingIngredientAnalysisBaseRow>>();
            }

            if (ViewOptionName == _overlayType.Name)
            {
                CalculateOverlayRows(Configuration.Selections.ObjectCollection1.EntityIds.ToList());

                if (_overlayProcessingGridContext == null)
                {
                    CreateOverlayProcessingGridContext();
                }

                return _overlayProcessingGridContext;
            }

            if (ViewOptionName == BestmixDomainType.Nutrient.Name)
            {
                CalculateNutrientRows(Configuration.Selections.ObjectCollection1.EntityIds.ToList());

                if (_nutrientProcessingGridContext == null)
                {
                    CreateNutrientProcessingGridContext();
                }

                return _nutrientProcessingGridContext;
            }

            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                CalculateIngredientRows(Configuration.Selections.ObjectCollection1.EntityIds.ToList());

                if (_ingredientProcessingGridContext == null)
                {
                    CreateIngredientProcessingGridContext();
                }

                return _ingredientProcessingGridContext;
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Delegates the per-ingredient pivot to the shared helper, using the nutrients from
        /// Index2, the base rows and the target list.
        /// </summary>
        private void CalculateIngredientRows(List<int> ingredientIds)
        {
            BatchProcessingViewModelHelper.CalculateIngredientRows(ingredientIds, Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2), BaseProcessingRows, IngredientProcessingRows);
        }

        /// <summary>
        /// Builds the per-ingredient grid, where each row is one nutrient of an ingredient. The
        /// nutrient code, description, hidden extended description and unit are fixed columns, and
        /// the helper adds the value columns using the first row as the template.
        /// </summary>
        private void CreateIngredientProcessingGridContext()
        {
            var emptyGridContext = new NorrorelGridContext<BatchProcessingIngredientAnalysisPerIngredientRow>();
            emptyGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code).WithIsFixed(true);
            emptyGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText).WithIsFixed(true);
            emptyGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsFixed(true).WithIsVisible(false);
            emptyGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription).WithIsFixed(true);

            BatchProcessingViewModelHelper.AddOverlayFieldsForIngredientGridContext(emptyGridContext, IngredientProcessingRows.FirstOrDefault(), IngredientProcessingValueEdited, () => VisibleColumnOnProduct, () => VisibleColumnOnDm);

            emptyGridContext.ShowAutoFilterRow = true;

            emptyGridContext.DynamicItems =
                    () => IngredientProcessingRows;

            emptyGridContext.DynamicFixedFilter = () => IngredientFilter;

            emptyGridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerIngredient_Grid);

            _ingredientProcessingGridContext = emptyGridContext;
        }

        /// <summary>
        /// Cells are grouped by ingredient, so each ingredient is sent once with all its edited
        /// nutrients. For example, cells (5, A), (5, B) and (7, A) give two entries: 5 with [A, B]
        /// and 7 with [A]. The overlay id comes from the first row's DisplayValues at the column
        /// position counter. The recalculation receives the ungrouped ingredient ids, so an id can
        /// appear more than once, as in 5, 5, 7.
        /// </summary>
        private async Task IngredientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int counter)
        {
            var ingredientIds = listRowCell.Select(x => ((BatchProcessingIngredientAnalysisPerIngredientRow)x.CurrentRow).IngredientId).ToList();

            var items = listRowCell
                .GroupBy(x => ((BatchProcessingIngredientAnalysisPerIngredientRow)x.CurrentRow).IngredientId)
                .Select(group => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
                {
                    IngredientId = ((BatchProcessingIngredientAnalysisPerIngredientRow)group.First().CurrentRow).IngredientId,
                    ValueArgs = group
                        .Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
                        {
                            NutrientId = ((BatchProcessingIngredientAnalysisPerIngredientRow)x.CurrentRow).NutrientId,
                            EditValue = (double?)x.CellValue
                        })
                        .ToList()
                })
                .ToList();

            var setValueArg = new SetIngredientAnalysisValuesBatchProcessingArg(((BatchProcessingIngredientAnalysisPerIngredientRow)listRowCell.First().CurrentRow).DisplayValues[counter].OverlayEntityId, analysisBaseName, items);

            await SetValueBatchProcessing(setValueArg);

            CalculateIngredientRows(ingredientIds);
        }
    }
}
