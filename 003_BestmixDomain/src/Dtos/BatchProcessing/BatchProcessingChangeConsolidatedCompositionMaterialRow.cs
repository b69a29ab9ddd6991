/*
 * Holds one material row of a consolidated change-composition batch: the recipe and material it
 * covers, the constraint values to apply, a translated constraint type, a row-level error and the
 * outcome of the change. The nested blob class carries those values, each bound paired with a
 * separately stored visual twin. Every setter returns early on an equal value and otherwise raises
 * notifications for itself and for each computed property that reads it. Material, image and
 * customer are looked up again from MaterialType and MaterialId on every read, and HasChanges
 * combines an explicit flag with a JSON snapshot comparison.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingChangeConsolidatedCompositionMaterialRow : BatchProcessingRowBase,
        INorrorelErrorInfo, IHasTranslatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>
    {
        /// <summary>
        /// The blob keys itself by Id plus MaterialTypeName, so those two identify it; everything
        /// else is payload that the setters below change one property at a time.
        /// </summary>
        public class ChangeCompositionConsolidatedMaterialConstraint : BlobValue, IHasMaterialConstraintsDecoration, IHasPushPullFrameworkMaterialConstraintValue, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
        {
            private int id;
            private string materialTypeName;
            private bool use;
            private string enzymeTypeName;
            private double? minimum;
            private double? visualMinimum;
            private double? maximum;
            private double? visualMaximum;
            private double? lowerLimit;
            private double? visualLowerLimit;
            private double? upperLimit;
            private double? visualUpperLimit;
            private double? rootMinimum;
            private double? visualRootMinimum;
            private double? rootMaximum;
            private double? visualRootMaximum;
            private string constraintTypeName;
            private int? minMaxCommandId;
            private int? limitsCommandId;
            private bool isMinMaxFrameworkValueOverwritten;
            private bool isLimitsFrameworkValueOverwritten;
            private bool isConcentrate;

            /// <summary>
            /// Rebuilt on each read from Id and MaterialTypeName; the setters of both raise
            /// DomainKey so bound consumers see the new key.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

            /// <summary>
            /// Newtonsoft.Json uses this public parameterless constructor when it rebuilds the blob
            /// from JSON and then fills the properties through their setters.
            /// </summary>
            public ChangeCompositionConsolidatedMaterialConstraint()
            {
            }

            /// <summary>
            /// Takes the type name first and the id second, the reverse of SetMaterial's order;
            /// both arguments go through SetMaterial.
            /// </summary>
            public ChangeCompositionConsolidatedMaterialConstraint(string materialTypeName, int id)
            {
                SetMaterial(id, materialTypeName);
            }
            
            /// <summary>
            /// Assigns Id before MaterialTypeName; each setter raises DomainKey and
            /// MaterialTypedId, so changing both raises them twice.
            /// </summary>
            public void SetMaterial(int id, string materialTypeName)
            {
                Id = id;
                MaterialTypeName = materialTypeName;
            }

            [JsonIgnore]
            public NorrorelDomainType DomainType => MaterialType;

            [DomainKeyField(1)]
            public int Id
            {
                get { return id; }
                set
                {
                    // An equal id returns early; a new one also invalidates DomainKey and
                    // MaterialTypedId, both computed from it.
                    if (id == value) return;
                    id = value;
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(MaterialTypedId));
                    NotifyOfPropertyChange(nameof(Id));
                }
            }

            public string MaterialTypeName
            {
                get { return materialTypeName; }
                set
                {
                    // Compared ignoring case, so replacing "abc" with "ABC" keeps the stored
                    // spelling and raises nothing; a real change refreshes every property derived
                    // from the name.
                    if (string.Equals(materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                    materialTypeName = value;
                    NotifyOfPropertyChange(nameof(DomainKey));
                    NotifyOfPropertyChange(nameof(MaterialType));
                    NotifyOfPropertyChange(nameof(DomainType));
                    NotifyOfPropertyChange(nameof(MaterialTypedId));
                    NotifyOfPropertyChange(nameof(MaterialTypeName));
                }
            }

            [JsonIgnore]
            public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

            [JsonIgnore]
            public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

            /// <summary>
            /// Marked JsonIgnore, so whether the constraint is applied is not part of the
            /// serialized values and a freshly deserialized blob starts with Use false.
            /// </summary>
            [JsonIgnore]
            public bool Use
            {
                get { return use; }
                set
                {
                    if (use == value) return;
                    use = value;
                    base.NotifyOfPropertyChange(nameof(Use));
                }
            }

            public string EnzymeTypeName
            {
                // A null name reads as "Unknown", so EnzymeType always looks up a non-null name;
                // the setter still stores null as given.
                get { return enzymeTypeName ?? "Unknown"; }
                set
                {
                    if (string.Equals(enzymeTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                    enzymeTypeName = value;
                    base.NotifyOfPropertyChange(nameof(EnzymeType));
                    base.NotifyOfPropertyChange(nameof(EnzymeTypeName));
                }
            }

            [JsonIgnore]
            public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);


            /// <summary>
            /// Minimum through VisualRootMaximum follow one pattern: Nullable.Equals treats two
            /// nulls as equal and null versus a number as different, so only a real change is
            /// stored and announced. Each value has a Visual twin held in its own field; no setter
            /// here copies one to the other.
            /// </summary>
            public double? Minimum
            {
                get { return minimum; }
                set
                {
                    if (Nullable.Equals(minimum, value)) return;
                    minimum = value;
                    base.NotifyOfPropertyChange(nameof(Minimum));
                }
            }

            public double? VisualMinimum
            {
                get { return visualMinimum; }
                set
                {
                    if (Nullable.Equals(visualMinimum, value)) return;
                    visualMinimum = value;
                    base.NotifyOfPropertyChange(nameof(VisualMinimum));
                }
            }

            public double? Maximum
            {
                get { return maximum; }
                set
                {
                    if (Nullable.Equals(maximum, value)) return;
                    maximum = value;
                    base.NotifyOfPropertyChange(nameof(Maximum));
                }
            }

            public double? VisualMaximum
            {
                get { return visualMaximum; }
                set
                {
                    if (Nullable.Equals(visualMaximum, value)) return;
                    visualMaximum = value;
                    base.NotifyOfPropertyChange(nameof(VisualMaximum));
                }
            }

            public double? LowerLimit
            {
                get { return lowerLimit; }
                set
                {
                    if (Nullable.Equals(lowerLimit, value)) return;
                    lowerLimit = value;
                    base.NotifyOfPropertyChange(nameof(LowerLimit));
                }
            }

            public double? VisualLowerLimit
            {
                get { return visualLowerLimit; }
                set
                {
                    if (Nullable.Equals(visualLowerLimit, value)) return;
                    visualLowerLimit = value;
                    base.NotifyOfPropertyChange(nameof(VisualLowerLimit));
                }
            }

            public double? UpperLimit
            {
                get { return upperLimit; }
                set
                {
                    if (Nullable.Equals(upperLimit, value)) return;
                    upperLimit = value;
                    base.NotifyOfPropertyChange(nameof(UpperLimit));
                }
            }

            public double? VisualUpperLimit
            {
                get { return visualUpperLimit; }
                set
                {
                    if (Nullable.Equals(visualUpperLimit, value)) return;
                    visualUpperLimit = value;
                    base.NotifyOfPropertyChange(nameof(VisualUpperLimit));
                }
            }

            /// <summary>
            /// Always null for this blob, and kept out of JSON.
            /// </summary>
            [JsonIgnore]
            public int? LimitTypeId => null;

            public double? RootMinimum
            {
                get { return rootMinimum; }
                set
                {
                    if (Nullable.Equals(rootMinimum, value)) return;
                    rootMinimum = value;
                    base.NotifyOfPropertyChange(nameof(RootMinimum));
                }
            }

            public double? VisualRootMinimum
            {
                get { return visualRootMinimum; }
                set
                {
                    if (Nullable.Equals(visualRootMinimum, value)) return;
                    visualRootMinimum = value;
                    base.NotifyOfPropertyChange(nameof(VisualRootMinimum));
                }
            }

            public double? RootMaximum
            {
                get { return rootMaximum; }
                set
                {
                    if (Nullable.Equals(rootMaximum, value)) return;
                    rootMaximum = value;
                    base.NotifyOfPropertyChange(nameof(RootMaximum));
                }
            }

            public double? VisualRootMaximum
            {
                get { return visualRootMaximum; }
                set
                {
                    if (Nullable.Equals(visualRootMaximum, value)) return;
                    visualRootMaximum = value;
                    base.NotifyOfPropertyChange(nameof(VisualRootMaximum));
                }
            }

            public string ConstraintTypeName
            {
                get { return constraintTypeName; }
                set
                {
                    // Case-insensitive like the other names; a change also raises ConstraintType,
                    // which is derived from this string.
                    if (string.Equals(constraintTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                    constraintTypeName = value;
                    base.NotifyOfPropertyChange(nameof(ConstraintType));
                    base.NotifyOfPropertyChange(nameof(ConstraintTypeName));
                }
            }

            [JsonIgnore]
            public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType
            {
                get
                {
                    // A null name reads as AmountMain, so a blob never given a type reports
                    // AmountMain while ConstraintTypeName stays null.
                    return ConstraintTypeName == null
                        ? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain
                        : BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName);
                }
                set
                {
                    // Compares against the derived getter, not the stored name: with a null name,
                    // assigning AmountMain returns early and leaves the name null. Otherwise the
                    // name setter raises ConstraintType and ConstraintTypeName, then this raises
                    // ConstraintType once more. Assigning null clears the name, which then reads
                    // back as AmountMain.
                    if (Equals(ConstraintType, value)) return;
                    ConstraintTypeName = value?.Name;
                    base.NotifyOfPropertyChange(nameof(ConstraintType));
                }
            }

            /// <summary>
            /// Stored and serialized like the bounds; nothing in this class reads the two command
            /// ids.
            /// </summary>
            public int? MinMaxCommandId
            {
                get { return minMaxCommandId; }
                set
                {
                    if (Nullable.Equals(minMaxCommandId, value)) return;
                    minMaxCommandId = value;
                    base.NotifyOfPropertyChange(nameof(MinMaxCommandId));
                }
            }

            public int? LimitsCommandId
            {
                get { return limitsCommandId; }
                set
                {
                    if (Nullable.Equals(limitsCommandId, value)) return;
                    limitsCommandId = value;
                    base.NotifyOfPropertyChange(nameof(LimitsCommandId));
                }
            }

            /// <summary>
            /// The two overwrite flags and IsConcentrate are plain serialized booleans; no other
            /// property here reads them.
            /// </summary>
            public bool IsMinMaxFrameworkValueOverwritten
            {
                get { return isMinMaxFrameworkValueOverwritten; }
                set
                {
                    if (isMinMaxFrameworkValueOverwritten == value) return;
                    isMinMaxFrameworkValueOverwritten = value;
                    base.NotifyOfPropertyChange(nameof(IsMinMaxFrameworkValueOverwritten));
                }
            }

            public bool IsLimitsFrameworkValueOverwritten
            {
                get { return isLimitsFrameworkValueOverwritten; }
                set
                {
                    if (isLimitsFrameworkValueOverwritten == value) return;
                    isLimitsFrameworkValueOverwritten = value;
                    base.NotifyOfPropertyChange(nameof(IsLimitsFrameworkValueOverwritten));
                }
            }

            public bool IsConcentrate
            {
                get { return isConcentrate; }
                set
                {
                    if (isConcentrate == value) return;
                    isConcentrate = value;
                    base.NotifyOfPropertyChange(nameof(IsConcentrate));
                }
            }
        }

        /// <summary>
        /// Reads and writes the _isChanged state that HasChanges also consults, so setting it true
        /// makes HasChanges true regardless of the snapshot.
        /// </summary>
        public bool IsRowChanged
        {
            get { return _isChanged; }
            set
            {
                if (IsRowChanged == value) return;
                _isChanged = value;
                NotifyOfPropertyChange(nameof(IsRowChanged));
            }
        }

        /// <summary>
        /// Operator precedence groups this as _isChanged || (_originalSnapshot != null &amp;&amp;
        /// snapshot != current JSON). With no snapshot only the flag counts; with one, the row
        /// serialized now is compared as a string with the stored snapshot text.
        /// </summary>
        [JsonIgnore]
        public override bool HasChanges => _isChanged || _originalSnapshot != null && _originalSnapshot != JsonExtensions.ToJson(this);

        /// <summary>
        /// The row Id is the domain key, built from MaterialId and MaterialTypeName only, so
        /// RecipeId plays no part in it.
        /// </summary>
        [JsonIgnore]
        public override string Id => DomainKey;
        [JsonIgnore]
        public string DomainKey => OverwritableObject.CreateDomainKey(MaterialId, MaterialTypeName);

        private int recipeId;
        /// <summary>
        /// RecipeId raises only its own notification; nothing in this class derives from it.
        /// </summary>
        public int RecipeId
        {
            get { return recipeId; }
            set
            {
                if (recipeId == value) return;
                recipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        private int materialId;
        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return materialId; }
            set
            {
                // A new material id invalidates every property resolved from the material: key,
                // Id, Material, Image, Customer and MaterialTypedId.
                if (materialId == value) return;
                materialId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        private string materialTypeName;
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // Compared ignoring case like the nested blob's name; a real change raises the
                // same dependents as MaterialId plus MaterialType.
                if (string.Equals(materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Looked up on each read from MaterialType and MaterialId; the as cast yields null when
        /// the found object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

        /// <summary>
        /// Computed on each read by the helper from the current Material.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// Null when Material is null or does not implement IHasCustomer.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        /// <summary>
        /// Row-level copy of the type, set from the nested constraint whenever
        /// ConsolidatedMaterialConstraint is replaced; changing TranslatedConstraintType writes
        /// only to the nested constraint and leaves this field as it was.
        /// </summary>
        private BestmixFormulaConsolidatedMaterialConstraintType constraintType;
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType
        {
            get { return constraintType; }
            set
            {
                if (Equals(constraintType, value)) return;
                constraintType = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        /// <summary>
        /// Serialized under the JSON name "Values" through this private field.
        /// </summary>
        [JsonProperty("Values")]
        private ChangeCompositionConsolidatedMaterialConstraint _consolidatedMaterialConstraint;
        public ChangeCompositionConsolidatedMaterialConstraint ConsolidatedMaterialConstraint
        {
            get { return _consolidatedMaterialConstraint; }
            set
            {
                // If Equals reports the same constraint nothing happens; otherwise
                // TranslatedConstraintType is raised because its getter reads the new constraint's
                // type name, and the row's ConstraintType is copied from the new constraint last,
                // so the new value must be non-null.
                if (Equals(_consolidatedMaterialConstraint, value)) return;
                _consolidatedMaterialConstraint = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraint));
                ConstraintType = _consolidatedMaterialConstraint.ConstraintType;
            }
        }

        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConstraintType
        {
            // Looks up the type by TranslatedEnumKey and the nested constraint's
            // ConstraintTypeName, so ConsolidatedMaterialConstraint must be assigned before this
            // is read or written.
            get { return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConsolidatedMaterialConstraint.ConstraintTypeName); }
            set
            {
                if (Equals(TranslatedConstraintType, value)) return;
                // Writing goes through the nested constraint's ConstraintType setter, which stores
                // the new name; the next read then resolves it again through the tracker.
                ConsolidatedMaterialConstraint.ConstraintType = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            }
        }

        private string translatedEnumKey;
        public string TranslatedEnumKey
        {
            get { return translatedEnumKey; }
            set
            {
                // A changed key raises TranslatedConstraintType because the lookup takes this key
                // as input; keys differing only in case count as equal.
                if (string.Equals(translatedEnumKey, value, StringComparison.OrdinalIgnoreCase)) return;
                translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Error is kept out of JSON and compared ignoring case; SetEntityError below fills it.
        /// </summary>
        private string error;
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error, value, StringComparison.OrdinalIgnoreCase)) return;
                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Every column name yields null, so no per-column error exists; the only error text is the
        /// row-level Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as a string, so the message stays in the language
        /// current at the time of the call.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }


        private string changeCompositionResultName;
        public string ChangeCompositionResultName
        {
            get { return changeCompositionResultName; }
            set
            {
                // Case-insensitive compare; a change also raises ChangeCompositionResult, which is
                // derived from this name.
                if (string.Equals(changeCompositionResultName, value, StringComparison.OrdinalIgnoreCase)) return;
                changeCompositionResultName = value;
                NotifyOfPropertyChange(nameof(ChangeCompositionResult));
                NotifyOfPropertyChange(nameof(ChangeCompositionResultName));
            }
        }
        
        /// <summary>
        /// Resolved from the stored name on each read; only the name is serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixChangeCompositionResult ChangeCompositionResult => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);
    }
}
