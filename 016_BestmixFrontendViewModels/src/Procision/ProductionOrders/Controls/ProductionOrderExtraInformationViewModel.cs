/*
 * Builds the read-only information items shown above a production order (quantities, prices,
 * status, reference-nutrient values, template nutrients and parameters) and keeps their values
 * current. LoadInfoOnTop turns the template into items and splits them into two observable
 * collections. Each Update method then finds an item by its translate-token name in both
 * collections and writes its value, unit or description. In the editor path the manager's events
 * and the order's PropertyChanged feed these updates, and the subscription is set up through
 * OnInitialized and InitializeValues. In the project path the template is trimmed first, and
 * values come only from InitializeValues and InitializeForProject. An item the template leaves out
 * is never found, so updates for it do nothing.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Frontend.ViewModels.Base;
    using Norrorel.Framework.UserSettings;
    using Norrorel.Framework.UserSettings.Controls;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.Dtos.ExtraInformationValues;
    using Bestmix.Domain.Dtos.Procision;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
    using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
    using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public sealed partial class ProductionOrderExtraInformationViewModel : ViewModelBase, IExtraInformationViewModel
    {
        /// <summary>
        /// Builds the parameter items from the template and fills their values from the order's
        /// parameter values; created once in the private constructor from SharedBusinessServices.
        /// </summary>
        private readonly ParameterExtraInformationTypedValueHelper _parameterExtraInformationTypedValueHelper;
        /// <summary>
        /// Not readonly because InitializeValues replaces it, and in the editor path the
        /// PropertyChanged subscription moves with it. OnInitialized sets it to null for a moment
        /// so the first InitializeValues call sees a new order.
        /// </summary>
        private ProductionOrder _productionOrder;
        private readonly ApplicationSettings _applicationSettings;
        private readonly WorkingDataSet _workingDataSet;
        /// <summary>
        /// Decides which items exist and whether each lands in the visible or the second
        /// collection. In the project path CreateInstanceForProject has already removed two entries
        /// from this same object.
        /// </summary>
        private readonly ProductionOrderTemplate _template;
        /// <summary>
        /// Read here only for its PO number; when it is null, the previous-PO-number item gets a
        /// null value.
        /// </summary>
        private readonly ProductionOrder _previousProductionOrder;
        /// <summary>
        /// True for instances from CreateInstanceForProject; such instances do not subscribe to
        /// order changes and always report HasAdditionalItems as false.
        /// </summary>
        private readonly bool _usedFromProjects;

        /// <summary>
        /// Backing field for HasAdditionalItems.
        /// </summary>
        private bool _hasAdditionalItems;

        /// <summary>
        /// Number of decimals given to every price item built in GetGeneralValues; read from the
        /// user setting in the constructor, 2 when the setting is missing.
        /// </summary>
        private readonly int _priceValuesDecimals;

        /// <summary>
        /// Editor constructor: takes the template and previous order from the state helper, then
        /// wires the manager's events so analysis and price changes reach the items.
        /// </summary>
        public ProductionOrderExtraInformationViewModel(
            ProductionOrder productionOrder,
            IProductionOrderStateHelper viewModelStateHelper,
            IProductionOrderManager productionOrderManager,
            WorkingDataSet workingDataSet) : this(
                productionOrder: productionOrder,
                template: viewModelStateHelper.Template,
                previousProductionOrder: viewModelStateHelper.PreviousProductionOrder,
                workingDataSet: workingDataSet,
                usedFromProjects: false)
        {
            // The event arguments are ignored; the nutrient items are recomputed from the
            // constraints and analysis of whatever order _productionOrder holds when the event
            // fires.
            productionOrderManager.AnalysisChanged += (_, _) =>
            {
                UpdateNutrientInfos();
            };

            // The prices arrive in the event arguments, not on the order, so UpdatePrices is the
            // only path by which price items get values in the editor path.
            productionOrderManager.PricesChanged += (_, args) =>
            {
                UpdatePrices(args.Prices);
            };

            _usedFromProjects = false;
        }

        /// <summary>
        /// Project entry point. After this, call InitializeForProject for status, nutrient and
        /// price values, because no manager events are wired for this instance.
        /// </summary>
        public static ProductionOrderExtraInformationViewModel CreateInstanceForProject(
            ProductionOrder productionOrder,
            ProductionOrderTemplate template,
            Product product,
            ProductionOrder previousProductionOrder,
            WorkingDataSet workingDataSet)
        {
            // The production line and price list entries are removed so the template handed to the
            // item helpers has no settings for these two properties. The caller's template object
            // is changed in place.
            var overridenPropNames = new HashSet<string>
            {
                nameof(ProductionOrderTemplateInformationOnTopProperty.POProductionLine),
                nameof(ProductionOrderTemplateInformationOnTopProperty.POPriceList)
            };

            // The match uses nameof, so only entries whose InformationPropertyName equals the
            // member identifier, e.g. "POPriceList", are removed.
            template.ExtraGeneralParameterInformationValues.RemoveAll(x => overridenPropNames.Contains(x.InformationPropertyName));
       
            return new ProductionOrderExtraInformationViewModel(
                productionOrder: productionOrder,
                template: template,
                previousProductionOrder: previousProductionOrder,
                workingDataSet: workingDataSet,
                usedFromProjects: true);
        }

        /// <summary>
        /// Project counterpart of the manager events. It reads _productionOrder, which is set from
        /// the constructor on. A null prices argument leaves the price items with whatever values
        /// they already hold.
        /// </summary>
        public void InitializeForProject(
            BestmixFormulaOptimizationStatus optimizationStatus,
            ProductionOrderPrices prices)
        {
            UpdateOptimizationStatus(optimizationStatus);
            UpdateNutrientInfos();
            
            if (prices != null)
            {
                UpdatePrices(prices);
            }
        }

        /// <summary>
        /// Shared constructor. Every field and _priceValuesDecimals must be set before
        /// LoadInfoOnTop, because GetGeneralValues and the helpers read _template,
        /// _applicationSettings, _workingDataSet, _productionOrder and the decimals while building
        /// items.
        /// </summary>
        private ProductionOrderExtraInformationViewModel(
            ProductionOrder productionOrder,
            ProductionOrderTemplate template,
            ProductionOrder previousProductionOrder,
            WorkingDataSet workingDataSet,
            bool usedFromProjects)
        {
            _productionOrder = productionOrder;
            _template = template;
            _previousProductionOrder = previousProductionOrder;
            // Read by GetGeneralValues for ParameterForBasalId, which decides whether a basal
            // quantity item is built.
            _applicationSettings = new ApplicationSettings(ClientContext);
            _workingDataSet = workingDataSet;
            _usedFromProjects = usedFromProjects;

            _parameterExtraInformationTypedValueHelper = new ParameterExtraInformationTypedValueHelper(SharedBusinessServices);

            // Layout settings for the two grid variants; GetOrCreateUserSetting makes an entry on
            // first use.
            VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductOrder_Edit_ExtraInfoVerticalFlow_Grid);
            HorizontalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductOrder_Edit_ExtraInfoHorizontalFlow_Grid);

            var priceValuesDecimalsStr = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // The setting is stored as JSON. A missing key gives 2; a stored value of 4 gives
            // every price item 4 decimals.
            _priceValuesDecimals = priceValuesDecimalsStr == null ? 2 : priceValuesDecimalsStr.FromJson<int>();

            // Both collections must exist before LoadInfoOnTop adds to them and before any Update
            // method searches them.
            InfoOnTopCollection = new NorrorelObservableCollection<ExtraInformationTypedValue>();
            AllInfoOnTopCollection = new NorrorelObservableCollection<ExtraInformationTypedValue>();

            ShowReferenceValues = false;

            // LoadInfoOnTop reads ReferenceNutrientId with its default value, so an order without a
            // reference nutrient gets items with the default nutrient id.
            LoadInfoOnTop();
        }

        public ControlUserSetting HorizontalFlowGridUserSetting { get; }

        public ControlUserSetting VerticalFlowGridUserSetting { get; }

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so setting the same value
        /// again in OnInitialized does not notify bindings.
        /// </summary>
        public bool HasAdditionalItems
        {
            get => _hasAdditionalItems;
            set
            {
                if (_hasAdditionalItems == value)
                {
                    return;
                }

                _hasAdditionalItems = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(HasAdditionalItems)));
            }
        }

        /// <summary>
        /// Receives the first list of each pair that the general, nutrient and parameter helpers
        /// return.
        /// </summary>
        public NorrorelObservableCollection<ExtraInformationTypedValue> InfoOnTopCollection { get; }

        /// <summary>
        /// Receives the second list of each pair. Every Update method writes into both collections,
        /// so an item stays current whichever list it landed in.
        /// </summary>
        public NorrorelObservableCollection<ExtraInformationTypedValue> AllInfoOnTopCollection { get; }

        public bool ShowReferenceValues { get; }

        /// <summary>
        /// Runs once the view model is initialized and pushes all order values into the items built
        /// by the constructor.
        /// </summary>
        public override Task OnInitialized()
        {
            // A project instance reports no additional items whatever the template says.
            HasAdditionalItems = !_usedFromProjects && _template.HasAdditionalExtraInformation;

            var entity = _productionOrder;
            // Clearing the field makes entity != _productionOrder true in InitializeValues, so the
            // editor path subscribes to the very order it got in the constructor.
            // UnsubscribeFromChanges ignores the null.
            _productionOrder = null;

            InitializeValues(entity);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Precondition: entity must not be null, since its OptimizationStatusName is read
        /// unconditionally. Passing the same order again skips the re-subscribe, so the handler is
        /// not attached twice, but all values are still rewritten. Prices are not written here;
        /// they come from UpdatePrices.
        /// </summary>
        public void InitializeValues(ProductionOrder entity)
        {
            if (_usedFromProjects)
            {
                _productionOrder = entity;
            }
            else if (entity != _productionOrder)
            {
                UnsubscribeFromChanges(_productionOrder);
                _productionOrder = entity;
                SubscribeToChanges(_productionOrder);
            }

            // The status is looked up by the name stored on the entity and written as its display
            // value.
            UpdateOptimizationStatus(BestmixFormulaOptimizationStatus.GetByName(entity.OptimizationStatusName));
            // The PO numbers are written only from here, not from OnEntityPropertyChanged, so a
            // later change to them is shown only after another InitializeValues call.
            UpdateUnchangingValues();
            UpdateBasalQuantity(_productionOrder.VisualBasalQuantity);
            UpdateIngoingQuantity(_productionOrder.VisualIngoingQuantity);
            UpdateNetQuantity(_productionOrder.VisualQuantity);
            UpdateAllocatedQuantity(_productionOrder.VisualAllocatedQuantity);
            UpdateBatchWeight(_productionOrder.VisualBatchWeight);
            UpdateNrOfBatches(_productionOrder.NrOfBatches);
            UpdateProductionLine(_productionOrder.ProductionLine);
            UpdateEvaporation(_productionOrder.ProductEvaporationPercentage);
            UpdateNutrientInfos();
            UpdateReferenceNutrient();
        }

        /// <summary>
        /// Null-tolerant so the first swap, from a null order, and a swap to a null order both go
        /// through without special cases.
        /// </summary>
        private void SubscribeToChanges(ProductionOrder entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.PropertyChanged += OnEntityPropertyChanged;
        }

        private void UnsubscribeFromChanges(ProductionOrder entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.PropertyChanged -= OnEntityPropertyChanged;
        }

        /// <summary>
        /// Reads values from _productionOrder, not from sender. nameof yields only the member name,
        /// so the test is e.g. PropertyName == "VisualQuantity". The checks are independent ifs,
        /// and any other property name changes nothing.
        /// </summary>
        private void OnEntityPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(_productionOrder.VisualBasalQuantity))
            {
                UpdateBasalQuantity(_productionOrder.VisualBasalQuantity);
            }

            if (args.PropertyName == nameof(_productionOrder.VisualIngoingQuantity))
            {
                UpdateIngoingQuantity(_productionOrder.VisualIngoingQuantity);
            }

            if (args.PropertyName == nameof(_productionOrder.VisualQuantity))
            {
                UpdateNetQuantity(_productionOrder.VisualQuantity);
            }

            if (args.PropertyName == nameof(_productionOrder.VisualBatchWeight))
            {
                UpdateBatchWeight(_productionOrder.VisualBatchWeight);
            }

            if (args.PropertyName == nameof(_productionOrder.VisualAllocatedQuantity))
            {
                UpdateAllocatedQuantity(_productionOrder.VisualAllocatedQuantity);
            }

            if (args.PropertyName == nameof(_productionOrder.NrOfBatches))
            {
                UpdateNrOfBatches(_productionOrder.NrOfBatches);
            }

            if (args.PropertyName == nameof(_productionOrder.ProductionLine))
            {
                UpdateProductionLine(_productionOrder.ProductionLine);
            }

            // Evaporation comes from the order's product, so a product change is what triggers
            // re-reading ProductEvaporationPercentage.
            if (args.PropertyName == nameof(_productionOrder.ProductId))
            {
                UpdateEvaporation(_productionOrder.ProductEvaporationPercentage);
            }
        }

        /// <summary>
        /// Writes the current and previous PO numbers; with no previous order the previous-number
        /// item gets null.
        /// </summary>
        private void UpdateUnchangingValues()
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.PONumber, _productionOrder.PONumber);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POPreviousPONumber, _previousProductionOrder?.PONumber);
        }

        /// <summary>
        /// Each quantity update also re-applies the composition unit of the working data set's unit
        /// system, so the unit is rewritten along with every value change.
        /// </summary>
        private void UpdateBasalQuantity(double? visualBasalQuantity)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POBasalQuantity, visualBasalQuantity);
            UpdateUnit(ProductionOrderTemplateInformationOnTopProperty.POBasalQuantity, _workingDataSet.UnitSystem.CompositionUnitId);
        }

        private void UpdateIngoingQuantity(double? visualIngoingQuantity)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POIngoingQuantity, visualIngoingQuantity);
            UpdateUnit(ProductionOrderTemplateInformationOnTopProperty.POIngoingQuantity, _workingDataSet.UnitSystem.CompositionUnitId);
        }

        private void UpdateNetQuantity(double? visualQuantity)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POQuantity, visualQuantity);
            UpdateUnit(ProductionOrderTemplateInformationOnTopProperty.POQuantity, _workingDataSet.UnitSystem.CompositionUnitId);
        }

        private void UpdateAllocatedQuantity(double? allocatedQuantity)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POAllocatedQuantity, allocatedQuantity);
            UpdateUnit(ProductionOrderTemplateInformationOnTopProperty.POAllocatedQuantity, _workingDataSet.UnitSystem.CompositionUnitId);
        }

        private void UpdateBatchWeight(double? visualBatchWeight)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POBatchWeight, visualBatchWeight);
            UpdateUnit(ProductionOrderTemplateInformationOnTopProperty.POBatchWeight, _workingDataSet.UnitSystem.CompositionUnitId);
        }

        /// <summary>
        /// A count of batches; no unit is written for this item.
        /// </summary>
        private void UpdateNrOfBatches(int? nrOfBatches)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.PONumberOfBatches, nrOfBatches);
        }

        /// <summary>
        /// Shows the line's description; a null line gives a null value.
        /// </summary>
        private void UpdateProductionLine(ListProductionLine productionLine)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POProductionLine, productionLine?.DescriptionOrNoDescription);
        }

        private void UpdateEvaporation(double? evaporation)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POEvaporation, evaporation);
        }

        /// <summary>
        /// Public so callers can push a new status; optimizationStatus must not be null, because
        /// DisplayValue is read from it.
        /// </summary>
        public void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus optimizationStatus)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POOptimizationStatus, optimizationStatus.DisplayValue);
        }

        /// <summary>
        /// Writes the calculated prices into their items. Prices per weight unit show the
        /// currency/weight unit description, the total price shows the currency.
        /// </summary>
        private void UpdatePrices(ProductionOrderPrices prices)
        {
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POProductPrice, prices.ProductPrice);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POHistoricalProductPrice, prices.HistoricalProductPrice);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POPrice, prices.Price);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POPricePerRefNutr, prices.PricePerRefNutr);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POPreviousPOPrice, prices.PreviousPrice);
            UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty.POTotalPrice, prices.TotalPrice);

            // Only these four per-weight prices get the currency/weight description.
            // POPricePerRefNutr receives a value above but no unit description here, so it keeps
            // whatever it had.
            foreach (var property in new[]
                     {
                         ProductionOrderTemplateInformationOnTopProperty.POProductPrice,
                         ProductionOrderTemplateInformationOnTopProperty.POHistoricalProductPrice,
                         ProductionOrderTemplateInformationOnTopProperty.POPrice,
                         ProductionOrderTemplateInformationOnTopProperty.POPreviousPOPrice
                     })
            {
                UpdateValue(property, typedValue => { typedValue.UnitDescriptionOvl = prices.UnitDescription; });
            }

            UpdateValue(ProductionOrderTemplateInformationOnTopProperty.POTotalPrice, typedValue => { typedValue.UnitDescriptionOvl = prices.CurrencyDescription; });
        }

        private void UpdateNutrientInfos()
        {
            // OfType keeps only nutrient items; the helper fills them from the order's nutrient
            // constraints and analysis. It is called once per collection because an item lives in
            // just one of them.
            NutrientExtraInformationTypedValueHelper.UpdateValues(InfoOnTopCollection.OfType<NutrientExtraInformationTypedValue>(),
                _productionOrder.ProductionOrderNutrientConstraints, _productionOrder.Analysis);

            NutrientExtraInformationTypedValueHelper.UpdateValues(AllInfoOnTopCollection.OfType<NutrientExtraInformationTypedValue>(),
                _productionOrder.ProductionOrderNutrientConstraints, _productionOrder.Analysis);
        }

        /// <summary>
        /// Rewrites the four reference-nutrient items from the current reference nutrient, so a
        /// changed nutrient is reflected even though the nutrient items were built with the
        /// nutrient id known at load time.
        /// </summary>
        private void UpdateReferenceNutrient()
        {
            UpdateValue(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient, typedValue =>
            {
                // A null reference nutrient interpolates as an empty string, so the description
                // ends in "()"; with a nutrient it becomes the translated token followed by the
                // nutrient description in brackets.
                typedValue.DescriptionOvl = $"{ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient.TranslateToken.TokenTranslatedValue} ({_productionOrder.ReferenceNutrient?.DescriptionOrNoDescription})";
                typedValue.VisualValue = _productionOrder.VisualReferenceNutrientValue;
                typedValue.UnitId = _productionOrder.ReferenceNutrient?.WeightBaseUnitId;
                // Falls back to 0 decimals when the order has no display formatter for its
                // reference nutrient.
                typedValue.NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            });

            UpdateValue(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute, typedValue =>
            {
                // This overload writes NutrientId on typedValue itself when it is a nutrient item;
                // it is called for items found in either collection.
                UpdateValue(typedValue, ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute);
                // The absolute item uses the formatter's absolute decimals, while the on-product
                // and dry-matter items below use the weight-base decimals.
                typedValue.NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimals ?? 0;
            });

            UpdateValue(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct , typedValue =>
            {
                UpdateValue(typedValue, ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct);
                typedValue.NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            });

            UpdateValue(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter, typedValue =>
            {
                UpdateValue(typedValue, ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter);
                typedValue.NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0;
            });
        }

        /// <summary>
        /// Points a nutrient item at the order's current reference nutrient, gives it the same
        /// description text as POReferenceNutrient, and derives its unit description from the
        /// matching template entry.
        /// </summary>
        private void UpdateValue(
            ExtraInformationTypedValue typedValue,
            ProductionOrderTemplateInformationOnTopProperty productionOrderTemplateInformationOnTopProperty)
        {
            if (typedValue is NutrientExtraInformationTypedValue nutrientTypedValue)
            {
                // GetValueOrDefault gives the type's default id when the order has no reference
                // nutrient.
                nutrientTypedValue.NutrientId = _productionOrder.ReferenceNutrientId.GetValueOrDefault();
            }

            typedValue.DescriptionOvl = $"{ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient.TranslateToken.TokenTranslatedValue} ({_productionOrder.ReferenceNutrient?.DescriptionOrNoDescription})";
            // GetUnitDescription reads e.InformationPropertyName without a null check, so this
            // relies on the template having an entry whose InformationPropertyName equals the
            // property's Name.
            var property = _template.ExtraGeneralParameterInformationValues.FirstOrDefault(x => x.InformationPropertyName == productionOrderTemplateInformationOnTopProperty.Name);
            typedValue.UnitDescriptionOvl = GetUnitDescription(_productionOrder.ReferenceNutrient, property);
        }

        /// <summary>
        /// Builds the unit text for the three reference-nutrient items from the nutrient's units
        /// and the entry's ShowType flag. Any other entry name falls through the switch with both
        /// locals null, and the result is "".
        /// </summary>
        private static string GetUnitDescription(
            ListNutrient listNutrient,
            ExtraGeneralParameterInformationValue e)
        {
            // This check compares with the property's Name, while the switch below compares with
            // nameof identifiers; the switch cases match only when the two are equal.
            if (e.InformationPropertyName == ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.Name)
            {
                // The on-product value never gets a type suffix.
                return listNutrient?.WeightBaseUnit?.DescriptionOrNoDescription ?? "";
            }

            string strSuffix = null;
            ListUnit listUnit = null;

            switch (e.InformationPropertyName)
            {
                case nameof(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute):
                    // With ShowType off there is no suffix; with it on, a space and the translated
                    // token are appended to the unit.
                    strSuffix =  !e.ShowType ? "" : $" {(string)BestmixToken.Field_Abs}";
                    listUnit = listNutrient?.AbsoluteUnit;
                    break;
                case nameof(ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter):
                    strSuffix = !e.ShowType ? "" : $" {(string)BestmixToken.Field_DM}";
                    listUnit = listNutrient?.WeightBaseUnit;
                    break;
            }

            // For a dry-matter entry with ShowType on and a weight-base unit described as "U", the
            // result is "U" followed by a space and the DM token. A null unit gives the suffix
            // alone.
            return $"{listUnit?.DescriptionOrNoDescription}{strSuffix}";
        }

        /// <summary>
        /// Shorthand for writing only the value of a property's items.
        /// </summary>
        private void UpdateVisualValue(ProductionOrderTemplateInformationOnTopProperty property, object value)
        {
            UpdateValue(property, (typedValue) => { typedValue.VisualValue = value; });
        }

        /// <summary>
        /// Shorthand for writing only the unit id of a property's items.
        /// </summary>
        private void UpdateUnit(ProductionOrderTemplateInformationOnTopProperty property, int? unitId)
        {
            UpdateValue(property, (typedValue) => { typedValue.UnitId = unitId; });
        }

        /// <summary>
        /// Matches items by translate-token name. Only the first match in each collection is
        /// updated, and a property with no item in either collection is silently skipped.
        /// </summary>
        private void UpdateValue(
            ProductionOrderTemplateInformationOnTopProperty property,
            Action<ExtraInformationTypedValue> updateAction)
        {
            var allItem = AllInfoOnTopCollection
                .OfType<ExtraInformationTypedValue>()
                .FirstOrDefault(x => x.ValueDescriptionTokenName ==property.TranslateToken.Name);

            if (allItem != null)
            {
                updateAction(allItem);
            }

            var visibleItem = InfoOnTopCollection
                .OfType<ExtraInformationTypedValue>()
                .FirstOrDefault(x => x.ValueDescriptionTokenName ==property.TranslateToken.Name);

            if (visibleItem != null)
            {
                updateAction(visibleItem);
            }
        }

        /// <summary>
        /// Lists every general item this view model knows, each paired with its property. The
        /// helper then keeps those the template mentions and splits them into the two lists.
        /// </summary>
        private (List<ExtraInformationTypedValue>, List<ExtraInformationTypedValue>) GetGeneralValues()
        {
            var generalValues = new List<(BestmixInformationOnTopProperty, ExtraInformationTypedValue)>();

            // The basal quantity item is built only for include orders with a basal parameter
            // configured whose value is the boolean true. A missing parameter, a null value, false
            // or a non-bool value all omit it.
            if (_productionOrder.IsInclude)
            {
                var parameterForBasalId = _applicationSettings.ParameterForBasalId;
                if (parameterForBasalId != null && _productionOrder.ParameterValues.GetParameterValue(parameterForBasalId.Value)?.Value is true)
                {
                    generalValues.Add((ProductionOrderTemplateInformationOnTopProperty.POBasalQuantity,
                        new ExtraInformationTypedValue
                        {
                            DataTypeName = NorrorelDataType.Numeric.Name,
                            NumberOfDecimals = 2,
                            ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POBasalQuantity.TranslateToken.Name
                        }));
                }
            }

            // Quantities use 2 decimals, prices use _priceValuesDecimals, and reference-nutrient
            // values use the formatter's decimals or 0. The nutrient items carry the reference
            // nutrient id known at this moment.
            generalValues.AddRange(new (BestmixInformationOnTopProperty, ExtraInformationTypedValue)[]
            {
                (ProductionOrderTemplateInformationOnTopProperty.POIngoingQuantity,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = 2,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POIngoingQuantity.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POQuantity,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = 2,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POQuantity.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POPriceList,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POPriceList.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POTotalPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POTotalPrice.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POPrice.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POPricePerRefNutr,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POPricePerRefNutr.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POPreviousPOPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POPreviousPOPrice.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POProductPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POProductPrice.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POHistoricalProductPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POHistoricalProductPrice.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POBatchWeight,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = 2,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POBatchWeight.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POOptimizationStatus,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POOptimizationStatus.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient.TranslateToken.Name,
                        InformationOnTopProperty = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrient
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute,
                    new NutrientExtraInformationTypedValue
                    {
                        NutrientId = _productionOrder.ReferenceNutrientId.GetValueOrDefault(),
                        ConstraintTypeName = BestmixFormulaNutrientValueType.Absolute.Name,
                        InformationPropertyName = BestmixNutrientConstraintProperty.Value.Name,
                        InformationOnTopPropertyName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute.Name,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        UnitDescriptionOvl = _productionOrder.ReferenceNutrientDisplayFormatter?.AbsoluteUnit?.DescriptionOrNoDescription ?? "",
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientAbsolute.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct,
                    new NutrientExtraInformationTypedValue
                    {
                        NutrientId = _productionOrder.ReferenceNutrientId.GetValueOrDefault(),
                        ConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name,
                        InformationPropertyName = BestmixNutrientConstraintProperty.Value.Name,
                        InformationOnTopPropertyName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.Name,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0,
                        UnitDescriptionOvl = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription ?? "",
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnProduct.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter,
                    new NutrientExtraInformationTypedValue
                    {
                        NutrientId = _productionOrder.ReferenceNutrientId.GetValueOrDefault(),
                        ConstraintTypeName = BestmixFormulaNutrientValueType.OnDM.Name,
                        InformationPropertyName = BestmixNutrientConstraintProperty.Value.Name,
                        InformationOnTopPropertyName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter.Name,
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals ?? 0,
                        UnitDescriptionOvl = _productionOrder.ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription ?? "",
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POReferenceNutrientOnDryMatter.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POProductionLine,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POProductionLine.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.PONumberOfBatches,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.NumericInt.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.PONumberOfBatches.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.PONumber,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.PONumber.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POPreviousPONumber,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POPreviousPONumber.TranslateToken.Name
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POEvaporation,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = 2,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POEvaporation.TranslateToken.Name,
                        UnitDescriptionOvl = "%"
                    }),
                (ProductionOrderTemplateInformationOnTopProperty.POAllocatedQuantity,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Numeric.Name,
                        NumberOfDecimals = 2,
                        ValueDescriptionTokenName = ProductionOrderTemplateInformationOnTopProperty.POAllocatedQuantity.TranslateToken.Name
                    })
            });

            // The helper pairs the built items with the template's general entries and returns the
            // (first, second) lists that LoadInfoOnTop adds to the collections.
            return GeneralExtraInformationTypedValueHelper.GetTypedValues(generalValues, _template.ExtraGeneralParameterInformationValues);
        }

        /// <summary>
        /// Only template nutrients the user may read become items. The order's
        /// HasValidReferenceNutrientAndValue flag and the working unit system id are handed to the
        /// helper.
        /// </summary>
        private (IEnumerable<ExtraInformationTypedValue>, IEnumerable<ExtraInformationTypedValue>) GetNutrientValues()
        {
            return NutrientExtraInformationTypedValueHelper.GetTypedValues(
                    _template.ExtraNutrientInformationValues.Where(x => x.Nutrient.HasReadPermission).ToList(),
                    _productionOrder.HasValidReferenceNutrientAndValue,
                    false,
                    unitSystemId: _workingDataSet.UnitSystem.Id);
        }

        /// <summary>
        /// Only template parameters the user may read become items.
        /// </summary>
        private (IEnumerable<ExtraInformationTypedValue>, IEnumerable<ExtraInformationTypedValue>) GetParameterValues()
        {
            var parameters = _template
                .ExtraParameterInformationValues
                .Where(x => x.Parameter.HasReadPermission)
                .ToList();

            var (visibleItems, hiddenItems) = _parameterExtraInformationTypedValueHelper.GetTypedValues(parameters, _template);
            // Unlike general and nutrient items, parameter items are filled with the order's
            // values right when they are built, in both lists.
            _parameterExtraInformationTypedValueHelper.UpdateValues(visibleItems, _productionOrder.ParameterValues);
            _parameterExtraInformationTypedValueHelper.UpdateValues(hiddenItems, _productionOrder.ParameterValues);

            return (visibleItems, hiddenItems);
        }
        
        /// <summary>
        /// Rebuilds all items from the template. The new items carry only what is set at build
        /// time; values written earlier by the Update methods were on the removed items.
        /// </summary>
        public void RefreshData()
        {
            Clear();
            LoadInfoOnTop();
            Refresh();           
        }

        /// <summary>
        /// Empties both collections; any item reference held elsewhere no longer receives updates.
        /// </summary>
        public void Clear()
        {
            InfoOnTopCollection.Clear();
            AllInfoOnTopCollection.Clear();
        }

        /// <summary>
        /// Builds general, nutrient and parameter items and splits each group into two lists, then
        /// merges each list across the groups into its collection.
        /// </summary>
        private void LoadInfoOnTop()
        {
            var (visibleGeneralItems, hiddenGeneralItems) = GetGeneralValues();
            var(visibleNutrientItems, hiddenNutrientItems) = GetNutrientValues();
            var (visibleParameterItems, hiddenParameteritems) = GetParameterValues();

            // For include orders the PO number, previous PO number and previous price are dropped
            // from the visible general items only; copies in the second list stay and are still
            // updated.
            if (_productionOrder.IsInclude)
            {
                visibleGeneralItems.RemoveAll(x =>
                    x.ValueDescriptionTokenName ==ProductionOrderTemplateInformationOnTopProperty.PONumber.TranslateToken.Name
                    || x.ValueDescriptionTokenName ==ProductionOrderTemplateInformationOnTopProperty.POPreviousPONumber.TranslateToken.Name
                    || x.ValueDescriptionTokenName ==ProductionOrderTemplateInformationOnTopProperty.POPreviousPOPrice.TranslateToken.Name);
            }

            // ConcatMultiple combines the general, nutrient and parameter items using
            // DisplaySequence as its key.
            var allValues = visibleGeneralItems
                .ConcatMultiple(x => x.DisplaySequence, true,
                    visibleNutrientItems,
                    visibleParameterItems);

            var onlyInclValues = hiddenGeneralItems
                .ConcatMultiple(x => x.DisplaySequence, true,
                    hiddenNutrientItems,
                    hiddenParameteritems);

            // The order of the merged sequences is the order the items are added to the
            // collections.
            InfoOnTopCollection.AddRange(allValues);
            AllInfoOnTopCollection.AddRange(onlyInclValues);
        }

    }
}
