/*
 * Holds one material row of a source-versus-target recipe comparison as a bindable object that
 * raises change notifications. The constructor fills identity, tree position and material details.
 * SetSourceCompositionValueWithConstraint and SetTargetCompositionValueWithConstraint then copy
 * each side's constraint bounds, swing bounds, amounts, amount base and enzyme type into paired
 * Source and Target properties. SetDifferences hands each pair to CompareDifferenceHelper and
 * stores an absolute and a percentage difference per column. Read-only values such as Image,
 * MaterialTypedId, the enzyme types and the translated constraint types are computed on every read
 * and kept out of JSON, so the setters they depend on announce them as well. The intended order is
 * constructor, source setter, target setter, then SetDifferences, with HasAnyDifference, the
 * HasSourceOrTarget checks and FindAllParents read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using JetBrains.Annotations;
using static Bestmix.Domain.Helpers.CompareDifferenceHelper;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public partial class CompareRecipeCompositionRow : OverwritableObject, IHierarchical
    {
        private const double _tol = 1e-06;
        public const double ConstBigDiffPerc = 100;

        /// <summary>
        /// Parameterless constructor that Newtonsoft.Json uses when deserializing, as the
        /// JsonConstructor mark requests. Every field starts at its default and is filled through
        /// the public setters, so derived properties such as Image are rebuilt from the stored
        /// names rather than read from JSON.
        /// </summary>
        [JsonConstructor]
        public CompareRecipeCompositionRow()
        {
        }

        /// <summary>
        /// Builds a row from a material and its tree node. Both are dereferenced without a null
        /// check, so neither may be null. No source or target values are set here, so amounts,
        /// bounds and differences stay null until the later setters and SetDifferences run.
        /// </summary>
        public CompareRecipeCompositionRow(
            IMaterial material,
            bool isTargetOnlyMaterial,
            int? targetProductVersion,
            NorrorelTreeNode treeNode,
            bool activeProductFromMaster,
            bool isFixedRecipe,
            bool isManualRecipe,
            string translatedEnumKey,
            bool useRecipeVersions)
        {
            // IsTargetOnlyMaterial is set before SetMaterial because SetMaterial reads it to
            // decide whether to fill Version.
            this.Id = material.Id;
            // MaterialTypeName has to be in place before SetMaterial runs, because SetMaterial
            // passes it to DomainTypeHelper to decide whether Version is filled and whether the
            // row counts as an ingredient.
            this.MaterialTypeName = material.MaterialTypeName;
            // NodeId is what FindAllParents matches ParentId values against, so it identifies this
            // row inside a row collection.
            this.NodeId = treeNode.NodeId;
            // A tree node whose parent id is zero counts as a top-level row.
            this.IsMainLevel = treeNode.ParentNodeId == 0;
            this.IsTargetOnlyMaterial = isTargetOnlyMaterial;
            // HierarchicalId and NodeId both take the tree node id, so the two stay equal after
            // construction.
            this.SetHierarchical(treeNode);
            // Example: a product row with isTargetOnlyMaterial false gets Version from the
            // material's DisplayVersion, while a target-only row keeps Version null. Both get
            // TargetVersion from targetProductVersion.
            this.SetMaterial(material, targetProductVersion, useRecipeVersions);
            // Each of these three flags raises an Image notification, because Image falls back on
            // them in this order once neither side is an enzyme.
            this.ActiveProductFromMaster = activeProductFromMaster;
            this.IsFixedRecipe = isFixedRecipe;
            this.IsManualRecipe = isManualRecipe;
            this.TranslatedEnumKey = translatedEnumKey;
        }

        #region ToABean

        /// <summary>
        /// Like most setters here, it returns early when the value is unchanged, so a notification
        /// is raised only on a real change.
        /// </summary>
        public int NodeId
        {
            get => nodeId;
            set
            {
                if (nodeId == value) return;
                nodeId = value;
                NotifyOfPropertyChange(nameof(NodeId));
            }
        }

        /// <summary>
        /// A stored flag rather than one derived from ParentId, so changing ParentId afterwards
        /// does not update it.
        /// </summary>
        public bool IsMainLevel
        {
            get => isMainLevel;
            set
            {
                if (isMainLevel == value) return;
                isMainLevel = value;
                NotifyOfPropertyChange(nameof(IsMainLevel));
            }
        }

        /// <summary>
        /// SetMaterial reads this during construction. Assigning it later neither fills nor clears
        /// Version.
        /// </summary>
        public bool IsTargetOnlyMaterial
        {
            get => isTargetOnlyMaterial;
            set
            {
                if (isTargetOnlyMaterial == value) return;
                isTargetOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(IsTargetOnlyMaterial));
            }
        }

        /// <summary>
        /// Image is computed from this flag, so the setter announces Image before announcing
        /// itself.
        /// </summary>
        public bool ActiveProductFromMaster
        {
            get => activeProductFromMaster;
            set
            {
                if (activeProductFromMaster == value) return;
                activeProductFromMaster = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveProductFromMaster));
            }
        }

        public bool IsFixedRecipe
        {
            get => isFixedRecipe;
            set
            {
                if (isFixedRecipe == value) return;
                isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }

        public bool IsManualRecipe
        {
            get => isManualRecipe;
            set
            {
                if (isManualRecipe == value) return;
                isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        /// <summary>
        /// A display flag with no logic beyond raising its own change notification. Its value is
        /// whatever the caller assigns.
        /// </summary>
        public bool IsDifferenceParentShown
        {
            get => isDifferenceParentShown;
            set
            {
                if (isDifferenceParentShown == value) return;
                isDifferenceParentShown = value;
                NotifyOfPropertyChange(nameof(IsDifferenceParentShown));
            }
        }

        /// <summary>
        /// Same pattern as IsDifferenceParentShown, kept as a separate flag for the values side.
        /// </summary>
        public bool IsValuesParentShown
        {
            get => isValuesParentShown;
            set
            {
                if (isValuesParentShown == value) return;
                isValuesParentShown = value;
                NotifyOfPropertyChange(nameof(IsValuesParentShown));
            }
        }

        /// <summary>
        /// Each HasSourceOrTarget check returns false when the column is hidden; otherwise it is
        /// true if either side has a value, even when the other is null.
        /// </summary>
        public bool HasSourceOrTargetAbsoluteValue(bool isVisible)
        {
            if (!isVisible) return false;

            // Example: a source of 12.5 with a null target gives true, and two nulls give false.
            // With isVisible false the result is false whatever the values are.
            return SourceVisualAmountAbsoluteMain.HasValue || TargetVisualAmountAbsoluteMain.HasValue;
        }

        public bool HasSourceOrTargetPercentageValue(bool isVisible)
        {
            if (!isVisible) return false;

            // Reads the percentage amounts, which are null on a side whose composition value was
            // null or carried no percentage amount.
            return SourceVisualAmountPercentageMain.HasValue || TargetVisualAmountPercentageMain.HasValue;
        }

        public bool HasSourceOrTargetMinimum(bool isVisible)
        {
            if (!isVisible) return false;

            // The minimum and maximum checks read values that the constraint setters copy from the
            // main constraint when one is given, otherwise from the plain one.
            return SourceVisualMinimum.HasValue || TargetVisualMinimum.HasValue;
        }

        public bool HasSourceOrTargetMaximum(bool isVisible)
        {
            if (!isVisible) return false;

            return SourceVisualMaximum.HasValue || TargetVisualMaximum.HasValue;
        }

        public bool HasSourceOrTargetLowerLimit(bool isVisible)
        {
            if (!isVisible) return false;

            // The limit checks read VisualLowerLimit and VisualUpperLimit values, which are stored
            // apart from the minimum and maximum.
            return SourceVisualLowerLimit.HasValue || TargetVisualLowerLimit.HasValue;
        }

        public bool HasSourceOrTargetUpperLimit(bool isVisible)
        {
            if (!isVisible) return false;

            return SourceVisualUpperLimit.HasValue || TargetVisualUpperLimit.HasValue;
        }

        public bool HasSourceOrTargetSwingMin(bool isVisible)
        {
            if (!isVisible) return false;

            // Swing values come from the swing constraint's Minimum and Maximum, not from the main
            // or plain constraint.
            return SourceVisualSwingMinimum.HasValue || TargetVisualSwingMinimum.HasValue;
        }

        public bool HasSourceOrTargetSwingMax(bool isVisible)
        {
            if (!isVisible) return false;

            return SourceVisualSwingMaximum.HasValue || TargetVisualSwingMaximum.HasValue;
        }

        /// <summary>
        /// True if any visible column shows a difference; the checks short-circuit, so later
        /// columns are not evaluated once one matches.
        /// </summary>
        public bool HasAnyDifference(
            bool isIngoingWeightVisible,
            bool isPercentBatchVisible,
            bool isMinVisible,
            bool isMaxVisible,
            bool isLowerVisible,
            bool isUpperVisible,
            bool isSwingMinVisible,
            bool isSwingMaxVisible,
            int compositionDecimals)
        {
            // Each column passes its visibility flag, its stored absolute difference and
            // compositionDecimals to HasDifferenceValue. Only the difference values are checked,
            // never the Perc partners. The answer reflects the last SetDifferences call, and
            // before any call every difference is null.
            return HasDifferenceValue(isIngoingWeightVisible, VisualAmountAbsoluteMainDifference, compositionDecimals) ||
                   HasDifferenceValue(isPercentBatchVisible, VisualAmountPercentageMainDifference, compositionDecimals) ||
                   HasDifferenceValue(isMinVisible, VisualMinimumDifference, compositionDecimals) ||
                   HasDifferenceValue(isMaxVisible, VisualMaximumDifference, compositionDecimals) ||
                   HasDifferenceValue(isLowerVisible, VisualLowerLimitDifference, compositionDecimals) ||
                   HasDifferenceValue(isUpperVisible, VisualUpperLimitDifference, compositionDecimals) ||
                   HasDifferenceValue(isSwingMinVisible, VisualSwingMinimumDifference, compositionDecimals) ||
                   HasDifferenceValue(isSwingMaxVisible, VisualSwingMaximumDifference, compositionDecimals);
        }

        /// <summary>
        /// All four arguments may be null, as the CanBeNull marks show. A null plain constraint
        /// resets the source type and enzyme, and a null composition value clears both source
        /// amounts.
        /// </summary>
        public CompareRecipeCompositionRow SetSourceCompositionValueWithConstraint(
            [CanBeNull] CompositionValue sourceCompositionValue,
            [CanBeNull] MaterialConstraint sourceMaterialConstraint,
            [CanBeNull] MainMaterialConstraint sourceMainMaterialConstraint,
            [CanBeNull] SwingMaterialConstraint sourceSwingMaterialConstraint)
        {
            // The constraint is applied before the composition value; the two touch separate
            // properties, and the description below needs both inputs.
            this.SetSourceMaterialConstraint(
                sourceMaterialConstraint,
                sourceMainMaterialConstraint,
                sourceSwingMaterialConstraint);

            // After this call SourceAmountBaseName is never null, since both branches of
            // SetSourceCompositionValue fall back to the percentage base.
            this.SetSourceCompositionValue(sourceCompositionValue);

            // Description
            this.Description = FormulaMaterialDescriptionHelper.GetDescription(
                sourceMaterialConstraint,
                sourceCompositionValue);

            return this;
        }

        /// <summary>
        /// Mirrors the source setter for the target side and returns this for chaining.
        /// </summary>
        public CompareRecipeCompositionRow SetTargetCompositionValueWithConstraint(
            [CanBeNull] CompositionValue targetCompositionValue,
            [CanBeNull] MaterialConstraint targetMaterialConstraint,
            [CanBeNull] MainMaterialConstraint targetMainMaterialConstraint,
            [CanBeNull] SwingMaterialConstraint targetSwingMaterialConstraint)
        {
            this.SetTargetMaterialConstraint(
                targetMaterialConstraint,
                targetMainMaterialConstraint,
                targetSwingMaterialConstraint);
            this.SetTargetCompositionValue(targetCompositionValue);

            // Description: given from source, from target only when source gave none
            if (this.Description == null)
            {
                // If the target setter runs first, this text stands only until the source setter
                // runs and overwrites it.
                this.Description = FormulaMaterialDescriptionHelper.GetDescription(
                    targetMaterialConstraint,
                    targetCompositionValue);
            }

            return this;
        }

        /// <summary>
        /// Must run after both the source and target setters, because every difference reads the
        /// visual values they fill in. Returns this so the calls can be chained.
        /// </summary>
        public CompareRecipeCompositionRow SetDifferences()
        {
            // Amounts are compared by value alone; the bounds below also pass each side's
            // constraint type name so the helper can take the constraint kind into account.
            this.SetDifferencesAmountAbsolute(
                this.SourceVisualAmountAbsoluteMain,
                this.TargetVisualAmountAbsoluteMain);
            // Percentage amounts use the same value-only comparison as absolute amounts.
            this.SetDifferencesAmountPercentage(
                this.SourceVisualAmountPercentageMain,
                this.TargetVisualAmountPercentageMain);

            // A source with no constraint passes a null type name here, while a source constraint
            // without a type name passes the amount-recipe name. The helper can therefore tell the
            // two cases apart.
            this.SetDifferencesMinimum(
                this.SourceVisualMinimum,
                this.SourceConstraintTypeName,
                this.TargetVisualMinimum,
                this.TargetConstraintTypeName);
            this.SetDifferencesMaximum(
                this.SourceVisualMaximum,
                this.SourceConstraintTypeName,
                this.TargetVisualMaximum,
                this.TargetConstraintTypeName);

            this.SetDifferencesLowerLimit(
                this.SourceVisualLowerLimit,
                this.SourceConstraintTypeName,
                this.TargetVisualLowerLimit,
                this.TargetConstraintTypeName);
            this.SetDifferencesUpperLimit(
                this.SourceVisualUpperLimit,
                this.SourceConstraintTypeName,
                this.TargetVisualUpperLimit,
                this.TargetConstraintTypeName);

            // Swing bounds are compared with the main constraint type names, because no separate
            // swing type name is stored.
            this.SetDifferencesSwingMinimum(
                this.SourceVisualSwingMinimum,
                this.SourceConstraintTypeName,
                this.TargetVisualSwingMinimum,
                this.TargetConstraintTypeName);
            this.SetDifferencesSwingMaximum(
                this.SourceVisualSwingMaximum,
                this.SourceConstraintTypeName,
                this.TargetVisualSwingMaximum,
                this.TargetConstraintTypeName);

            // Returning this lets the call follow the source and target setters in one chain.
            return this;
        }

        /// <summary>
        /// Id and MaterialTypeName together form the domain key; changing either refreshes
        /// MaterialTypedId.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => id;
            set
            {
                if (id == value) return;
                id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        /// <summary>
        /// MaterialType, Image and MaterialTypedId are all computed from this name, so the setter
        /// announces each of them before itself.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                if (materialTypeName == value) return;
                materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Looked up again on every read. JsonIgnore keeps it out of JSON, and it comes back
        /// through MaterialTypeName after deserialization.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Rebuilt from MaterialTypeName and Id on each read. ToString shows this value in front of
        /// Code.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Copies display data from the material. Optional interfaces are probed with as, so a
        /// material that lacks one leaves the matching property null.
        /// </summary>
        private void SetMaterial(
            IMaterial material,
            int? targetProductVersion,
            bool useRecipeVersions)
        {
            this.Code = material.Code;

            this.ExtendedDescription = material.ExtendedDescriptionText;
            // Example: a material that implements IHasSite but has no Site yields null here,
            // because the null-conditional chain stops at the missing site.
            this.Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            this.Customer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            this.Status = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

            // The version is shown only for rows present in the source, and only for products or
            // when recipe versions are in use; otherwise it stays null.
            if (!IsTargetOnlyMaterial && (DomainTypeHelper.IsProduct(this.MaterialTypeName) || useRecipeVersions))
            {
                // Even when the condition holds, Version stays null if the material does not
                // implement IHasVersion.
                this.Version = (material as IHasVersion)?.DisplayVersion;
            }

            // Set for every row, target-only or not, independently of Version.
            this.TargetVersion = targetProductVersion;
            // Derived once from MaterialTypeName, so a later change to MaterialTypeName does not
            // update it.
            this.IsIngredient = DomainTypeHelper.IsIngredient(MaterialTypeName);
        }

        public string Code
        {
            get => code;
            set
            {
                if (code == value) return;
                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        /// <summary>
        /// Filled by the composition setters through FormulaMaterialDescriptionHelper, not by the
        /// constructor, so it is null until a side is set.
        /// </summary>
        public string Description
        {
            get => description;
            set
            {
                if (description == value) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        /// <summary>
        /// Copied from the material's ExtendedDescriptionText in SetMaterial.
        /// </summary>
        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (extendedDescription == value) return;
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string Site
        {
            get => site;
            set
            {
                if (site == value) return;
                site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        public string Customer
        {
            get => customer;
            set
            {
                if (customer == value) return;
                customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        /// <summary>
        /// Holds the source side's displayed version. TargetVersion holds the version passed in for
        /// the target, and the two are filled independently.
        /// </summary>
        public int? Version
        {
            get => version;
            set
            {
                if (version == value) return;
                version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        public string Status
        {
            get => status;
            set
            {
                if (status == value) return;
                status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        public int? TargetVersion
        {
            get => targetVersion;
            set
            {
                if (targetVersion == value) return;
                targetVersion = value;
                NotifyOfPropertyChange(nameof(TargetVersion));
            }
        }

        public bool IsIngredient
        {
            get => isIngredient;
            set
            {
                if (isIngredient == value) return;
                isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        /// <summary>
        /// Icon priority: enzyme on either side first, then active product from master, fixed
        /// recipe, manual recipe, and finally the material type's own image. Every setter feeding
        /// this notifies Image for that reason.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image =>
            this.IsSourceEnzyme || this.IsTargetEnzyme
                ? BestmixImage.Enzyme
                : ActiveProductFromMaster
                    ? BestmixImage.ActiveProduct
                    : IsFixedRecipe
                        ? BestmixImage.FixedRecipe
                        : IsManualRecipe
                            ? BestmixImage.RecipeManual
                            : MaterialType.Image;

        /// <summary>
        /// For a main-level row ParentId becomes 0, not null. FindAllParents then looks for a row
        /// whose NodeId is 0 and stops only if none exists.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode)
        {
            this.HierarchicalId = treeNode.NodeId;
            this.ParentId = treeNode.ParentNodeId;
            this.SiblingPosition = treeNode.SiblingPosition;
        }

        /// <summary>
        /// Starts equal to NodeId, but neither setter updates the other. Assigning one later lets
        /// the two values drift apart.
        /// </summary>
        public int HierarchicalId
        {
            get => hierarchicalId;
            set
            {
                if (hierarchicalId == value) return;
                hierarchicalId = value;
                NotifyOfPropertyChange(nameof(HierarchicalId));
            }
        }

        public int? ParentId
        {
            get => parentId;
            set
            {
                if (parentId == value) return;
                parentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }

        public int SiblingPosition
        {
            get => siblingPosition;
            set
            {
                if (siblingPosition == value) return;
                siblingPosition = value;
                NotifyOfPropertyChange(nameof(SiblingPosition));
            }
        }

        /// <summary>
        /// The translated constraint type text depends on this key, so changing it refreshes both
        /// the source and target translations.
        /// </summary>
        public string TranslatedEnumKey
        {
            get => translatedEnumKey;
            set
            {
                if (translatedEnumKey == value) return;
                translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        private void SetSourceMaterialConstraint(
            [CanBeNull] MaterialConstraint sourceMaterialConstraint,
            [CanBeNull] MainMaterialConstraint sourceMainMaterialConstraint,
            [CanBeNull] SwingMaterialConstraint sourceSwingMaterialConstraint)
        {
            // With no source constraint only the type and enzyme are reset; the visual minimum,
            // maximum and limits keep whatever they held before, so a reused row can carry stale
            // bounds into the differences.
            if (sourceMaterialConstraint == null)
            {
                // A null type name reaches both the translation lookup and the difference helpers
                // for this side.
                this.SourceConstraintTypeName = null;
                // An absent constraint stores the None enzyme name, which differs from the
                // "Unknown" that the getter returns for a field that was never set.
                this.SourceEnzymeTypeName = EnzymeType.None.Name;
            }
            else
            {
                // The main constraint wins over the plain one when both are given; the enzyme type
                // still always comes from the plain constraint, which is known non-null in this
                // branch.
                var constraint = (IHasMaterialConstraint)sourceMainMaterialConstraint ?? sourceMaterialConstraint;
                // A constraint with no type name is treated as an amount-in-recipe constraint, so
                // the difference helpers always receive a type name whenever a source constraint
                // exists.
                this.SourceConstraintTypeName = constraint.ConstraintTypeName ??
                                                BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                // These bounds are taken from the constraint chosen above, so a main constraint's
                // values replace the plain constraint's values.
                this.SourceVisualMinimum = constraint.VisualMinimum;
                this.SourceVisualMaximum = constraint.VisualMaximum;
                this.SourceVisualLowerLimit = constraint.VisualLowerLimit;
                this.SourceVisualUpperLimit = constraint.VisualUpperLimit;
                this.SourceEnzymeTypeName = sourceMaterialConstraint.EnzymeTypeName;
            }

            // Swing bounds are set only when a swing constraint is given and are never cleared
            // here, so a null swing constraint leaves earlier values in place.
            if (sourceSwingMaterialConstraint != null)
            {
                // Swing bounds read the swing constraint's Minimum and Maximum directly, not any
                // Visual values.
                this.SourceVisualSwingMinimum = sourceSwingMaterialConstraint.Minimum;
                this.SourceVisualSwingMaximum = sourceSwingMaterialConstraint.Maximum;
            }
        }

        /// <summary>
        /// The translated text depends on this name, so the setter announces
        /// SourceTranslatedConstraintType too.
        /// </summary>
        public string SourceConstraintTypeName
        {
            get => sourceConstraintTypeName;
            set
            {
                if (sourceConstraintTypeName == value) return;
                sourceConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(SourceTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(SourceConstraintTypeName));
            }
        }

        /// <summary>
        /// Null when the lookup finds no translation for the key and type name.
        /// </summary>
        [JsonIgnore]
        public string SourceTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker
            .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, SourceConstraintTypeName)?.DisplayValue;

        /// <summary>
        /// Unlike most setters here, the bound setters have no equality check, so every assignment
        /// raises a change notification even when the value is unchanged.
        /// </summary>
        public double? SourceVisualMinimum
        {
            get => sourceVisualMinimum;
            set
            {
                sourceVisualMinimum = value;
                NotifyOfPropertyChange(nameof(SourceVisualMinimum));
            }
        }

        public double? SourceVisualMaximum
        {
            get => sourceVisualMaximum;
            set
            {
                sourceVisualMaximum = value;
                NotifyOfPropertyChange(nameof(SourceVisualMaximum));
            }
        }

        public double? SourceVisualLowerLimit
        {
            get => sourceVisualLowerLimit;
            set
            {
                sourceVisualLowerLimit = value;
                NotifyOfPropertyChange(nameof(SourceVisualLowerLimit));
            }
        }


        public double? SourceVisualUpperLimit
        {
            get => sourceVisualUpperLimit;
            set
            {
                sourceVisualUpperLimit = value;
                NotifyOfPropertyChange(nameof(SourceVisualUpperLimit));
            }
        }

        public double? SourceVisualSwingMinimum
        {
            get => sourceVisualSwingMinimum;
            set
            {
                sourceVisualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(SourceVisualSwingMinimum));
            }
        }

        public double? SourceVisualSwingMaximum
        {
            get => sourceVisualSwingMaximum;
            set
            {
                sourceVisualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(SourceVisualSwingMaximum));
            }
        }

        public string SourceEnzymeTypeName
        {
            // A null name reads back as "Unknown", so SourceEnzymeType is always looked up with a
            // non-null name.
            get => sourceEnzymeTypeName ?? "Unknown";
            // The setter compares against the raw field, not the getter. Assigning "Unknown" to a
            // field that was never set therefore still stores it and raises notifications.
            // Newtonsoft.Json serializes through the getter, so a null field is written as
            // "Unknown" and read back as that string.
            set
            {
                if (sourceEnzymeTypeName == value) return;
                sourceEnzymeTypeName = value;
                NotifyOfPropertyChange(nameof(SourceEnzymeType));
                NotifyOfPropertyChange(nameof(IsSourceEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(SourceEnzymeTypeName));
            }
        }

        /// <summary>
        /// Recomputed from the name on each read, so it always follows the latest
        /// SourceEnzymeTypeName.
        /// </summary>
        [JsonIgnore]
        public EnzymeType SourceEnzymeType => EnzymeType.GetByName(SourceEnzymeTypeName);

        /// <summary>
        /// Image checks this first, so an enzyme on either side overrides every other icon.
        /// </summary>
        [JsonIgnore]
        public bool IsSourceEnzyme => EnzymeType.IsEnzyme(SourceEnzymeType);

        /// <summary>
        /// Same rules as the source side, written into the Target properties.
        /// </summary>
        private void SetTargetMaterialConstraint(
            [CanBeNull] MaterialConstraint targetMaterialConstraint,
            [CanBeNull] MainMaterialConstraint targetMainMaterialConstraint,
            [CanBeNull] SwingMaterialConstraint targetSwingMaterialConstraint)
        {
            // With no target constraint only the type and enzyme are reset; the visual bounds keep
            // their earlier values.
            if (targetMaterialConstraint == null)
            {
                // Matches the source branch: the type name becomes null and the enzyme becomes
                // None, while the bounds are left as they were.
                this.TargetConstraintTypeName = null;
                this.TargetEnzymeTypeName = EnzymeType.None.Name;
            }
            else
            {
                // The main constraint wins over the plain one when both are given; the enzyme type
                // still always comes from the plain constraint, which is known non-null in this
                // branch.
                var constraint = (IHasMaterialConstraint)targetMainMaterialConstraint ?? targetMaterialConstraint;
                // A missing type name falls back to the amount-in-recipe type, matching the source
                // side so both sides compare on the same footing.
                this.TargetConstraintTypeName = constraint.ConstraintTypeName ??
                                                BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                this.TargetVisualMinimum = constraint.VisualMinimum;
                this.TargetVisualMaximum = constraint.VisualMaximum;
                this.TargetVisualLowerLimit = constraint.VisualLowerLimit;
                this.TargetVisualUpperLimit = constraint.VisualUpperLimit;
                this.TargetEnzymeTypeName = targetMaterialConstraint.EnzymeTypeName;
            }

            // Target swing bounds change only when a swing constraint is given; a null one leaves
            // earlier values untouched.
            if (targetSwingMaterialConstraint != null)
            {
                this.TargetVisualSwingMinimum = targetSwingMaterialConstraint.Minimum;
                this.TargetVisualSwingMaximum = targetSwingMaterialConstraint.Maximum;
            }
        }

        /// <summary>
        /// Announces TargetTranslatedConstraintType along with itself, as the source counterpart
        /// does.
        /// </summary>
        public string TargetConstraintTypeName
        {
            get => targetConstraintTypeName;
            set
            {
                if (targetConstraintTypeName == value) return;
                targetConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(TargetTranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TargetConstraintTypeName));
            }
        }

        /// <summary>
        /// Null when no translation is found, as on the source side.
        /// </summary>
        [JsonIgnore]
        public string TargetTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker
            .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, TargetConstraintTypeName)?.DisplayValue;

        public double? TargetVisualMinimum
        {
            get => targetVisualMinimum;
            set
            {
                targetVisualMinimum = value;
                NotifyOfPropertyChange(nameof(TargetVisualMinimum));
            }
        }

        public double? TargetVisualMaximum
        {
            get => targetVisualMaximum;
            set
            {
                targetVisualMaximum = value;
                NotifyOfPropertyChange(nameof(TargetVisualMaximum));
            }
        }

        public double? TargetVisualLowerLimit
        {
            get => targetVisualLowerLimit;
            set
            {
                targetVisualLowerLimit = value;
                NotifyOfPropertyChange(nameof(TargetVisualLowerLimit));
            }
        }

        public double? TargetVisualUpperLimit
        {
            get => targetVisualUpperLimit;
            set
            {
                targetVisualUpperLimit = value;
                NotifyOfPropertyChange(nameof(TargetVisualUpperLimit));
            }
        }

        public double? TargetVisualSwingMinimum
        {
            get => targetVisualSwingMinimum;
            set
            {
                targetVisualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(TargetVisualSwingMinimum));
            }
        }

        public double? TargetVisualSwingMaximum
        {
            get => targetVisualSwingMaximum;
            set
            {
                targetVisualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(TargetVisualSwingMaximum));
            }
        }

        public string TargetEnzymeTypeName
        {
            // A null name reads back as "Unknown", so TargetEnzymeType is always looked up with a
            // non-null name.
            get => targetEnzymeTypeName ?? "Unknown";
            // As on the source side, the comparison uses the raw field, so assigning "Unknown"
            // over a null field counts as a change.
            set
            {
                if (targetEnzymeTypeName == value) return;
                targetEnzymeTypeName = value;
                NotifyOfPropertyChange(nameof(TargetEnzymeType));
                NotifyOfPropertyChange(nameof(IsTargetEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(TargetEnzymeTypeName));
            }
        }

        /// <summary>
        /// Recomputed from the name on each read. IsTargetEnzyme and, through it, Image depend on
        /// it.
        /// </summary>
        [JsonIgnore]
        public EnzymeType TargetEnzymeType => EnzymeType.GetByName(TargetEnzymeTypeName);

        [JsonIgnore]
        public bool IsTargetEnzyme => EnzymeType.IsEnzyme(TargetEnzymeType);

        private void SetSourceCompositionValue([CanBeNull] CompositionValue sourceCompositionValue)
        {
            // A missing composition value clears both amounts and defaults the amount base to
            // percentage, so the amount base name is never left null after this call.
            if (sourceCompositionValue == null)
            {
                this.SourceVisualAmountAbsoluteMain = null;
                this.SourceVisualAmountPercentageMain = null;
                this.SourceAmountBaseName = BestmixAmountBase.Percentage.Name;
            }
            else
            {
                // The FE-suffixed amounts are copied as they come, so either may be null even when
                // the composition value exists.
                this.SourceVisualAmountAbsoluteMain = sourceCompositionValue.VisualAmountAbsoluteMainFE;
                this.SourceVisualAmountPercentageMain = sourceCompositionValue.VisualAmountPercentageMainFE;
                // A value without an amount base name also falls back to percentage.
                this.SourceAmountBaseName = sourceCompositionValue.AmountBaseName
                                            ?? BestmixAmountBase.Percentage.Name;
            }
        }

        /// <summary>
        /// The amount setters check equality, unlike the bound setters, so setting the same amount
        /// again raises no notification.
        /// </summary>
        public double? SourceVisualAmountAbsoluteMain
        {
            get => sourceVisualAmountAbsoluteMain;
            set
            {
                if (sourceVisualAmountAbsoluteMain == value) return;
                sourceVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(SourceVisualAmountAbsoluteMain));
            }
        }

        public double? SourceVisualAmountPercentageMain
        {
            get => sourceVisualAmountPercentageMain;
            set
            {
                if (sourceVisualAmountPercentageMain == value) return;
                sourceVisualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(SourceVisualAmountPercentageMain));
            }
        }

        public string SourceAmountBaseName
        {
            get => sourceAmountBaseName;
            set
            {
                if (sourceAmountBaseName == value) return;
                sourceAmountBaseName = value;
                NotifyOfPropertyChange(nameof(SourceAmountBase));
                NotifyOfPropertyChange(nameof(SourceAmountBaseName));
            }
        }

        /// <summary>
        /// Rebuilt on each read. The amount base is stored per side, but SetDifferences compares
        /// amounts without looking at it.
        /// </summary>
        [JsonIgnore]
        public BestmixAmountBase SourceAmountBase => BestmixAmountBase.GetByName(SourceAmountBaseName);

        private void SetTargetCompositionValue([CanBeNull] CompositionValue targetCompositionValue)
        {
            // Same rules as the source side: no value clears both amounts and the base defaults to
            // percentage.
            if (targetCompositionValue == null)
            {
                this.TargetVisualAmountAbsoluteMain = null;
                this.TargetVisualAmountPercentageMain = null;
                this.TargetAmountBaseName = BestmixAmountBase.Percentage.Name;
            }
            else
            {
                this.TargetVisualAmountAbsoluteMain = targetCompositionValue.VisualAmountAbsoluteMainFE;
                this.TargetVisualAmountPercentageMain = targetCompositionValue.VisualAmountPercentageMainFE;
                // A target value without an amount base name also falls back to percentage.
                this.TargetAmountBaseName = targetCompositionValue.AmountBaseName
                                            ?? BestmixAmountBase.Percentage.Name;
            }
        }

        public double? TargetVisualAmountAbsoluteMain
        {
            get => targetVisualAmountAbsoluteMain;
            set
            {
                if (targetVisualAmountAbsoluteMain == value) return;
                targetVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(TargetVisualAmountAbsoluteMain));
            }
        }

        public double? TargetVisualAmountPercentageMain
        {
            get => targetVisualAmountPercentageMain;
            set
            {
                if (targetVisualAmountPercentageMain == value) return;
                targetVisualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(TargetVisualAmountPercentageMain));
            }
        }

        public string TargetAmountBaseName
        {
            get => targetAmountBaseName;
            set
            {
                if (targetAmountBaseName == value) return;
                targetAmountBaseName = value;
                NotifyOfPropertyChange(nameof(TargetAmountBase));
                NotifyOfPropertyChange(nameof(TargetAmountBaseName));
            }
        }

        /// <summary>
        /// Target counterpart of SourceAmountBase, looked up from TargetAmountBaseName on every
        /// read.
        /// </summary>
        [JsonIgnore]
        public BestmixAmountBase TargetAmountBase => BestmixAmountBase.GetByName(TargetAmountBaseName);

        /// <summary>
        /// Each difference and its Perc partner are written together by one tuple assignment in the
        /// matching SetDifferences method. Both stay null until SetDifferences first runs.
        /// </summary>
        public double? VisualAmountAbsoluteMainDifference
        {
            get => visualAmountAbsoluteMainDifference;
            set
            {
                if (visualAmountAbsoluteMainDifference == value) return;
                visualAmountAbsoluteMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifference));
            }
        }

        public double? VisualAmountAbsoluteMainDifferencePerc
        {
            get => visualAmountAbsoluteMainDifferencePerc;
            set
            {
                if (visualAmountAbsoluteMainDifferencePerc == value) return;
                visualAmountAbsoluteMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifferencePerc));
            }
        }

        /// <summary>
        /// CalculateDifferences returns a pair, and the tuple deconstruction assigns it through
        /// both setters. Each setter raises a notification only if its own value changed.
        /// </summary>
        private void SetDifferencesAmountAbsolute(double? valueSource, double? valueTarget)
        {
            (this.VisualAmountAbsoluteMainDifference, this.VisualAmountAbsoluteMainDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(
                    valueSource,
                    valueTarget);
        }

        public double? VisualAmountPercentageMainDifference
        {
            get => visualAmountPercentageMainDifference;
            set
            {
                if (visualAmountPercentageMainDifference == value) return;
                visualAmountPercentageMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifference));
            }
        }

        public double? VisualAmountPercentageMainDifferencePerc
        {
            get => visualAmountPercentageMainDifferencePerc;
            set
            {
                if (visualAmountPercentageMainDifferencePerc == value) return;
                visualAmountPercentageMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifferencePerc));
            }
        }

        /// <summary>
        /// Same pattern as the absolute amounts, applied to the percentage values.
        /// </summary>
        private void SetDifferencesAmountPercentage(double? valueSource, double? valueTarget)
        {
            (this.VisualAmountPercentageMainDifference, this.VisualAmountPercentageMainDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(
                    valueSource,
                    valueTarget);
        }

        public double? VisualMinimumDifference
        {
            get => visualMinimumDifference;
            set
            {
                if (visualMinimumDifference == value) return;
                visualMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifference));
            }
        }

        public double? VisualMinimumDifferencePerc
        {
            get => visualMinimumDifferencePerc;
            set
            {
                if (visualMinimumDifferencePerc == value) return;
                visualMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Like the amount pairs, but CalculateConstraintDifferences also receives each side's type
        /// name along with its value.
        /// </summary>
        private void SetDifferencesMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualMinimumDifference, this.VisualMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }

        public double? VisualMaximumDifference
        {
            get => visualMaximumDifference;
            set
            {
                if (visualMaximumDifference == value) return;
                visualMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifference));
            }
        }

        public double? VisualMaximumDifferencePerc
        {
            get => visualMaximumDifferencePerc;
            set
            {
                if (visualMaximumDifferencePerc == value) return;
                visualMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// Same shape as the minimum, fed with the VisualMaximum values.
        /// </summary>
        private void SetDifferencesMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualMaximumDifference, this.VisualMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }

        public double? VisualLowerLimitDifference
        {
            get => visualLowerLimitDifference;
            set
            {
                if (visualLowerLimitDifference == value) return;
                visualLowerLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
            }
        }

        public double? VisualLowerLimitDifferencePerc
        {
            get => visualLowerLimitDifferencePerc;
            set
            {
                if (visualLowerLimitDifferencePerc == value) return;
                visualLowerLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Lower and upper limit differences compare the limit values, which are stored separately
        /// from the minimum and maximum.
        /// </summary>
        private void SetDifferencesLowerLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualLowerLimitDifference, this.VisualLowerLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }

        public double? VisualUpperLimitDifference
        {
            get => visualUpperLimitDifference;
            set
            {
                if (visualUpperLimitDifference == value) return;
                visualUpperLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
            }
        }

        public double? VisualUpperLimitDifferencePerc
        {
            get => visualUpperLimitDifferencePerc;
            set
            {
                if (visualUpperLimitDifferencePerc == value) return;
                visualUpperLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Fed with the VisualUpperLimit values and the same type names as the other bounds.
        /// </summary>
        private void SetDifferencesUpperLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualUpperLimitDifference, this.VisualUpperLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }

        public double? VisualSwingMinimumDifference
        {
            get => visualSwingMinimumDifference;
            set
            {
                if (visualSwingMinimumDifference == value) return;
                visualSwingMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifference));
            }
        }

        public double? VisualSwingMinimumDifferencePerc
        {
            get => visualSwingMinimumDifferencePerc;
            set
            {
                if (visualSwingMinimumDifferencePerc == value) return;
                visualSwingMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Swing values reach the helper together with the main constraint type names, like every
        /// other bound.
        /// </summary>
        private void SetDifferencesSwingMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualSwingMinimumDifference, this.VisualSwingMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }

        public double? VisualSwingMaximumDifference
        {
            get => visualSwingMaximumDifference;
            set
            {
                if (visualSwingMaximumDifference == value) return;
                visualSwingMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifference));
            }
        }

        public double? VisualSwingMaximumDifferencePerc
        {
            get => visualSwingMaximumDifferencePerc;
            set
            {
                if (visualSwingMaximumDifferencePerc == value) return;
                visualSwingMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// Last of the eight column pairs that SetDifferences fills and that HasAnyDifference
        /// checks.
        /// </summary>
        private void SetDifferencesSwingMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (this.VisualSwingMaximumDifference, this.VisualSwingMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(
                    valueSource,
                    typeSource,
                    valueTarget,
                    typeTarget);
        }
        #endregion ToABean

        #region Methods

        public override string ToString()
        {
            // Shows the typed id and the code, for example a type name with id 12 followed by " -
            // " and the code.
            return $"{MaterialTypedId} - {Code}";
        }

        /// <summary>
        /// Returns the hierarchical parents, walking up the tree
        /// </summary>
        public List<CompareRecipeCompositionRow> FindAllParents(CompareRecipeCompositionRowCollection rows)
        {
            // Parents are collected nearest first. Example: row 5 with parent 3, row 3 with parent
            // 1, and row 1 with parent 0 gives [3, 1] when no row has NodeId 0. If this row's
            // NodeId is not in rows, the result is empty. With duplicate NodeIds the first match
            // is used.
            var parents = new List<CompareRecipeCompositionRow>();
            // Looks the row up again by NodeId in the collection, so the walk follows the
            // collection's copy of this node rather than this instance.
            var parentRow = rows.FirstOrDefault(row => row.NodeId == this.NodeId);

            // Stops at a row without a parent id or when a parent id has no matching row; a cycle
            // in the parent links would keep this loop running.
            while (parentRow != null && parentRow.ParentId.HasValue)
            {
                // The lambda reads parentRow when FirstOrDefault runs it, which happens right
                // away, so each step searches with the current parent id. Each step scans rows
                // from the start, so the cost grows with depth times row count.
                var currentNode = rows.FirstOrDefault(row => row.NodeId == parentRow.ParentId.Value);

                if (currentNode == null)
                    break;

                // The list holds only ancestors reached through ParentId. The starting row is not
                // added at the outset.
                parents.Add(currentNode);
                parentRow = currentNode;
            }

            return parents;
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// The code above writes each backing field only inside its own property setter, so every
        /// change goes through the notification logic.
        /// </summary>
        private int nodeId;
        private bool isMainLevel;
        private bool isTargetOnlyMaterial;
        private bool activeProductFromMaster;
        private bool isFixedRecipe;
        private bool isManualRecipe;
        private bool isDifferenceParentShown;
        private bool isValuesParentShown;

        private int id;
        private string materialTypeName;

        private string code;
        private string description;
        private string extendedDescription;
        private string site;
        private string customer;
        private int? version;
        private string status;
        private int? targetVersion;
        private bool isIngredient;

        private int hierarchicalId;
        private int? parentId;
        private int siblingPosition;

        private string translatedEnumKey;

        private string sourceConstraintTypeName;
        private double? sourceVisualMinimum;
        private double? sourceVisualMaximum;
        private double? sourceVisualLowerLimit;
        private double? sourceVisualUpperLimit;
        private double? sourceVisualSwingMinimum;
        private double? sourceVisualSwingMaximum;
        /// <summary>
        /// Stays null until a constraint setter runs, and the property getter reports "Unknown"
        /// meanwhile.
        /// </summary>
        private string sourceEnzymeTypeName;

        /// <summary>
        /// Target fields mirror the source group one for one and are filled by
        /// SetTargetMaterialConstraint.
        /// </summary>
        private string targetConstraintTypeName;
        private double? targetVisualMinimum;
        private double? targetVisualMaximum;
        private double? targetVisualLowerLimit;
        private double? targetVisualUpperLimit;
        private double? targetVisualSwingMinimum;
        private double? targetVisualSwingMaximum;
        private string targetEnzymeTypeName;

        /// <summary>
        /// The amount fields stay null until a composition setter runs.
        /// </summary>
        private double? sourceVisualAmountAbsoluteMain;
        private double? sourceVisualAmountPercentageMain;

        /// <summary>
        /// Never null once a composition setter has run, because of the percentage fallback.
        /// </summary>
        private string sourceAmountBaseName;

        private double? targetVisualAmountAbsoluteMain;
        private double? targetVisualAmountPercentageMain;

        private string targetAmountBaseName;

        /// <summary>
        /// Each difference field sits beside its percentage partner, and the two are filled by the
        /// same helper call.
        /// </summary>
        private double? visualAmountAbsoluteMainDifference;
        private double? visualAmountAbsoluteMainDifferencePerc;

        private double? visualAmountPercentageMainDifference;
        private double? visualAmountPercentageMainDifferencePerc;

        private double? visualMinimumDifference;
        private double? visualMinimumDifferencePerc;

        private double? visualMaximumDifference;
        private double? visualMaximumDifferencePerc;

        private double? visualLowerLimitDifference;
        private double? visualLowerLimitDifferencePerc;

        private double? visualUpperLimitDifference;
        private double? visualUpperLimitDifferencePerc;

        private double? visualSwingMinimumDifference;
        private double? visualSwingMinimumDifferencePerc;

        private double? visualSwingMaximumDifference;
        private double? visualSwingMaximumDifferencePerc;
        #endregion Fields
    }
}
