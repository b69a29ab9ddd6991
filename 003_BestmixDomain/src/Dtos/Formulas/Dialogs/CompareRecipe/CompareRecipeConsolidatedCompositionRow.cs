/*
 * Builds one line of a recipe comparison for a single ingredient, holding the source and target
 * recipes' amounts and constraint limits side by side, together with their differences. The
 * ingredient constructor fills the identity and descriptive fields. The fluent setters then copy
 * the source and target ConsolidatedCompositionRow data. SetDifferences derives each difference
 * pair from the values already stored, so it must run after both setters. Stored properties raise
 * change notifications, and derived read-only properties such as MaterialTypedId and the
 * translated constraint types are re-notified when the fields they read change. Those derived
 * properties are left out of JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeConsolidatedCompositionRow : OverwritableObject
    {
        private const double _tol = 1e-6;
        public const double ConstBigDiffPerc = 100.00; // 100%

        #region ctor and Clone

        /// <summary>
        /// Parameterless constructor for Json.NET, which then fills the row through the public
        /// setters; until then every field, including Id and MaterialTypeName, keeps its default.
        /// </summary>
        [JsonConstructor]
        public CompareRecipeConsolidatedCompositionRow()
        {
        }

        /// <summary>
        /// Seeds the row from an ingredient only; source and target values, constraints and
        /// differences stay null until the fluent setters and SetDifferences run. A null ingredient
        /// throws at the first line, when its Id is read.
        /// </summary>
        public CompareRecipeConsolidatedCompositionRow(
            ListIngredient ingredient,
            string translatedEnumKey
        )
        {
            Id = ingredient.Id;
            // The material type here is always the Ingredient domain type, so MaterialTypedId
            // pairs that type name with the ingredient's Id.
            MaterialTypeName = DomainTypes.BestmixDomainType.Ingredient.Name;
            SetMaterial(ingredient);

            // Stored after the material details. The key is combined with each side's constraint
            // type name to look up the translated constraint type, and its setter re-notifies both
            // translated properties.
            TranslatedEnumKey = translatedEnumKey;
        }

        /// <summary>
        /// Copies the source side: first the constraint, then the amounts and description. A null
        /// row clears the source constraint type name and both source amounts. It returns the same
        /// instance so calls can be chained, as in new
        /// row(...).SetSource...(s).SetTarget...(t).SetDifferences().
        /// </summary>
        public CompareRecipeConsolidatedCompositionRow SetSourceConsolidatedCompositionValueWithConstraint(
            ConsolidatedCompositionRow sourceConsolidatedCompositionRow
        )
        {
            // The ?. hands null to the constraint setter when the row itself is null, so a missing
            // row and a missing constraint take the same clearing path.
            SetSourceMaterialConstraint(sourceConsolidatedCompositionRow?.ConsolidatedMaterialConstraint);
            // Besides the amounts, this replaces Description with the source row's
            // MaterialDescription, overriding the ingredient's DescriptionText set in the
            // constructor.
            SetSourceCompositionValue(sourceConsolidatedCompositionRow);

            return this;
        }

        /// <summary>
        /// Mirrors the source setter for the target side, except that the target row never changes
        /// Description.
        /// </summary>
        public CompareRecipeConsolidatedCompositionRow SetTargetConsolidatedCompositionValueWithConstraint(
            ConsolidatedCompositionRow targetConsolidatedCompositionRow
        )
        {
            SetTargetMaterialConstraint(targetConsolidatedCompositionRow?.ConsolidatedMaterialConstraint);
            SetTargetCompositionValue(targetConsolidatedCompositionRow);

            return this;
        }

        /// <summary>
        /// Recomputes all six difference pairs from the source and target values currently stored,
        /// so it has to be called after both fluent setters. Calling it earlier gives differences
        /// built from null or stale values; calling it again after new source or target data
        /// refreshes them.
        /// </summary>
        public CompareRecipeConsolidatedCompositionRow SetDifferences()
        {
            // Amount differences go through CalculateDifferences with the two values alone. The
            // four constraint limits below use CalculateConstraintDifferences, which also receives
            // each side's constraint type name.
            SetDifferencesAmountAbsolute(
                SourceVisualAmountAbsoluteMain,
                TargetVisualAmountAbsoluteMain
            );

            SetDifferencesAmountPercentage(
                SourceVisualAmountPercentageMain,
                TargetVisualAmountPercentageMain
            );

            // The constraint type names passed here are null for a side whose constraint was
            // missing, because the constraint setters clear them in that case.
            SetDifferencesMinimum(
                SourceVisualMinimum,
                SourceConstraintTypeName,
                TargetVisualMinimum,
                TargetConstraintTypeName
            );

            SetDifferencesMaximum(
                SourceVisualMaximum,
                SourceConstraintTypeName,
                TargetVisualMaximum,
                TargetConstraintTypeName
            );

            SetDifferencesLowerLimit(
                SourceVisualLowerLimit,
                SourceConstraintTypeName,
                TargetVisualLowerLimit,
                TargetConstraintTypeName
            );

            SetDifferencesUpperLimit(
                SourceVisualUpperLimit,
                SourceConstraintTypeName,
                TargetVisualUpperLimit,
                TargetConstraintTypeName
            );

            // Returning this lets the caller build, fill and compare a row in one expression.
            return this;
        }

        #endregion

        #region public int Id

        private int MyId;

        /// <summary>
        /// Together with MaterialTypeName (key field 2) this forms the row's key; MaterialTypedId
        /// is built from the same pair.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => MyId;

            set
            {
                // The equality guard avoids raising notifications when the same Id is assigned
                // again.
                if (MyId == value)
                {
                    return;
                }

                MyId = value;
                // MaterialTypedId is computed from Id and has no setter of its own, so its change
                // is announced here.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        #endregion

        #region public string MaterialTypeName

        private string MyMaterialTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => MyMaterialTypeName;

            set
            {
                if (MyMaterialTypeName == value)
                {
                    return;
                }

                MyMaterialTypeName = value;
                // Both MaterialType and MaterialTypedId read this name, so each is re-notified
                // along with it.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Looked up by name on every read and not serialized; after deserialization it is derived
        /// again from MaterialTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType =>
            NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Combines MaterialTypeName and Id on every read; ToString uses it as the row's label.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId =>
            NorrorelTypedId.Create(MaterialTypeName, Id);

        #endregion

        #region details from material

        /// <summary>
        /// Copies the display fields from the ingredient into the guarded properties below.
        /// </summary>
        private void SetMaterial(
            ListIngredient ingredient
        )
        {
            Code = ingredient.Code;
            Description = ingredient.DescriptionText;
            ExtendedDescription = ingredient.ExtendedDescriptionText;
            // Customer and Status use ?., so an ingredient without a customer or status leaves the
            // field null instead of throwing.
            Customer = ingredient.Customer?.DescriptionOrNoDescription;
            Status = ingredient.Status?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Code, Description, ExtendedDescription, Customer and Status are plain notifying
        /// properties with equality guards; Description can later be replaced by the source
        /// composition row.
        /// </summary>
        private string MyCode;

        public string Code
        {
            get => MyCode;

            set
            {
                if (MyCode == value)
                {
                    return;
                }

                MyCode = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string MyDescription;

        public string Description
        {
            get => MyDescription;

            set
            {
                if (MyDescription == value)
                {
                    return;
                }

                MyDescription = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string MyExtendedDescription;

        public string ExtendedDescription
        {
            get => MyExtendedDescription;

            set
            {
                if (MyExtendedDescription == value)
                {
                    return;
                }

                MyExtendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string MyCustomer;

        public string Customer
        {
            get => MyCustomer;

            set
            {
                if (MyCustomer == value)
                {
                    return;
                }

                MyCustomer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        private string MyStatus;

        public string Status
        {
            get => MyStatus;

            set
            {
                if (MyStatus == value)
                {
                    return;
                }

                MyStatus = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        private string MyTranslatedEnumKey;

        public string TranslatedEnumKey
        {
            get => MyTranslatedEnumKey;

            set
            {
                if (MyTranslatedEnumKey == value)
                {
                    return;
                }

                MyTranslatedEnumKey = value;
                // Both translated constraint types are computed from this key, so changing it
                // re-notifies them alongside the key itself.
                NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        #endregion

        #region Source

        /// <summary>
        /// Copies the source constraint's type name and its four visual limits. A null constraint
        /// clears only the type name; SourceVisualMinimum, Maximum, LowerLimit and UpperLimit keep
        /// whatever they held before, which is null on a freshly built row.
        /// </summary>
        private void SetSourceMaterialConstraint(
            ConsolidatedMaterialConstraint sourceMaterialConstraint
        )
        {
            if (sourceMaterialConstraint == null)
            {
                SourceConstraintTypeName = null;
                return;
            }

            // A constraint without a type name is treated as AmountRecipe. For example, a
            // constraint whose ConstraintTypeName is null yields AmountRecipe's Name here, so the
            // translated type and the constraint difference calls see that name rather than null.
            SourceConstraintTypeName = sourceMaterialConstraint.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
            SourceVisualMinimum = sourceMaterialConstraint.VisualMinimum;
            SourceVisualMaximum = sourceMaterialConstraint.VisualMaximum;
            SourceVisualLowerLimit = sourceMaterialConstraint.VisualLowerLimit;
            SourceVisualUpperLimit = sourceMaterialConstraint.VisualUpperLimit;
        }

        private string MySourceConstraintTypeName;

        public string SourceConstraintTypeName
        {
            get => MySourceConstraintTypeName;

            set
            {
                // Guarded like the identity fields, so SourceTranslatedConstraintType is
                // re-notified only on a real change of type name.
                if (MySourceConstraintTypeName == value)
                {
                    return;
                }

                MySourceConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(SourceConstraintTypeName));
            }
        }

        /// <summary>
        /// Recomputed on each read from TranslatedEnumKey and the source type name through the
        /// shared translation tracker; the ?. gives null when the lookup returns null. It is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public string SourceTranslatedConstraintType =>
            FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(
                TranslatedEnumKey, SourceConstraintTypeName)?.DisplayValue;

        private double? MySourceVisualMinimum;

        public double? SourceVisualMinimum
        {
            get => MySourceVisualMinimum;

            // Unlike the amount and difference properties, the limit setters on both sides have no
            // equality guard, so every assignment raises a notification, even with an unchanged
            // value.
            set
            {
                MySourceVisualMinimum = value;
                NotifyOfPropertyChange(nameof(SourceVisualMinimum));
            }
        }

        private double? MySourceVisualMaximum;

        public double? SourceVisualMaximum
        {
            get => MySourceVisualMaximum;

            set
            {
                MySourceVisualMaximum = value;
                NotifyOfPropertyChange(nameof(SourceVisualMaximum));
            }
        }

        private double? MySourceVisualLowerLimit;

        public double? SourceVisualLowerLimit
        {
            get => MySourceVisualLowerLimit;

            set
            {
                MySourceVisualLowerLimit = value;
                NotifyOfPropertyChange(nameof(SourceVisualLowerLimit));
            }
        }

        private double? MySourceVisualUpperLimit;

        public double? SourceVisualUpperLimit
        {
            get => MySourceVisualUpperLimit;

            set
            {
                MySourceVisualUpperLimit = value;
                NotifyOfPropertyChange(nameof(SourceVisualUpperLimit));
            }
        }

        #endregion

        #region Target

        /// <summary>
        /// Follows the same rules as the source side: a null constraint clears only
        /// TargetConstraintTypeName and leaves the four target limits untouched.
        /// </summary>
        private void SetTargetMaterialConstraint(
            ConsolidatedMaterialConstraint targetMaterialConstraint
        )
        {
            if (targetMaterialConstraint == null)
            {
                TargetConstraintTypeName = null;
                return;
            }

            // A missing type name defaults to AmountRecipe, matching the source side.
            TargetConstraintTypeName = targetMaterialConstraint.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
            TargetVisualMinimum = targetMaterialConstraint.VisualMinimum;
            TargetVisualMaximum = targetMaterialConstraint.VisualMaximum;
            TargetVisualLowerLimit = targetMaterialConstraint.VisualLowerLimit;
            TargetVisualUpperLimit = targetMaterialConstraint.VisualUpperLimit;
        }

        private string MyTargetConstraintTypeName;

        public string TargetConstraintTypeName
        {
            get => MyTargetConstraintTypeName;

            set
            {
                if (MyTargetConstraintTypeName == value)
                {
                    return;
                }

                MyTargetConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TargetConstraintTypeName));
            }
        }

        /// <summary>
        /// Same lookup as SourceTranslatedConstraintType but with the target type name, sharing the
        /// row's single TranslatedEnumKey.
        /// </summary>
        [JsonIgnore]
        public string TargetTranslatedConstraintType =>
            FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(
                TranslatedEnumKey, TargetConstraintTypeName)?.DisplayValue;

        private double? MyTargetVisualMinimum;

        public double? TargetVisualMinimum
        {
            get => MyTargetVisualMinimum;

            set
            {
                MyTargetVisualMinimum = value;
                NotifyOfPropertyChange(nameof(TargetVisualMinimum));
            }
        }

        private double? MyTargetVisualMaximum;

        public double? TargetVisualMaximum
        {
            get => MyTargetVisualMaximum;

            set
            {
                MyTargetVisualMaximum = value;
                NotifyOfPropertyChange(nameof(TargetVisualMaximum));
            }
        }

        private double? MyTargetVisualLowerLimit;

        public double? TargetVisualLowerLimit
        {
            get => MyTargetVisualLowerLimit;

            set
            {
                MyTargetVisualLowerLimit = value;
                NotifyOfPropertyChange(nameof(TargetVisualLowerLimit));
            }
        }

        private double? MyTargetVisualUpperLimit;

        public double? TargetVisualUpperLimit
        {
            get => MyTargetVisualUpperLimit;

            set
            {
                MyTargetVisualUpperLimit = value;
                NotifyOfPropertyChange(nameof(TargetVisualUpperLimit));
            }
        }

        #endregion

        /// <summary>
        /// Stores the source row's visual absolute and percentage amounts. A null row sets both to
        /// null, so a later SetDifferences sees the source as missing, and leaves Description as it
        /// was.
        /// </summary>
        private void SetSourceCompositionValue(
            ConsolidatedCompositionRow sourceConsolidatedCompositionRow
        )
        {
            if (sourceConsolidatedCompositionRow == null)
            {
                SourceVisualAmountAbsoluteMain = null;
                SourceVisualAmountPercentageMain = null;
                return;
            }

            SourceVisualAmountAbsoluteMain = sourceConsolidatedCompositionRow.VisualAmountAbsolute;
            SourceVisualAmountPercentageMain = sourceConsolidatedCompositionRow.VisualAmountPercentage;

            // Only the source side updates Description, so after both setters the row shows the
            // source recipe's material description.
            Description = sourceConsolidatedCompositionRow.MaterialDescription;
        }

        private double? MySourceVisualAmountAbsoluteMain;

        public double? SourceVisualAmountAbsoluteMain
        {
            get => MySourceVisualAmountAbsoluteMain;

            set
            {
                // Nullable.Equals treats two nulls as equal and compares values otherwise, so
                // re-assigning null or the same amount raises no notification; for example,
                // assigning 12.5 and then 12.5 again notifies once.
                if (Nullable.Equals(MySourceVisualAmountAbsoluteMain, value))
                {
                    return;
                }

                MySourceVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(SourceVisualAmountAbsoluteMain));
            }
        }

        private double? MySourceVisualAmountPercentageMain;

        public double? SourceVisualAmountPercentageMain
        {
            get => MySourceVisualAmountPercentageMain;

            set
            {
                if (Nullable.Equals(MySourceVisualAmountPercentageMain, value))
                {
                    return;
                }

                MySourceVisualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(SourceVisualAmountPercentageMain));
            }
        }

        /// <summary>
        /// Target counterpart of SetSourceCompositionValue: a null row nulls both target amounts,
        /// and unlike the source side it never touches Description.
        /// </summary>
        private void SetTargetCompositionValue(
            ConsolidatedCompositionRow targetConsolidatedCompositionRow
        )
        {
            if (targetConsolidatedCompositionRow == null)
            {
                TargetVisualAmountAbsoluteMain = null;
                TargetVisualAmountPercentageMain = null;
                return;
            }

            TargetVisualAmountAbsoluteMain = targetConsolidatedCompositionRow.VisualAmountAbsolute;
            TargetVisualAmountPercentageMain = targetConsolidatedCompositionRow.VisualAmountPercentage;
        }

        private double? MyTargetVisualAmountAbsoluteMain;

        public double? TargetVisualAmountAbsoluteMain
        {
            get => MyTargetVisualAmountAbsoluteMain;

            set
            {
                if (Nullable.Equals(MyTargetVisualAmountAbsoluteMain, value))
                {
                    return;
                }

                MyTargetVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(TargetVisualAmountAbsoluteMain));
            }
        }

        private double? MyTargetVisualAmountPercentageMain;

        public double? TargetVisualAmountPercentageMain
        {
            get => MyTargetVisualAmountPercentageMain;

            set
            {
                if (Nullable.Equals(MyTargetVisualAmountPercentageMain, value))
                {
                    return;
                }

                MyTargetVisualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(TargetVisualAmountPercentageMain));
            }
        }

        /// <summary>
        /// Each compared quantity has a difference and a percentage difference.
        /// SetDifferencesAmountAbsolute fills this pair from the helper's returned tuple.
        /// </summary>
        private double? MyVisualAmountAbsoluteMainDifference;

        public double? VisualAmountAbsoluteMainDifference
        {
            get => MyVisualAmountAbsoluteMainDifference;

            set
            {
                if (Nullable.Equals(MyVisualAmountAbsoluteMainDifference, value))
                {
                    return;
                }

                MyVisualAmountAbsoluteMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifference));
            }
        }

        private double? MyVisualAmountAbsoluteMainDifferencePerc;

        public double? VisualAmountAbsoluteMainDifferencePerc
        {
            get => MyVisualAmountAbsoluteMainDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualAmountAbsoluteMainDifferencePerc, value))
                {
                    return;
                }

                MyVisualAmountAbsoluteMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifferencePerc));
            }
        }

        /// <summary>
        /// Feeds the source and target absolute amounts to
        /// CompareDifferenceHelper.CalculateDifferences and deconstructs the returned tuple into
        /// its difference and percentage parts.
        /// </summary>
        private void SetDifferencesAmountAbsolute(
            double? valueSource,
            double? valueTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateDifferences(
                valueSource,
                valueTarget
            );

            // Both parts go through guarded setters, so each raises a notification only when its
            // value differs from the previous SetDifferences run.
            VisualAmountAbsoluteMainDifference = difference;
            VisualAmountAbsoluteMainDifferencePerc = differencePercent;
        }

        private double? MyVisualAmountPercentageMainDifference;

        public double? VisualAmountPercentageMainDifference
        {
            get => MyVisualAmountPercentageMainDifference;

            set
            {
                if (Nullable.Equals(MyVisualAmountPercentageMainDifference, value))
                {
                    return;
                }

                MyVisualAmountPercentageMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifference));
            }
        }

        private double? MyVisualAmountPercentageMainDifferencePerc;

        public double? VisualAmountPercentageMainDifferencePerc
        {
            get => MyVisualAmountPercentageMainDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualAmountPercentageMainDifferencePerc, value))
                {
                    return;
                }

                MyVisualAmountPercentageMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifferencePerc));
            }
        }

        /// <summary>
        /// Same calculation as for the absolute amounts, applied to the source and target
        /// percentage amounts; the helper's percentage result goes to
        /// VisualAmountPercentageMainDifferencePerc.
        /// </summary>
        private void SetDifferencesAmountPercentage(
            double? valueSource,
            double? valueTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateDifferences(
                valueSource,
                valueTarget
            );

            VisualAmountPercentageMainDifference = difference;
            VisualAmountPercentageMainDifferencePerc = differencePercent;
        }

        private double? MyVisualMinimumDifference;

        public double? VisualMinimumDifference
        {
            get => MyVisualMinimumDifference;

            set
            {
                if (Nullable.Equals(MyVisualMinimumDifference, value))
                {
                    return;
                }

                MyVisualMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifference));
            }
        }

        private double? MyVisualMinimumDifferencePerc;

        public double? VisualMinimumDifferencePerc
        {
            get => MyVisualMinimumDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualMinimumDifferencePerc, value))
                {
                    return;
                }

                MyVisualMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// The minimum difference uses the constraint variant of the helper, which receives the
        /// source and target type names as well as the values, so the types are part of the
        /// comparison.
        /// </summary>
        private void SetDifferencesMinimum(
            double? valueSource,
            string typeSource,
            double? valueTarget,
            string typeTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget
            );

            VisualMinimumDifference = difference;
            VisualMinimumDifferencePerc = differencePercent;
        }

        private double? MyVisualMaximumDifference;

        public double? VisualMaximumDifference
        {
            get => MyVisualMaximumDifference;

            set
            {
                if (Nullable.Equals(MyVisualMaximumDifference, value))
                {
                    return;
                }

                MyVisualMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifference));
            }
        }

        private double? MyVisualMaximumDifferencePerc;

        public double? VisualMaximumDifferencePerc
        {
            get => MyVisualMaximumDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualMaximumDifferencePerc, value))
                {
                    return;
                }

                MyVisualMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// Same pattern as SetDifferencesMinimum, applied to the maximum values with the same two
        /// type names.
        /// </summary>
        private void SetDifferencesMaximum(
            double? valueSource,
            string typeSource,
            double? valueTarget,
            string typeTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget
            );

            VisualMaximumDifference = difference;
            VisualMaximumDifferencePerc = differencePercent;
        }

        private double? MyVisualLowerLimitDifference;

        public double? VisualLowerLimitDifference
        {
            get => MyVisualLowerLimitDifference;

            set
            {
                if (Nullable.Equals(MyVisualLowerLimitDifference, value))
                {
                    return;
                }

                MyVisualLowerLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
            }
        }

        private double? MyVisualLowerLimitDifferencePerc;

        public double? VisualLowerLimitDifferencePerc
        {
            get => MyVisualLowerLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualLowerLimitDifferencePerc, value))
                {
                    return;
                }

                MyVisualLowerLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Same pattern as SetDifferencesMinimum, applied to the lower limits.
        /// </summary>
        private void SetDifferencesLowerLimit(
            double? valueSource,
            string typeSource,
            double? valueTarget,
            string typeTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget
            );

            VisualLowerLimitDifference = difference;
            VisualLowerLimitDifferencePerc = differencePercent;
        }

        private double? MyVisualUpperLimitDifference;

        public double? VisualUpperLimitDifference
        {
            get => MyVisualUpperLimitDifference;

            set
            {
                if (Nullable.Equals(MyVisualUpperLimitDifference, value))
                {
                    return;
                }

                MyVisualUpperLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
            }
        }

        private double? MyVisualUpperLimitDifferencePerc;

        public double? VisualUpperLimitDifferencePerc
        {
            get => MyVisualUpperLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(MyVisualUpperLimitDifferencePerc, value))
                {
                    return;
                }

                MyVisualUpperLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Same pattern as SetDifferencesMinimum, applied to the upper limits.
        /// </summary>
        private void SetDifferencesUpperLimit(
            double? valueSource,
            string typeSource,
            double? valueTarget,
            string typeTarget
        )
        {
            (double? difference, double? differencePercent) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget
            );

            VisualUpperLimitDifference = difference;
            VisualUpperLimitDifferencePerc = differencePercent;
        }

        /// <summary>
        /// Labels the row by its typed id followed by the material code, separated by " - ".
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Code}";
        }
    }
}
