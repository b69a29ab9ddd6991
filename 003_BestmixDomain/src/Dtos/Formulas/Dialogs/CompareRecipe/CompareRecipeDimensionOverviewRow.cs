/*
 * Holds one row of a recipe comparison overview, built from exactly one tab-specific row:
 * composition, consolidated composition, analysis, price, external constraint or declaration. Each
 * constructor copies the identifying fields, wraps the source value and every keyed target value
 * in CompareRecipeDimensionOverviewValue, and then builds HierarchicalKey from fields it has
 * already set. Setters raise a change notification only when the value really changes, and also
 * notify the computed properties that read them. The HasAny* properties aggregate over the target
 * values, and HasAnyValues and HasAnyDifferences combine them with column visibility flags to
 * answer whether a row has anything to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Rows are placed in a tree by HierarchicalKey and ParentHierarchicalKey; NodeId, ParentId and
    /// IsHierarchical carry the node data that only the composition and declaration constructors
    /// fill in.
    /// </summary>
    public class CompareRecipeDimensionOverviewRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
    {
        /// <summary>
        /// Key of the parent row. A null value means SetHierarchicalKey builds an unprefixed key.
        /// Only the declaration constructor assigns it.
        /// </summary>
        private string _parentHierarchicalKey;
        public string ParentHierarchicalKey
        {
            get => _parentHierarchicalKey;
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning
                // null over null raises no notification.
                if (string.Equals(_parentHierarchicalKey, value))
                {
                    return;
                }

                _parentHierarchicalKey = value;
                NotifyOfPropertyChange();
            }
        }
        private string _hierarchicalKey;
        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                if (string.Equals(_hierarchicalKey, value))
                {
                    return;
                }

                _hierarchicalKey = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Must run after every field it joins has been set, which is why each non-declaration
        /// constructor calls it last. Changing MaterialTypeName, Id, ConstraintTypeDisplayValue,
        /// NodeId, SourceTabName or ParentHierarchicalKey later does not refresh the key; a caller
        /// has to call this again.
        /// </summary>
        public void SetHierarchicalKey()
        {
            if (ParentHierarchicalKey == null)
            {
                // string.Join writes null parts as empty segments. For example, MaterialTypeName
                // "Ingredient", Id 5, no constraint value, NodeId 0 and tab "Composition" give
                // "Ingredient", sep, "5", sep, an empty segment, sep, "0", sep, "Composition",
                // where sep is the domain key separator.
                HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
            }
            else
            {
                // With a parent, the parent's whole key becomes the leading segment, so a child
                // key always starts with its parent key followed by the separator.
                HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, ParentHierarchicalKey, MaterialTypeName, Id, ConstraintTypeDisplayValue, NodeId, SourceTabName);
            }
        }
        /// <summary>
        /// Only the composition constructor sets this. Every other row keeps 0, which still appears
        /// as a "0" segment in the key.
        /// </summary>
        private int _nodeId;
        public int NodeId
        {
            get => _nodeId;
            set
            {
                if (_nodeId == value)
                {
                    return;
                }

                _nodeId = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Null for every row except composition rows, which copy it from their source row.
        /// </summary>
        private int? _parentId;
        public int? ParentId
        {
            get => _parentId;
            set
            {
                if (_parentId == value)
                {
                    return;
                }

                _parentId = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// True only for rows built from composition or declaration rows; the other constructors
        /// leave it false.
        /// </summary>
        private bool _isHierarchical;
        public bool IsHierarchical
        {
            get => _isHierarchical;
            set
            {
                if (_isHierarchical == value)
                {
                    return;
                }

                _isHierarchical = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Holds the material id for composition, consolidated composition and declaration rows,
        /// and the nutrient id for analysis rows. Price rows leave it 0.
        /// </summary>
        private int _id;
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Composition and declaration rows copy this from their source row, and consolidated
        /// composition rows always use the ingredient domain type name. The analysis, price and
        /// external constraint constructors do not assign it, so their key starts with an empty
        /// segment.
        /// </summary>
        private string _materialTypeName;
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value))
                {
                    return;
                }

                _materialTypeName = value;
                NotifyOfPropertyChange();
            }
        }
        private string _sourceTab;
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public string SourceTabName
        {
            // Stored as a name string rather than as the enum, so that the serialized form keeps
            // the name and SourceTab can resolve it on each read.
            get => _sourceTab;
            set
            {
                if (string.Equals(_sourceTab, value))
                {
                    return;
                }

                _sourceTab = value;
                // SourceTab and LayoutComponentToken are both computed from this name, so bindings
                // to them are told to re-read it before the property's own notification.
                NotifyOfPropertyChange(nameof(SourceTab));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange(nameof(SourceTabName));
            }
        }
        /// <summary>
        /// Looks up the enum by name on every read and is excluded from JSON, so that only
        /// SourceTabName is persisted.
        /// </summary>
        [JsonIgnore]
        public CompareRecipeOverviewSourceTab SourceTab => NorrorelEnum.GetByName<CompareRecipeOverviewSourceTab>(SourceTabName);
        private string _code;
        /// <summary>
        /// Copied from the source row by every constructor except price and declaration.
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value))
                {
                    return;
                }

                _code = value;
                NotifyOfPropertyChange();
            }
        }
        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange();
            }
        }
        private string _extendedDescription;
        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value))
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Only composition rows fill in Site and Version. The other row kinds leave them null.
        /// </summary>
        private string _site;
        public string Site
        {
            get => _site;
            set
            {
                if (string.Equals(_site, value))
                {
                    return;
                }

                _site = value;
                NotifyOfPropertyChange();
            }
        }
        private string _customer;
        public string Customer
        {
            get => _customer;
            set
            {
                if (string.Equals(_customer, value))
                {
                    return;
                }

                _customer = value;
                NotifyOfPropertyChange();
            }
        }
        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value))
                {
                    return;
                }

                _status = value;
                NotifyOfPropertyChange();
            }
        }
        private int? _version;
        public int? Version
        {
            get => _version;
            set
            {
                if (_version == value)
                {
                    return;
                }

                _version = value;
                NotifyOfPropertyChange();
            }
        }
        private string _unitDescription;
        public string UnitDescription
        {
            get => _unitDescription;
            set
            {
                if (string.Equals(_unitDescription, value))
                {
                    return;
                }

                _unitDescription = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// The setter is private, so only the constructors assign this. The analysis constructor
        /// takes it from the analysis row itself, the price constructor leaves it 0, and the others
        /// use the numberOfDecimals argument.
        /// </summary>
        private int _numberOfDecimals;
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            private set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Set only by the analysis constructor. Because it is part of the key, two analysis rows
        /// for the same nutrient with different constraint display values get different keys.
        /// </summary>
        private string _constraintTypeDisplayValue;
        public string ConstraintTypeDisplayValue
        {
            get => _constraintTypeDisplayValue;
            set
            {
                if (string.Equals(_constraintTypeDisplayValue, value))
                {
                    return;
                }

                _constraintTypeDisplayValue = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// The value of the recipe being compared from. The price constructor never sets it, so it
        /// stays null there, and every reader uses a null-conditional access.
        /// </summary>
        private CompareRecipeDimensionOverviewValue _sourceOverviewValue;
        public CompareRecipeDimensionOverviewValue SourceOverviewValue
        {
            get => _sourceOverviewValue;
            set
            {
                if (Equals(_sourceOverviewValue, value))
                {
                    return;
                }

                _sourceOverviewValue = value;
                // HasPriorities reads this value, so it is notified whenever the reference
                // changes.
                NotifyOfPropertyChange(nameof(HasPriorities));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// One wrapped value per compared target, with the same int keys as the source row's target
        /// dictionary. Equals on a Dictionary compares references, so only assigning a new
        /// dictionary triggers notifications; adding or replacing entries in place does not.
        /// </summary>
        private Dictionary<int, CompareRecipeDimensionOverviewValue> _targetOverviewValues;
        public Dictionary<int, CompareRecipeDimensionOverviewValue> TargetOverviewValues
        {
            get => _targetOverviewValues;
            set
            {
                if (Equals(_targetOverviewValues, value))
                {
                    return;
                }

                _targetOverviewValues = value;
                NotifyOfPropertyChange(nameof(HasPriorities));
                // Every HasAnyTarget* and HasAnyDifference* property except
                // HasAnyDifferenceTotalPrice is computed from this dictionary, so each one has to
                // be notified here. A new computed property over target values needs its own line
                // in this list.
                NotifyOfPropertyChange(nameof(HasAnyTargetAbsoluteMain));
                NotifyOfPropertyChange(nameof(HasAnyTargetPercentageMain));
                NotifyOfPropertyChange(nameof(HasAnyTargetMinimum));
                NotifyOfPropertyChange(nameof(HasAnyTargetMaximum));
                NotifyOfPropertyChange(nameof(HasAnyTargetLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyTargetUpperLimit));
                NotifyOfPropertyChange(nameof(HasAnyTargetSwingMinimum));
                NotifyOfPropertyChange(nameof(HasAnyTargetSwingMaximum));
                NotifyOfPropertyChange(nameof(HasAnyTargetValue));
                NotifyOfPropertyChange(nameof(HasAnyTargetTarget));
                NotifyOfPropertyChange(nameof(HasAnyTargetNonWater));
                NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedValue));
                NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedMinimum));
                NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedMaximum));
                NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValue));
                NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValueMinimum));
                NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValueMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceAbsoluteMain));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceAbsoluteRatio));
                NotifyOfPropertyChange(nameof(HasAnyDifferencePercentageMain));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceMinimum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceLowerLimit));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceUpperLimit));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMinimum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceValue));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceTarget));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWater));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedValue));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedMinimum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValue));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValueMinimum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValueMaximum));
                NotifyOfPropertyChange(nameof(HasAnyDifferenceIngredientsUsed));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Set only by the price constructor. HasAnyValues checks it for the price column, looking
        /// only at this source side.
        /// </summary>
        private double? _sourceTotalPrice;
        public double? SourceTotalPrice
        {
            get => _sourceTotalPrice;
            set
            {
                if (_sourceTotalPrice == value)
                {
                    return;
                }

                _sourceTotalPrice = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Target prices keyed like TargetOverviewValues. The price constructor is the only one
        /// that sets it, and HasAnyDifferenceTotalPrice is its only reader in this class.
        /// </summary>
        private Dictionary<int, CompareRecipeDimensionPriceValue> _targetTotalPrices;
        public Dictionary<int, CompareRecipeDimensionPriceValue> TargetTotalPrices
        {
            get => _targetTotalPrices;
            set
            {
                if (Equals(_targetTotalPrices, value))
                {
                    return;
                }

                _targetTotalPrices = value;
                // HasAnyDifferenceTotalPrice is computed from this dictionary, so it is notified
                // on each reassignment.
                NotifyOfPropertyChange(nameof(HasAnyDifferenceTotalPrice));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Used by Json.NET during deserialization. It sets nothing, so every stored field comes
        /// from the JSON, and the JsonIgnore properties are recomputed from those fields when read.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public CompareRecipeDimensionOverviewRow()
        {
        }

        /// <summary>
        /// The only constructor that carries NodeId and ParentId over from its source row.
        /// SetHierarchicalKey runs last because it reads SourceTabName, MaterialTypeName, Id and
        /// NodeId, which are all assigned above it.
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionCompositionRow compositionRow, int numberOfDecimals)
        {
            SourceTabName = CompareRecipeOverviewSourceTab.Composition.Name;
            NumberOfDecimals = numberOfDecimals;
            NodeId = compositionRow.NodeId;
            ParentId = compositionRow.ParentId;
            IsHierarchical = true;
            Id = compositionRow.Id;
            MaterialTypeName = compositionRow.MaterialTypeName;
            Code = compositionRow.Code;
            Site = compositionRow.Site;
            Customer = compositionRow.Customer;
            Status = compositionRow.Status;
            Version = compositionRow.Version;
            Description = compositionRow.Description;
            ExtendedDescription = compositionRow.ExtendedDescription;
            SourceOverviewValue = new CompareRecipeDimensionOverviewValue(compositionRow.SourceCompositionValue);
            // ToDictionary keeps each source key and wraps its value, so target keys stay the same
            // across tabs. Enumerable.ToDictionary throws ArgumentNullException when its source is
            // null, so the source row must supply a target collection.
            TargetOverviewValues = compositionRow.TargetCompositionValues.ToDictionary(kv => kv.Key, kv => new CompareRecipeDimensionOverviewValue(kv.Value));
            SetHierarchicalKey();
        }
        /// <summary>
        /// Consolidated rows are flat. They leave NodeId, ParentId, Site and Version unset and
        /// IsHierarchical false, and they always use the ingredient type name, so their key has the
        /// form "Ingredient type name, Id, empty, 0, ConsolidatedComposition".
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionConsolidatedCompositionRow compositionRow, int numberOfDecimals)
        {
            SourceTabName = CompareRecipeOverviewSourceTab.ConsolidatedComposition.Name;
            NumberOfDecimals = numberOfDecimals;
            Id = compositionRow.Id;
            MaterialTypeName = BestmixDomainType.Ingredient.Name;
            Code = compositionRow.Code;
            Customer = compositionRow.Customer;
            Status = compositionRow.Status;
            Description = compositionRow.Description;
            ExtendedDescription = compositionRow.ExtendedDescription;
            SourceOverviewValue = new CompareRecipeDimensionOverviewValue(compositionRow.SourceConsolidatedCompositionValue);
            TargetOverviewValues = compositionRow.TargetConsolidatedCompositionValues.ToDictionary(kv => kv.Key, kv => new CompareRecipeDimensionOverviewValue(kv.Value));
            SetHierarchicalKey();
        }
        /// <summary>
        /// Takes the decimal count from the analysis row itself rather than from an argument. It
        /// also fills UnitDescription and ConstraintTypeDisplayValue, which no other constructor
        /// sets.
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionAnalysisRow analysisRow)
        {
            SourceTabName = CompareRecipeOverviewSourceTab.Analysis.Name;
            NumberOfDecimals = analysisRow.NumberOfDecimals;
            Id = analysisRow.NutrientId;
            Code = analysisRow.NutrientCode;
            Description = analysisRow.NutrientDescription;
            ExtendedDescription = analysisRow.NutrientExtendedDescription;
            UnitDescription = analysisRow.NutrientUnitName;
            ConstraintTypeDisplayValue = analysisRow.ConstraintTypeDisplayValue;
            SourceOverviewValue = new CompareRecipeDimensionOverviewValue(analysisRow.SourceAnalysisValue);
            TargetOverviewValues = analysisRow.TargetAnalysisValues.ToDictionary(kv => kv.Key, kv => new CompareRecipeDimensionOverviewValue(kv.Value));
            SetHierarchicalKey();
        }
        /// <summary>
        /// A price row sets only its tab and the prices. Id stays 0 and the other key fields stay
        /// null, so its key is just empty segments, "0" and the tab name, and all HasAny*
        /// properties except HasAnyDifferenceTotalPrice return false because TargetOverviewValues
        /// is null.
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionPriceRow priceRow)
        {
            SourceTabName = CompareRecipeOverviewSourceTab.Price.Name;
            SourceTotalPrice = priceRow.SourceTotalPrice;
            TargetTotalPrices = priceRow.TargetTotalPrices;
            SetHierarchicalKey();
        }
        /// <summary>
        /// The tab name comes from the caller instead of being fixed. It is stored in SourceTabName
        /// and also passed to every value wrapper, source and targets alike.
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionExternalConstraintRow externalConstraintRow, string sourceTab, int numberOfDecimals)
        {
            SourceTabName = sourceTab;
            NumberOfDecimals = numberOfDecimals;
            Id = externalConstraintRow.Id;
            Code = externalConstraintRow.Code;
            Description = externalConstraintRow.Description;
            ExtendedDescription = externalConstraintRow.ExtendedDescription;
            SourceOverviewValue = new CompareRecipeDimensionOverviewValue(externalConstraintRow.SourceExternalConstraintValue, sourceTab);
            TargetOverviewValues = externalConstraintRow.TargetExternalConstraintValues.ToDictionary(kv => kv.Key, kv => new CompareRecipeDimensionOverviewValue(kv.Value, sourceTab));
            SetHierarchicalKey();
        }
        /// <summary>
        /// Builds its keys directly instead of calling SetHierarchicalKey. The four list ids must
        /// be assigned before the key is joined, and QuidRuleName must be set before the value
        /// wrappers that receive it are created.
        /// </summary>
        public CompareRecipeDimensionOverviewRow(CompareRecipeDimensionDeclarationRow declarationRow, int numberOfDecimals)
        {
            // Setting the tab first makes LayoutComponentToken return a token once the list ids
            // below are set.
            SourceTabName = CompareRecipeOverviewSourceTab.Declaration.Name;
            NumberOfDecimals = numberOfDecimals;
            IsHierarchical = true;
            LabelDefinitionId = declarationRow.LabelDefinitionId;
            DeclarationSetId = declarationRow.DeclarationSetId;
            LayoutComponentId = declarationRow.LayoutComponentId;
            AlternativeSetId = declarationRow.AlternativeSetId;
            // The row's own key from the declaration row is followed by the label definition,
            // declaration set, alternative set and layout component ids. For example, a key "A"
            // with ids 1, 2, null and 4 gives "A", sep, "1", sep, "2", sep, an empty segment, sep,
            // "4".
            HierarchicalKey = string.Join(Constants.DOMAINKEYSEPARATOR, declarationRow.HierarchicalKey, LabelDefinitionId, DeclarationSetId, AlternativeSetId, LayoutComponentId);
            // A non-null parent key gets the same label, declaration set, alternative set and layout
            // component suffix as the row's own key. As a result, a child's parent key equals its
            // parent's key only when both rows come from the same label, set, alternative and
            // layout component.
            ParentHierarchicalKey = declarationRow.ParentHierarchicalKey == null ? null : string.Join(Constants.DOMAINKEYSEPARATOR, declarationRow.ParentHierarchicalKey, LabelDefinitionId, DeclarationSetId, AlternativeSetId, LayoutComponentId);
            // Declaration rows store the material id in Id. Here Id is not part of the key,
            // because the key is built above instead of by SetHierarchicalKey.
            Id = declarationRow.MaterialId;
            MaterialTypeName = declarationRow.MaterialTypeName;
            Description = declarationRow.Description;
            FullAllergenHighlight = declarationRow.FullAllergenHighlight;
            QuidRuleName = declarationRow.QuidRuleName;
            SourceOverviewValue = new CompareRecipeDimensionOverviewValue(declarationRow.SourceDeclarationValue, QuidRuleName);
            TargetOverviewValues = declarationRow.TargetDeclarationValues.ToDictionary(kv => kv.Key, kv => new CompareRecipeDimensionOverviewValue(kv.Value, QuidRuleName));
        }
        /// <summary>
        /// Returns null for every tab except Declaration. For declaration rows it builds the label
        /// from the resolved list objects, and any list object that cannot be resolved passes null
        /// for its code and description.
        /// </summary>
        public NorrorelTranslateToken LayoutComponentToken
        {
            get
            {
                // An ordinal string comparison against the enum's name, so the match depends on
                // the exact name string stored in SourceTabName.
                if (SourceTabName != CompareRecipeOverviewSourceTab.Declaration.Name)
                {
                    return null;
                }

                // Passes six parameters in a fixed order: label definition code and description,
                // declaration set description, layout component code and description, and an empty
                // string last. The alternative set is not used, which is why AlternativeSetId's
                // setter does not notify this property.
                return BestmixToken.UILabel_RecipeDeviationOverviewLayoutComponentLabel.WithParams(LabelDefinition?.Code,
                                                                                                      LabelDefinition?.DescriptionOrNoDescription,
                                                                                                      (DeclarationSet?.DescriptionOrNoDescription),
                                                                                                      LayoutComponent?.Code,
                                                                                                      LayoutComponent?.DescriptionOrNoDescription,
                                                                                                      string.Empty);
            }
        }
        private bool _fullAllergenHighlight;
        public bool FullAllergenHighlight
        {
            get => _fullAllergenHighlight;
            set
            {
                if (_fullAllergenHighlight == value)
                {
                    return;
                }

                _fullAllergenHighlight = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Passed to each declaration value wrapper when the row is built, so changing it later
        /// leaves the existing SourceOverviewValue and TargetOverviewValues unchanged.
        /// </summary>
        private string _quidRuleName;
        public string QuidRuleName
        {
            get => _quidRuleName;
            set
            {
                if (string.Equals(_quidRuleName, value))
                {
                    return;
                }

                _quidRuleName = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Changing this id changes the resolved LabelDefinition and the token text built from it,
        /// so both are notified along with the id itself.
        /// </summary>
        private int? _labelDefinitionId;
        public int? LabelDefinitionId
        {
            get => _labelDefinitionId;
            set
            {
                if (_labelDefinitionId == value)
                {
                    return;
                }

                _labelDefinitionId = value;
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Resolved through the inherited GetListObject on every read. Only the id is serialized,
        /// because the object itself is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId, true);
        private int? _declarationSetId;
        public int? DeclarationSetId
        {
            get => _declarationSetId;
            set
            {
                if (_declarationSetId == value)
                {
                    return;
                }

                // The declaration set description is part of LayoutComponentToken, so the token is
                // notified along with the resolved set.
                _declarationSetId = value;
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange();
            }
        }
        [JsonIgnore]
        public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);
        private int? _alternativeSetId;
        public int? AlternativeSetId
        {
            get => _alternativeSetId;
            set
            {
                if (_alternativeSetId == value)
                {
                    return;
                }

                // Notifies only AlternativeSet, because LayoutComponentToken does not read the
                // alternative set.
                _alternativeSetId = value;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange();
            }
        }
        [JsonIgnore]
        public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId, true);
        private int? _LayoutComponentId;
        public int? LayoutComponentId
        {
            get => _LayoutComponentId;
            set
            {
                if (_LayoutComponentId == value)
                {
                    return;
                }

                // The layout component's code and description appear in LayoutComponentToken, so
                // the token is notified here as well.
                _LayoutComponentId = value;
                NotifyOfPropertyChange(nameof(LayoutComponent));
                NotifyOfPropertyChange(nameof(LayoutComponentToken));
                NotifyOfPropertyChange();
            }
        }
        [JsonIgnore]
        public ListLayoutComponent LayoutComponent => GetListObject<ListLayoutComponent>(LayoutComponentId, true);
        /// <summary>
        /// True when the source value has at least one priority or any target value does. With no
        /// source value and a null target dictionary, both tests fall through and the result is
        /// false.
        /// </summary>
        public bool HasPriorities
        {
            get
            {
                // The source side checks for null before calling Any. The target side relies on ?.
                // plus "== true", so a null dictionary gives null, which compares unequal to true.
                // For example, a null source, target 1 with no priorities and target 2 with one
                // priority give true.
                if ((SourceOverviewValue?.Priorities != null && SourceOverviewValue.Priorities.Any()) ||
                        (TargetOverviewValues?.Values.Any(x => x.Priorities.Any()) == true))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Every HasAnyTarget* property follows this pattern. A null or empty dictionary gives
        /// false, and otherwise the result is true as soon as one target has the given nullable
        /// field set.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyTargetAbsoluteMain => TargetOverviewValues?.Values.Any(x => x.VisualAmountAbsoluteMain.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetPercentageMain => TargetOverviewValues?.Values.Any(x => x.VisualAmountPercentageMain.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetMinimum => TargetOverviewValues?.Values.Any(x => x.VisualMinimum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetMaximum => TargetOverviewValues?.Values.Any(x => x.VisualMaximum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetLowerLimit => TargetOverviewValues?.Values.Any(x => x.VisualLowerLimit.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetUpperLimit => TargetOverviewValues?.Values.Any(x => x.VisualUpperLimit.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetSwingMinimum => TargetOverviewValues?.Values.Any(x => x.VisualSwingMinimum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetSwingMaximum => TargetOverviewValues?.Values.Any(x => x.VisualSwingMaximum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetValue => TargetOverviewValues?.Values.Any(x => x.Value.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetTarget => TargetOverviewValues?.Values.Any(x => x.Target.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetNonWater => TargetOverviewValues?.Values.Any(x => x.NonWater.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetRehydratedValue => TargetOverviewValues?.Values.Any(x => x.RehydratedValue.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetRehydratedMinimum => TargetOverviewValues?.Values.Any(x => x.RehydratedMinimum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetRehydratedMaximum => TargetOverviewValues?.Values.Any(x => x.RehydratedMaximum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetNonWaterValue => TargetOverviewValues?.Values.Any(x => x.NonWaterValue.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetNonWaterValueMinimum => TargetOverviewValues?.Values.Any(x => x.NonWaterValueMinimum.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyTargetNonWaterValueMaximum => TargetOverviewValues?.Values.Any(x => x.NonWaterValueMaximum.HasValue) == true;
        /// <summary>
        /// The caller passes one visibility flag per overview column, and each flag is paired with
        /// the value that column shows. Evaluation stops at the first visible column that has data.
        /// A row with data only in hidden columns returns false.
        /// </summary>
        public bool HasAnyValues(bool isIngoingWeightVisible,
                                 bool isPercentBatchVisible,
                                 bool isValueVisible,
                                 bool isTargetVisible,
                                 bool isIngoingWeightRatioVisible,
                                 bool isIngredientsUsedVisible,
                                 bool isMinimumVisible,
                                 bool isMaximumVisible,
                                 bool isLowerLimitVisible,
                                 bool isUpperLimitVisible,
                                 bool isSwingMinVisible,
                                 bool isSwingMaxVisible,
                                 bool isPriceVisible,
                                 bool isPercentRehydratedVisible,
                                 bool isPercentNonWaterVisible,
                                 bool isNonWaterRehydratedMinVisible,
                                 bool isNonWaterRehydratedMaxVisible,
                                 bool isPercentNonWaterValueVisible,
                                 bool isNonWaterValueMinVisible,
                                 bool isNonWaterValueMaxVisible)
        {
            // Most columns count when either the source or any target has a value. The ingoing
            // weight ratio and ingredients used columns look only at the source, and price looks
            // only at SourceTotalPrice. For example, a composition row with only isPriceVisible
            // true returns false, because only price rows set SourceTotalPrice.
            if ((isIngoingWeightVisible && (SourceOverviewValue?.VisualAmountAbsoluteMain.HasValue == true || HasAnyTargetAbsoluteMain)) ||
                (isPercentBatchVisible && (SourceOverviewValue?.VisualAmountPercentageMain.HasValue == true || HasAnyTargetPercentageMain)) ||
                (isValueVisible && (SourceOverviewValue?.Value.HasValue == true || HasAnyTargetValue)) ||
                (isTargetVisible && (SourceOverviewValue?.Target.HasValue == true || HasAnyTargetTarget)) ||
                (isIngoingWeightRatioVisible && (SourceOverviewValue?.VisualAmountAbsoluteRatio.HasValue == true)) ||
                (isIngredientsUsedVisible && (SourceOverviewValue?.IngredientsUsed.HasValue == true)) ||
                (isMinimumVisible && (SourceOverviewValue?.VisualMinimum.HasValue == true || HasAnyTargetMinimum)) ||
                (isMaximumVisible && (SourceOverviewValue?.VisualMaximum.HasValue == true || HasAnyTargetMaximum)) ||
                (isLowerLimitVisible && (SourceOverviewValue?.VisualLowerLimit.HasValue == true || HasAnyTargetLowerLimit)) ||
                (isUpperLimitVisible && (SourceOverviewValue?.VisualUpperLimit.HasValue == true || HasAnyTargetUpperLimit)) ||
                (isSwingMinVisible && (SourceOverviewValue?.VisualSwingMinimum.HasValue == true || HasAnyTargetSwingMinimum)) ||
                (isSwingMaxVisible && (SourceOverviewValue?.VisualSwingMaximum.HasValue == true || HasAnyTargetSwingMaximum)) ||
                (isPriceVisible && SourceTotalPrice.HasValue) ||
                (isPercentRehydratedVisible && (SourceOverviewValue?.RehydratedValue.HasValue == true || HasAnyTargetRehydratedValue)) ||
                (isPercentNonWaterVisible && (SourceOverviewValue?.NonWater.HasValue == true || HasAnyTargetNonWater)) ||
                (isNonWaterRehydratedMinVisible && (SourceOverviewValue?.RehydratedMinimum.HasValue == true || HasAnyTargetRehydratedMinimum)) ||
                (isNonWaterRehydratedMaxVisible && (SourceOverviewValue?.RehydratedMaximum.HasValue == true || HasAnyTargetRehydratedMaximum)) ||
                (isPercentNonWaterValueVisible && (SourceOverviewValue?.NonWaterValue.HasValue == true || HasAnyTargetNonWaterValue)) ||
                (isNonWaterValueMinVisible && (SourceOverviewValue?.NonWaterValueMinimum.HasValue == true || HasAnyTargetNonWaterValueMinimum)) ||
                (isNonWaterValueMaxVisible && (SourceOverviewValue?.NonWaterValueMaximum.HasValue == true || HasAnyTargetNonWaterValueMaximum)))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Differences exist only per target, so every HasAnyDifference* property scans the target
        /// values alone. A null dictionary gives false, just as it does for the target properties.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyDifferenceAbsoluteMain => TargetOverviewValues?.Values.Any(x => x.VisualAmountAbsoluteMainDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceAbsoluteRatio => TargetOverviewValues?.Values.Any(x => x.VisualAmountAbsoluteRatioDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferencePercentageMain => TargetOverviewValues?.Values.Any(x => x.VisualAmountPercentageMainDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceMinimum => TargetOverviewValues?.Values.Any(x => x.VisualMinimumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceMaximum => TargetOverviewValues?.Values.Any(x => x.VisualMaximumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceLowerLimit => TargetOverviewValues?.Values.Any(x => x.VisualLowerLimitDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceUpperLimit => TargetOverviewValues?.Values.Any(x => x.VisualUpperLimitDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceSwingMinimum => TargetOverviewValues?.Values.Any(x => x.VisualSwingMinimumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceSwingMaximum => TargetOverviewValues?.Values.Any(x => x.VisualSwingMaximumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceValue => TargetOverviewValues?.Values.Any(x => x.ValueDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceTarget => TargetOverviewValues?.Values.Any(x => x.TargetDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceNonWater => TargetOverviewValues?.Values.Any(x => x.NonWaterDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceRehydratedValue => TargetOverviewValues?.Values.Any(x => x.RehydratedValueDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceRehydratedMinimum => TargetOverviewValues?.Values.Any(x => x.RehydratedMinimumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceRehydratedMaximum => TargetOverviewValues?.Values.Any(x => x.RehydratedMaximumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceNonWaterValue => TargetOverviewValues?.Values.Any(x => x.NonWaterValueDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceNonWaterValueMinimum => TargetOverviewValues?.Values.Any(x => x.NonWaterValueMinimumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceNonWaterValueMaximum => TargetOverviewValues?.Values.Any(x => x.NonWaterValueMaximumDifference.HasValue) == true;
        [JsonIgnore]
        public bool HasAnyDifferenceIngredientsUsed => TargetOverviewValues?.Values.Any(x => x.IngredientsUsedDifference.HasValue) == true;
        /// <summary>
        /// The only difference check over TargetTotalPrices, so it is true only for price rows
        /// whose target prices carry a difference.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyDifferenceTotalPrice => TargetTotalPrices?.Values.Any(x => x.TotalPriceDifference.HasValue) == true;
        /// <summary>
        /// Takes the same flags in the same order as HasAnyValues, so a caller can pass one
        /// argument list to both. Unlike HasAnyValues, it reads only difference properties. For
        /// example, ingredients used counts here when any target has a difference, even though
        /// HasAnyValues checks only the source for that column.
        /// </summary>
        public bool HasAnyDifferences(bool isIngoingWeightVisible,
                                      bool isPercentBatchVisible,
                                      bool isValueVisible,
                                      bool isTargetVisible,
                                      bool isIngoingWeightRatioVisible,
                                      bool isIngredientsUsedVisible,
                                      bool isMinimumVisible,
                                      bool isMaximumVisible,
                                      bool isLowerLimitVisible,
                                      bool isUpperLimitVisible,
                                      bool isSwingMinVisible,
                                      bool isSwingMaxVisible,
                                      bool isPriceVisible,
                                      bool isPercentRehydratedVisible,
                                      bool isPercentNonWaterVisible,
                                      bool isNonWaterRehydratedMinVisible,
                                      bool isNonWaterRehydratedMaxVisible,
                                      bool isPercentNonWaterValueVisible,
                                      bool isNonWaterValueMinVisible,
                                      bool isNonWaterValueMaxVisible)
        {
            // Stops at the first visible column with a difference. When every flag is false, the
            // result is false whatever the data.
            if ((isIngoingWeightVisible && (HasAnyDifferenceAbsoluteMain)) ||
                (isPercentBatchVisible && (HasAnyDifferencePercentageMain)) ||
                (isValueVisible && (HasAnyDifferenceValue)) ||
                (isTargetVisible && (HasAnyDifferenceTarget)) ||
                (isIngoingWeightRatioVisible && (HasAnyDifferenceAbsoluteRatio)) ||
                (isIngredientsUsedVisible && (HasAnyDifferenceIngredientsUsed)) ||
                (isMinimumVisible && (HasAnyDifferenceMinimum)) ||
                (isMaximumVisible && (HasAnyDifferenceMaximum)) ||
                (isLowerLimitVisible && (HasAnyDifferenceLowerLimit)) ||
                (isUpperLimitVisible && (HasAnyDifferenceUpperLimit)) ||
                (isSwingMinVisible && (HasAnyDifferenceSwingMinimum)) ||
                (isSwingMaxVisible && (HasAnyDifferenceSwingMaximum)) ||
                (isPriceVisible && (HasAnyDifferenceTotalPrice)) ||
                (isPercentRehydratedVisible && (HasAnyDifferenceRehydratedValue)) ||
                (isPercentNonWaterVisible && (HasAnyDifferenceNonWater)) ||
                (isNonWaterRehydratedMinVisible && (HasAnyDifferenceRehydratedMinimum)) ||
                (isNonWaterRehydratedMaxVisible && (HasAnyDifferenceRehydratedMaximum)) ||
                (isPercentNonWaterValueVisible && (HasAnyDifferenceNonWaterValue)) ||
                (isNonWaterValueMinVisible && (HasAnyDifferenceNonWaterValueMinimum)) ||
                (isNonWaterValueMaxVisible && (HasAnyDifferenceNonWaterValueMaximum)))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// View state that no constructor sets, so every row starts with false.
        /// </summary>
        private bool isValuesParentShown;
        public bool IsValuesParentShown
        {
            get => isValuesParentShown;
            set
            {
                if (isValuesParentShown == value)
                {
                    return;
                }

                isValuesParentShown = value;
                NotifyOfPropertyChange();
            }
        }
        /// <summary>
        /// Kept separate from IsValuesParentShown, so the values and difference parents can be
        /// shown independently.
        /// </summary>
        private bool isDifferenceParentShown;
        public bool IsDifferenceParentShown
        {
            get => isDifferenceParentShown;
            set
            {
                if (isDifferenceParentShown == value)
                {
                    return;
                }

                isDifferenceParentShown = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
