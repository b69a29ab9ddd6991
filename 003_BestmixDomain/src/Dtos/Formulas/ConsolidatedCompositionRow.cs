/*
 * Holds one material's line in a consolidated formula composition. It stores the current
 * solution's amounts in absolute and percentage form, with DM and Ref variants, plus matching
 * reference amounts, previous-solution amounts and a product percentage, and works out the
 * differences between them on each read. Every setter skips a value equal to the stored one, then
 * announces the property and each derived property that reads it. MaterialId, MaterialTypeName and
 * IsConcentrate form the domain key. Ingredient details come from a list-object lookup only when
 * the type name is the ingredient type. The held constraint object decides which amount
 * VisualAmountOnType exposes and how its type is translated.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    using System;
    using System.ComponentModel;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using NorrorelEnums;
    using Blobs;
    using Bestmix.Domain.DomainObjectInterfaces;
    using DomainTypes;
    using global::Newtonsoft.Json;
    using Helpers;
    using ListObjects;

    /// <summary>
    /// The change notices, list-object lookup and key building used throughout are called without
    /// qualification and are not defined here, so they come from OverwritableObjectWithListObjects
    /// or its ancestors. Members marked JsonIgnore are left out by Newtonsoft.Json. Public get-only
    /// members without that mark are still written out but cannot be read back.
    /// </summary>
    public class ConsolidatedCompositionRow : OverwritableObjectWithListObjects, IConsolidatedCompositionRow, IFormulaConsolidatedCompositionRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasTranslatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>
    {
        /// <summary>
        /// The first three fields are the parts of the domain key. The remaining flags are stored
        /// values that no derived member in this class reads.
        /// </summary>
        private int _materialId;
        private string _materialTypeName;
        private bool _isConcentrate;
        private bool _isProductOnlyMaterial;
        private bool _isEnzyme;

        /// <summary>
        /// Amounts of the current solution. Each has a reference counterpart below, and every one
        /// except the concentrate amount also has a previous-solution counterpart; the diff
        /// properties subtract those from these.
        /// </summary>
        private double? _visualAmountAbsolute;
        private double? _visualAmountAbsoluteDM;
        private double? _visualAmountAbsoluteRef;
        private double? _visualAmountPercentage;
        private double? _visualAmountPercentageDM;
        private double? _visualAmountPercentageRef;
        private double? _visualAmountPercentageConcentrate;

        /// <summary>
        /// Reference amounts, the subtrahend of the DiffVisualAmount properties and of
        /// ReferenceDiffPercentConcentrate.
        /// </summary>
        private double? _referenceVisualAmountAbsolute;
        private double? _referenceVisualAmountAbsoluteDM;
        private double? _referenceVisualAmountAbsoluteRef;
        private double? _referenceVisualAmountPercentage;
        private double? _referenceVisualAmountPercentageDM;
        private double? _referenceVisualAmountPercentageRef;
        private double? _referenceVisualAmountPercentageConcentrate;

        /// <summary>
        /// Previous-solution amounts, the subtrahend of the PreviousSolutionDiff properties; there
        /// is no concentrate variant.
        /// </summary>
        private double? _previousSolutionVisualAmountAbsolute;
        private double? _previousSolutionVisualAmountAbsoluteDM;
        private double? _previousSolutionVisualAmountAbsoluteRef;
        private double? _previousSolutionVisualAmountPercentage;
        private double? _previousSolutionVisualAmountPercentageDM;
        private double? _previousSolutionVisualAmountPercentageRef;

        /// <summary>
        /// Product percentage that is compared with VisualAmountPercentage through
        /// ProductDifferenceHelper.
        /// </summary>
        private double? _productVisualAmountPercentage;

        private double? _materialConsumption;

        /// <summary>
        /// The held constraint supplies ConstraintType. The key below is passed to the
        /// translated-enum lookup together with that type's name.
        /// </summary>
        private ConsolidatedMaterialConstraint _consolidatedMaterialConstraint;
        private string _translatedEnumKey;

        private bool _hasExtraConstraint;

        private string _ingredientOverlayDescription;
        private string _error;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
        private int _numberOfDecimals;
        /// <summary>
        /// Plain stored values; no derived member in this class reads them.
        /// </summary>
        private double? _visualAnalysis;
        private double? _visualContributionAbsolute;
        private double? _visualContributionPercentage;
        private bool _isInfluencedByEnzyme;
        private AllergenControl.AllergenControlAllergenValue _allergenControlAllergenValue;
        private ClaimControl.ClaimControlClaimValue _claimControlClaimValue;

        /// <summary>
        /// Nothing is set here, so a new row has null amounts, zero ids and null strings until its
        /// setters are called. With a null type name, Ingredient stays null.
        /// </summary>
        public ConsolidatedCompositionRow()
        {
        }

        /// <summary>
        /// Rebuilt on every read from the three DomainKeyField members in order 1, 2, 3. No copy is
        /// cached, so each of their setters must announce DomainKey.
        /// </summary>
        public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate);

        /// <summary>
        /// Every member derived from the id is announced when it changes: the key, the ingredient
        /// lookup with its description and status, the typed id and the debug text.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                // Returning early on an equal value keeps repeated assignments from raising a
                // burst of notices.
                if (_materialId == value) return;
                _materialId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DebugValue));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        /// <summary>
        /// Compared ordinally, so "Ingredient" and "ingredient" count as different values and give
        /// different IsIngredient results. Unlike MaterialId, this setter also announces
        /// IsIngredient but not DebugValue, which reads only the id.
        /// </summary>
        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Only the domain key reads this flag, so that is the only other notice.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(3)]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                if (_isConcentrate == value) return;
                _isConcentrate = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive match against the name of BestmixDomainType.Ingredient. Any
        /// other name, including null, gives false, which turns off Ingredient and everything read
        /// through it.
        /// </summary>
        public bool IsIngredient => string.Equals(MaterialTypeName,
            BestmixDomainType.Ingredient.Name,
            StringComparison.Ordinal);

        /// <summary>
        /// Stored flag only; no derived member here depends on it, so it announces just itself.
        /// </summary>
        public bool IsProductOnlyMaterial
        {
            get => _isProductOnlyMaterial;
            set
            {
                if (_isProductOnlyMaterial == value) return;
                _isProductOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(IsProductOnlyMaterial));
            }
        }

        public bool IsEnzyme
        {
            get => _isEnzyme;
            set
            {
                if (_isEnzyme == value) return;
                _isEnzyme = value;
                NotifyOfPropertyChange(nameof(IsEnzyme));
            }
        }

        /// <summary>
        /// Looked up again on each read using the current id. It is null for any non-ingredient
        /// type, and then MaterialDescription, Status and ToString fall back to null or empty
        /// parts.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient
        {
            get
            {
                return IsIngredient
                    ? GetListObject<ListIngredient>(MaterialId, true)
                    : null;
            }
        }

        /// <summary>
        /// Built fresh on each read from the current type name and id, so it follows both setters,
        /// and both announce it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// Read by the reference diff, the previous-solution diff and VisualAmountOnType when the
        /// constraint type is Absolute. Hence those three notices.
        /// </summary>
        public double? VisualAmountAbsolute
        {
            get => _visualAmountAbsolute;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already null amount
                // raises nothing. It also uses double.Equals, which counts NaN as equal to NaN.
                if (Nullable.Equals(_visualAmountAbsolute, value)) return;
                _visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsolute));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsolute));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }

        /// <summary>
        /// DM counterpart of the absolute amount. It feeds its two diffs and VisualAmountOnType
        /// under AbsoluteDM.
        /// </summary>
        public double? VisualAmountAbsoluteDM
        {
            get => _visualAmountAbsoluteDM;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteDM, value)) return;
                _visualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsoluteDM));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsoluteDM));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDM));
            }
        }

        /// <summary>
        /// Ref counterpart of the absolute amount. It feeds its two diffs and VisualAmountOnType
        /// under AbsoluteRef.
        /// </summary>
        public double? VisualAmountAbsoluteRef
        {
            get => _visualAmountAbsoluteRef;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteRef, value)) return;
                _visualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsoluteRef));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsoluteRef));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteRef));
            }
        }

        /// <summary>
        /// This is the amount read by the most derived members: both percentage diffs, both product
        /// comparisons, VisualAmountOnType under AmountMain, and the inclusion flags.
        /// </summary>
        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;
            set
            {
                if (Nullable.Equals(_visualAmountPercentage, value)) return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentage));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentage));
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                // InComposition and Rejected are read from this amount.
                NotifyOfPropertyChange("InComposition");
                NotifyOfPropertyChange("Rejected");
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        /// <summary>
        /// The pattern needs a value strictly above zero. For example, 0.5 gives true, while 0, a
        /// negative value or null gives false.
        /// </summary>
        [JsonIgnore]
        public bool InComposition => VisualAmountPercentage is > 0;

        /// <summary>
        /// Plain negation, so a null or zero percentage counts as rejected.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !InComposition;

        /// <summary>
        /// DM percentage. It feeds its reference and previous-solution diffs and VisualAmountOnType
        /// under AmountDMMain.
        /// </summary>
        public double? VisualAmountPercentageDM
        {
            get => _visualAmountPercentageDM;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageDM, value)) return;
                _visualAmountPercentageDM = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentageDM));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentageDM));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageDM));
            }
        }

        /// <summary>
        /// Ref percentage. It feeds its reference and previous-solution diffs and
        /// VisualAmountOnType under AmountRefMain.
        /// </summary>
        public double? VisualAmountPercentageRef
        {
            get => _visualAmountPercentageRef;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageRef, value)) return;
                _visualAmountPercentageRef = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentageRef));
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentageRef));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageRef));
            }
        }

        /// <summary>
        /// Only the concentrate diff reads this value. It is not one of the amounts
        /// VisualAmountOnType can choose.
        /// </summary>
        public double? VisualAmountPercentageConcentrate
        {
            get => _visualAmountPercentageConcentrate;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageConcentrate, value)) return;
                _visualAmountPercentageConcentrate = value;
                NotifyOfPropertyChange(nameof(ReferenceDiffPercentConcentrate));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageConcentrate));
            }
        }

        /// <summary>
        /// Each reference setter announces just the single diff that subtracts it, since nothing
        /// else reads reference amounts.
        /// </summary>
        public double? ReferenceVisualAmountAbsolute
        {
            get => _referenceVisualAmountAbsolute;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountAbsolute, value)) return;
                _referenceVisualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsolute));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountAbsolute));
            }
        }

        /// <summary>
        /// Current minus reference, and null rather than zero when either side is missing. For
        /// example, 12.5 and 10 give 2.5, and 12.5 with no reference gives null.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountAbsolute
        {
            get
            {
                var visualAmountAbsolute = VisualAmountAbsolute;
                var referenceVisualAmountAbsolute = ReferenceVisualAmountAbsolute;
                return visualAmountAbsolute.HasValue && referenceVisualAmountAbsolute.HasValue
                    ? visualAmountAbsolute.Value - referenceVisualAmountAbsolute.Value
                    : (double?) null;
            }
        }

        public double? ReferenceVisualAmountAbsoluteDM
        {
            get => _referenceVisualAmountAbsoluteDM;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountAbsoluteDM, value)) return;
                _referenceVisualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsoluteDM));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountAbsoluteDM));
            }
        }

        /// <summary>
        /// Same rule as the absolute diff, applied to the DM pair.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountAbsoluteDM
        {
            get
            {
                var visualAmountAbsoluteDM = VisualAmountAbsoluteDM;
                var referenceVisualAmountAbsoluteDM = ReferenceVisualAmountAbsoluteDM;
                return visualAmountAbsoluteDM.HasValue && referenceVisualAmountAbsoluteDM.HasValue
                    ? visualAmountAbsoluteDM.Value - referenceVisualAmountAbsoluteDM.Value
                    : (double?) null;
            }
        }

        public double? ReferenceVisualAmountAbsoluteRef
        {
            get => _referenceVisualAmountAbsoluteRef;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountAbsoluteRef, value)) return;
                _referenceVisualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountAbsoluteRef));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountAbsoluteRef));
            }
        }

        /// <summary>
        /// Same rule, applied to the Ref pair.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountAbsoluteRef
        {
            get
            {
                var visualAmountAbsoluteRef = VisualAmountAbsoluteRef;
                var referenceVisualAmountAbsoluteRef = ReferenceVisualAmountAbsoluteRef;
                return visualAmountAbsoluteRef.HasValue && referenceVisualAmountAbsoluteRef.HasValue
                    ? visualAmountAbsoluteRef.Value - referenceVisualAmountAbsoluteRef.Value
                    : (double?) null;
            }
        }

        public double? ReferenceVisualAmountPercentage
        {
            get => _referenceVisualAmountPercentage;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountPercentage, value)) return;
                _referenceVisualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentage));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountPercentage));
            }
        }

        /// <summary>
        /// Same rule on percentages. For example, 4.0 against a reference of 5.5 gives -1.5, so a
        /// negative value means the current amount is lower.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountPercentage
        {
            get
            {
                var visualAmountPercentage = VisualAmountPercentage;
                var referenceVisualAmountPercentage = ReferenceVisualAmountPercentage;
                return visualAmountPercentage.HasValue && referenceVisualAmountPercentage.HasValue
                    ? visualAmountPercentage.Value - referenceVisualAmountPercentage.Value
                    : (double?) null;
            }
        }

        public double? ReferenceVisualAmountPercentageDM
        {
            get => _referenceVisualAmountPercentageDM;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountPercentageDM, value)) return;
                _referenceVisualAmountPercentageDM = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentageDM));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountPercentageDM));
            }
        }

        /// <summary>
        /// Same rule on the DM percentage pair.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountPercentageDM
        {
            get
            {
                var visualAmountPercentageDM = VisualAmountPercentageDM;
                var referenceVisualAmountPercentageDM = ReferenceVisualAmountPercentageDM;
                return visualAmountPercentageDM.HasValue && referenceVisualAmountPercentageDM.HasValue
                    ? visualAmountPercentageDM.Value - referenceVisualAmountPercentageDM.Value
                    : (double?) null;
            }
        }

        public double? ReferenceVisualAmountPercentageRef
        {
            get => _referenceVisualAmountPercentageRef;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountPercentageRef, value)) return;
                _referenceVisualAmountPercentageRef = value;
                NotifyOfPropertyChange(nameof(DiffVisualAmountPercentageRef));
                NotifyOfPropertyChange(nameof(ReferenceVisualAmountPercentageRef));
            }
        }

        /// <summary>
        /// Same rule on the Ref percentage pair.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualAmountPercentageRef
        {
            get
            {
                var visualAmountPercentageRef = VisualAmountPercentageRef;
                var referenceVisualAmountPercentageRef = ReferenceVisualAmountPercentageRef;
                return visualAmountPercentageRef.HasValue && referenceVisualAmountPercentageRef.HasValue
                    ? visualAmountPercentageRef.Value - referenceVisualAmountPercentageRef.Value
                    : (double?) null;
            }
        }

        /// <summary>
        /// Backs the reference concentrate field despite the shorter name. It is the subtrahend of
        /// ReferenceDiffPercentConcentrate.
        /// </summary>
        public double? ReferenceVisualPercentageConcentrate
        {
            get => _referenceVisualAmountPercentageConcentrate;
            set
            {
                if (Nullable.Equals(_referenceVisualAmountPercentageConcentrate, value)) return;
                _referenceVisualAmountPercentageConcentrate = value;
                NotifyOfPropertyChange(nameof(ReferenceDiffPercentConcentrate));
                NotifyOfPropertyChange(nameof(ReferenceVisualPercentageConcentrate));
            }
        }

        /// <summary>
        /// Concentrate percentage minus its reference. For example, 3 and 2.25 give 0.75; null if
        /// either is missing.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceDiffPercentConcentrate
        {
            get
            {
                var visualAmountPercentageConcentrate = VisualAmountPercentageConcentrate;
                var referenceVisualAmountPercentageConcentrate = ReferenceVisualPercentageConcentrate;
                return visualAmountPercentageConcentrate.HasValue && referenceVisualAmountPercentageConcentrate.HasValue
                    ? visualAmountPercentageConcentrate.Value - referenceVisualAmountPercentageConcentrate.Value
                    : (double?) null;
            }
        }

        /// <summary>
        /// Previous-solution setters announce only the one diff that reads them.
        /// </summary>
        public double? PreviousSolutionVisualAmountAbsolute
        {
            get => _previousSolutionVisualAmountAbsolute;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountAbsolute, value)) return;
                _previousSolutionVisualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsolute));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountAbsolute));
            }
        }

        /// <summary>
        /// Same arithmetic as the reference diffs, but against the previous solution. For example,
        /// a current 20 and a previous 18 give 2. It has no JsonIgnore, so it is serialized.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountAbsolute
        {
            get
            {
                var visualAmountAbsolute = VisualAmountAbsolute;
                var referenceVisualAmountAbsolute = PreviousSolutionVisualAmountAbsolute;
                return visualAmountAbsolute.HasValue && referenceVisualAmountAbsolute.HasValue
                    ? visualAmountAbsolute.Value - referenceVisualAmountAbsolute.Value
                    : (double?) null;
            }
        }

        public double? PreviousSolutionVisualAmountAbsoluteDM
        {
            get => _previousSolutionVisualAmountAbsoluteDM;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountAbsoluteDM, value)) return;
                _previousSolutionVisualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsoluteDM));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountAbsoluteDM));
            }
        }

        /// <summary>
        /// Previous-solution diff for the absolute DM pair; null when either side is missing.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountAbsoluteDM
        {
            get
            {
                var visualAmountAbsoluteDM = VisualAmountAbsoluteDM;
                var referenceVisualAmountAbsoluteDM = PreviousSolutionVisualAmountAbsoluteDM;
                return visualAmountAbsoluteDM.HasValue && referenceVisualAmountAbsoluteDM.HasValue
                    ? visualAmountAbsoluteDM.Value - referenceVisualAmountAbsoluteDM.Value
                    : (double?) null;
            }
        }

        public double? PreviousSolutionVisualAmountAbsoluteRef
        {
            get => _previousSolutionVisualAmountAbsoluteRef;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountAbsoluteRef, value)) return;
                _previousSolutionVisualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountAbsoluteRef));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountAbsoluteRef));
            }
        }

        /// <summary>
        /// Previous-solution diff for the absolute Ref pair; null when either side is missing.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountAbsoluteRef
        {
            get
            {
                var visualAmountAbsoluteRef = VisualAmountAbsoluteRef;
                var referenceVisualAmountAbsoluteRef = PreviousSolutionVisualAmountAbsoluteRef;
                return visualAmountAbsoluteRef.HasValue && referenceVisualAmountAbsoluteRef.HasValue
                    ? visualAmountAbsoluteRef.Value - referenceVisualAmountAbsoluteRef.Value
                    : (double?) null;
            }
        }

        public double? PreviousSolutionVisualAmountPercentage
        {
            get => _previousSolutionVisualAmountPercentage;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountPercentage, value)) return;
                _previousSolutionVisualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentage));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountPercentage));
            }
        }

        /// <summary>
        /// Current percentage minus the previous solution's percentage; null when either is
        /// missing.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountPercentage
        {
            get
            {
                var visualAmountPercentage = VisualAmountPercentage;
                var referenceVisualAmountPercentage = PreviousSolutionVisualAmountPercentage;
                return visualAmountPercentage.HasValue && referenceVisualAmountPercentage.HasValue
                    ? visualAmountPercentage.Value - referenceVisualAmountPercentage.Value
                    : (double?) null;
            }
        }

        public double? PreviousSolutionVisualAmountPercentageDM
        {
            get => _previousSolutionVisualAmountPercentageDM;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountPercentageDM, value)) return;
                _previousSolutionVisualAmountPercentageDM = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentageDM));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountPercentageDM));
            }
        }

        /// <summary>
        /// Previous-solution diff for the DM percentage pair.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountPercentageDM
        {
            get
            {
                var visualAmountPercentageDM = VisualAmountPercentageDM;
                var referenceVisualAmountPercentageDM = PreviousSolutionVisualAmountPercentageDM;
                return visualAmountPercentageDM.HasValue && referenceVisualAmountPercentageDM.HasValue
                    ? visualAmountPercentageDM.Value - referenceVisualAmountPercentageDM.Value
                    : (double?) null;
            }
        }

        public double? PreviousSolutionVisualAmountPercentageRef
        {
            get => _previousSolutionVisualAmountPercentageRef;
            set
            {
                if (Nullable.Equals(_previousSolutionVisualAmountPercentageRef, value)) return;
                _previousSolutionVisualAmountPercentageRef = value;
                NotifyOfPropertyChange(nameof(PreviousSolutionDiffVisualAmountPercentageRef));
                NotifyOfPropertyChange(nameof(PreviousSolutionVisualAmountPercentageRef));
            }
        }

        /// <summary>
        /// Previous-solution diff for the Ref percentage pair.
        /// </summary>
        public double? PreviousSolutionDiffVisualAmountPercentageRef
        {
            get
            {
                var visualAmountPercentageRef = VisualAmountPercentageRef;
                var referenceVisualAmountPercentageRef = PreviousSolutionVisualAmountPercentageRef;
                return visualAmountPercentageRef.HasValue && referenceVisualAmountPercentageRef.HasValue
                    ? visualAmountPercentageRef.Value - referenceVisualAmountPercentageRef.Value
                    : (double?) null;
            }
        }

        /// <summary>
        /// Both product comparisons read this value, so both are announced.
        /// </summary>
        public double? ProductVisualAmountPercentage
        {
            get => _productVisualAmountPercentage;
            set
            {
                if (Nullable.Equals(_productVisualAmountPercentage, value)) return;
                _productVisualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(ProductDiffPercent));
                NotifyOfPropertyChange(nameof(ProductDiffAbs));
                NotifyOfPropertyChange(nameof(ProductVisualAmountPercentage));
            }
        }

        /// <summary>
        /// When there is no product percentage, the result is null without calling the helper.
        /// Otherwise the helper receives both values, and the current percentage may still be null.
        /// </summary>
        public double? ProductDiffPercent => ProductVisualAmountPercentage == null
            ? (double?) null
            : ProductDifferenceHelper.CalculateProductDiffPercent(VisualAmountPercentage,
                ProductVisualAmountPercentage);

        /// <summary>
        /// Unlike ProductDiffPercent, this calls the helper unconditionally, so how null inputs
        /// turn out is left to ProductDifferenceHelper.
        /// </summary>
        public double? ProductDiffAbs => ProductDifferenceHelper.CalculateProductDiffAbs(VisualAmountPercentage,
            ProductVisualAmountPercentage);

        /// <summary>
        /// Stored value with no dependents here.
        /// </summary>
        public double? MaterialConsumption
        {
            get => _materialConsumption;
            set
            {
                if (Nullable.Equals(_materialConsumption, value)) return;
                _materialConsumption = value;
                NotifyOfPropertyChange(nameof(MaterialConsumption));
            }
        }

        /// <summary>
        /// Picks the one amount that matches the constraint type. For example, AmountDMMain yields
        /// VisualAmountPercentageDM. Any type not listed yields null. All six listed amounts
        /// announce this property, as do constraint and type changes.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType =>
            ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.Absolute
                ? VisualAmountAbsolute
                : ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM
                    ? VisualAmountAbsoluteDM
                    : ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef
                        ? VisualAmountAbsoluteRef
                        : ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain
                            ? VisualAmountPercentage
                            : ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain
                                ? VisualAmountPercentageDM
                                : ConstraintType == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain
                                    ? VisualAmountPercentageRef
                                    : (double?) null;

        #region Constraint

        /// <summary>
        /// Replacing the held object announces the type, the chosen amount and the translation.
        /// Changing ConstraintType directly on the held object does not raise these notices here;
        /// only this row's ConstraintType setter does.
        /// </summary>
        public ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint
        {
            get => _consolidatedMaterialConstraint;
            set
            {
                if (Equals(_consolidatedMaterialConstraint, value)) return;
                _consolidatedMaterialConstraint = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConsolidatedMaterialConstraint));
            }
        }

        /// <summary>
        /// Read straight from the held constraint, so it is null when no constraint object is set.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType
        {
            get => ConsolidatedMaterialConstraint?.ConstraintType;
            set
            {
                // Static object.Equals handles a null current type as well as a null incoming
                // value.
                if (Equals(ConstraintType, value)) return;
                // With no constraint object the value is not kept anywhere, yet the notices below
                // still fire and the next read returns null.
                if (ConsolidatedMaterialConstraint != null) ConsolidatedMaterialConstraint.ConstraintType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        /// <summary>
        /// The tracker is given the key and the type's name, or null when there is no type. The
        /// result is whatever the tracker maps them to.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConstraintType
        {
            get =>
                FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(
                    TranslatedEnumKey, ConstraintType?.Name);
            set
            {
                if (Equals(TranslatedConstraintType, value)) return;
                // The incoming value is written through as the constraint type, so that setter's
                // rules apply, including dropping the value when no constraint object exists.
                ConstraintType = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            }
        }

        /// <summary>
        /// Part of the translation lookup, so changing it announces TranslatedConstraintType.
        /// </summary>
        public string TranslatedEnumKey
        {
            get => _translatedEnumKey;
            set
            {
                if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal)) return;
                _translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Stored flag only; nothing else in the constraint region reads it.
        /// </summary>
        public bool HasExtraConstraint
        {
            get => _hasExtraConstraint;
            set
            {
                if (_hasExtraConstraint == value) return;
                _hasExtraConstraint = value;
                NotifyOfPropertyChange(nameof(HasExtraConstraint));
            }
        }

        #endregion Constraint
        /// <summary>
        /// Computed from the id alone. For example, id 42 gives "MaterialId: 42".
        /// </summary>
        public string DebugValue => $"MaterialId: {MaterialId}";

        /// <summary>
        /// A null Ingredient makes both concatenated parts null, which concatenation treats as
        /// empty. A non-ingredient row shows " - ", or " - " followed by the overlay when one is
        /// set, as in " - Maize blend". An ingredient uses Code and either the overlay or
        /// DescriptionOrNoDescription.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(IngredientOverlayDescription)
                ? Ingredient?.Code + " - " + Ingredient?.DescriptionOrNoDescription
                : Ingredient?.Code + " - " + IngredientOverlayDescription;
        }

        #region Interface

        /// <summary>
        /// A non-blank overlay takes the place of the ingredient's own description in
        /// MaterialDescription and ToString.
        /// </summary>
        public string IngredientOverlayDescription
        {
            get => _ingredientOverlayDescription;
            set
            {
                if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal)) return;
                _ingredientOverlayDescription = value;
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        /// <summary>
        /// A whitespace-only overlay counts as absent and falls back to DescriptionText. That
        /// fallback is null for a non-ingredient row.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription => string.IsNullOrWhiteSpace(IngredientOverlayDescription)
            ? Ingredient?.DescriptionText
            : IngredientOverlayDescription;

        /// <summary>
        /// Null when the row is not an ingredient or the ingredient has no status.
        /// </summary>
        [JsonIgnore]
        public string Status => Ingredient?.Status?.DescriptionOrNoDescription;

        /// <summary>
        /// Row-level message exposed through the error interfaces. It is not serialized.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal)) return;
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Every column reports no error, so only the row-level Error carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Copies the token's translated text into Error, which raises its notice. A null message
        /// throws NullReferenceException.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        #endregion Interface

        #region Colors

        /// <summary>
        /// Display-only and excluded from serialization.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                // Uses object.Equals, so equality depends on how NorrorelColor defines it.
                if (Equals(_rowColor, value)) return;
                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        /// <summary>
        /// Second display color, kept separately from RowColor and with the same guard.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion Colors

        /// <summary>
        /// Stored only; nothing in this class rounds its values with it.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        /// <summary>
        /// Stored value; no other member here reads it.
        /// </summary>
        public double? VisualAnalysis
        {
            get => _visualAnalysis;
            set
            {
                if (Nullable.Equals(_visualAnalysis, value)) return;
                _visualAnalysis = value;
                NotifyOfPropertyChange(nameof(VisualAnalysis));
            }
        }

        /// <summary>
        /// Stored value; no other member here reads it.
        /// </summary>
        public double? VisualContributionAbsolute
        {
            get => _visualContributionAbsolute;
            set
            {
                if (Nullable.Equals(_visualContributionAbsolute, value)) return;
                _visualContributionAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualContributionAbsolute));
            }
        }

        /// <summary>
        /// Stored value; no other member here reads it.
        /// </summary>
        public double? VisualContributionPercentage
        {
            get => _visualContributionPercentage;
            set
            {
                if (Nullable.Equals(_visualContributionPercentage, value)) return;
                _visualContributionPercentage = value;
                NotifyOfPropertyChange(nameof(VisualContributionPercentage));
            }
        }

        /// <summary>
        /// Independent of IsEnzyme; setting either flag does not change the other.
        /// </summary>
        public bool IsInfluencedByEnzyme
        {
            get => _isInfluencedByEnzyme;
            set
            {
                if (_isInfluencedByEnzyme == value) return;
                _isInfluencedByEnzyme = value;
                NotifyOfPropertyChange(nameof(IsInfluencedByEnzyme));
            }
        }

        /// <summary>
        /// Guarded by static object.Equals, so equality follows how that nested type defines it.
        /// </summary>
        public AllergenControl.AllergenControlAllergenValue AllergenControlAllergenValue
        {
            get => _allergenControlAllergenValue;
            set
            {
                if (Equals(_allergenControlAllergenValue, value)) return;
                _allergenControlAllergenValue = value;
                NotifyOfPropertyChange(nameof(AllergenControlAllergenValue));
            }
        }

        /// <summary>
        /// Same guard as the allergen value; it announces only itself.
        /// </summary>
        public ClaimControl.ClaimControlClaimValue ClaimControlClaimValue
        {
            get => _claimControlClaimValue;
            set
            {
                if (Equals(_claimControlClaimValue, value)) return;
                _claimControlClaimValue = value;
                NotifyOfPropertyChange(nameof(ClaimControlClaimValue));
            }
        }
    }
}
