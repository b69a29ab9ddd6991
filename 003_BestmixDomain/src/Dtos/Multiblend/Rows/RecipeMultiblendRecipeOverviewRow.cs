/*
 * Represents one recipe in a multiblend recipe overview. It holds the recipe's identity and text
 * copied from a list recipe, the user's Use flag and forecast, the optimization status and type,
 * and a set of price figures. Every setter compares the new value with the old one first and
 * notifies only on a real change. Setters of raw name strings also notify the derived members that
 * read them, such as status objects, Image, InProduction and AutomationId. SetOptimizationStatus
 * and SetVisualOptimizationStatus keep the stored optimization status name and its visual
 * counterpart consistent, and RowUpdater copies the changeable state from one row onto another.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Bindable overview row. It meets IDataErrorInfo with a row-level Error only, because the
    /// column indexer always returns null.
    /// </summary>
    public class RecipeMultiblendRecipeOverviewRow : OverwritableObject, IMultiblendRecipeRow, INorrorelErrorInfo,
        IDataErrorInfo, IHasDisplaySequence, IHasAutomationId
    {
        private bool use;

        public bool Use
        {
            get => use;
            set
            {
                // Returning early on an equal value keeps no-op assignments from raising a change
                // notification. The same guard appears in every setter of this class.
                if (use == value)
                    return;

                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        private double? evaporation;

        public double? Evaporation
        {
            get => evaporation;
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null versus a number as
                // different, so clearing a value still notifies.
                if (Nullable.Equals(evaporation, value))
                    return;

                evaporation = value;
                NotifyOfPropertyChange(nameof(Evaporation));
            }
        }

        private double? forecast;

        public double? Forecast
        {
            get => forecast;
            set
            {
                if (Nullable.Equals(forecast, value))
                    return;

                forecast = value;
                NotifyOfPropertyChange(nameof(Forecast));
            }
        }

        private bool isLoaded;

        public bool IsLoaded
        {
            get => isLoaded;
            set
            {
                if (isLoaded == value)
                    return;

                isLoaded = value;
                NotifyOfPropertyChange(nameof(IsLoaded));
            }
        }

        private bool isForecastReadonly;

        public bool IsForecastReadonly
        {
            get => isForecastReadonly;
            set
            {
                if (isForecastReadonly == value)
                    return;

                isForecastReadonly = value;
                NotifyOfPropertyChange(nameof(IsForecastReadonly));
            }
        }

        private bool? applySwingConstraints;

        /// <summary>
        /// Tri-state flag. The lifted == counts null == null as equal, so assigning null twice
        /// notifies only once.
        /// </summary>
        public bool? ApplySwingConstraints
        {
            get => applySwingConstraints;
            set
            {
                if (applySwingConstraints == value)
                    return;

                applySwingConstraints = value;
                NotifyOfPropertyChange(nameof(ApplySwingConstraints));
            }
        }

        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor and then fills the serialized
        /// properties. SetRecipe and the evaporation lookup are not run on that path, and members
        /// marked JsonIgnore are neither written nor read.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendRecipeOverviewRow()
        {
        }

        public RecipeMultiblendRecipeOverviewRow(Domain.ListObjects.Formulas.ListRecipe recipe, double? forecast,
            bool isLoaded, int? dataLanguageId = null)
        {
            // Throws NullReferenceException with the parameter name as its message before any
            // field is touched.
            if (recipe is null)
                throw new NullReferenceException(nameof(recipe));

            // Copies identity, texts and composition state first; see SetRecipe.
            SetRecipe(recipe, dataLanguageId);

            // Evaporation is worked out by the helper from the recipe's evaporation method name,
            // value and till value, not copied directly.
            Evaporation = EvaporationValueHelper.GetEvaporationValue(recipe.EvaporationMethodName, recipe.Evaporation, recipe.EvaporationTill);
            Forecast = forecast;

            // IsLoaded later decides in SetOptimizationStatus whether the visual status becomes
            // NotLoaded, so it must be set before that method is called.
            IsLoaded = isLoaded;
        }

        /// <summary>
        /// Copies the state that changes during multiblend work from source to destination. It does
        /// not copy recipe identity or text, Evaporation, IsLoaded, IsBlocked, DomainKey or Error.
        /// Each assignment goes through the destination's setter, so only values that differ raise
        /// notifications there. A null argument throws NullReferenceException.
        /// </summary>
        public static void RowUpdater(RecipeMultiblendRecipeOverviewRow sourceRow, RecipeMultiblendRecipeOverviewRow destinationRow)
        {
            destinationRow.Use = sourceRow.Use;
            destinationRow.Forecast = sourceRow.Forecast;
            destinationRow.IsForecastReadonly = sourceRow.IsForecastReadonly;
            destinationRow.ApplySwingConstraints = sourceRow.ApplySwingConstraints;
            // Both status names are assigned raw rather than through SetOptimizationStatus, so the
            // destination takes the source's visual status as it is and does not recompute it from
            // its own IsLoaded or composition state.
            destinationRow.OptimizationStatusName = sourceRow.OptimizationStatusName;
            destinationRow.VisualOptimizationStatusName = sourceRow.VisualOptimizationStatusName;
            destinationRow.OptimizationTypeName = sourceRow.OptimizationTypeName;
            destinationRow.CompositionStateName = sourceRow.CompositionStateName;
            destinationRow.UserSetOptimizationType = sourceRow.UserSetOptimizationType;
            destinationRow.InheritedOptimizationType = sourceRow.InheritedOptimizationType;
            destinationRow.PriceMultiblend = sourceRow.PriceMultiblend;
            destinationRow.PriceSingleBlend = sourceRow.PriceSingleBlend;
            destinationRow.PriceMultiMinusSingle = sourceRow.PriceMultiMinusSingle;
            destinationRow.PriceProduct = sourceRow.PriceProduct;
            destinationRow.PriceSingleMinusProduct = sourceRow.PriceSingleMinusProduct;
            destinationRow.PriceMultiMinusProduct = sourceRow.PriceMultiMinusProduct;
            destinationRow.ProductCreatedOn = sourceRow.ProductCreatedOn;
            // Copies the int? property. The double? interface setter would throw on a different
            // value.
            destinationRow.DisplaySequence = sourceRow.DisplaySequence;
        }

        #region Id

        private int id;

        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;
                // FormulaTypedId is built from Id on each read, so its binding must refresh too.
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        /// <summary>
        /// A single type name shared by RecipeType, FormulaTypedId and AutomationId, so all three
        /// describe the row as the same domain type.
        /// </summary>
        private const string RecipeTypeName = "Recipe";

        /// <summary>
        /// Looked up by name on each read. Image uses its image as the default icon.
        /// </summary>
        [JsonIgnore]
        public Norrorel.Framework.NorrorelEnums.NorrorelDomainType RecipeType =>
            Norrorel.Framework.NorrorelEnums.NorrorelDomainType.GetByName(RecipeTypeName);

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(RecipeTypeName, Id);

        #endregion

        /// <summary>
        /// When a data language id is given, every text is read for that language through GetText.
        /// Otherwise the recipe's default text properties are used. Site, Customer, AnimalType and
        /// Status go through ?., so a recipe without that reference leaves the matching text null.
        /// </summary>
        private void SetRecipe(Domain.ListObjects.Formulas.ListRecipe recipe, int? dataLanguageId = null)
        {
            Id = recipe.Id;
            Code = recipe.Code;
            if (dataLanguageId.HasValue)
            {
                Description = recipe.Description.GetText(dataLanguageId.Value);
                ExtendedDescription = recipe.ExtendedDescription.GetText(dataLanguageId.Value);
                Site = recipe.Site?.Description.GetText(dataLanguageId.Value);
                Customer = recipe.Customer?.Description.GetText(dataLanguageId.Value);
                AnimalType = recipe.AnimalType?.Description.GetText(dataLanguageId.Value);
                ArticleDescription = recipe.Article?.Description.GetText(dataLanguageId.Value);
                StatusDescription = recipe.Status?.Description.GetText(dataLanguageId.Value);
            }
            else
            {
                Description = recipe.DescriptionText;
                ExtendedDescription = recipe.ExtendedDescriptionText;
                Site = recipe.Site?.DescriptionOrNoDescription;
                Customer = recipe.Customer?.DescriptionOrNoDescription;
                AnimalType = recipe.AnimalType?.DescriptionOrNoDescription;
                ArticleDescription = recipe.ArticleDescription;
                StatusDescription = recipe.Status?.DescriptionOrNoDescription;
            }
            SiteId = recipe.SiteId;
            Version = recipe.DisplayVersion;
            // Setting IsBlocked and CompositionStateName here also refreshes Image, IsFixed and
            // IsManual through their setters' notifications.
            IsBlocked = recipe.BlockedRecipe;
            CompositionStateName = recipe.CompositionStateName;
            // DomainKey's setter also notifies AutomationId, which is derived from it.
            DomainKey = recipe?.DomainKey;
            ArticleCode = recipe.ArticleCode;
        }

        #region Code

        private string code;

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                    return;

                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        #endregion

        #region Description

        private string description;

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;

                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        #endregion

        #region ExtendedDescription

        private string extendedDescription;
        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                    return;

                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        #endregion

        #region SiteId

        private int siteId;

        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId == value)
                    return;

                siteId = value;
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        #endregion

        #region Site

        private string site;

        public string Site
        {
            get { return site; }
            set
            {
                if (string.Equals(site, value, StringComparison.Ordinal))
                    return;

                site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        #endregion

        #region Customer
        private string customer;

        public string Customer
        {
            get => customer;
            set
            {
                if (string.Equals(customer, value, StringComparison.Ordinal))
                    return;

                customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        #endregion

        #region AnimalType

        private string animalType;

        public string AnimalType
        {
            get { return animalType; }
            set
            {
                if (string.Equals(animalType, value, StringComparison.Ordinal))
                    return;

                animalType = value;
                NotifyOfPropertyChange(nameof(AnimalType));
            }
        }

        #endregion
        #region Version

        private int? version;

        public int? Version
        {
            get => version;
            set
            {
                if (version == value)
                    return;

                version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        #endregion

        #region Status

        private string statusDescription;

        public string StatusDescription
        {
            get => statusDescription;
            set
            {
                if (string.Equals(statusDescription, value, StringComparison.Ordinal))
                    return;

                statusDescription = value;
                NotifyOfPropertyChange(nameof(StatusDescription));
            }
        }

        #endregion

        #region IsBlocked

        private bool isBlocked;

        public bool IsBlocked
        {
            get { return isBlocked; }
            set
            {
                if (isBlocked == value)
                    return;

                isBlocked = value;
                // Image depends on IsBlocked, so it is notified before the property itself.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// Compares the stored name with the Fixed state's name using ordinal string ==. It is true
        /// only for an exact match, and false for a null name.
        /// </summary>
        public bool IsFixed =>
            CompositionStateName == BestmixFormulaCompositionState.Fixed.Name;

        #endregion

        #region Manual

        public bool IsManual =>
            CompositionStateName == BestmixFormulaCompositionState.Manual.Name;

        #endregion

        #region DomainKey

        private string domainKey;

        public string DomainKey
        {
            get { return domainKey; }
            set
            {
                if (string.Equals(domainKey, value, StringComparison.Ordinal))
                    return;

                domainKey = value;
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(DomainKey));
            }
        }

        #endregion

        #region ArticleCode

        private string articleCode;

        public string ArticleCode
        {
            get { return articleCode; }
            set
            {
                if (string.Equals(articleCode, value, StringComparison.Ordinal))
                    return;

                articleCode = value;
                NotifyOfPropertyChange(nameof(ArticleCode));
            }
        }

        #endregion

        #region ArticleDescription

        private string articleDescription;

        public string ArticleDescription
        {
            get { return articleDescription; }
            set
            {
                if (string.Equals(articleDescription, value, StringComparison.Ordinal))
                    return;

                articleDescription = value;
                NotifyOfPropertyChange(nameof(ArticleDescription));
            }
        }

        #endregion

        #region Image 

        /// <summary>
        /// Picks the icon in priority order. Production beats every other state and shows
        /// ActiveProduct, or BlockedProduct when blocked. Outside production, blocked beats fixed,
        /// fixed beats manual, and otherwise the recipe type's image is used. For example, a row
        /// that is not in production, not blocked and has CompositionStateName Fixed shows
        /// FixedRecipe.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (!InProduction)
                {
                    if (!IsBlocked)
                    {
                        if (!IsFixed)
                        {
                            if (!IsManual)
                                return RecipeType.Image;

                            return BestmixImage.RecipeManual;
                        }
                        return BestmixImage.FixedRecipe;
                    }

                    return BestmixImage.BlockedRecipe;
                }

                if (!IsBlocked)
                    return BestmixImage.ActiveProduct;

                return BestmixImage.BlockedProduct;
            }
        }

        #endregion

        #region OptimizationStatus and OptimizationType

        /// <summary>
        /// Stores both names and derives the visual status. A row that is not loaded is always
        /// NotLoaded. A loaded row whose status is not Optimal shows that same status name. A
        /// loaded Optimal row shows Production when the type is Production, Manual when the recipe
        /// is fixed or manual, and Optimal otherwise. For example, a loaded manual recipe optimized
        /// as Optimal with a non-Production type gets visual Manual, while OptimizationStatusName
        /// stays Optimal. Both arguments are dereferenced, and the row is returned so calls can be
        /// chained.
        /// </summary>
        public RecipeMultiblendRecipeOverviewRow SetOptimizationStatus(
            BestmixFormulaOptimizationStatus optimizationStatus, BestmixMultiblendOptimizationType optimizationType)
        {
            OptimizationStatusName = optimizationStatus.Name;
            OptimizationTypeName = optimizationType.Name;
            VisualOptimizationStatusName =
                IsLoaded
                    ? (optimizationStatus.Name == BestmixFormulaOptimizationStatus.Optimal.Name
                        ? (optimizationType.Name == BestmixMultiblendOptimizationType.Production.Name
                            ? MultiblendFormulaVisualOptimizationStatus.Production.Name
                            : IsFixed || IsManual
                                ? MultiblendFormulaVisualOptimizationStatus.Manual.Name
                                : optimizationStatus.Name)
                        : optimizationStatus.Name)
                    : MultiblendFormulaVisualOptimizationStatus.NotLoaded.Name;
            return this;
        }

        public RecipeMultiblendRecipeOverviewRow SetOptimizationStatusTakingModifiedIntoAccount(
            string optimizationStatusName, string optimizationTypeName)
        {
            // An incoming Loaded status must not wipe out a Modified visual status. In that case
            // the method returns with both stored names unchanged.
            if (optimizationStatusName == BestmixFormulaOptimizationStatus.Loaded.Name &&
                VisualOptimizationStatusName == MultiblendFormulaVisualOptimizationStatus.Modified.Name)
                return this;

            // Names are turned back into status and type objects so the rules in
            // SetOptimizationStatus apply unchanged.
            var optimizationStatus = BestmixFormulaOptimizationStatus.GetByName(optimizationStatusName);
            var optimizationType = BestmixMultiblendOptimizationType.GetByName(optimizationTypeName);
            return SetOptimizationStatus(optimizationStatus, optimizationType);
        }

        #region OptimizationStatusName

        private string optimizationStatusName;

        public string OptimizationStatusName
        {
            get => optimizationStatusName;
            set
            {
                if (string.Equals(optimizationStatusName, value, StringComparison.Ordinal))
                    return;

                optimizationStatusName = value;
                // OptimizationStatus is looked up from this name, so its binding is refreshed as
                // well.
                NotifyOfPropertyChange(nameof(OptimizationStatus));
                NotifyOfPropertyChange(nameof(OptimizationStatusName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatus =>
            BestmixFormulaOptimizationStatus.GetByName(OptimizationStatusName);

        #endregion

        #region VisualOptimzationStatus

        /// <summary>
        /// Sets the visual status and derives the stored status name from it, working in the
        /// opposite direction to SetOptimizationStatus. Modified is ignored while the row is
        /// NotLoaded or Loaded, so only a row that already has an optimization result can be marked
        /// modified.
        /// </summary>
        public void SetVisualOptimizationStatus(
            MultiblendFormulaVisualOptimizationStatus visualOptimizationStatus)
        {
            if (visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Modified.Name)
            {
                if (VisualOptimizationStatusName == MultiblendFormulaVisualOptimizationStatus.NotLoaded.Name
                    || VisualOptimizationStatusName == MultiblendFormulaVisualOptimizationStatus.Loaded.Name)
                    return;
            }

            VisualOptimizationStatusName = visualOptimizationStatus.Name;
            // Optimal, Production and Manual map back to stored Optimal. NotLoaded, Loaded and
            // Modified map to stored Loaded. Any other visual name is stored unchanged. The
            // NotLoaded test reads the property just assigned above, so it is the same as testing
            // the argument. For example, a visual Production gives a stored Optimal.
            OptimizationStatusName =
                visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Optimal.Name ||
                visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Production.Name ||
                visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Manual.Name
                    ? BestmixFormulaOptimizationStatus.Optimal.Name
                    : VisualOptimizationStatusName == MultiblendFormulaVisualOptimizationStatus.NotLoaded.Name ||
                      visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Loaded.Name ||
                      visualOptimizationStatus.Name == MultiblendFormulaVisualOptimizationStatus.Modified.Name
                        ? BestmixFormulaOptimizationStatus.Loaded.Name
                        : visualOptimizationStatus.Name;
        }
        #region VisualOptimzationStatusName

        private string visualOptimizationStatusName;

        public string VisualOptimizationStatusName
        {
            get => visualOptimizationStatusName;
            set
            {
                if (string.Equals(visualOptimizationStatusName, value, StringComparison.Ordinal))
                    return;

                visualOptimizationStatusName = value;
                // Status shows the translated text of the visual status, so it is notified along
                // with the looked-up object.
                NotifyOfPropertyChange(nameof(VisualOptimizationStatus));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(VisualOptimizationStatusName));
            }
        }

        [JsonIgnore]
        public MultiblendFormulaVisualOptimizationStatus VisualOptimizationStatus =>
            MultiblendFormulaVisualOptimizationStatus.GetByName(VisualOptimizationStatusName);

        #endregion

        /// <summary>
        /// The ?. yields null when the lookup gives no visual status object.
        /// </summary>
        [JsonIgnore]
        public string Status => VisualOptimizationStatus?.TranslateToken.TokenTranslatedValue;

        #endregion

        #region OptimizationTypeName

        private string optimizationTypeName;

        public string OptimizationTypeName
        {
            get => optimizationTypeName;
            set
            {
                if (string.Equals(optimizationTypeName, value, StringComparison.Ordinal))
                    return;

                optimizationTypeName = value;
                // InProduction is derived from the type, and Image depends on InProduction, so
                // both must refresh when the name changes.
                NotifyOfPropertyChange(nameof(OptimizationType));
                NotifyOfPropertyChange(nameof(InProduction));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(OptimizationTypeName));
            }
        }

        [JsonIgnore]
        public BestmixMultiblendOptimizationType OptimizationType
        {
            get => BestmixMultiblendOptimizationType.GetByName(OptimizationTypeName);
            set
            {
                // The static Equals returns true for two nulls, so assigning null while no type is
                // found returns early. Any other null assignment throws when .Name is read.
                if (Equals(OptimizationType, value))
                    return;

                OptimizationTypeName = value.Name;
                NotifyOfPropertyChange(nameof(InProduction));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(OptimizationType));
            }
        }

        private bool userSetOptimizationType;

        public bool UserSetOptimizationType
        {
            get { return userSetOptimizationType; }
            set
            {
                if (userSetOptimizationType == value)
                    return;

                userSetOptimizationType = value;
                NotifyOfPropertyChange(nameof(UserSetOptimizationType));
            }
        }

        private bool inheritedOptimizationType;

        public bool InheritedOptimizationType
        {
            get => inheritedOptimizationType;
            set
            {
                if (inheritedOptimizationType == value)
                    return;

                inheritedOptimizationType = value;
                NotifyOfPropertyChange(nameof(InheritedOptimizationType));
            }
        }
        
        [JsonIgnore]
        public bool InProduction => ReferenceEquals(OptimizationType, BestmixMultiblendOptimizationType.Production);
        #endregion

        #region CompositionState

        private string compositionStateName;

        public string CompositionStateName
        {
            get => compositionStateName;
            set
            {
                if (string.Equals(compositionStateName, value, StringComparison.Ordinal))
                    return;

                // IsFixed, IsManual, Image and CompositionState are all derived from this name, so
                // each is notified.
                compositionStateName = value;
                NotifyOfPropertyChange(nameof(IsFixed));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManual));
                NotifyOfPropertyChange(nameof(CompositionState));
                NotifyOfPropertyChange(nameof(CompositionStateName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaCompositionState CompositionState
        {
            get => BestmixFormulaCompositionState.GetByName(CompositionStateName);
            set
            {
                if (Equals(CompositionState, value))
                    return;

                // The name setter already raises the dependent notifications.
                CompositionStateName = value.Name;
                NotifyOfPropertyChange(nameof(CompositionState));
            }
        }

        #endregion

        #region PriceMultiblend

        /// <summary>
        /// The price figures, including the difference values, are stored as given. This class
        /// never computes them from one another.
        /// </summary>
        private double? priceMultiblend;

        public double? PriceMultiblend
        {
            get => priceMultiblend;
            set
            {
                if (Nullable.Equals(priceMultiblend, value))
                    return;

                priceMultiblend = value;
                NotifyOfPropertyChange(nameof(PriceMultiblend));
            }
        }

        #endregion

        #region PriceSingleBlend

        private double? priceSingleBlend;

        public double? PriceSingleBlend
        {
            get => priceSingleBlend;
            set
            {
                if (Nullable.Equals(priceSingleBlend, value))
                    return;

                priceSingleBlend = value;
                NotifyOfPropertyChange(nameof(PriceSingleBlend));
            }
        }

        #endregion

        #region PriceMultiMinusSingle

        private double? priceMultiMinusSingle;

        public double? PriceMultiMinusSingle
        {
            get => priceMultiMinusSingle;
            set
            {
                if (Nullable.Equals(priceMultiMinusSingle, value))
                    return;

                priceMultiMinusSingle = value;
                NotifyOfPropertyChange(nameof(PriceMultiMinusSingle));
            }
        }

        #endregion

        #region PriceProduct

        private double? priceProduct;

        public double? PriceProduct
        {
            get => priceProduct;
            set
            {
                if (Nullable.Equals(priceProduct, value))
                    return;

                priceProduct = value;
                NotifyOfPropertyChange(nameof(PriceProduct));
            }
        }

        #endregion

        #region PriceSingleMinusProduct

        private double? priceSingleMinusProduct;

        public double? PriceSingleMinusProduct
        {
            get => priceSingleMinusProduct;
            set
            {
                if (Nullable.Equals(priceSingleMinusProduct, value))
                    return;

                priceSingleMinusProduct = value;
                NotifyOfPropertyChange(nameof(PriceSingleMinusProduct));
            }
        }

        #endregion

        #region PriceMultiMinusProduct

        private double? priceMultiMinusProduct;

        public double? PriceMultiMinusProduct
        {
            get => priceMultiMinusProduct;
            set
            {
                if (Nullable.Equals(priceMultiMinusProduct, value))
                    return;

                priceMultiMinusProduct = value;
                NotifyOfPropertyChange(nameof(PriceMultiMinusProduct));
            }
        }

        #endregion

        #region ProductCreatedOn

        /// <summary>
        /// Kept as text and compared ordinally, so two different formats of the same moment count
        /// as a change.
        /// </summary>
        private string productCreatedOn;

        public string ProductCreatedOn
        {
            get { return productCreatedOn; }
            set
            {
                if (string.Equals(productCreatedOn, value, StringComparison.Ordinal))
                    return;

                productCreatedOn = value;
                NotifyOfPropertyChange(nameof(ProductCreatedOn));
            }
        }

        #endregion

        #region DisplaySequence

        private int? displaySequence;

        public int? DisplaySequence
        {
            get => displaySequence;
            set
            {
                if (displaySequence == value)
                    return;

                displaySequence = value;
                // Also raises the explicit interface member's full name, so bindings that go
                // through IHasDisplaySequence refresh as well.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// Exposes the int? sequence as double?. For example, 3 is read as 3.0 and null stays null.
        /// </summary>
        double? IHasDisplaySequence.DisplaySequence
        {
            get
            {
                var sequence = DisplaySequence;
                return sequence.HasValue ? sequence.Value : default(double?);
            }
            set
            {
                // The stored int? is widened to double? for the comparison. Setting 3.0 while the
                // sequence is 3 returns quietly, while 4.0 throws NotSupportedException, so
                // changes must go through the int? property.
                if (Nullable.Equals<double>(DisplaySequence, value))
                    return;

                throw new NotSupportedException();
            }
        }

        #endregion

        #region Error

        private string error;

        /// <summary>
        /// Row-level error text. It is not serialized.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error, value, StringComparison.Ordinal))
                    return;
                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Per-column validation is not done, so every column reports no error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text, so the message shown follows the token's current
        /// translation.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds a multi-line label. For example, Code "R1", Site "S", an empty Customer,
        /// Description "D" and Version 2 give "R1 - S\n + D + \n 2". A non-empty Customer is
        /// appended after Site with " - " before the line break.
        /// </summary>
        public override string ToString() =>
            $"{Code}" +
            " - " + Site + (Customer.IsNullOrEmpty() ? "\n" : " - " + Customer + "\n") +
            " + " + Description + " + " +
            $"{(this.Version.HasValue ? $"\n {this.Version.Value}" : "")}";

        #region IHasAutomationId

        /// <summary>
        /// Built from the row type name and DomainKey, which is why DomainKey's setter notifies
        /// this property.
        /// </summary>
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(RecipeTypeName, DomainKey);

        #endregion
    }
}
