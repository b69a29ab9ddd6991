/*
 * Exposes the user's current working selection (site, customer, units, languages, currency,
 * forecast list, overrides and swing options) as bindable properties whose values are kept not in
 * the object but in the WorkingDataset store of the context it is built with. Each getter reads
 * one key from that store and casts it. Each setter writes only when the value differs, then
 * raises change notifications for the id and for the related list-object property so bindings
 * refresh. Currency and price weight unit fall back from customer to site to user-settings values,
 * and the overview forecast list falls back from the dimension's forecast to the chosen list. Two
 * methods copy the stored values to and from a user-settings vault so a selection can be saved and
 * restored.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.UserSettings.Data;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Holds no selection values of its own, only a context reference and field errors, so two
    /// instances built over the same context read and change the same stored values.
    /// </summary>
    public class WorkingDataSet : OverwritableObjectWithListObjects,  IHasFieldErrors
    {
        /// <summary>
        /// Source and target of every stored value. Most getters use null-conditional access, so
        /// with a null context they return null, Constants.NONE or their default name. Setters and
        /// the swing getters dereference it directly, so they need a non-null context.
        /// </summary>
        private readonly INorrorelContext _context;
        /// <summary>
        /// The only value held on the instance rather than in the context; it starts as a new
        /// instance, so FieldErrors is non-null until a caller assigns otherwise.
        /// </summary>
        private NorrorelFieldErrors fieldErrors = new NorrorelFieldErrors();
       

        public WorkingDataSet(INorrorelContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Each list-object property calls GetListObject with its id property on every read, so it
        /// follows the currently stored id; JsonIgnore keeps these resolved objects out of JSON
        /// while the plain id properties stay serialized.
        /// </summary>
        [JsonIgnore] public ListSite Site => GetListObject<ListSite>(SiteId);
        [JsonIgnore] public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        [JsonIgnore]
        [ReportPropertyAttribute("Unit system", Norrorel.Framework.Attributes.DomainPropertyAttributes.ReportPropertyAttribute.ShowReportProperty.Detailed)]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId);
        [JsonIgnore] public ListUnit ConsumptionWeightUnit => GetListObject<ListUnit>(ConsumptionWeightUnitId);
        [JsonIgnore] public ListForecastList ForecastList => GetListObject<ListForecastList>(ForecastListId);

        /// <summary>
        /// Chooses the forecast list for the overview: the selected dimension's own forecast when
        /// it has one, otherwise the stored ForecastListId, which may itself be null.
        /// </summary>
        [JsonIgnore]
        public int? OverviewForecastListId
        {
            get
            {
                ListDimension? dimension = this.Dimension;
                // Example: a dimension with ForecastId 12 yields 12; the same dimension without a
                // ForecastId, a dimension whose Id equals Constants.ALL_ENTITIES_ID, or no
                // dimension at all yields the stored ForecastListId.
                if (dimension == null || dimension.Id == Constants.ALL_ENTITIES_ID || dimension.ForecastId.HasValue == false)
                {
                    return ForecastListId;
                }

                // Reached only when the dimension exists, is not the all-entities entry and
                // carries a ForecastId.
                return this.Dimension.ForecastId;
            }
        }

        [JsonIgnore] public ListDataLanguage DataLanguage => GetListObject<ListDataLanguage>(DataLanguageId);
        [JsonIgnore] public ListNutrientSelectionTable NutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableId);
        [JsonIgnore]
        [ReportPropertyAttribute("Currency", Norrorel.Framework.Attributes.DomainPropertyAttributes.ReportPropertyAttribute.ShowReportProperty.Detailed)]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId);
        [JsonIgnore] public ListUnit UserSettingsCurrency => GetListObject<ListUnit>(UserSettingsCurrencyId);
        [JsonIgnore] public ListUnit? CustomerCurrency => GetListObject<ListUnit>(CustomerCurrencyId);
        [JsonIgnore] public ListUnit? SiteCurrency => GetListObject<ListUnit>(SiteCurrencyId);


        [JsonIgnore]
        [ReportPropertyAttribute("Price weight unit", Norrorel.Framework.Attributes.DomainPropertyAttributes.ReportPropertyAttribute.ShowReportProperty.Detailed)]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);
        [JsonIgnore] public ListUnit CustomerPriceWeightUnit => GetListObject<ListUnit>(CustomerPriceWeightUnitId);
        [JsonIgnore] public ListUnit SitePriceWeightUnit => GetListObject<ListUnit>(SitePriceWeightUnitId);
        [JsonIgnore] public ListUnit UserSettingsPriceWeightUnit => GetListObject<ListUnit>(UserSettingsPriceWeightUnitId);
        [JsonIgnore] public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

        /// <summary>
        /// Non-nullable, unlike most ids here: an absent entry or a null context reads as
        /// Constants.NONE instead of null.
        /// </summary>
        [ForeignKeyId("Site", NorrorelForeignKeyDeleteAction.Restrict)]
        public int SiteId
        {
            get
            {
                if (_context?.WorkingDataset[BestmixWorkingDatasetKey.SiteId] != null)
                {
                    // Unboxed with (int), so the store must hold an int under this key; any other
                    // boxed type makes the getter throw.
                    return (int)_context?.WorkingDataset[BestmixWorkingDatasetKey.SiteId];
                }

                return Constants.NONE;
            }
            set
            {
                // Comparing against the getter means that assigning Constants.NONE while nothing
                // is stored counts as no change, so nothing is written and no notification is
                // raised.
                if (SiteId == value)
                {
                    return;
                }

                // Both the resolved Site and the raw SiteId are announced so bindings to either
                // refresh.
                _context.WorkingDataset[BestmixWorkingDatasetKey.SiteId] = value;
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }

     
        /// <summary>
        /// Same pattern as SiteId: an absent entry reads as Constants.NONE, and the setter skips
        /// the write and notifications when the value is unchanged.
        /// </summary>
        [ForeignKeyId("Customer", NorrorelForeignKeyDeleteAction.Restrict)]
        public int CustomerId
        {
            get
            {
                if (_context?.WorkingDataset[BestmixWorkingDatasetKey.CustomerId] != null)
                {
                    return (int)_context?.WorkingDataset[BestmixWorkingDatasetKey.CustomerId];
                }

                return Constants.NONE;
            }
            set
            {
                if (CustomerId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CustomerId] = value;
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerId");
            }
        }

        /// <summary>
        /// Nullable ids return whatever the store holds under the key, cast to int?; an absent
        /// entry or a null context yields null, and assigning null writes null under the key.
        /// </summary>
        [RequiredField]
        [ForeignKeyId("UnitSystem", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? UnitSystemId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.UnitSystemId];
            }
            set
            {
                if (UnitSystemId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.UnitSystemId] = value;
                NotifyOfPropertyChange("UnitSystem");
                NotifyOfPropertyChange("UnitSystemId");
            }
        }

        [ForeignKeyId("ConsumptionWeightUnit", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? ConsumptionWeightUnitId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.ConsumptionWeightUnitId];
            }
            set
            {
                if (ConsumptionWeightUnitId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.ConsumptionWeightUnitId] = value;
                NotifyOfPropertyChange("ConsumptionWeightUnit");
                NotifyOfPropertyChange("ConsumptionWeightUnitId");
            }
        }

        /// <summary>
        /// Uses the framework-level CurrentDataLanguageId key rather than a Bestmix key, so it
        /// shares that entry with any other code reading that framework key.
        /// </summary>
        [RequiredField]
        [ForeignKeyId("DataLanguage", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? DataLanguageId
        {
            get
            {
                return (int?)_context?.WorkingDataset[NorrorelWorkingDatasetKey.CurrentDataLanguageId];
            }
            set
            {
                if (DataLanguageId == value)
                {
                    return;
                }

                _context.WorkingDataset[NorrorelWorkingDatasetKey.CurrentDataLanguageId] = value;
                NotifyOfPropertyChange("DataLanguage");
                NotifyOfPropertyChange("DataLanguageId");
            }
        }

        /// <summary>
        /// The only stored string id. It is cast with (string?), so a non-string entry under this
        /// key makes the getter throw, whereas the display and swing names go through ToString().
        /// </summary>
        [RequiredField]
        [ForeignKeyId("InterfaceLanguageCode", NorrorelForeignKeyDeleteAction.Restrict)]
        public string? InterfaceLanguageCode
        {
            get
            {
                return (string?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode];
            }
            set
            {
                if (InterfaceLanguageCode == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode] = value;
                // No list object is resolved from the code, so only the property itself is
                // announced.
                NotifyOfPropertyChange("InterfaceLanguageCode");
            }
        }

        [ForeignKeyId("NutrientSelectionTable", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? NutrientSelectionTableId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.NutrientSelectionTableId];
            }
            set
            {
                if (NutrientSelectionTableId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.NutrientSelectionTableId] = value;
                NotifyOfPropertyChange("NutrientSelectionTable");
                NotifyOfPropertyChange("NutrientSelectionTableId");
            }
        }

        /// <summary>
        /// Read-only effective currency: customer currency wins, then site currency, then the
        /// user-settings currency stored under the CurrencyId key. Example: customer null, site 5,
        /// user setting 3 gives 5; customer 8 gives 8 whatever the others hold. Change it through
        /// one of those three source properties.
        /// </summary>
        [JsonIgnore]
        [ForeignKeyId("Currency", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? CurrencyId
        {
            get => CustomerCurrencyId ?? SiteCurrencyId ?? (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId];
        }

        /// <summary>
        /// Reads and writes the same CurrencyId key that CurrencyId falls back to, so it is the
        /// bottom layer of that chain.
        /// </summary>
        [ForeignKeyId("UserSettingsCurrency", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? UserSettingsCurrencyId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId];
            }
            set
            {
                if (UserSettingsCurrencyId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId] = value;
                NotifyOfPropertyChange("UserSettingsCurrency");
                NotifyOfPropertyChange("UserSettingsCurrencyId");
            }
        }

        [ForeignKeyId("CustomerCurrency", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? CustomerCurrencyId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CustomerCurrencyId];
            }
            set
            {
                if (CustomerCurrencyId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CustomerCurrencyId] = value;
                // Besides its own names, it announces CurrencyId and Currency, because the
                // effective currency is derived from this value.
                NotifyOfPropertyChange("CustomerCurrency");
                NotifyOfPropertyChange("CurrencyId");
                NotifyOfPropertyChange("Currency");
                NotifyOfPropertyChange("CustomerCurrencyId");
            }
        }

        [ForeignKeyId("SiteCurrency", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? SiteCurrencyId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.SiteCurrencyId];
            }
            set
            {
                if (SiteCurrencyId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.SiteCurrencyId] = value;
                // The site layer of the currency chain, so the effective CurrencyId and Currency
                // are announced along with the site names.
                NotifyOfPropertyChange("SiteCurrency");
                NotifyOfPropertyChange("CurrencyId");
                NotifyOfPropertyChange("Currency");
                NotifyOfPropertyChange("SiteCurrencyId");
            }
        }


        /// <summary>
        /// Same layering as CurrencyId: customer price weight unit, then site, then the
        /// user-settings value under the PriceWeightUnitId key. Example: customer null, site null,
        /// user setting 4 gives 4.
        /// </summary>
        [JsonIgnore]
        [ForeignKeyId("PriceWeightUnit", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? PriceWeightUnitId
        {
            get => CustomerPriceWeightUnitId ?? SitePriceWeightUnitId ?? (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.PriceWeightUnitId];
        }

        /// <summary>
        /// Bottom layer of the PriceWeightUnitId chain, stored under the same key that chain falls
        /// back to.
        /// </summary>
        [ForeignKeyId("UserSettingsPriceWeightUnit", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? UserSettingsPriceWeightUnitId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.PriceWeightUnitId];
            }
            set
            {
                if (UserSettingsPriceWeightUnitId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.PriceWeightUnitId] = value;
                NotifyOfPropertyChange("UserSettingsPriceWeightUnit");
                NotifyOfPropertyChange("UserSettingsPriceWeightUnitId");
            }
        }

        [ForeignKeyId("CustomerPriceWeightUnit", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? CustomerPriceWeightUnitId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CustomerPriceWeightUnitId];
            }
            set
            {
                if (CustomerPriceWeightUnitId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CustomerPriceWeightUnitId] = value;
                NotifyOfPropertyChange("CustomerPriceWeightUnit");
                // The effective PriceWeightUnitId and PriceWeightUnit depend on this value, so
                // they are announced too.
                NotifyOfPropertyChange("PriceWeightUnitId");
                NotifyOfPropertyChange("PriceWeightUnit");
                NotifyOfPropertyChange("CustomerPriceWeightUnitId");
            }
        }


        [ForeignKeyId("CustomerPriceWeightUnit", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? SitePriceWeightUnitId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.SitePriceWeightUnitId];
            }
            set
            {
                if (SitePriceWeightUnitId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.SitePriceWeightUnitId] = value;
                NotifyOfPropertyChange("SitePriceWeightUnit");
                // As with the customer layer, the derived price weight unit names are announced
                // along with the site names.
                NotifyOfPropertyChange("PriceWeightUnitId");
                NotifyOfPropertyChange("PriceWeightUnit");
                NotifyOfPropertyChange("SitePriceWeightUnitId");
            }
        }


        [ForeignKeyId("Dimension", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? DimensionId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.DimensionId];
            }
            set
            {
                if (DimensionId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.DimensionId] = value;
                NotifyOfPropertyChange("Dimension");
                // OverviewForecastListId depends on the selected dimension, so it is announced as
                // well.
                NotifyOfPropertyChange("OverviewForecastListId");
                NotifyOfPropertyChange("DimensionId");
            }
        }

        public string? CompositionDisplayTypeName
        {
            get
            {
                // ToString() accepts any stored object; when nothing is stored, or the context is
                // null, the InPercent display type name is returned.
                string? displayTypeName = _context?.WorkingDataset[BestmixWorkingDatasetKey.CompositionDisplayTypeName]?.ToString();
                return displayTypeName ?? BestmixCompositionDisplayType.InPercent.Name;
            }
            set
            {
                // Because the getter supplies a default, assigning the InPercent name while the
                // key is empty counts as unchanged and is not written, so the stored entry stays
                // empty.
                if (CompositionDisplayTypeName == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CompositionDisplayTypeName] = value;
                NotifyOfPropertyChange("CompositionDisplayTypeName");
            }
        }

        [ForeignKeyId("ForecastList", NorrorelForeignKeyDeleteAction.Restrict)]
        public int? ForecastListId
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.ForecastListId];
            }
            set
            {
                if (ForecastListId == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.ForecastListId] = value;
                NotifyOfPropertyChange("ForecastList");
                // OverviewForecastListId falls back to this value, so it is announced as well.
                NotifyOfPropertyChange("OverviewForecastListId");
                NotifyOfPropertyChange("ForecastListId");
            }
        }

        /// <summary>
        /// The override values are plain nullable entries with no related list object, so each
        /// setter announces only the property itself.
        /// </summary>
        public int? IngredientPricelistIdOverride
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.IngredientPricelistIdOverride];
            }
            set
            {
                if (IngredientPricelistIdOverride == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.IngredientPricelistIdOverride] = value;
                NotifyOfPropertyChange("IngredientPricelistIdOverride");
            }
        }

        public int? ConcentrateIngredientPricelistIdOverride
        {
            get
            {
                return (int?)_context?.WorkingDataset[BestmixWorkingDatasetKey.ConcentrateIngredientPricelistIdOverride];
            }
            set
            {
                if (ConcentrateIngredientPricelistIdOverride == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.ConcentrateIngredientPricelistIdOverride] = value;
                NotifyOfPropertyChange("ConcentrateIngredientPricelistIdOverride");
            }
        }

        public double? BatchWeightOverride
        {
            get
            {
                // Unboxed with (double?), so the stored value must be a boxed double or null; a
                // boxed int under this key would make the cast throw.
                return (double?)_context?.WorkingDataset[BestmixWorkingDatasetKey.BatchWeightOverride];
            }
            set
            {
                if (BatchWeightOverride == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.BatchWeightOverride] = value;
                NotifyOfPropertyChange("BatchWeightOverride");
            }
        }

        public string? CompositionDisplayTypeNameOverride
        {
            get
            {
                // Unlike CompositionDisplayTypeName, no default is supplied: an empty entry reads
                // as null.
                return (string?)_context?.WorkingDataset[BestmixWorkingDatasetKey.CompositionDisplayTypeNameOverride];
            }
            set
            {
                if (CompositionDisplayTypeNameOverride == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.CompositionDisplayTypeNameOverride] = value;
                NotifyOfPropertyChange("CompositionDisplayTypeNameOverride");
            }
        }


        public bool? ApplyIntegerConstraintsDuringOptimization
        {
            get
            {
                // Three states: null when nothing is stored, otherwise true or false.
                return (bool?)_context?.WorkingDataset[BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization];
            }
            set
            {
                if (ApplyIntegerConstraintsDuringOptimization == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization] = value;
                NotifyOfPropertyChange("ApplyIntegerConstraintsDuringOptimization");
            }
        }

        /// <summary>
        /// Not among the values copied to or from user settings, so it is never saved or restored
        /// by the two copy methods.
        /// </summary>
        public bool? BusyRefetchingCache
        {
            get
            {
                return (bool?)_context?.WorkingDataset[BestmixWorkingDatasetKey.BusyRefetchingCache];
            }
            set
            {
                if (BusyRefetchingCache == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.BusyRefetchingCache] = value;
                NotifyOfPropertyChange("BusyRefetchingCache");
            }
        }

        public string? SwingTypeName
        {
            get
            {
                // Defaults to the NoSwing name when nothing is stored; the context is dereferenced
                // without a null check.
                var swingTypeName = _context.WorkingDataset[BestmixWorkingDatasetKey.SwingTypeName]?.ToString();
                return swingTypeName ?? BestmixSwingType.NoSwing.Name;
            }
            set
            {
                // Assigning the NoSwing name while nothing is stored matches the default and is
                // skipped, leaving the key empty.
                if (SwingTypeName == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.SwingTypeName] = value;
                NotifyOfPropertyChange("SwingTypeName");
            }
        }

        public string? SwingBasedOnTypeName
        {
            get
            {
                // Defaults to the ActiveProduct name when nothing is stored, which
                // SwingPeriodEnabled relies on.
                var swingBasedOnTypeName = _context.WorkingDataset[BestmixWorkingDatasetKey.SwingBasedOnTypeName]?.ToString();
                return swingBasedOnTypeName ?? BestmixSwingBasedOnType.ActiveProduct.Name;
            }
            set
            {
                if (SwingBasedOnTypeName == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.SwingBasedOnTypeName] = value;
                NotifyOfPropertyChange("SwingBasedOnTypeName");
            }
        }

        public int? SwingPeriod
        {
            get
            {
                // No default: an absent entry reads as null. It is stored independently of the
                // swing type, so a period can remain stored while swing is off.
                return (int?)_context.WorkingDataset[BestmixWorkingDatasetKey.SwingPeriod];
            }
            set
            {
                if (SwingPeriod == value)
                {
                    return;
                }

                _context.WorkingDataset[BestmixWorkingDatasetKey.SwingPeriod] = value;
                NotifyOfPropertyChange("SwingPeriod");
            }
        }

        /// <summary>
        /// True only when a swing type other than NoSwing is set and a based-on type is present.
        /// Example: nothing stored gives the NoSwing default, so false; a stored non-NoSwing type
        /// with the based-on type left at its ActiveProduct default gives true. An empty string
        /// stored for either name reads as empty rather than the default, so it also gives false.
        /// </summary>
        public bool SwingEnabled()
        {
            if (SwingTypeName.IsNotNullOrEmpty() &&
                SwingTypeName != BestmixSwingType.NoSwing.Name &&
                SwingBasedOnTypeName.IsNotNullOrEmpty())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires SwingEnabled and a based-on type other than ActiveProduct. Since ActiveProduct
        /// is the default, another based-on type must have been stored. Example: swing type set and
        /// based-on unset gives false.
        /// </summary>
        public bool SwingPeriodEnabled()
        {
            if (SwingEnabled() && SwingBasedOnTypeName != BestmixSwingBasedOnType.ActiveProduct.Name)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a working-dataset key to a user-setting key name in the WorkingDataSet category,
        /// built from the key's Name, so saving and loading derive the same setting name for the
        /// same key.
        /// </summary>
        public static string CreateUserSettingKey(NorrorelWorkingDatasetKey key) =>
            NorrorelUserSettingKey.GetOrCreateKey(NorrorelUserSettingCategory.WorkingDataSet, key.Name).Name;

        /// <summary>
        /// Saves each stored value as a string under its mapped key. Nullable values use
        /// ?.ToJson(), so an unset value is passed as null, while SiteId and CustomerId are always
        /// written, as Constants.NONE when unset. The derived CurrencyId and PriceWeightUnitId are
        /// not saved; only their user-settings layers are, under the CurrencyId and
        /// PriceWeightUnitId keys. The customer and site layers are not saved.
        /// </summary>
        public void CopyWorkingDatasetToUserSettings(IDataUserSettingsVault settingsVault)
        {
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SiteId), SiteId.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CustomerId), CustomerId.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.UnitSystemId), UnitSystemId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(NorrorelWorkingDatasetKey.CurrentDataLanguageId), DataLanguageId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode), InterfaceLanguageCode?.ToJson()); 
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.NutrientSelectionTableId), NutrientSelectionTableId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CurrencyId), UserSettingsCurrencyId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.PriceWeightUnitId), UserSettingsPriceWeightUnitId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.DimensionId), DimensionId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ConsumptionWeightUnitId), ConsumptionWeightUnitId?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.IngredientPricelistIdOverride), IngredientPricelistIdOverride?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ConcentrateIngredientPricelistIdOverride), ConcentrateIngredientPricelistIdOverride?.ToJson());
            // The two composition display names are written as raw strings, not JSON, and are read
            // back raw; the two copy methods must stay matched per key. Because the getter
            // defaults, the InPercent name is written even when nothing was stored.
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CompositionDisplayTypeName), CompositionDisplayTypeName);
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.BatchWeightOverride), BatchWeightOverride?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CompositionDisplayTypeNameOverride), CompositionDisplayTypeNameOverride);
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization), ApplyIntegerConstraintsDuringOptimization?.ToJson());
            // Written as JSON and decoded as Text on restore; because of the getter defaults, the
            // NoSwing and ActiveProduct names are saved even when nothing was stored.
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingTypeName), SwingTypeName?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingBasedOnTypeName), SwingBasedOnTypeName?.ToJson());
            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingPeriod), SwingPeriod?.ToJson());

            settingsVault.SetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ForecastListId), ForecastListId?.ToJson());
        }

        /// <summary>
        /// Restores what CopyWorkingDatasetToUserSettings saved, key by key, through the property
        /// setters, so only values that differ are written and announced. Each key must be decoded
        /// in the format it was saved in: JSON for most values, raw strings for the composition
        /// display names.
        /// </summary>
        public void CopyUserSettingsToWorkingDataset(IDataUserSettingsVault settingsVault)
        {
            // SiteId and CustomerId cannot hold null, so a setting that decodes to null becomes
            // Constants.NONE.
            SiteId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SiteId)).FromJson<int>(NorrorelDataType.NumericInt) ?? Constants.NONE;
            CustomerId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CustomerId)).FromJson<int>(NorrorelDataType.NumericInt) ?? Constants.NONE;
            UnitSystemId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.UnitSystemId)).FromJson<int>(NorrorelDataType.NumericInt);
            DataLanguageId = settingsVault.GetValueForKey(CreateUserSettingKey(NorrorelWorkingDatasetKey.CurrentDataLanguageId)).FromJson<int>(NorrorelDataType.NumericInt);
            // Cast with (string) after FromJson, whereas the swing names use "as string"; a
            // non-string decode result throws here but becomes null there.
            InterfaceLanguageCode = (string)settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode)).FromJson(NorrorelDataType.Text);
            NutrientSelectionTableId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.NutrientSelectionTableId)).FromJson<int>(NorrorelDataType.NumericInt);
            UserSettingsCurrencyId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CurrencyId)).FromJson<int>(NorrorelDataType.NumericInt);
            UserSettingsPriceWeightUnitId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.PriceWeightUnitId)).FromJson<int>(NorrorelDataType.NumericInt);
            DimensionId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.DimensionId)).FromJson<int>(NorrorelDataType.NumericInt);
            ConsumptionWeightUnitId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ConsumptionWeightUnitId)).FromJson<int>(NorrorelDataType.NumericInt);
            IngredientPricelistIdOverride = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.IngredientPricelistIdOverride)).FromJson<int>(NorrorelDataType.NumericInt);
            ConcentrateIngredientPricelistIdOverride = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ConcentrateIngredientPricelistIdOverride)).FromJson<int>(NorrorelDataType.NumericInt);
            // A null setting writes null, which the getter again reads as the InPercent name.
            CompositionDisplayTypeName = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CompositionDisplayTypeName));
            BatchWeightOverride = (double?)settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.BatchWeightOverride)).FromJson<double>(NorrorelDataType.Numeric);
            CompositionDisplayTypeNameOverride = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.CompositionDisplayTypeNameOverride));
            ApplyIntegerConstraintsDuringOptimization = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ApplyIntegerConstraintsDuringOptimization)).FromJson<bool>(NorrorelDataType.Bool);
            SwingTypeName = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingTypeName)).FromJson(NorrorelDataType.Text) as string;
            SwingBasedOnTypeName = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingBasedOnTypeName)).FromJson(NorrorelDataType.Text) as string;
            SwingPeriod = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.SwingPeriod)).FromJson<int>(NorrorelDataType.NumericInt);

            // Restoring DimensionId and ForecastListId each announces OverviewForecastListId when
            // the value changes.
            ForecastListId = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixWorkingDatasetKey.ForecastListId)).FromJson<int>(NorrorelDataType.NumericInt);
        }

        #region ModelErrors

        /// <summary>
        /// Kept on the instance, not in the context. The setter skips the notification when
        /// object.Equals reports the new value equal to the current one, for example the same
        /// instance.
        /// </summary>
        public NorrorelFieldErrors FieldErrors
        {
            get => fieldErrors;
            set
            {
                if (Equals(fieldErrors, value))
                {
                    return;
                }
                fieldErrors = value;
                NotifyOfPropertyChange("FieldErrors");
            }
        }

        #endregion
    }
}
