/*
 * Holds one material's constraint limits and composition amounts within one recipe, as a bindable
 * row for batch composition changes. The constructor copies values out of a typed material id, a
 * material constraint and a composition value into change-notifying properties. Each setter
 * returns early when the value is unchanged; otherwise it stores the value and raises
 * notifications for itself and for every computed property that reads it. Computed members such as
 * Material, Recipe, Image and the translated constraint types are resolved again on each read
 * rather than cached, and most of them are marked JsonIgnore.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe
{
    /// <summary>
    /// State lives in private backing fields; NotifyOfPropertyChange and GetListObject are called
    /// unqualified, so they come from the inherited base type.
    /// </summary>
    public class BatchProcessingRecipeChangeCompositionPerRecipeRow : OverwritableObjectWithListObjects,
        IRecipeChangeCompositionRow,
        IFormulaChangeCompositionRow,
        IHasConstraintTypes,
        IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>,
        IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>,
        IHasImage,
        IHasPushPullFrameworkVisualMinMaxLowerUpperLimit,
        IHasPushPullFrameworkValue
    {
        /// <summary>
        /// Together with the next field, this decides IsReadOnlyQuantity, so both setters also
        /// notify that computed property.
        /// </summary>
        private bool _isReadOnlyComposition;
        private bool _isQuantityCheckedInTemplate;

        /// <summary>
        /// Every assignment below goes through a property setter, so change notifications fire
        /// during construction. materialTypedId, materialConstraint and compositionValue are
        /// dereferenced directly, so passing null for any of them throws NullReferenceException.
        /// ConsolidatedConstraintTypeName, ConsolidatedConstraintTypes, VisualRootMinimum,
        /// VisualRootMaximum and AlternateChangeCompositionResultName are not set here and stay
        /// null.
        /// </summary>
        public BatchProcessingRecipeChangeCompositionPerRecipeRow(
            int formulaId,
            bool isQuantityCheckedInTemplate,
            NorrorelTypedId materialTypedId,
            MaterialConstraint materialConstraint,
            CompositionValue compositionValue,
            string translatedEnumKey,
            string changeCompositionResultName,
            string possibleConstraintTypesFilterValue,
            List<BestmixFormulaMaterialConstraintType> constraintTypes,
            bool isReadOnlyComposition,
            bool isTargetNotValid)
        {
            FormulaId = formulaId;
            // Id
            MaterialId = materialTypedId.Id;
            // MaterialId and MaterialTypeName together make up MaterialTypedId and two of the
            // three parts of DomainKey.
            MaterialTypeName = materialTypedId.DomainTypeName; 
            ConstraintTypeName = materialConstraint.ConstraintTypeName;
            Use = materialConstraint.Use;
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            VisualLowerLimit = materialConstraint.VisualLowerLimit;
            VisualUpperLimit = materialConstraint.VisualUpperLimit;
            // Command and status
            MinMaxCommandId = materialConstraint.MinMaxCommandId;
            LimitsCommandId = materialConstraint.LimitsCommandId;
            IsMinMaxFrameworkValueOverwritten = materialConstraint.IsMinMaxFrameworkValueOverwritten;
            IsLimitsFrameworkValueOverwritten = materialConstraint.IsLimitsFrameworkValueOverwritten;
            // Composition
            VisualAmountPercentage = compositionValue.VisualAmountPercentage;
            VisualAmountAbsolute = compositionValue.VisualAmountAbsolute;
            QuantityUnitId = compositionValue.QuantityUnitId;
            VisualQuantity = compositionValue.VisualQuantity;
            IsQuantityCheckedInTemplate = isQuantityCheckedInTemplate;
            IsReadOnlyComposition = isReadOnlyComposition;
            //Translated values.
            TranslatedEnumKey = translatedEnumKey;
            ChangeCompositionResultName = changeCompositionResultName;
            PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue;
            // The caller's list reference is stored as is, so later changes the caller makes to
            // that list show up in this row without any notification.
            ConstraintTypes = constraintTypes;
            IsTargetNotValid = isTargetNotValid;
        }

        // Id

        private int _materialId, _formulaId;
        private string _materialTypeName, _alternateChangeCompositionResultName, _changeCompositionResultName, _possibleConstraintTypesFilterValue, _translatedEnumKey, _constraintTypeName, _consolidatedConstraintTypeName;
        private List<BestmixFormulaMaterialConstraintType> _constraintTypes;
        private List<BestmixFormulaConsolidatedMaterialConstraintType> _consolidatedConstraintTypes;

        private bool _use;

        /// <summary>
        /// Null in any of these means no value; the setters treat null and null as equal.
        /// </summary>
        private double? _visualMinimum, _visualMaximum, _visualLowerLimit, _visualUpperLimit, _visualRootMinimum, _visualRootMaximum, _visualAmountPercentage, _visualAmountAbsolute, _visualQuantity;

        private int? _minMaxCommandId, _limitsCommandId, _quantityUnitId;

        private bool _isMinMaxFrameworkValueOverwritten, _isLimitsFrameworkValueOverwritten, _isTargetNotValid;

        /// <summary>
        /// Material, Image, Customer, Site, Version and Status all resolve through MaterialId, so
        /// changing it notifies each of them and also DomainKey, before notifying its own name
        /// last.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                // The early return keeps an unchanged assignment from raising the whole chain of
                // notifications, for example when the constructor passes 0 while the field is
                // already 0.
                if (_materialId == value)
                    return;
                _materialId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        /// <summary>
        /// string.Equals here is ordinal and null-safe: setting null over null returns early, while
        /// setting "" over null counts as a change.
        /// </summary>
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value))
                    return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                // MaterialType also depends on the type name, unlike in the MaterialId setter,
                // because it is resolved from the name alone.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Only DomainKey and Recipe read FormulaId, so those are the only dependants notified.
        /// </summary>
        public int FormulaId
        {
            get => _formulaId;
            set
            {
                if (_formulaId == value)
                    return;
                _formulaId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        /// <summary>
        /// Built again from the three key parts on every read, so it always matches the current
        /// material id, type name and formula id.
        /// </summary>
        public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, FormulaId);

        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(FormulaId, true);
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId =>
            NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

        // Result
        [JsonIgnore]
        public string AlternateChangeCompositionResultName
        {
            get => _alternateChangeCompositionResultName;
            set
            {
                if (string.Equals(_alternateChangeCompositionResultName, value))
                    return;
                _alternateChangeCompositionResultName = value;
                NotifyOfPropertyChange(nameof(AlternateChangeCompositionResultName));
            }
        }

        [JsonIgnore]
        public string ChangeCompositionResultName
        {
            get => _changeCompositionResultName;
            set
            {
                if (string.Equals(_changeCompositionResultName, value))
                    return;
                _changeCompositionResultName = value;
                NotifyOfPropertyChange(nameof(ChangeCompositionResult));
                NotifyOfPropertyChange(nameof(ChangeCompositionResultName));
            }
        }

        [JsonIgnore]
        public BestmixChangeCompositionResult ChangeCompositionResult =>
            NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);

        [JsonIgnore]
        public NorrorelImage Image => FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;
        [JsonIgnore]
        public ListSite Site => (Material as IHasSite)?.Site;
        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.DisplayVersion;
        [JsonIgnore]
        public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        // Possible list
        public string PossibleConstraintTypesFilterValue
        {
            get => _possibleConstraintTypesFilterValue;
            set
            {
                if (string.Equals(_possibleConstraintTypesFilterValue, value))
                    return;
                _possibleConstraintTypesFilterValue = value;
                NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
            }
        }

        /// <summary>
        /// Both translated constraint-type getters read this key, so changing it notifies both of
        /// them.
        /// </summary>
        public string TranslatedEnumKey
        {
            get => _translatedEnumKey;
            set
            {
                if (string.Equals(_translatedEnumKey, value))
                    return;
                _translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConsolidatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }
        

        //Translated variables
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            // The getter looks up the translated value from the key and the stored name; the
            // setter keeps only the name, so setting null clears ConstraintTypeName.
            get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
            set
            {
                // Compares against what the current key and name resolve to, not against a stored
                // object.
                if (Equals(TranslatedConstraintType, value))
                    return;
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            }
        }

        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConsolidatedConstraintType
        {
            // Follows the same pattern as TranslatedConstraintType but reads
            // ConsolidatedConstraintTypeName, which the constructor leaves null.
            get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConsolidatedConstraintTypeName);
            set
            {
                if (Equals(TranslatedConsolidatedConstraintType, value))
                    return;
                ConsolidatedConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(TranslatedConsolidatedConstraintType));
            }
        }

        //Constraint types
        [JsonIgnore]
        public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
        {
            get => _constraintTypes;
            set
            {
                // Equals on lists is reference equality here: assigning a new list with the same
                // items still notifies, while changing the current list in place does not.
                if (Equals(_constraintTypes, value))
                    return;
                _constraintTypes = value;
                NotifyOfPropertyChange(nameof(ConstraintTypes));
            }
        }

        [JsonIgnore]
        public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes
        {
            get => _consolidatedConstraintTypes;
            set
            {
                if (Equals(_consolidatedConstraintTypes, value))
                    return;
                _consolidatedConstraintTypes = value;
                NotifyOfPropertyChange(nameof(ConsolidatedConstraintTypes));
            }
        }

        [JsonIgnore]
        public bool HasChanges { get;  }

        /// <summary>
        /// Feeds IsReadOnlyQuantity, so a change here notifies that property as well.
        /// </summary>
        public bool IsReadOnlyComposition
        {
            get => _isReadOnlyComposition;
            set
            {
                if (_isReadOnlyComposition == value)
                    return;
                _isReadOnlyComposition = value;
                NotifyOfPropertyChange(nameof(IsReadOnlyQuantity));
                NotifyOfPropertyChange(nameof(IsReadOnlyComposition));
            }
        }

        public bool IsQuantityCheckedInTemplate
        {
            get => _isQuantityCheckedInTemplate;
            set
            {
                if (_isQuantityCheckedInTemplate == value)
                    return;
                _isQuantityCheckedInTemplate = value;
                NotifyOfPropertyChange(nameof(IsReadOnlyQuantity));
                NotifyOfPropertyChange(nameof(IsQuantityCheckedInTemplate));
            }
        }

        /// <summary>
        /// TranslatedConstraintType reads this name, so the setter notifies it before its own name.
        /// </summary>
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                if (string.Equals(_constraintTypeName, value))
                    return;
                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        public string ConsolidatedConstraintTypeName
        {
            get => _consolidatedConstraintTypeName;
            set
            {
                if (string.Equals(_consolidatedConstraintTypeName, value))
                    return;
                _consolidatedConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(TranslatedConsolidatedConstraintType));
                NotifyOfPropertyChange(nameof(ConsolidatedConstraintTypeName));
            }
        }

        public bool Use
        {
            get => _use;
            set
            {
                if (_use == value)
                    return;
                _use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                // For boxed double? values, Equals treats null and null as equal and 5.0 and 5.0
                // as equal, so both return early; null to 0.0 counts as a change and notifies.
                if (Equals(_visualMinimum, value))
                    return;
                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }
        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (Equals(_visualMaximum, value))
                    return;
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }
        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                if (Equals(_visualLowerLimit, value))
                    return;
                _visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }
        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                if (Equals(_visualUpperLimit, value))
                    return;
                _visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        // Command and status

        public int? MinMaxCommandId
        {
            get => _minMaxCommandId;
            set
            {
                if (Equals(_minMaxCommandId, value))
                    return;
                _minMaxCommandId = value;
                NotifyOfPropertyChange(nameof(MinMaxCommandId));
            }
        }

        public int? LimitsCommandId
        {
            get => _limitsCommandId;
            set
            {
                if (Equals(_limitsCommandId, value))
                    return;
                _limitsCommandId = value;
                NotifyOfPropertyChange(nameof(LimitsCommandId));
            }
        }

        public bool IsMinMaxFrameworkValueOverwritten
        {
            get => _isMinMaxFrameworkValueOverwritten;
            set
            {
                if (_isMinMaxFrameworkValueOverwritten == value)
                    return;
                _isMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsMinMaxFrameworkValueOverwritten));
            }
        }

        public bool IsLimitsFrameworkValueOverwritten
        {
            get => _isLimitsFrameworkValueOverwritten;
            set
            {
                if (_isLimitsFrameworkValueOverwritten == value)
                    return;
                _isLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsLimitsFrameworkValueOverwritten));
            }
        }

        /// <summary>
        /// The constructor does not set this or VisualRootMaximum, so both stay null until
        /// assigned.
        /// </summary>
        public double? VisualRootMinimum
        {
            get => _visualRootMinimum;
            set
            {
                if (Equals(_visualRootMinimum, value))
                    return;
                _visualRootMinimum = value;
                NotifyOfPropertyChange(nameof(VisualRootMinimum));
            }
        }
        public double? VisualRootMaximum
        {
            get => _visualRootMaximum;
            set
            {
                if (Equals(_visualRootMaximum, value))
                    return;
                _visualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }
        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;
            set
            {
                if (Equals(_visualAmountPercentage, value))
                    return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }
        public double? VisualAmountAbsolute
        {
            get => _visualAmountAbsolute;
            set
            {
                if (Equals(_visualAmountAbsolute, value))
                    return;
                _visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }
        /// <summary>
        /// QuantityUnit is looked up from this id, so changing the id notifies it too.
        /// </summary>
        public int? QuantityUnitId
        {
            get => _quantityUnitId;
            set
            {
                if (Equals(_quantityUnitId, value))
                    return;
                _quantityUnitId = value;
                NotifyOfPropertyChange(nameof(QuantityUnit));
                NotifyOfPropertyChange(nameof(QuantityUnitId));
            }
        }
        /// <summary>
        /// The getter looks up the unit from QuantityUnitId on every read; the setter stores only
        /// value?.Id, so setting null clears the id.
        /// </summary>
        public ListUnit QuantityUnit
        {
            get => GetListObject<ListUnit>(QuantityUnitId, true);
            set
            {
                if (Equals(QuantityUnit, value))
                    return;
                QuantityUnitId = value?.Id;
                NotifyOfPropertyChange(nameof(QuantityUnit));
            }
        }
        public double? VisualQuantity
        {
            get => _visualQuantity;
            set
            {
                if (Equals(_visualQuantity, value))
                    return;
                _visualQuantity = value;
                NotifyOfPropertyChange(nameof(VisualQuantity));
            }
        }

        [JsonIgnore]
        public bool IsReadOnlyQuantity => IsReadOnlyComposition || !IsQuantityCheckedInTemplate;

        public bool IsTargetNotValid
        {
            get => _isTargetNotValid;
            set
            {
                if (_isTargetNotValid == value)
                    return;
                _isTargetNotValid = value;
                NotifyOfPropertyChange(nameof(IsTargetNotValid));
            }
        }
    }
}
