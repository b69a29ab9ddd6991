/*
 * Holds one row of a formula's ingredient-list grid for a single material, which may sit under a
 * parent row. Every setter ignores unchanged values and raises change notifications for itself and
 * for each computed property built on it, so bound views refresh. Description is resolved lazily:
 * SetMaterial looks up a declaration ingredient or category list object once, and changing the
 * material id, type or visual id clears that cache. HierarchicalKey is only rebuilt when
 * SetHierarchicalKey is called, not when the ids change. Remove, IsReadOnlyChild,
 * IsExtraConstraintInformationRow and ValueDerivedFromNutrient combine into IsDisabled, which in
 * turn drives ValueNotPrinted and IsMinMaxDisabled.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// NotifyOfPropertyChange and GetListObject are not declared here and come from the base class;
    /// every property setter below relies on the former, and material resolution relies on the
    /// latter.
    /// </summary>
    public class ListOfIngredientDetailRow : OverwritableObjectWithListObjects, IHasCustomRowColor, IHasDisplaySequence, IHierarchicalTreeListViewItem, IHasPriorityViolation
    {
        private int _materialId;
        private string _materialTypeName;
        private string _parentHierarchicalKey;
        private string _hierarchicalKey;

        public string DomainKey
        {
            get
            {
                // A child row's key includes its parent's key, so the same material listed under
                // two different parents still gets two distinct keys. A top-level row uses only
                // the type and id. VisualMaterialId plays no part in this key.
                return ParentHierarchicalKey != null ? CreateDomainKey(ParentHierarchicalKey, MaterialTypeName, MaterialId) : CreateDomainKey(MaterialTypeName, MaterialId);
            }
        }

        public int MaterialId
        {
            get => _materialId;

            set
            {
                // Clearing _materialSet makes the next Description read look the material up
                // again. DomainKey and Description are notified because both are computed from
                // this id.
                if (_materialId == value) return;

                _materialId = value;
                _materialSet = false;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange();
            }
        }

        public string MaterialTypeName
        {
            get => _materialTypeName;

            set
            {
                // Static string.Equals compares ordinally and treats two nulls as equal, so
                // setting null over null raises nothing.
                if (string.Equals(_materialTypeName, value)) return;

                _materialTypeName = value;
                _materialSet = false;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Description));
                // CompositionRow and IsDeclarationIngredientRow compare this name directly, so
                // they must be re-read whenever it changes.
                NotifyOfPropertyChange(nameof(CompositionRow));
                NotifyOfPropertyChange(nameof(IsDeclarationIngredientRow));
                NotifyOfPropertyChange();
            }
        }

        public string ParentHierarchicalKey
        {
            get => _parentHierarchicalKey;
            set
            {
                // This setter does not reset _materialSet, because the material lookup never reads
                // the parent key. It also leaves HierarchicalKey as it is until SetHierarchicalKey
                // runs.
                if (string.Equals(_parentHierarchicalKey, value)) return;

                _parentHierarchicalKey = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                // Both PriorityIsReadOnly and IsChildRow are true exactly when this key is
                // non-null.
                NotifyOfPropertyChange(nameof(PriorityIsReadOnly));
                NotifyOfPropertyChange(nameof(IsChildRow));
                NotifyOfPropertyChange();
            }
        }

        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                if (string.Equals(_hierarchicalKey, value)) return;

                _hierarchicalKey = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Builds the key from the parent key (if any), type, id and visual id. For example, type
        /// Recipe, id 12 and no visual id or parent give "Recipe" + separator + "12". With parent
        /// key P and visual id 7 it becomes P, Recipe, 12, 7 joined by the separator.
        /// </summary>
        public void SetHierarchicalKey()
        {
            if (ParentHierarchicalKey is null)
            {
                HierarchicalKey = VisualMaterialId is null ? string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, MaterialId) : string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, MaterialId, VisualMaterialId);
            }
            else
            {
                HierarchicalKey = VisualMaterialId is null ? string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, MaterialId) : string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, MaterialId, VisualMaterialId);
            }
        }

        private HierarchicalCompositionItem _parent;

        public HierarchicalCompositionItem Parent
        {
            get => _parent;
            set
            {
                if (Equals(_parent, value)) return;

                _parent = value;

                // Only Parent itself is notified; no computed property here reads it.
                NotifyOfPropertyChange(nameof(Parent));
            }
        }

        private int? _visualMaterialId;

        public int? VisualMaterialId
        {
            get => _visualMaterialId;

            set
            {
                // Product, master, recipe and ingredient rows resolve their display text from this
                // id, which is why the material cache is reset. It does not feed DomainKey, and it
                // reaches HierarchicalKey only when SetHierarchicalKey is called again.
                if (_visualMaterialId == value) return;

                _visualMaterialId = value;
                _materialSet = false;

                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reading this has a side effect. It may run SetMaterial, whose lookups assign
        /// DeclarationIngredient or DeclarationCategory and so raise a Description change from
        /// inside the getter.
        /// </summary>
        public string Description => GetDescription();

        private string GetDescription()
        {
            SetMaterial();

            // AlternativeSetDescription takes precedence when it is non-null. Otherwise category
            // rows show their category's text and every other type shows the declaration
            // ingredient's text. The result is null when the matching lookup produced nothing.
            return AlternativeSetDescription != null
                ? AlternativeSetDescription
                : MaterialTypeName == BestmixDomainType.DeclarationCategory.Name
                    ? DeclarationCategory?.DescriptionOrNoDescription
                    : DeclarationIngredient?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Set to true once the lookup has run, and cleared by the MaterialId, MaterialTypeName and
        /// VisualMaterialId setters.
        /// </summary>
        private bool _materialSet;

        public void SetMaterial()
        {
            // The material is resolved once and reused. MaterialId, MaterialTypeName and
            // VisualMaterialId reset _materialSet, so the next read of Description resolves the
            // material again.
            if (_materialSet) return;

            // The flag is raised before any lookup. The notifications fired by the assigned
            // objects can re-enter Description, and this stops a second lookup from starting. A
            // lookup that throws is not retried until an id or the type changes.
            _materialSet = true;

            // Type names not listed here resolve nothing. Description then uses whatever
            // DeclarationIngredient or DeclarationCategory already holds.
            switch (MaterialTypeName)
            {
                case nameof(BestmixDomainType.DeclarationIngredient):
                    DeclarationIngredient = GetListObject<ListDeclarationIngredient>(MaterialId, true);
                    break;
                case nameof(BestmixDomainType.DeclarationCategory):
                    DeclarationCategory = GetListObject<ListDeclarationCategory>(MaterialId, true);
                    break;
                case nameof(BestmixDomainType.Product):
                case nameof(BestmixDomainType.ProductMaster):
                case nameof(BestmixDomainType.Recipe):
                case nameof(BestmixDomainType.Ingredient):
                    // Composition types are shown through the declaration ingredient named by
                    // VisualMaterialId rather than MaterialId. When VisualMaterialId is null, null
                    // is passed to the lookup.
                    DeclarationIngredient = GetListObject<ListDeclarationIngredient>(VisualMaterialId, true);
                    break;
            }
        }

        /// <summary>
        /// True for every type other than declaration ingredient and declaration category,
        /// including a null type name.
        /// </summary>
        public bool CompositionRow => MaterialTypeName != BestmixDomainType.DeclarationIngredient.Name && MaterialTypeName != BestmixDomainType.DeclarationCategory.Name;

        private int? _declarationIngredientId;

        /// <summary>
        /// Stored on its own; changing it neither looks up nor replaces DeclarationIngredient.
        /// </summary>
        public int? DeclarationIngredientId
        {
            get => _declarationIngredientId;
            set
            {
                if (_declarationIngredientId == value) return;

                _declarationIngredientId = value;

                NotifyOfPropertyChange();
            }
        }

        private ListDeclarationIngredient _declarationIngredient;

        public ListDeclarationIngredient DeclarationIngredient
        {
            get => _declarationIngredient;
            set
            {
                // Equals here falls back to the object's own equality, and assigning an equal
                // object raises nothing. Description is notified because its text comes from this
                // object.
                if (Equals(_declarationIngredient, value)) return;

                _declarationIngredient = value;

                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DeclarationIngredient));
            }
        }

        public bool IsDeclarationIngredientRow => MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name;

        private ListIngredient _ingredient;

        /// <summary>
        /// Stored and notified only; nothing in this class reads it.
        /// </summary>
        public ListIngredient Ingredient
        {
            get => _ingredient;
            set
            {
                if (Equals(_ingredient, value)) return;
                _ingredient = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Like DeclarationIngredientId, this id is independent of the DeclarationCategory object
        /// that SetMaterial resolves.
        /// </summary>
        private int? _declarationCategoryId;

        public int? DeclarationCategoryId
        {
            get => _declarationCategoryId;
            set
            {
                if (_declarationCategoryId == value) return;

                _declarationCategoryId = value;

                NotifyOfPropertyChange();
            }
        }

        private ListDeclarationCategory _declarationCategory;

        public ListDeclarationCategory DeclarationCategory
        {
            get => _declarationCategory;

            set
            {
                if (Equals(_declarationCategory, value)) return;

                _declarationCategory = value;

                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(DeclarationCategory));
            }
        }

        /// <summary>
        /// Each quantity comes as a plain value and a Visual counterpart, both stored
        /// independently; nothing here converts one into the other. Nullable.Equals treats two
        /// nulls as equal, so reassigning null raises nothing.
        /// </summary>
        private double? _visualValue;

        public double? VisualValue
        {
            get => _visualValue;
            set
            {
                if (Nullable.Equals(_visualValue, value)) return;

                _visualValue = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _value;

        public double? Value
        {
            get => _value;
            set
            {
                if (Nullable.Equals(_value, value)) return;

                _value = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _targetValue;

        public double? TargetValue
        {
            get => _targetValue;
            set
            {
                if (Nullable.Equals(_targetValue, value)) return;

                _targetValue = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The non-hydrated, non-water-hydrated and non-water variants follow the same pattern:
        /// independent nullable doubles with no derived properties to notify.
        /// </summary>
        private double? _nonHydratedValue;

        public double? NonHydratedValue
        {
            get => _nonHydratedValue;

            set
            {
                if (Nullable.Equals(_nonHydratedValue, value)) return;

                _nonHydratedValue = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualNonHydratedValue;

        public double? VisualNonHydratedValue
        {
            get => _visualNonHydratedValue;
            set
            {
                if (Nullable.Equals(_visualNonHydratedValue, value)) return;

                _visualNonHydratedValue = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _nonWaterHydratedValue;

        public double? NonWaterHydratedValue
        {
            get => _nonWaterHydratedValue;
            set
            {
                if (Nullable.Equals(_nonWaterHydratedValue, value)) return;

                _nonWaterHydratedValue = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualNonWaterHydratedValue;

        public double? VisualNonWaterHydratedValue
        {
            get => _visualNonWaterHydratedValue;
            set
            {
                if (Nullable.Equals(_visualNonWaterHydratedValue, value)) return;

                _visualNonWaterHydratedValue = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _nonWaterValue;

        public double? NonWaterValue
        {
            get => _nonWaterValue;

            set
            {
                if (Nullable.Equals(_nonWaterValue, value)) return;

                _nonWaterValue = value;

                NotifyOfPropertyChange();
            }
        }


        /// <summary>
        /// Nothing in this class checks that a minimum lies below its maximum; the bounds are
        /// stored exactly as given.
        /// </summary>
        private double? _nonWaterMinimum;

        public double? NonWaterMinimum
        {
            get => _nonWaterMinimum;
            set
            {
                if (Nullable.Equals(_nonWaterMinimum, value)) return;

                _nonWaterMinimum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _visualNonWaterMinimum;

        public double? VisualNonWaterMinimum
        {
            get => _visualNonWaterMinimum;
            set
            {
                if (Nullable.Equals(_visualNonWaterMinimum, value)) return;

                _visualNonWaterMinimum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _nonWaterMaximum;

        public double? NonWaterMaximum
        {
            get => _nonWaterMaximum;

            set
            {
                if (Nullable.Equals(_nonWaterMaximum, value)) return;

                _nonWaterMaximum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _visualNonWaterMaximum;

        public double? VisualNonWaterMaximum
        {
            get => _visualNonWaterMaximum;

            set
            {
                if (Nullable.Equals(_visualNonWaterMaximum, value)) return;

                _visualNonWaterMaximum = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The general Minimum/Maximum pairs and their visual forms are plain stored values, and
        /// only their own bindings are notified.
        /// </summary>
        private double? _visualMinimum;

        public double? VisualMinimum
        {
            get => _visualMinimum;

            set
            {
                if (Nullable.Equals(_visualMinimum, value)) return;

                _visualMinimum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _minimum;

        public double? Minimum
        {
            get => _minimum;
            set
            {
                if (Nullable.Equals(_minimum, value)) return;

                _minimum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _visualMaximum;

        public double? VisualMaximum
        {
            get => _visualMaximum;

            set
            {
                if (Nullable.Equals(_visualMaximum, value)) return;

                _visualMaximum = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _maximum;

        public double? Maximum
        {
            get => _maximum;

            set
            {
                if (Nullable.Equals(_maximum, value)) return;
                _maximum = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Keyed by priority id. The setter compares by reference, so adding or changing entries
        /// inside the existing dictionary raises no notification. Only assigning a new dictionary
        /// refreshes Priorities and PriorityIndexes.
        /// </summary>
        private Dictionary<int, PriorityData> _priorities = new Dictionary<int, PriorityData>();

        public Dictionary<int, PriorityData> Priorities
        {
            get => _priorities;

            set
            {
                if (Equals(_priorities, value)) return;

                _priorities = value;

                NotifyOfPropertyChange(nameof(PriorityIndexes));
                NotifyOfPropertyChange(nameof(Priorities));
            }
        }
        
        /// <summary>
        /// Stored flag with no dependants here; only its own binding is notified.
        /// </summary>
        private bool _priorityViolation;
        
        public bool PriorityViolation
        {
            get => _priorityViolation;
            set
            {
                if (_priorityViolation == value) return;
                
                _priorityViolation = value;
                NotifyOfPropertyChange();
            }
        }

        private string _allergensDisplayValue;

        /// <summary>
        /// Stored as given and never derived from HasAllergens or FullAllergenHighlight in this
        /// class.
        /// </summary>
        public string AllergensDisplayValue
        {
            get => _allergensDisplayValue;

            set
            {
                if (string.Equals(_allergensDisplayValue, value)) return;

                _allergensDisplayValue = value;

                NotifyOfPropertyChange();
            }
        }

        private string _alternativeSetDescription;

        public string AlternativeSetDescription
        {
            get => _alternativeSetDescription;

            set
            {
                // Assigning any non-null text overrides the looked-up description. Setting it back
                // to null restores the lookup-based text.
                if (string.Equals(_alternativeSetDescription, value)) return;

                _alternativeSetDescription = value;

                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange();
            }
        }

        private int? _declaredAsIngredientId;

        public int? DeclaredAsIngredientId
        {
            get => _declaredAsIngredientId;

            set
            {
                if (_declaredAsIngredientId == value) return;

                _declaredAsIngredientId = value;

                NotifyOfPropertyChange();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool PriorityIsReadOnly => ParentHierarchicalKey != null;

        private bool _fullAllergenHighlight;

        public bool FullAllergenHighlight
        {
            get => _fullAllergenHighlight;

            set
            {
                if (_fullAllergenHighlight == value) return;

                _fullAllergenHighlight = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Only extra-constraint rows qualify, and the type name must match the token's default
        /// text exactly, in ordinal comparison.
        /// </summary>
        public bool IsMinimumDifferencePerc => IsExtraConstraintInformationRow && ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue;

        /// <summary>
        /// A live view of the dictionary's keys, so it follows in-place changes without any
        /// notification.
        /// </summary>
        public IEnumerable<int> PriorityIndexes => Priorities.Keys;

        /// <summary>
        /// The ?. operator returns null when the lookup gives back no entry for the id, instead of
        /// throwing.
        /// </summary>
        public object Priority(int priorityId) => Priorities.GetValueForKey(priorityId)?.Value;

        private bool? _printValue;

        public bool? PrintValue
        {
            get => _printValue;

            set
            {
                // No equality guard: every assignment, even of null or the same value, marks the
                // value as explicitly set. This separates "set to null" from "never set".
                HasSetPrintValue = true;
                _printValue = value;
                NotifyOfPropertyChange(nameof(ValueNotPrinted));
                NotifyOfPropertyChange();
            }
        }

        private bool _hasSetPrintValue;

        public bool HasSetPrintValue
        {
            get => _hasSetPrintValue;

            set
            {
                if (_hasSetPrintValue == value) return;

                _hasSetPrintValue = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// An unset or null PrintValue counts as false, so such a row is not printed. Disabled rows
        /// are never printed. For example, IsDisabled false and PrintValue null give true.
        /// </summary>
        public bool ValueNotPrinted => IsDisabled || !PrintValue.GetValueOrDefault();

        private bool? _splitCategory;

        public bool? SplitCategory
        {
            get => _splitCategory;

            set
            {
                // Same set-tracking pattern as PrintValue: any assignment marks
                // HasSetSplitCategory, even a repeat of the current value.
                HasSetSplitCategory = true;
                _splitCategory = value;
                NotifyOfPropertyChange();
            }
        }

        private bool _disableSplitCategory;

        /// <summary>
        /// Stored on its own and not combined with SplitCategory anywhere in this class.
        /// </summary>
        public bool DisableSplitCategory
        {
            get => _disableSplitCategory;

            set
            {
                if (_disableSplitCategory == value) return;

                _disableSplitCategory = value;

                NotifyOfPropertyChange();
            }
        }

        private bool _hasSetSplitCategory;

        public bool HasSetSplitCategory
        {
            get => _hasSetSplitCategory;

            set
            {
                if (_hasSetSplitCategory == value) return;

                _hasSetSplitCategory = value;

                NotifyOfPropertyChange();
            }
        }

        private bool? _remove;

        public bool? Remove
        {
            get => _remove;

            set
            {
                // Same set-tracking pattern. Every flag computed from removal is notified too,
                // since IsRemoved feeds IsDisabled and through it ValueNotPrinted and
                // IsMinMaxDisabled.
                HasSetRemove = true;
                _remove = value;

                NotifyOfPropertyChange(nameof(IsRemoved));
                NotifyOfPropertyChange(nameof(IsDisabled));
                NotifyOfPropertyChange(nameof(ValueNotPrinted));
                NotifyOfPropertyChange(nameof(IsMinMaxDisabled));
                NotifyOfPropertyChange();
            }
        }

        private bool _hasSetRemove;

        public bool HasSetRemove
        {
            get => _hasSetRemove;

            set
            {
                if (_hasSetRemove == value) return;

                _hasSetRemove = value;

                NotifyOfPropertyChange();
            }
        }

        private double? _threshold;

        /// <summary>
        /// Threshold and ActionForThreshold are stored independently; nothing here applies the
        /// action to the value.
        /// </summary>
        public double? Threshold
        {
            get => _threshold;

            set
            {
                if (Nullable.Equals(_threshold, value)) return;

                _threshold = value;

                NotifyOfPropertyChange();
            }
        }

        private string _actionForThreshold;

        public string ActionForThreshold
        {
            get => _actionForThreshold;

            set
            {
                if (string.Equals(_actionForThreshold, value)) return;

                _actionForThreshold = value;
                NotifyOfPropertyChange();
            }
        }

        private NorrorelColor _rowColor;

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;

            set
            {
                if (Equals(_rowColor, value)) return;

                _rowColor = value;

                NotifyOfPropertyChange();
            }
        }

        private NorrorelColor _alternateRowColor;

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;

            set
            {
                if (Equals(_alternateRowColor, value)) return;

                _alternateRowColor = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Same test as PriorityIsReadOnly, exposed under a separate name for bindings.
        /// </summary>
        public bool IsChildRow => ParentHierarchicalKey != null;

        /// <summary>
        /// A null Remove counts as not removed.
        /// </summary>
        public bool IsRemoved => Remove.GetValueOrDefault();

        private bool _isReadOnlyChild;

        /// <summary>
        /// Set separately from IsChildRow; a child row is only disabled when this flag is set.
        /// </summary>
        public bool IsReadOnlyChild
        {
            get => _isReadOnlyChild;

            set
            {
                if (_isReadOnlyChild == value) return;

                _isReadOnlyChild = value;

                NotifyOfPropertyChange(nameof(IsDisabled));
                NotifyOfPropertyChange(nameof(ValueNotPrinted));
                NotifyOfPropertyChange(nameof(IsMinMaxDisabled));
                NotifyOfPropertyChange();
            }
        }

        private bool _water;

        /// <summary>
        /// Water blocks editing of minimum and maximum only; it does not disable the row or stop
        /// printing.
        /// </summary>
        public bool Water
        {
            get => _water;

            set
            {
                if (_water == value) return;

                _water = value;

                NotifyOfPropertyChange(nameof(IsMinMaxDisabled));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// A row is disabled if any of four flags holds. Each of those flags' setters notifies
        /// IsDisabled, ValueNotPrinted and IsMinMaxDisabled, so any new input added here needs the
        /// same notifications in its setter.
        /// </summary>
        public bool IsDisabled => IsReadOnlyChild || IsRemoved || IsExtraConstraintInformationRow || ValueDerivedFromNutrient;

        /// <summary>
        /// Example: a non-disabled water row keeps its value editable, but its bounds are locked.
        /// </summary>
        public bool IsMinMaxDisabled => IsDisabled || Water;

        private double? _displaySequence;

        /// <summary>
        /// Nullable; null is stored and compared like any other value.
        /// </summary>
        public double? DisplaySequence
        {
            get => _displaySequence;

            set
            {
                if (Nullable.Equals(_displaySequence, value)) return;

                _displaySequence = value;

                NotifyOfPropertyChange();
            }
        }

        private bool _declaredAsProductRow;

        /// <summary>
        /// DeclaredAsProductRow, ProcessingAid and HasAllergens are plain stored flags with no
        /// dependants in this class.
        /// </summary>
        public bool DeclaredAsProductRow
        {
            get => _declaredAsProductRow;

            set
            {
                if (_declaredAsProductRow == value) return;

                _declaredAsProductRow = value;

                NotifyOfPropertyChange();
            }
        }

        private bool _processingAid;

        public bool ProcessingAid
        {
            get => _processingAid;

            set
            {
                if (_processingAid == value) return;

                _processingAid = value;

                NotifyOfPropertyChange();
            }
        }

        private bool _hasAllergens;

        public bool HasAllergens
        {
            get => _hasAllergens;

            set
            {
                if (_hasAllergens == value) return;

                _hasAllergens = value;

                NotifyOfPropertyChange();
            }
        }

        private bool _isExtraConstraintInformationRow;

        public bool IsExtraConstraintInformationRow
        {
            get => _isExtraConstraintInformationRow;

            set
            {
                if (_isExtraConstraintInformationRow == value) return;

                _isExtraConstraintInformationRow = value;

                // Also notifies IsMinimumDifferencePerc, which requires this flag as well as a
                // matching type name.
                NotifyOfPropertyChange(nameof(IsMinimumDifferencePerc));
                NotifyOfPropertyChange(nameof(IsDisabled));
                NotifyOfPropertyChange(nameof(ValueNotPrinted));
                NotifyOfPropertyChange(nameof(IsMinMaxDisabled));
                NotifyOfPropertyChange();
            }
        }

        private string _extraConstraintTypeName;

        public string ExtraConstraintTypeName
        {
            get => _extraConstraintTypeName;

            set
            {
                if (string.Equals(_extraConstraintTypeName, value)) return;

                _extraConstraintTypeName = value;

                NotifyOfPropertyChange(nameof(IsMinimumDifferencePerc));
                NotifyOfPropertyChange();
            }
        }

        private bool _valueDerivedFromNutrient;

        /// <summary>
        /// A value computed from nutrients disables the row, and this setter notifies the same
        /// three dependants as the other disabling flags.
        /// </summary>
        public bool ValueDerivedFromNutrient
        {
            get => _valueDerivedFromNutrient;

            set
            {
                if (_valueDerivedFromNutrient == value) return;

                _valueDerivedFromNutrient = value;

                NotifyOfPropertyChange(nameof(IsDisabled));
                NotifyOfPropertyChange(nameof(ValueNotPrinted));
                NotifyOfPropertyChange(nameof(IsMinMaxDisabled));
                NotifyOfPropertyChange();
            }
        }
    }
}
