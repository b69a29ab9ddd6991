/*
 * Holds one row of a consolidated material composition: a material's identity and descriptions,
 * its constraint settings, and its absolute and percentage amounts for the current and previous
 * solution. A row is built from a ListIngredient, which supplies the identity and the descriptive
 * text. SetVisualValuesWithConstraint then copies a ConsolidatedMaterialConstraint and a
 * VisualConsolidatedAmounts into the bound properties. Each settable property has a private
 * backing field and returns early when the new value equals the old one. Otherwise it raises
 * change notifications for itself and for each computed property that reads it. The material type,
 * constraint type and row colors are stored only as names and resolved again on every read, so the
 * names are what persist through JSON.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public partial class RecipeMultiblendConsolidatedMaterialCompositionRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
    {
        /// <summary>
        /// Backing fields for the properties below, written only through their setters so that
        /// change notifications fire. The double fields that are not nullable start at 0, while the
        /// nullable ones start as null and mean that no value is known.
        /// </summary>
        private double? visualConsumption;
        private double? visualPreviousSolutionConsumption;
        private bool hasExtraConstraint;
        private bool isReadOnly;
        private int materialId;
        private string materialTypeName;
        private bool isConcentrate;
        private int? dimensionId;
        private string dimension;
        private string code;
        private string materialDescription;
        private string ingredientOverlayDescription;
        private string extendedDescription;
        private string site;
        private string customer;
        private int? version;
        private string constraintTypeName;
        private string translatedEnumKey;
        private string possibleConstraintTypeCharacters;
        private bool use;
        private double? visualMinimum;
        private double? visualMaximum;
        private double? visualLowerLimit;
        private double? visualUpperLimit;
        private double? visualRootMinimum;
        private double? visualRootMaximum;
        private double? visualCostPerUnit;
        private double? visualFrom;
        private double? visualTill;
        /// <summary>
        /// The three absolute amounts are plain doubles, so they are never null. Their setters
        /// compare with ==, and NaN == NaN is false, so assigning NaN a second time still raises
        /// notifications. The nullable setters use Nullable.Equals, which treats two NaN values as
        /// equal.
        /// </summary>
        private double visualAmountAbsolute;
        private double visualAmountAbsoluteDM;
        private double visualAmountAbsoluteRef;
        private double? visualAmountPercentage;
        private double? visualAmountPercentageDM;
        private double? visualAmountPercentageRef;
        /// <summary>
        /// Linked-product values are stored as given. Unlike the other Diff values, the
        /// linked-product difference is not derived here, so the caller must set both fields.
        /// </summary>
        private double? linkedProductVisualAmountPercentage;
        private double? linkedProductVisualAmountPercentageDiff;
        private double? visualPreviousSolutionAmountAbsolute;
        private double? visualPreviousSolutionAmountPercentage;
        /// <summary>
        /// Keeps the row in the composition regardless of its percentage; see InComposition and
        /// Rejected.
        /// </summary>
        private bool alwaysShow;
        /// <summary>
        /// Row-level message exposed through IDataErrorInfo.Error and filled by SetEntityError.
        /// </summary>
        private string error;
        private string rowColorName;
        private string alternateRowColorName;

        /// <summary>
        /// Newtonsoft.Json uses this empty constructor and then sets properties one by one, so each
        /// setter runs and raises its notifications during deserialization.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendConsolidatedMaterialCompositionRow()
        {
        }

        /// <summary>
        /// Builds a read-only row that carries the product-only row colors. MaterialId and
        /// MaterialTypeName are set before SetMaterial, so the derived MaterialTypedId, Material
        /// and Status already resolve to this ingredient.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialCompositionRow(ListIngredient ingredient)
        {
            MaterialId = ((ListObject)ingredient).Id;
            MaterialTypeName = ingredient.MaterialTypeName;
            // A new row is never a concentrate. IsConcentrate is part of DomainKey, so changing it
            // later changes the row's key.
            IsConcentrate = false;
            IsReadOnly = true;
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
            // Only Code, the descriptions and Customer come from the ingredient. Site, Version and
            // Dimension stay unset until a caller assigns them.
            SetMaterial(ingredient);
        }

        /// <summary>
        /// Same as the constructor above, except that the caller chooses IsReadOnly and no row
        /// colors are assigned, so RowColorName and AlternateRowColorName stay null.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialCompositionRow(ListIngredient ingredient, bool isReadOnly)
        {
            MaterialId = ((ListObject)ingredient).Id;
            MaterialTypeName = ingredient.MaterialTypeName;
            IsConcentrate = false;
            IsReadOnly = isReadOnly;
            SetMaterial(ingredient);
        }

        /// <summary>
        /// Setting this also notifies VisualConsumptionDiff, because that value is computed from
        /// this one on each read.
        /// </summary>
        public double? VisualConsumption
        {
            get { return visualConsumption; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null and a number as different,
                // so clearing a value that is already null raises nothing.
                if (Nullable.Equals(visualConsumption, value))
                    return;

                visualConsumption = value;
                NotifyOfPropertyChange(() => VisualConsumptionDiff);
                NotifyOfPropertyChange(() => VisualConsumption);
            }
        }

        public double? VisualPreviousSolutionConsumption
        {
            get { return visualPreviousSolutionConsumption; }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionConsumption, value))
                    return;

                visualPreviousSolutionConsumption = value;
                NotifyOfPropertyChange(() => VisualConsumptionDiff);
                NotifyOfPropertyChange(() => VisualPreviousSolutionConsumption);
            }
        }

        /// <summary>
        /// Lifted nullable subtraction gives null when either operand is null. For example, 12.5
        /// minus a previous 10 gives 2.5, and 12.5 with no previous value gives null.
        /// </summary>
        [JsonIgnore]
        public double? VisualConsumptionDiff
        {
            get { return VisualConsumption - VisualPreviousSolutionConsumption; }
        }

        public bool HasExtraConstraint
        {
            get { return hasExtraConstraint; }
            set
            {
                if (hasExtraConstraint == value)
                    return;

                hasExtraConstraint = value;
                NotifyOfPropertyChange(() => HasExtraConstraint);
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                if (isReadOnly == value)
                    return;

                isReadOnly = value;
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        /// <summary>
        /// Fills the constraint fields first and the amounts second, then returns this row so the
        /// call can be chained after a constructor. visualConsolidatedAmounts must not be null,
        /// because SetConsolidatedAmounts reads its members directly. A null constraint only resets
        /// the constraint type and leaves the other constraint fields as they were.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialCompositionRow SetVisualValuesWithConstraint(ConsolidatedMaterialConstraint consolidatedMaterialConstraint,
                                                                                                VisualConsolidatedAmounts visualConsolidatedAmounts,
                                                                                                string customerOverlayDescription)
        {
            SetMaterialConstraint(consolidatedMaterialConstraint);
            SetConsolidatedAmounts(visualConsolidatedAmounts, customerOverlayDescription);
            return this;
        }

        /// <summary>
        /// Recomputed on every read from the first three domain-key fields, which is why their
        /// setters raise a notification for DomainKey. Having no setter, it is written to JSON but
        /// not read back.
        /// </summary>
        public string DomainKey
        {
            get { return CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate); }
        }

        /// <summary>
        /// ProtectedField and the DomainKeyField order mark this as the first part of the row's
        /// identity.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int MaterialId
        {
            get { return materialId; }
            set
            {
                if (materialId == value)
                    return;

                materialId = value;
                // Every property derived from the id is notified before the id itself: the key,
                // the typed id, the looked-up Material and its Status.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        /// <summary>
        /// Second key field. Besides the values it shares with MaterialId, it also drives
        /// MaterialType and Image.
        /// </summary>
        [RequiredField][DomainKeyField(2)][ProtectedField]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // The comparison is ordinal, so values that differ only in case count as a change
                // and raise notifications.
                if (String.Equals(materialTypeName, value, StringComparison.Ordinal)) return;

                materialTypeName = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        /// <summary>
        /// Third key field. It feeds DomainKey but no material lookup.
        /// </summary>
        [ProtectedField][DomainKeyField(3)]
        public bool IsConcentrate
        {
            get { return isConcentrate; }
            set
            {
                if (isConcentrate == value)
                    return;

                isConcentrate = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        /// <summary>
        /// Resolved by name on each read and never stored, so MaterialTypeName is the only state
        /// behind it.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get { return NorrorelDomainType.GetByName(MaterialTypeName); }
        }

        /// <summary>
        /// Combines the type name and the id. Material uses its Id for the lookup, and ToString
        /// prints it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get { return NorrorelTypedId.Create(MaterialTypeName, MaterialId); }
        }

        /// <summary>
        /// Serialized under the short JSON name "Dim". Renaming the attribute value stops existing
        /// JSON from filling this property.
        /// </summary>
        [DomainKeyField(4)][ProtectedField]
        [JsonProperty("Dim")]
        public int? DimensionId
        {
            get { return dimensionId; }
            set
            {
                if (dimensionId == value)
                    return;

                dimensionId = value;
                NotifyOfPropertyChange(() => DimensionId);
            }
        }

        /// <summary>
        /// Excluded from JSON, so after deserialization it stays null until a caller assigns it
        /// again.
        /// </summary>
        [JsonIgnore]
        public string Dimension
        {
            get { return dimension; }
            set
            {
                if (String.Equals(dimension, value, StringComparison.Ordinal))
                    return;

                dimension = value;
                NotifyOfPropertyChange(() => Dimension);
            }
        }

        /// <summary>
        /// Copies the display text from the ingredient through the property setters, so each change
        /// raises its own notifications.
        /// </summary>
        void SetMaterial(ListIngredient ingredient)
        {
            Code = ingredient.Code;
            MaterialDescription = ingredient.DescriptionText;
            ExtendedDescription = ingredient.ExtendedDescriptionText;
            // When the ingredient has no customer, the null-conditional gives null and Customer is
            // cleared.
            Customer = ingredient.Customer?.DescriptionOrNoDescription;
        }

        public string Code
        {
            get { return code; }
            set
            {
                if (String.Equals(code, value, StringComparison.Ordinal))
                    return;

                code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        /// <summary>
        /// The overlay wins unless it is null, empty or whitespace. For example, an overlay of "  "
        /// falls back to MaterialDescription. Both inputs notify this property when they change.
        /// </summary>
        [JsonIgnore]
        public string Description
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(IngredientOverlayDescription))
                    return IngredientOverlayDescription;

                return MaterialDescription;
            }
        }

        public string MaterialDescription
        {
            get { return materialDescription; }
            set
            {
                if (String.Equals(materialDescription, value, StringComparison.Ordinal))
                    return;

                materialDescription = value;
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => MaterialDescription);
            }
        }

        public string IngredientOverlayDescription
        {
            get { return ingredientOverlayDescription; }
            set
            {
                if (String.Equals(ingredientOverlayDescription, value, StringComparison.Ordinal))
                    return;

                ingredientOverlayDescription = value;
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }

        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (String.Equals(extendedDescription, value, StringComparison.Ordinal))
                    return;

                extendedDescription = value;
                NotifyOfPropertyChange(() => ExtendedDescription);
            }
        }

        public string Site
        {
            get { return site; }
            set
            {
                if (String.Equals(site, value, StringComparison.Ordinal))
                    return;

                site = value;
                NotifyOfPropertyChange(() => Site);
            }
        }

        public string Customer
        {
            get { return customer; }
            set
            {
                if (String.Equals(customer, value, StringComparison.Ordinal))
                    return;

                customer = value;
                NotifyOfPropertyChange(() => Customer);
            }
        }

        public int? Version
        {
            get { return version; }
            set
            {
                if (version == value)
                    return;

                version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        /// <summary>
        /// Reads the icon of the resolved MaterialType. It is not stored, so it follows
        /// MaterialTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get { return ((NorrorelEnum)MaterialType).Image; }
        }

        /// <summary>
        /// Looked up through the base class's list-object lookup by the id in MaterialTypedId on
        /// every read. It is never cached in this row or serialized.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Material
        {
            get { return GetListObject<ListIngredient>(MaterialTypedId.Id, true); }
        }

        /// <summary>
        /// Null when Material is null or has no status. Otherwise it is the description of that
        /// status.
        /// </summary>
        [JsonIgnore]
        public string Status
        {
            get { return ((IHasStatus)Material)?.Status?.DescriptionOrNoDescription; }
        }

        /// <summary>
        /// Copies a stored constraint into the row's visual constraint properties, each through its
        /// setter.
        /// </summary>
        void SetMaterialConstraint(ConsolidatedMaterialConstraint consolidatedMaterialConstraint)
        {
            // Without a constraint the type resets to AmountMain. Use, the limits and the cost
            // fields keep whatever values they already had.
            if (consolidatedMaterialConstraint == null)
            {
                ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
                return;
            }

            // An existing constraint without a type name falls back to AmountMain, so
            // VisualAmountOnType then shows the percentage. The null-constraint path above uses the
            // same BestmixFormulaConsolidatedMaterialConstraintType.AmountMain. Only its Name is
            // stored, and ConstraintType resolves that name through
            // BestmixFormulaConsolidatedMaterialConstraintType.GetByName.
            ConstraintTypeName = consolidatedMaterialConstraint.ConstraintTypeName ?? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            // Each field is copied one to one. The cost values arrive under different names:
            // VisualCostUnit becomes VisualCostPerUnit, and VisualCostFrom and VisualCostTill
            // become VisualFrom and VisualTill.
            Use = consolidatedMaterialConstraint.Use;
            VisualMinimum = consolidatedMaterialConstraint.VisualMinimum;
            VisualMaximum = consolidatedMaterialConstraint.VisualMaximum;
            VisualLowerLimit = consolidatedMaterialConstraint.VisualLowerLimit;
            VisualUpperLimit = consolidatedMaterialConstraint.VisualUpperLimit;
            VisualRootMinimum = consolidatedMaterialConstraint.VisualRootMinimum;
            VisualRootMaximum = consolidatedMaterialConstraint.VisualRootMaximum;
            VisualCostPerUnit = consolidatedMaterialConstraint.VisualCostUnit;
            VisualFrom = consolidatedMaterialConstraint.VisualCostFrom;
            VisualTill = consolidatedMaterialConstraint.VisualCostTill;
        }

        /// <summary>
        /// This name is the only stored constraint state. ConstraintType, TranslatedConstraintType
        /// and VisualAmountOnType all read it, so all three are notified when it changes.
        /// </summary>
        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set
            {
                if (String.Equals(constraintTypeName, value, StringComparison.Ordinal))
                    return;

                constraintTypeName = value;
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        /// <summary>
        /// Typed view over ConstraintTypeName, resolved by name on every read.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType
        {
            get { return BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName); }
            set
            {
                // Comparing against the resolved current value skips a write when the same type is
                // assigned again.
                if (Equals(ConstraintType, value)) return;

                // Writing the name already raises the three notifications that follow, so they
                // fire twice. Assigning null stores a null name.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => ConstraintType);
            }
        }

        /// <summary>
        /// Resolves the constraint type through the shared translation tracker, keyed by
        /// TranslatedEnumKey and the current type name, so it changes whenever either input
        /// changes.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConstraintType
        {
            get { return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name); }
            set
            {
                if (Equals(TranslatedConstraintType, value))
                    return;

                // Writes go back through ConstraintType, so only the type's Name is kept and the
                // translated instance itself is not stored.
                ConstraintType = value;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
            }
        }

        /// <summary>
        /// Selects the translation that TranslatedConstraintType uses, which is why changing it
        /// notifies that property.
        /// </summary>
        public string TranslatedEnumKey
        {
            get { return translatedEnumKey; }
            set
            {
                if (String.Equals(translatedEnumKey, value, StringComparison.Ordinal))
                    return;

                translatedEnumKey = value;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => TranslatedEnumKey);
            }
        }

        public string PossibleConstraintTypeCharacters
        {
            get { return possibleConstraintTypeCharacters; }
            set
            {
                if (String.Equals(possibleConstraintTypeCharacters, value, StringComparison.Ordinal))
                    return;

                possibleConstraintTypeCharacters = value;
                NotifyOfPropertyChange(() => PossibleConstraintTypeCharacters);
            }
        }

        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value)
                    return;

                use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }

        public double? VisualMinimum
        {
            get { return visualMinimum; }
            set
            {
                if (Nullable.Equals(visualMinimum, value))
                    return;

                visualMinimum = value;
                NotifyOfPropertyChange(() => VisualMinimum);
            }
        }

        public double? VisualMaximum
        {
            get { return visualMaximum; }
            set
            {
                if (Nullable.Equals(visualMaximum, value))
                    return;

                visualMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        public double? VisualLowerLimit
        {
            get { return visualLowerLimit; }
            set
            {
                if (Nullable.Equals(visualLowerLimit, value))
                    return;

                visualLowerLimit = value;
                NotifyOfPropertyChange(() => VisualLowerLimit);
            }
        }

        public double? VisualUpperLimit
        {
            get { return visualUpperLimit; }
            set
            {
                if (Nullable.Equals(visualUpperLimit, value))
                    return;

                visualUpperLimit = value;
                NotifyOfPropertyChange(() => VisualUpperLimit);
            }
        }

        public double? VisualRootMinimum
        {
            get { return visualRootMinimum; }
            set
            {
                if (Nullable.Equals(visualRootMinimum, value))
                    return;

                visualRootMinimum = value;
                NotifyOfPropertyChange(() => VisualRootMinimum);
            }
        }

        public double? VisualRootMaximum
        {
            get { return visualRootMaximum; }
            set
            {
                if (Nullable.Equals(visualRootMaximum, value))
                    return;

                visualRootMaximum = value;
                NotifyOfPropertyChange(() => VisualRootMaximum);
            }
        }

        public double? VisualCostPerUnit
        {
            get { return visualCostPerUnit; }
            set
            {
                if (Nullable.Equals(visualCostPerUnit, value))
                    return;

                visualCostPerUnit = value;
                NotifyOfPropertyChange(() => VisualCostPerUnit);
            }
        }

        public double? VisualFrom
        {
            get { return visualFrom; }
            set
            {
                if (Nullable.Equals(visualFrom, value))
                    return;

                visualFrom = value;
                NotifyOfPropertyChange(() => VisualFrom);
            }
        }

        public double? VisualTill
        {
            get { return visualTill; }
            set
            {
                if (Nullable.Equals(visualTill, value))
                    return;

                visualTill = value;
                NotifyOfPropertyChange(() => VisualTill);
            }
        }

        /// <summary>
        /// Copies the three absolute and three percentage amounts and then the overlay text. Every
        /// amount setter notifies VisualAmountOnType, whichever of the six values the constraint
        /// type currently selects.
        /// </summary>
        void SetConsolidatedAmounts(VisualConsolidatedAmounts visualConsolidatedAmounts, string customerOverlayDescription)
        {
            VisualAmountAbsolute = visualConsolidatedAmounts.VisualAmountAbsolute;
            VisualAmountAbsoluteDM = visualConsolidatedAmounts.VisualAmountAbsoluteDM;
            VisualAmountAbsoluteRef = visualConsolidatedAmounts.VisualAmountAbsoluteRef;

            VisualAmountPercentage = visualConsolidatedAmounts.VisualAmountPercentage;
            VisualAmountPercentageDM = visualConsolidatedAmounts.VisualAmountPercentageDM;
            VisualAmountPercentageRef = visualConsolidatedAmounts.VisualAmountPercentageRef;

            // A null or whitespace overlay makes Description fall back to MaterialDescription.
            IngredientOverlayDescription = customerOverlayDescription;
        }

        /// <summary>
        /// Also notifies VisualAmountAbsoluteDiff, which subtracts the previous solution's absolute
        /// amount from this value.
        /// </summary>
        public double VisualAmountAbsolute
        {
            get { return visualAmountAbsolute; }
            set
            {
                // Exact comparison, so even a change in the last binary digit counts as a change.
                if (visualAmountAbsolute == value)
                    return;

                visualAmountAbsolute = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDiff);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsolute);
            }
        }

        public double VisualAmountAbsoluteDM
        {
            get { return visualAmountAbsoluteDM; }
            set
            {
                if (visualAmountAbsoluteDM == value)
                    return;

                visualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDM);
            }
        }

        public double VisualAmountAbsoluteRef
        {
            get { return visualAmountAbsoluteRef; }
            set
            {
                if (visualAmountAbsoluteRef == value)
                    return;

                visualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteRef);
            }
        }

        /// <summary>
        /// The percentage feeds more derived values than any other amount: its Diff,
        /// VisualAmountOnType, HasCompositionValue, and through that InComposition and Rejected.
        /// </summary>
        public double? VisualAmountPercentage
        {
            get { return visualAmountPercentage; }
            set
            {
                if (Nullable.Equals(visualAmountPercentage, value))
                    return;

                visualAmountPercentage = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageDiff);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                // HasCompositionValue is an expression-bodied property, and its notification is
                // raised by its name as a string.
                NotifyOfPropertyChange("HasCompositionValue");
                NotifyOfPropertyChange(() => InComposition);
                NotifyOfPropertyChange(() => Rejected);
                NotifyOfPropertyChange(() => VisualAmountPercentage);
            }
        }

        public double? VisualAmountPercentageDM
        {
            get { return visualAmountPercentageDM; }
            set
            {
                if (Nullable.Equals(visualAmountPercentageDM, value))
                    return;

                visualAmountPercentageDM = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentageDM);
            }
        }

        public double? VisualAmountPercentageRef
        {
            get { return visualAmountPercentageRef; }
            set
            {
                if (Nullable.Equals(visualAmountPercentageRef, value))
                    return;

                visualAmountPercentageRef = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualAmountPercentageRef);
            }
        }

        /// <summary>
        /// Stored as given. Nothing in this row derives it or depends on it.
        /// </summary>
        public double? LinkedProductVisualAmountPercentage
        {
            get { return linkedProductVisualAmountPercentage; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountPercentage, value))
                    return;

                linkedProductVisualAmountPercentage = value;
                NotifyOfPropertyChange(() => LinkedProductVisualAmountPercentage);
            }
        }

        /// <summary>
        /// Not computed from LinkedProductVisualAmountPercentage, so the two can differ unless the
        /// caller keeps them in step.
        /// </summary>
        public double? LinkedProductVisualAmountPercentageDiff
        {
            get { return linkedProductVisualAmountPercentageDiff; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountPercentageDiff, value))
                    return;

                linkedProductVisualAmountPercentageDiff = value;
                NotifyOfPropertyChange(() => LinkedProductVisualAmountPercentageDiff);
            }
        }

        public double? VisualPreviousSolutionAmountAbsolute
        {
            get { return visualPreviousSolutionAmountAbsolute; }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionAmountAbsolute, value))
                    return;

                visualPreviousSolutionAmountAbsolute = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDiff);
                NotifyOfPropertyChange(() => VisualPreviousSolutionAmountAbsolute);
            }
        }

        /// <summary>
        /// VisualAmountAbsolute is never null, so the result is null only when the previous amount
        /// is null. For example, 40 minus a previous 35 gives 5.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountAbsoluteDiff
        {
            get { return VisualAmountAbsolute - VisualPreviousSolutionAmountAbsolute; }
        }

        public double? VisualPreviousSolutionAmountPercentage
        {
            get { return visualPreviousSolutionAmountPercentage; }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionAmountPercentage, value))
                    return;

                visualPreviousSolutionAmountPercentage = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageDiff);
                NotifyOfPropertyChange(() => VisualPreviousSolutionAmountPercentage);
            }
        }

        /// <summary>
        /// Null when either percentage is null. For example, a current 12 and a previous 15 give
        /// -3.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountPercentageDiff
        {
            get { return VisualAmountPercentage - VisualPreviousSolutionAmountPercentage; }
        }

        /// <summary>
        /// Returns the amount that matches the constraint type. For example, AbsoluteDM with
        /// VisualAmountAbsoluteDM at 250 gives 250, and AmountMain gives VisualAmountPercentage. It
        /// has no setter, so it is serialized but not read back from JSON.
        /// </summary>
        public double? VisualAmountOnType
        {
            get
            {
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.Absolute)
                    return VisualAmountAbsolute;
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM)
                    return VisualAmountAbsoluteDM;
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef)
                    return VisualAmountAbsoluteRef;
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain)
                    return VisualAmountPercentage;
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain)
                    return VisualAmountPercentageDM;
                if (ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain)
                    return VisualAmountPercentageRef;
                
                // Any other constraint type, or a name that resolves to none, shows no amount.
                return null;
            }
        }

        /// <summary>
        /// Setting this notifies InComposition and Rejected, because both read it.
        /// </summary>
        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set
            {
                if (alwaysShow == value)
                    return;

                alwaysShow = value;
                NotifyOfPropertyChange(() => InComposition);
                NotifyOfPropertyChange(() => Rejected);
                NotifyOfPropertyChange(() => AlwaysShow);
            }
        }

        /// <summary>
        /// The relational pattern is false for null, 0, negative values and NaN. For example, 0.01
        /// is true and 0 is false.
        /// </summary>
        [JsonIgnore]
        public bool HasCompositionValue => VisualAmountPercentage is > 0;

        [JsonIgnore]
        public bool InComposition
        {
            // InComposition and Rejected both rest on HasCompositionValue. VisualAmountPercentage
            // and AlwaysShow raise change notifications for them, so any other input to
            // HasCompositionValue must do the same.
            get { return HasCompositionValue || AlwaysShow; }
        }
        
        /// <summary>
        /// AlwaysShow makes both InComposition and Rejected true. For example, a percentage of 5
        /// without AlwaysShow gives InComposition true and Rejected false, a null percentage gives
        /// the reverse, and AlwaysShow with any percentage gives true for both.
        /// </summary>
        [JsonIgnore]
        public bool Rejected
        {
            get { return !HasCompositionValue || AlwaysShow; }
        }

        /// <summary>
        /// Excluded from JSON, so a deserialized row carries no error until SetEntityError or the
        /// setter runs again.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (String.Equals(error, value, StringComparison.Ordinal))
                    return;

                error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        /// <summary>
        /// The IDataErrorInfo column indexer returns null for every column, so no per-column
        /// message is ever reported and only Error carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// Stores the token's translated text. The message must not be null, because its value is
        /// read directly.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Stores the color by name, and RowColor resolves the name on each read, so only the name
        /// is persisted.
        /// </summary>
        public string RowColorName
        {
            get { return rowColorName; }
            set
            {
                if (String.Equals(rowColorName, value, StringComparison.Ordinal))
                    return;

                rowColorName = value;
                NotifyOfPropertyChange(() => RowColor);
                NotifyOfPropertyChange(() => RowColorName);
            }
        }

        /// <summary>
        /// Typed view over RowColorName. Assigning null stores a null name.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                if (Equals(RowColor, value)) return;

                // The cast to NorrorelEnum only reaches Name. The null-conditional turns a null
                // color into a null name instead of throwing.
                RowColorName = ((NorrorelEnum)value)?.Name;
                NotifyOfPropertyChange(() => RowColor);
            }
        }

        public string AlternateRowColorName
        {
            get { return alternateRowColorName; }
            set
            {
                if (String.Equals(alternateRowColorName, value, StringComparison.Ordinal))
                    return;

                alternateRowColorName = value;
                NotifyOfPropertyChange(() => AlternateRowColor);
                NotifyOfPropertyChange(() => AlternateRowColorName);
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value)) return;

                AlternateRowColorName = ((NorrorelEnum)value)?.Name;
                NotifyOfPropertyChange(() => AlternateRowColor);
            }
        }

        /// <summary>
        /// Shows the typed id and the code of the material, with no descriptions or amounts.
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Code}";
        }
    }
}
