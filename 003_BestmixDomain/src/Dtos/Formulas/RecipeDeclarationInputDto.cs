/*
 * Carries one composition row into recipe declaration processing. It holds the material and its
 * id, the row's place in the composition hierarchy, its percentage, declaration values,
 * declaration method and declaration choices, plus per-site amounts and dry matter. It derives
 * from BlobValue and builds its DomainKey from MaterialTypeName, Id and, when a Parent is set, the
 * parent's HierarchicalId. Setters skip unchanged values and call NotifyOfPropertyChange for the
 * property and for the key and flags computed from it. ShouldProcessIngredientDeclaration combines
 * IsDeclaredIngredient with IsFormulaDeclaredAsProductRow, which in turn depends on
 * MaterialTypeName and DeclarationIngredientId.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

public class RecipeDeclarationInputDto : BlobValue
{
    private int _id;
    private string _materialTypeName;
    private HierarchicalCompositionItem _parent;
    private List<HierarchicalCompositionItem> _parents;
    /// <summary>
    /// Starts at 0, not null, so VisualPercentage reads 0 on a new row.
    /// </summary>
    private double? _ingredientPercentageValue = 0;
    /// <summary>
    /// Starts as an empty list, so Declaration is not null until null is assigned.
    /// </summary>
    private List<IngredientDeclarationValue> _ingredientDeclarationValue = [];
    private int? _declarationIngredientId;
    private int? _declarationMethodId;
    private string _declareAsName;
    private string _percentageCalculationName;
    private bool _recalculate;
    private bool _simpleRow;
    private bool _isDeclaredIngredient;
    private bool _isIngredientDeclaredAsProductValue;
    private HierarchicalCompositionItem _consolidationParent;
    private bool _declarationIsFormulaAsIngredient;
    private double? _rehydrationFactor;
    private Dictionary<int, InfoPerSite> _ingredientInfoBySiteId = [];

    /// <summary>
    /// Including the parent's HierarchicalId gives the same material a distinct key under each
    /// parent it appears beneath. With Parent null, the key uses only material type and id, and
    /// Parents takes no part in the key.
    /// </summary>
    public override string DomainKey =>
        Parent != null ? CreateDomainKey(MaterialTypeName, Id, Parent.HierarchicalId) : CreateDomainKey(MaterialTypeName, Id);

    [DomainKeyField(1)]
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
            // DomainKey and MaterialTypedId are built from Id, so both are announced with it.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    [DomainKeyField(2)]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // The comparison ignores case, so a change only in letter case is dropped and the
            // stored name keeps its old casing, even though IsFormulaDeclaredAsProductRow compares
            // names case-sensitively.
            if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(IsFormulaDeclaredAsProductRow));
            NotifyOfPropertyChange(nameof(ShouldProcessIngredientDeclaration));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    public HierarchicalCompositionItem Parent
    {
        get => _parent;
        set
        {
            if (Equals(_parent, value))
            {
                return;
            }

            _parent = value;

            // Only Parent feeds DomainKey, which is why this setter notifies it and the Parents
            // setter does not.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Parent));
        }
    }

    public List<HierarchicalCompositionItem> Parents
    {
        get => _parents;
        set
        {
            if (Equals(_parents, value))
            {
                return;
            }

            _parents = value;
            NotifyOfPropertyChange(nameof(Parents));
        }
    }

    public double? Percentage
    {
        get => _ingredientPercentageValue;
        set
        {
            if (Equals(_ingredientPercentageValue, value))
            {
                return;
            }

            _ingredientPercentageValue = value;
            NotifyOfPropertyChange(nameof(VisualPercentage));
            NotifyOfPropertyChange(nameof(Percentage));
        }
    }

    [JsonIgnore]
    public double? VisualPercentage => Percentage * 100;

    public List<IngredientDeclarationValue> Declaration
    {
        get => _ingredientDeclarationValue;
        set
        {
            // This is a reference comparison, as List<T> does not override Equals. A new list with
            // equal items still notifies, and edits inside the current list do not.
            if (Equals(_ingredientDeclarationValue, value))
            {
                return;
            }

            _ingredientDeclarationValue = value;
            NotifyOfPropertyChange(nameof(Declaration));
        }
    }

    public int? DeclarationMethodId
    {
        get => _declarationMethodId;
        set
        {
            if (Equals(_declarationMethodId, value))
            {
                return;
            }

            _declarationMethodId = value;
            NotifyOfPropertyChange(nameof(DeclarationMethodId));
        }
    }


    public string DeclareAsName
    {
        get => _declareAsName;

        set
        {
            if (string.Equals(_declareAsName, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _declareAsName = value;

            NotifyOfPropertyChange(nameof(DeclareAsName));
        }
    }

    public string CalculationOfPercentageName
    {
        get => _percentageCalculationName;

        set
        {
            if (string.Equals(_percentageCalculationName, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _percentageCalculationName = value;

            NotifyOfPropertyChange(nameof(CalculationOfPercentageName));
        }
    }

    public bool Recalculate
    {
        get => _recalculate;
        set
        {
            if (_recalculate == value)
            {
                return;
            }

            _recalculate = value;
            NotifyOfPropertyChange(nameof(Recalculate));
        }
    }

    public bool SimpleRow
    {
        get => _simpleRow;

        set
        {
            if (_simpleRow == value)
            {
                return;
            }

            _simpleRow = value;
            NotifyOfPropertyChange(nameof(SimpleRow));
        }
    }

    public bool IsDeclaredIngredient
    {
        get => _isDeclaredIngredient;
        set
        {
            if (_isDeclaredIngredient == value)
            {
                return;
            }

            _isDeclaredIngredient = value;
            // ShouldProcessIngredientDeclaration reads this flag, so it is announced alongside.
            NotifyOfPropertyChange(nameof(ShouldProcessIngredientDeclaration));
            NotifyOfPropertyChange(nameof(IsDeclaredIngredient));
        }
    }

    public bool IsIngredientDeclaredAsProduct
    {
        get => _isIngredientDeclaredAsProductValue;
        set
        {
            if (_isIngredientDeclaredAsProductValue == value)
            {
                return;
            }

            _isIngredientDeclaredAsProductValue = value;
            NotifyOfPropertyChange(nameof(IsIngredientDeclaredAsProduct));
        }
    }

    [CanBeNull]
    public HierarchicalCompositionItem ConsolidationParent
    {
        get => _consolidationParent;
        set
        {
            if (Equals(_consolidationParent, value))
            {
                return;
            }

            _consolidationParent = value;
            NotifyOfPropertyChange(nameof(ConsolidationParent));
        }
    }

    public int? DeclarationIngredientId
    {
        get => _declarationIngredientId;
        set
        {
            if (Equals(_declarationIngredientId, value))
            {
                return;
            }

            _declarationIngredientId = value;
            // Both derived flags depend on whether this id has a value, so they are announced with
            // it.
            NotifyOfPropertyChange(nameof(IsFormulaDeclaredAsProductRow));
            NotifyOfPropertyChange(nameof(ShouldProcessIngredientDeclaration));
            NotifyOfPropertyChange(nameof(DeclarationIngredientId));
        }
    }

    [JsonIgnore]
    public bool ShouldProcessIngredientDeclaration => !IsDeclaredIngredient && !IsFormulaDeclaredAsProductRow;

    [JsonIgnore]
    public bool IsFormulaDeclaredAsProductRow => MaterialTypeName switch
    {
        _ when MaterialTypeName != BestmixDomainType.Ingredient.Name => DeclarationIngredientId.HasValue,
        _ => false
    };

    /// <summary>
    /// This is set to true when the given row has requested to be declared as an ingredient. A product/sub-recipe/ingredient can be declared as an ingredient
    /// </summary>
    public bool IsFormulaDeclaredAsIngredientRow
    {
        get => _declarationIsFormulaAsIngredient;
        // Unlike IsFormulaDeclaredAsProductRow, this flag is stored rather than derived, and no
        // other member here reads it, so the setter announces only itself.
        set
        {
            if (_declarationIsFormulaAsIngredient == value)
            {
                return;
            }

            _declarationIsFormulaAsIngredient = value;
            NotifyOfPropertyChange(nameof(IsFormulaDeclaredAsIngredientRow));
        }
    }

    public double? RehydrationFactor
    {
        get => _rehydrationFactor;
        set
        {
            if (Equals(_rehydrationFactor, value))
            {
                return;
            }

            _rehydrationFactor = value;
            NotifyOfPropertyChange(nameof(RehydrationFactor));
        }
    }

    /// <summary>
    /// Keyed by site id; it starts as an empty dictionary, so a new row can be queried without a
    /// null check.
    /// </summary>
    public Dictionary<int, InfoPerSite> IngredientInfoBySiteId
    {
        get => _ingredientInfoBySiteId;
        set
        {
            if (Equals(_ingredientInfoBySiteId, value))
            {
                return;
            }

            _ingredientInfoBySiteId = value;
            NotifyOfPropertyChange(nameof(IngredientInfoBySiteId));
        }
    }

    /// <summary>
    /// Per-site figures for the row's material. The constructor sets both values to 0, so a fresh
    /// entry reads 0 rather than null.
    /// </summary>
    public class InfoPerSite
    {
        public InfoPerSite()
        {
            IngredientAmountOnSite = 0;
            DryMatterValue = 0;
        }

        public double? IngredientAmountOnSite { get; set; }

        public double? DryMatterValue { get; set; }
    }
}
