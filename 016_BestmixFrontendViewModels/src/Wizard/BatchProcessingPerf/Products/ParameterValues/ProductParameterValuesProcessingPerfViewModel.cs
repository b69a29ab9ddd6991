/*
 * Drives a wizard page where values, targets, minimums and maximums of product parameters are
 * edited in bulk and then saved in one call. When the page activates, it asks the server for one
 * row per product and parameter pair from the shared selections, and it snapshots each row. The
 * user then switches between a per-product view and a per-parameter view: a navigation grid picks
 * one product or parameter, and a filter limits the shared row list to it. Each cell edit is sent
 * to the server at once. The rows it returns are merged into the loaded rows or into a separate
 * list of extra rows. Save sends every changed loaded row together with all the extra rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Helpers.Formulas.PushPull;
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
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products.ParameterValues
{
    public class ProductParameterValuesProcessingPerfViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
    {
        /// <summary>
        /// Permission flags are read once in the constructor and decide which value columns are
        /// editable; a permission change is not seen until a new instance is built.
        /// </summary>
        private readonly bool _hasManageResultParametersValues;
        private readonly bool _hasManageResultParametersTargets;
        private readonly bool _hasManageResultParametersMinMax;
        private readonly ISharedConfiguration _sharedConfiguration;
        private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
        private readonly ReplaceParametersHelper _replaceHelper;
        /// <summary>
        /// Stays false until the first activation has loaded rows. While false, ViewChanged and
        /// SetNavigationGridContext force a full rebuild.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Data type name of the parameter that the parameter processing grid was last built for;
        /// DataTypeChanged compares against it.
        /// </summary>
        private string _currentDataTypeName;
        /// <summary>
        /// Every settable property below follows the same pattern: an equal value returns early, so
        /// OnPropertyChanged fires only on a real change.
        /// </summary>
        public INorrorelFormContext OptionViewContext
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        public INorrorelGridContext NavigationGridContext
        {
            get => field;
            private set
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
        /// Cached navigation contexts, built on first use and reused across view switches; they
        /// read Products or Parameters through a lambda, so reloading those lists does not require
        /// a new context.
        /// </summary>
        private NorrorelGridContext<ListProduct> _productNavigationContext;
        private NorrorelGridContext<ListParameter> _parameterNavigationContext;
        public INorrorelGridContext ParametersProcessingGridContext
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }


        public INorrorelGridContext ProductsProcessingGridContext
        {
            get => field;
            private set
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
        /// All rows loaded for the selected products and parameters; both processing grids read
        /// this one list and show different slices of it through their fixed filters.
        /// </summary>
        public List<BatchProcessingProductParameterRow> ProcessingRows
        {
            get => field;
            private set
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
        /// Rows returned by the server for the most recent edit; null until the first edit, and
        /// replaced by every edit.
        /// </summary>
        public List<BatchProcessingProductParameterRow> ProcessingRowsToUpdate
        {
            get => field;
            private set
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
        /// Rows the server returned for an edit whose Id is not among ProcessingRows, kept by Id
        /// across edits; Save sends all of them unconditionally.
        /// </summary>
        public List<BatchProcessingProductParameterRow> ProcessingRowsFromExpressions
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

        public string ViewOptionName
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }
                field = value;
                OnPropertyChanged();
            }
        }

        public bool IsViewPerParametersActive
        {
            get => field;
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

        public bool IsViewPerProductsActive
        {
            get => field;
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
        /// Holds the two choices of the view lookup, Product and Parameter; their Name values are
        /// what ViewOptionName is compared against.
        /// </summary>
        public List<NorrorelDomainType> OptionViewDomainTypes
        {
            get => field;
            private set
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
        /// Null means "reload from the shared selections on next use"; SetNavigationGridContext
        /// nulls both lists when a refresh is needed.
        /// </summary>
        public List<ListProduct> Products
        {
            get => field;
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

        public List<ListParameter> Parameters
        {
            get => field;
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
        /// Fixed filter of the product processing grid, set to the selected product's Id whenever
        /// the product navigation selection changes.
        /// </summary>
        public NorrorelFilter<BatchProcessingProductParameterRow> ProductFilter
        {
            get => field;
            private set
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
        /// Fixed filter of the parameter processing grid, set to the selected parameter's Id
        /// whenever the parameter navigation selection changes.
        /// </summary>
        public NorrorelFilter<BatchProcessingProductParameterRow> ParameterFilter
        {
            get => field;
            private set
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
        /// True when the selected parameter's data type name differs from the one the parameter
        /// grid was built for. With no selected parameter, the right side is null, so the result is
        /// true once a grid has been built.
        /// </summary>
        public bool DataTypeChanged => _currentDataTypeName != _parameterNavigationContext?.SelectedItem?.DataType.Name;

        /// <summary>
        /// Only ProcessingRows and ProcessingRowsFromExpressions get empty lists here;
        /// ProcessingRowsToUpdate stays null until an edit gets a server response.
        /// </summary>
        public ProductParameterValuesProcessingPerfViewModel(ISharedConfiguration sharedState)
        {
            _hasManageResultParametersValues = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterValues, false);
            _hasManageResultParametersTargets = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterTargets, false);
            _hasManageResultParametersMinMax = Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterMinMax, false);
            _sharedConfiguration = sharedState;
            _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);
            // The replace helper gets ProcessingValueEdited as its callback, so a column-wide
            // replace of field list values goes through the same server path as single cell edits.
            _replaceHelper = new ReplaceParametersHelper(ProcessingValueEdited);
            OptionViewDomainTypes = new List<NorrorelDomainType> {BestmixDomainType.Product, BestmixDomainType.Parameter};
            ProcessingRows = new();
            ProcessingRowsFromExpressions = new();
        }

        public override Task OnInitialized()
        {
            CreateOptionViewContext();
            return base.OnInitialized();
        }

        /// <summary>
        /// Rows are reloaded only on the first activation or when the shared configuration reports
        /// pending changes; otherwise edits already made on this page survive leaving and
        /// returning.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
            if (_sharedConfiguration.HasPendingChanges || _isInitialized == false)
            {
                // Rows must be loaded before ViewChanged, because ViewChanged selects the first
                // navigation item and the processing grids filter the loaded rows by that
                // selection.
                await CalculateBatchProcessingRows();
                // Passing the current ViewOptionName still takes effect here: the pending or
                // not-yet-initialized state that let this branch run also satisfies ViewChanged's
                // own condition. For that reason the two flags are reset only afterwards.
                await ViewChanged(ViewOptionName);
                _isInitialized = true;
                _sharedConfiguration.HasPendingChanges = false;
                // The processing grids are rebuilt last. The parameter grid reads the selected
                // item of the parameter navigation context to pick its columns, so that selection
                // has to exist first.
                ProductsProcessingGridContext = CreateProductProcessingGridContext();
                ParametersProcessingGridContext = CreateParameterProcessingGridContext();
            }
        }

        /// <summary>
        /// Starts in the per-parameter view and builds a one-field form bound to ViewOptionName,
        /// whose lookup offers the entries of OptionViewDomainTypes and calls ViewChanged on
        /// change.
        /// </summary>
        private void CreateOptionViewContext()
        {
            ViewOptionName = BestmixDomainType.Parameter.Name;

            NorrorelFormContext<ProductParameterValuesProcessingPerfViewModel> optionViewContext = new();
            optionViewContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName, OptionViewDomainTypes, ViewChanged, DisplayWidth.Small, false);
            optionViewContext.Entity = this;
            optionViewContext.LabelWidth = 100;
            OptionViewContext = optionViewContext;
        }

        /// <summary>
        /// Requests rows for every pair of entity ids in ObjectCollection2 and ObjectCollection3 of
        /// the shared selections; the ids are passed as sets, so duplicates are dropped before
        /// sending.
        /// </summary>
        private async Task CalculateBatchProcessingRows()
        {
            CalculateBatchProcessingProductParameterRowsArg arguments = new(_sharedConfiguration.Configuration.Selections.ObjectCollection2.EntityIds.ToHashSet(),
                _sharedConfiguration.Configuration.Selections.ObjectCollection3.EntityIds.ToHashSet());
            List<BatchProcessingProductParameterRow> batchProcessingRows = (await ExecuteFunction(ApiFunction.CalculateBatchProcessingProductParameterRows,
                new Configuration(), arguments)).Result.Json
                .FromJson<List<BatchProcessingProductParameterRow>>();
            // The existing list is refilled in place instead of being replaced, so the property
            // setter is not involved and the list instance read by the grids stays the same.
            ProcessingRows.Clear();
            ProcessingRows.AddRange(batchProcessingRows);
            // Each row is snapshotted right after loading; Save later sends only loaded rows whose
            // HasChanges is true.
            ProcessingRows.ForEach(x => x.SetSnapshot());
        }

        /// <summary>
        /// Does nothing unless data must be refreshed or the chosen view differs from the current
        /// one. Example: if ViewOptionName is "Parameter" and the same value is chosen again after
        /// initialization with no pending changes, no grid is rebuilt.
        /// </summary>
        private Task ViewChanged(string viewOptionName)
        {
            if (_sharedConfiguration.HasPendingChanges || !_isInitialized || ViewOptionName != viewOptionName)
            {
                ViewOptionName = viewOptionName;
                // Exactly one of the two flags is true for a valid view name.
                IsViewPerParametersActive = ViewOptionName == BestmixDomainType.Parameter.Name;
                IsViewPerProductsActive = ViewOptionName == BestmixDomainType.Product.Name;
                // The navigation lists are reloaded from the selections only on first load or when
                // there are pending changes; a plain view switch reuses the loaded lists.
                NavigationGridContext = SetNavigationGridContext(!_isInitialized || _sharedConfiguration.HasPendingChanges);
                if (NavigationGridContext is not null)
                {
                    // The first navigation item, or null if the list is empty, becomes both
                    // current and selected item, so the processing grid starts filtered to that
                    // item.
                    NavigationGridContext.CurrentItem = NavigationGridContext.SelectedItem = NavigationGridContext.DynamicItems.Compile().Invoke()
                        .Cast<object>()
                        .FirstOrDefault();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the cached or newly built navigation context for the active view. Any view name
        /// other than Product or Parameter throws.
        /// </summary>
        private INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            if (refreshData)
            {
                Products = null;
                Parameters = null;
            }

            if (ViewOptionName == BestmixDomainType.Product.Name)
            {
                return CreateProductNavigationGridContext();
            }

            if (ViewOptionName == BestmixDomainType.Parameter.Name)
            {
                return CreateParameterNavigationContext();
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Lazily loads the ListProduct objects of ObjectCollection2 and, on first call only,
        /// builds the navigation context and hooks its selection handler.
        /// </summary>
        private INorrorelGridContext CreateProductNavigationGridContext()
        {
            if (Products is null)
            {
                Products = _sharedConfiguration.Configuration.Selections.ObjectCollection2.ListObjects.OfType<ListProduct>().ToList();
            }

            if (_productNavigationContext is null)
            {
                _productNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => Products);
                _productNavigationContext.SelectedItemChanged = product =>
                {
                    // Selecting a product only swaps the fixed filter; the product processing grid
                    // keeps its columns because they adapt to each row's data type.
                    ProductFilter = new NorrorelFilter<BatchProcessingProductParameterRow>(x => x.ProductId, product.Id);
                    return Task.CompletedTask;
                };
            }

            return _productNavigationContext;
        }

        /// <summary>
        /// Lazily loads the ListParameter objects of ObjectCollection3 and, on first call only,
        /// builds a navigation context that also shows units.
        /// </summary>
        private INorrorelGridContext CreateParameterNavigationContext()
        {
            if (Parameters is null)
            {
                Parameters = _sharedConfiguration.Configuration.Selections.ObjectCollection3.ListObjects.OfType<ListParameter>().ToList();
            }

            if (_parameterNavigationContext is null)
            {
                _parameterNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => Parameters);
                _parameterNavigationContext.SelectedItemChanged = parameter =>
                {
                    ParametersProcessingGridContext = null; // to trigger redrawing of the grid
                    ParametersProcessingGridContext = CreateParameterProcessingGridContext(); // to recreate fields based on data type
                    // The filter is set after the grid is rebuilt, so the new grid's
                    // DynamicFixedFilter lambda picks up the newly selected parameter.
                    ParameterFilter = new NorrorelFilter<BatchProcessingProductParameterRow>(x => x.ParameterId, parameter.Id);
                    return Task.CompletedTask;
                };
            }

            return _parameterNavigationContext;
        }

        /// <summary>
        /// Per-product view: one row per parameter of the selected product. A product can mix
        /// parameter data types, so the value columns are variable-type fields that render each row
        /// by its own DataType, ListValues and NumberOfDecimals.
        /// </summary>
        private NorrorelGridContext<BatchProcessingProductParameterRow> CreateProductProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingProductParameterRow> context = new()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            NorrorelGridBand emptyBand = new(NorrorelTranslateToken.Empty) { AllowMoving = false };
            NorrorelGridBand emptyBand2 = new(NorrorelTranslateToken.Empty) { AllowMoving = false };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText)
                .WithIsVisible(false);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Parameter.Folder.DisplayValue);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.VisualDataTypeName);
            context.AddFieldCheckBox(BestmixToken.Field_FieldList, x => x.Parameter.IsFieldList, false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_UnitType, x => x.Unit.DomainSubType.DisplayValue);
            // At this point only the descriptive label columns exist, so this assigns exactly
            // those to the first band; the editable columns added next go to the second band.
            context.GridFields.ForEach(x => x.Band = emptyBand);
            context.GridBands.Add(emptyBand);
            context.AddBandSeparator = true;

            // Editable only with the values permission; an edit passes the single cell to
            // ProcessingValueEdited as a one-element list, tagged with the Value field name that
            // selects the parameter type.
            context.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersValues, x => ProcessingValueEdited([x], nameof(NorrorelTranslateToken.Field_Value)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.VisualValue))).WithBand(emptyBand2);
            context.AddFieldVariableType("paramtarget", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersTargets, x => ProcessingValueEdited([x], nameof(BestmixToken.Field_Target)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithBand(emptyBand2);
            // Minimum and maximum become read-only per row for parameters that are neither numeric
            // nor price, even when the min/max permission is granted.
            context.AddFieldVariableType("paramminimum", BestmixToken.Field_Minimum, x => x.MinimumVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersMinMax, x => ProcessingValueEdited([x], nameof(BestmixToken.Field_Minimum)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithDynamicIsReadonly<BatchProcessingProductParameterRow>(x => x.IsNotNumericAndNotPriceParameter)
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.MinimumVisualValue))).WithBand(emptyBand2);
            context.AddFieldVariableType("parammaximum", BestmixToken.Field_Maximum, x => x.MaximumVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersMinMax, x => ProcessingValueEdited([x], nameof(BestmixToken.Field_Maximum)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithDynamicIsReadonly<BatchProcessingProductParameterRow>(x => x.IsNotNumericAndNotPriceParameter)
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.MaximumVisualValue))).WithBand(emptyBand2);
            context.GridBands.Add(emptyBand2);

            // The grid always reads the full shared row list; the product filter narrows it, so
            // edits merged into ProcessingRows show up without rebuilding the grid.
            context.DynamicItems = () => ProcessingRows;
            context.EnableCustomRowColoring = true;
            context.DynamicFixedFilter = () => ProductFilter;
            return context;
        }

        /// <summary>
        /// Per-parameter view: one row per product for the selected parameter. All rows share one
        /// data type, so the value columns are chosen by the selected parameter's data type name.
        /// </summary>
        private NorrorelGridContext<BatchProcessingProductParameterRow> CreateParameterProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingProductParameterRow> context = new()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };
            ApplicationSettings appSettings = new(ClientContext);
            context.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

            NorrorelGridBand emptyBand = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            NorrorelGridBand emptyBand2 = new(NorrorelTranslateToken.NullToken) { AllowMoving = false };
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Product.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Product.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Product.ExtendedDescriptionText)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Product.SiteDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Product.Customer.DescriptionOrNoDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (int?)x.Product.Version);
            // The status column is added only when the application setting enables statuses, and
            // even then it starts hidden.
            if (appSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Product.Status.DescriptionOrNoDescription)
                    .WithIsVisible(false);
            }

            context.GridFields.ForEach(x => x.Band = emptyBand);
            context.GridBands.Add(emptyBand);
            context.AddBandSeparator = true;

            // These fields are passed to the numeric decorators as bound fields, with the intent
            // that the decoration is refreshed when minimum, maximum or the overwritten flag
            // changes.
            Expression<Func<BatchProcessingProductParameterRow, object>>[] boundFields =
            [
                x => x.MinimumVisualValue,
                x => x.MaximumVisualValue,
                x => x.IsFrameworkValueOverwritten
            ];
            // Recorded so that DataTypeChanged can tell whether a later selection needs different
            // columns. This line requires a selected parameter in the parameter navigation
            // context.
            _currentDataTypeName = _parameterNavigationContext.SelectedItem.DataType.Name;
            // Price and Numeric share numeric columns, and the four field list types share
            // variable-type columns. A data type name not listed adds no value columns at all,
            // leaving only the product labels.
            switch (_currentDataTypeName)
            {
                case "Price":
                case "Numeric":
                    CreateNumericProcessingGridContext(context, emptyBand2, boundFields);
                    break;
                case "Date":
                    CreateDateProcessingGridContext(context, emptyBand2);
                    break;
                case "Bool":
                    CreateBooleanProcessingGridContext(context, emptyBand2);
                    break;
                case "Text":
                    CreateTextProcessingGridContext(context, emptyBand2);
                    break;
                case "MultiLanguageText":
                    CreateMutiLanguageTextProcessingGridContext(context, emptyBand2);
                    break;
                case "MultiLanguageTextFieldList":
                case "NumericFieldList":
                case "PriceFieldList":
                case "TextFieldList":
                    CreateFieldListProcessingGridContext(context, emptyBand2);
                    break;
            }

            context.GridBands.Add(emptyBand2);
            context.DynamicItems = () => ProcessingRows;
            context.EnableCustomRowColoring = true;
            context.DynamicFixedFilter = () => ParameterFilter;
            return context;
        }

        /// <summary>
        /// Numeric and price parameters get value, target, minimum and maximum columns, each gated
        /// by its own permission and formatted with the row's NumberOfDecimals.
        /// </summary>
        private void CreateNumericProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2,
            Expression<Func<BatchProcessingProductParameterRow, object>>[] boundFields)
        {
            // These numeric fields pass the edited cells as a list straight through, so a
            // multi-cell edit reaches the server in one ProcessingValueEdited call.
            context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.NumericVisualValue, _hasManageResultParametersValues, x => x.NumberOfDecimals,
                    x => ProcessingValueEdited(x, nameof(NorrorelTranslateToken.Field_Value)))
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.VisualValue)), boundFields).WithBand(emptyBand2);

            context.AddFieldNumeric(BestmixToken.Field_Target, x => x.TargetNumericVisualValue, _hasManageResultParametersTargets, x => x.NumberOfDecimals,
                    x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Target)))
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.VisualValue)), boundFields).WithBand(emptyBand2);

            context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.MinimumNumericVisualValue, _hasManageResultParametersMinMax, x => x.NumberOfDecimals,
                    x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Minimum)))
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.VisualValue)), boundFields).WithBand(emptyBand2);

            context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.MaximumNumericVisualValue, _hasManageResultParametersMinMax, x => x.NumberOfDecimals,
                    x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Maximum)))
                .WithDecorator(x => ParameterRestrictionsDecorator(x, nameof(BatchProcessingProductParameterRow.VisualValue)), boundFields).WithBand(emptyBand2);
        }

        /// <summary>
        /// Date parameters get only value and target columns; each edit is wrapped as a single-cell
        /// list.
        /// </summary>
        private void CreateDateProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2)
        {
            context.AddFieldDate(NorrorelTranslateToken.Field_Value, x => x.DateVisualValue, _hasManageResultParametersValues)
                .WithBand(emptyBand2).OnGridCellUserEdited = x => ProcessingValueEdited([x], nameof(NorrorelTranslateToken.Field_Value));
            context.AddFieldDate(BestmixToken.Field_Target, x => x.TargetDateVisualValue, _hasManageResultParametersTargets)
                .WithBand(emptyBand2).OnGridCellUserEdited = x => ProcessingValueEdited([x], nameof(BestmixToken.Field_Target));
        }

        /// <summary>
        /// Boolean, text and multi-language text columns below use the multi-cell edit callback, so
        /// several edited cells are handled in one call.
        /// </summary>
        private void CreateBooleanProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2)
        {
            context.AddFieldCheckBox(NorrorelTranslateToken.Field_Value, x => x.BoolVisualValue, _hasManageResultParametersValues)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(NorrorelTranslateToken.Field_Value));
            context.AddFieldCheckBox(BestmixToken.Field_Target, x => x.TargetBoolVisualValue, _hasManageResultParametersTargets)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Target));
        }

        private void CreateTextProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2)
        {
            context.AddFieldText(NorrorelTranslateToken.Field_Value, x => x.TextVisualValue, _hasManageResultParametersValues)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(NorrorelTranslateToken.Field_Value));
            context.AddFieldText(BestmixToken.Field_Target, x => x.TargetTextVisualValue, _hasManageResultParametersTargets)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Target));
        }

        private void CreateMutiLanguageTextProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2)
        {
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Value, x => x.MultiLanguageTextVisualValue, _hasManageResultParametersValues)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(NorrorelTranslateToken.Field_Value));
            context.AddFieldMultiLanguage(BestmixToken.Field_Target, x => x.TargetMultiLanguageTextVisualValue, _hasManageResultParametersTargets)
                .WithBand(emptyBand2).OnGridCellsUserEdited = x => ProcessingValueEdited(x, nameof(BestmixToken.Field_Target));
        }

        /// <summary>
        /// Field list parameters also support replacing a whole column's values, routed through
        /// ReplaceFieldListParameterValues with the token that names the edited column.
        /// </summary>
        private void CreateFieldListProcessingGridContext(NorrorelGridContext<BatchProcessingProductParameterRow> context, NorrorelGridBand emptyBand2)
        {
            context.AddFieldVariableType("paramvalue", NorrorelTranslateToken.Field_Value, x => x.VisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersValues, x => ProcessingValueEdited([x], nameof(NorrorelTranslateToken.Field_Value)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithBand(emptyBand2).OnColumnReplaceValues = rows => ReplaceFieldListParameterValues(rows, NorrorelTranslateToken.Field_Value);
            context.AddFieldVariableType("paramtarget", BestmixToken.Field_Target, x => x.TargetVisualValue, x => x.DataType, x => x.ListValues, x => x.NumberOfDecimals, 2000,
                    _hasManageResultParametersTargets, x => ProcessingValueEdited([x], nameof(BestmixToken.Field_Target)),
                    settingForListValuesGrid: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout),
                    settingForListValuesLookup: UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup))
                .WithBand(emptyBand2).OnColumnReplaceValues = rows => ReplaceFieldListParameterValues(rows, BestmixToken.Field_Target);
        }

        /// <summary>
        /// Ignores anything in rows that is not a processing row; an empty result does nothing. The
        /// first row's ListValues serve as the choice list for all rows, which fits the
        /// per-parameter view, where every row belongs to the same parameter.
        /// </summary>
        public async Task ReplaceFieldListParameterValues(IList rows, NorrorelTranslateToken displayToken)
        {
            var processingRows = rows.OfType<BatchProcessingProductParameterRow>().ToList();
            if (processingRows.Any() == false)
            {
                return;
            }

            await _replaceHelper.ReplaceFieldListParameterValues(processingRows, displayToken, processingRows[0].ListValues);
        }

        /// <summary>
        /// Handles one edit of one or more cells: it maps the column to a parameter type, checks
        /// push-pull clearing per row, collects framework constraint data, sends everything in one
        /// server call and then merges the result into the rows.
        /// </summary>
        private async Task ProcessingValueEdited(List<RowCellValue> rowCells, string fieldName)
        {
            ParameterType parameterType = default;
            // The field names are the token member names passed by the grid callbacks; any other
            // name throws before anything is sent.
            switch (fieldName)
            {
                case nameof(NorrorelTranslateToken.Field_Value):
                    parameterType = ParameterType.Value;
                    break;
                case nameof(BestmixToken.Field_Target):
                    parameterType = ParameterType.Target;
                    break;
                case nameof(BestmixToken.Field_Minimum):
                    parameterType = ParameterType.Minimum;
                    break;
                case nameof(BestmixToken.Field_Maximum):
                    parameterType = ParameterType.Maximum;
                    break;
                default:
                    throw new NotImplementedException($"Field {fieldName} is not supported!");
            }

            object? value = null;
            // Keyed by product id, each entry holds a one-entry map from parameter id to the new
            // cell value. Example: editing product 7, parameter 3 to 12.5 gives {7: {3: 12.5}}.
            Dictionary<int, Dictionary<int, object?>> valueByParameterIdByProductId = new();
            List<ParameterValue> frameworkParameterValues = new();
            List<ProductParameterWithFrameworkValueOverwritten> productParameters = new();
            foreach (RowCellValue rowCell in rowCells)
            {
                BatchProcessingProductParameterRow parameterValue = (BatchProcessingProductParameterRow) rowCell.CurrentRow;
                value = rowCell.CellValue;
                valueByParameterIdByProductId.Add(parameterValue.ProductId, new Dictionary<int, object?> {{ parameterValue.ParameterId, rowCell.CellValue }});
                // Decides once per row whether a push-pull framework override applies; the result
                // feeds both the clearing check and the constraint lookup.
                bool isFrameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(parameterValue, true);

                // If the clearing handler returns false for any row, the whole edit is abandoned
                // with nothing sent, including the rows already collected.
                if (FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForParameters(this, value, rowCell.OldCellValue, parameterValue,
                        isFrameworkOverrideApplicable, parameterType) == false)
                {
                    return;
                }

                // Looks up the framework constraint value and the overwritten flag for this row
                // through the cache helper created in the constructor.
                var (frameworkParameterValue, isFrameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForParameters(
                    parameterValue, _formulaPushPullFrameworkCacheHelper, isFrameworkOverrideApplicable, rowCell.CellValue);
                // Only non-null framework values are sent; the overwritten flag is recorded for
                // every row regardless.
                if (frameworkParameterValue != null)
                {
                    frameworkParameterValues.Add(frameworkParameterValue);
                }

                productParameters.Add(new ProductParameterWithFrameworkValueOverwritten(parameterValue.ParameterId, parameterValue.ProductId, isFrameworkValueOverwritten));
            }

            // The product ids sent are those of ObjectCollection2 from the shared selections, not
            // only the products of the edited rows.
            SetProductParameterValueBatchProcessingArg arguments = new(productParameters,
                _sharedConfiguration.Configuration.Selections.ObjectCollection2.EntityIds.ToHashSet(), parameterType, valueByParameterIdByProductId, frameworkParameterValues);
            await SetProductParameterValue(arguments);
            // Runs after the await, so ProcessingRowsToUpdate holds this edit's response when the
            // merge starts.
            UpdateProcessingRows(parameterType);
        }

        /// <summary>
        /// Sends the edit and stores the returned rows. Rows whose Id is not among ProcessingRows
        /// are merged into ProcessingRowsFromExpressions; the rest are left for
        /// UpdateProcessingRows.
        /// </summary>
        private async Task SetProductParameterValue(SetProductParameterValueBatchProcessingArg arguments)
        {
            FunctionResponse response = await ExecuteFunction(ApiFunction.SetProductParameterValueBatchProcessing, new Configuration(), arguments);
            ProcessingRowsToUpdate = response.Result.Json.FromJson<List<BatchProcessingProductParameterRow>>();
            HashSet<string> processingRowIds = ProcessingRows.Select(row => row.Id).ToHashSet();
            // ToDictionary throws if two extra rows share an Id; the add branch below only adds
            // Ids missing from this dictionary, which keeps Ids unique between edits.
            Dictionary<string, BatchProcessingProductParameterRow> processingRowsFromExpressionById = ProcessingRowsFromExpressions.ToDictionary(x => x.Id);

            foreach (BatchProcessingProductParameterRow processingRowToUpdate in ProcessingRowsToUpdate
                .Where(x => processingRowIds.Contains(x.Id) == false).ToList())
            {
                // A row already returned by an earlier edit is overwritten in place, so Save sends
                // one entry per Id with its latest state.
                if (processingRowsFromExpressionById.TryGetValue(processingRowToUpdate.Id, out BatchProcessingProductParameterRow processingRowFromPreviousExpression))
                {
                    processingRowFromPreviousExpression.OverwriteFrom(processingRowToUpdate);
                }
                else
                {
                    ProcessingRowsFromExpressions.Add(processingRowToUpdate);
                }
            }
        }

        /// <summary>
        /// For each returned row whose Id is loaded, only the visual and raw value of the edited
        /// kind are copied. Example: after a Target edit, the row's value, minimum and maximum stay
        /// as they were. Returned Ids not in ProcessingRows are skipped.
        /// </summary>
        private void UpdateProcessingRows(ParameterType parameterType)
        {
            // Ids in ProcessingRows must be unique, otherwise ToDictionary throws.
            Dictionary<string, BatchProcessingProductParameterRow> processingRowById = ProcessingRows.ToDictionary(x => x.Id);
            foreach (BatchProcessingProductParameterRow processingRowToUpdate in ProcessingRowsToUpdate)
            {
                if (processingRowById.TryGetValue(processingRowToUpdate.Id, out BatchProcessingProductParameterRow? processingRow))
                {
                    switch (parameterType)
                    {
                        case ParameterType.Value:
                            processingRow.VisualValue = processingRowToUpdate.VisualValue;
                            processingRow.Value = processingRowToUpdate.Value;
                            break;
                        case ParameterType.Target:
                            processingRow.TargetVisualValue = processingRowToUpdate.TargetVisualValue;
                            processingRow.TargetValue = processingRowToUpdate.TargetValue;
                            break;
                        case ParameterType.Minimum:
                            processingRow.MinimumVisualValue = processingRowToUpdate.MinimumVisualValue;
                            processingRow.MinimumValue = processingRowToUpdate.MinimumValue;
                            break;
                        case ParameterType.Maximum:
                            processingRow.MaximumVisualValue = processingRowToUpdate.MaximumVisualValue;
                            processingRow.MaximumValue = processingRowToUpdate.MaximumValue;
                            break;
                        default:
                            throw new NotImplementedException($"Field {parameterType} is not supported!");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the decoration for one cell: restriction checks and min/max conflict icons for
        /// numeric and price parameters, then at most one push-pull origin icon.
        /// </summary>
        private NorrorelGridCellDecoration ParameterRestrictionsDecorator(RowCellValue rowCell, string fieldName)
        {
            BatchProcessingProductParameterRow parameterValue = (BatchProcessingProductParameterRow) rowCell.CurrentRow;

            // A field counts as filled when it has a value or when the row is marked as
            // framework-overwritten, so the overwritten icon also appears on empty cells.
            bool HasValueOrOverwritten(object? paramValue) => paramValue is not null || parameterValue.IsFrameworkValueOverwritten;

            NorrorelGridCellDecoration result = new();
            // If a setting is missing, the overwritten and framework icons default to shown and
            // the local value icon defaults to hidden.
            bool useFrameworkOverwritten = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name)?.ToBool() ?? true;
            bool useFrameworkValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name)?.ToBool() ?? true;
            bool useLocalValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name)?.ToBool() ?? false;
            bool productHasPushPull = parameterValue.Product.HasPushPullData;

            if (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price)
            {
                double? minimum = null;
                double? maximum = null;
                double? currentValue = null;
                if (parameterValue?.MinimumVisualValue != null)
                {
                    // The as double? cast yields null when the stored minimum is not a boxed
                    // double, so the restriction check then sees no minimum.
                    minimum = parameterValue?.MinimumVisualValue as double?;
                }
                if (parameterValue?.MaximumVisualValue != null)
                {
                    maximum = parameterValue?.MaximumVisualValue as double?;
                }
                if (parameterValue?.VisualValue != null)
                {
                    currentValue = parameterValue?.VisualValue.ToNullableDouble();
                }
                // The restriction check gets the current value together with minimum and maximum;
                // its result becomes the base decoration that the icons below are added to.
                result = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, minimum, maximum, null, null, currentValue, parameterValue));

                // The minimum is lowered by 0.000001 before comparing, so only a minimum clearly
                // above the maximum is flagged. Example: min 5 and max 5 compares 4.999999 > 5,
                // which is false, so no icon; min 5.1 and max 5 compares 5.099999 > 5, which is
                // true.
                double? minCheckValue = minimum;
                if (minimum is not null)
                {
                    minCheckValue -= 0.000001;
                }

                double? maxCheckValue = maximum;
                // A lifted comparison with a null operand is false, so no conflict icon appears
                // when either bound is missing.
                if (minCheckValue > maxCheckValue)
                {
                    // The conflict icon appears only on the minimum or maximum cell; other fields
                    // decorated through this method get no conflict icon.
                    if (fieldName == nameof(BatchProcessingProductParameterRow.MinimumVisualValue))
                    {
                        result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                    }

                    if (fieldName == nameof(BatchProcessingProductParameterRow.MaximumVisualValue))
                    {
                        result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                    }
                }
            }

            // The icon rules apply to minimum and maximum only for numeric or price parameters, to
            // target for any data type except table, and to value always, in each case only when
            // the field counts as filled.
            if ((fieldName == nameof(BatchProcessingProductParameterRow.MinimumVisualValue) && HasValueOrOverwritten(parameterValue.MinimumVisualValue) &&
                 (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price)) ||
                (fieldName == nameof(BatchProcessingProductParameterRow.MaximumVisualValue) && HasValueOrOverwritten(parameterValue.MaximumVisualValue) &&
                 (parameterValue.DataType.ValueDataType == NorrorelDataType.Numeric || parameterValue.DataType.ValueDataType == NorrorelDataType.Price)) ||
                (fieldName == nameof(BatchProcessingProductParameterRow.TargetVisualValue) && HasValueOrOverwritten(parameterValue.TargetVisualValue) &&
                 parameterValue.DataType.ValueDataType != NorrorelDataType.Table) ||
                (fieldName == nameof(BatchProcessingProductParameterRow.VisualValue) && HasValueOrOverwritten(parameterValue.VisualValue)))
            {
                // The checks are ordered: overwritten wins over framework value, which wins over
                // local value, so one cell shows at most one of these icons.
                if (useFrameworkOverwritten && parameterValue.IsFrameworkValueOverwritten)
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.LocalOverwrittenValue, BestmixToken.Tooltip_FrameworkOverwritten));
                }
                else if (useFrameworkValue && parameterValue.PushPullCommandId.HasValue && !parameterValue.IsFrameworkValueOverwritten)
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.FrameworkValue, BestmixToken.Tooltip_FrameworkValue));
                }
                else if (useLocalValue && productHasPushPull && parameterValue.PushPullCommandId.HasValue == false && !parameterValue.IsFrameworkValueOverwritten &&
                         parameterValue.DataType.ValueDataType != NorrorelDataType.Table)
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Circle_Orange_md, BestmixToken.Tooltip_LocalValue));
                }
            }

            return result;
        }

        /// <summary>
        /// Finishing only clears errors and always succeeds; saving is done by Save.
        /// </summary>
        public async Task<bool> OnFinish()
        {
            Errors.Clear();
            return await Task.FromResult(true);
        }

        public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
        public bool FinishFast => false;
        public bool CanSave => true;

        /// <summary>
        /// Collects the changed loaded rows and all extra rows into one save request. The wait
        /// cursor and busy indicator are disposed when the block exits, even if the call throws.
        /// </summary>
        public async Task<bool> Save()
        {
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                BatchProcessingProductsParameterValuesSaveDataArg arguments = new();
                // Only rows whose HasChanges is true are sent, measured against the snapshot taken
                // when rows were loaded.
                arguments.ProcessedProductParameterData = ProcessingRows.Where(x => x.HasChanges)
                    .Select(x => new BatchProcessingProductsParameterValuesSaveDataArg.ProductParameterValuesSaveData
                    {
                        ProductId = x.ProductId, ParameterId = x.ParameterId, PersistedValue = x.PersistedValue, TargetPersistedValue = x.TargetPersistedValue,
                        MinimumPersistedValue = x.MinimumPersistedValue, MaximumPersistedValue = x.MaximumPersistedValue,
                        IsFrameworkValueOverwritten = x.IsFrameworkValueOverwritten, PushPullCommandId = x.PushPullCommandId
                    })
                    .ToList();
                // Extra rows are appended without a change check, because they exist only as
                // results of edits made on this page.
                arguments.ProcessedProductParameterData.AddRange(ProcessingRowsFromExpressions
                    .Select(x => new BatchProcessingProductsParameterValuesSaveDataArg.ProductParameterValuesSaveData
                    {
                        ProductId = x.ProductId, ParameterId = x.ParameterId, PersistedValue = x.PersistedValue, TargetPersistedValue = x.TargetPersistedValue,
                        MinimumPersistedValue = x.MinimumPersistedValue, MaximumPersistedValue = x.MaximumPersistedValue,
                        IsFrameworkValueOverwritten = x.IsFrameworkValueOverwritten, PushPullCommandId = x.PushPullCommandId
                    }));
                await ExecuteFunction(ApiFunction.ExecuteBatchProcessingProductParameterValues, new Configuration(), arguments);
            }

            // Returns true once the server call completes; an exception from the call propagates
            // instead.
            return true;
        }
    }
}
