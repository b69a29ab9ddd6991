/*
 * Describes one solver column: the material or entity behind it, its place in the entity and base
 * id trees, its analysis, contract, constraint settings and flags, and its solver variable. The
 * constructor fixes most values and derives MaterialTypedId, its group id and DeclarationKey.
 * Pricing, evaporation, phytase and occurrence values stay settable. SolverModel collects these
 * columns from committed sub-models and groups them by MappedDimensionId and MainEntityTypedId.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Domain.Dtos.Solver;

public class SolverColumn
{
    /// <summary>
    /// The MaterialConstraint's material id when there is one, otherwise EntityTypedId.
    /// </summary>
    public NorrorelTypedId MaterialTypedId { get; }

    //wordt gebruik om een ingredient te groeperen voor het aanmaken van een ingredientenlijst;
    //ingredienten met een andere ingredient group key, moeten in aparte regels van ingredienten lijst komen;
    public NorrorelTypedId MaterialTypedIdGroup { get; }

    /// <summary>
    /// Pipe-separated path built from the entity tree past its first entry, ending in
    /// MaterialTypedIdGroup.
    /// </summary>
    public string DeclarationKey { get; }

    //ingredient or formula id
    public NorrorelTypedId FirstLevelEntityTypedId { get; }
    public int? MappedDimensionId { get; }

    //top-level formula, ingredient or mixtype, zonder include of include item
    public NorrorelTypedId MainEntityTypedId { get; }

    public NorrorelTypedId EntityTypedId { get; }

    public NorrorelTypedId BaseTypedId { get; }

    public NorrorelTypedId TopFixedTypedId { get; }

    public string TopFixedTree { get; }

    public double FixedAmount { get; }

    public int SiteId { get; }

    public List<Tuple<string, NorrorelTypedId>> EntityIdTree { get; }
    public List<Tuple<string, NorrorelTypedId>> BaseIdTree { get; }

    /// <summary>
    /// Matches a whole tuple: Tuple equality compares both parts, so the string must match exactly.
    /// EntityIdTree must not be null.
    /// </summary>
    public bool UsedByEntity(string parentFormulaIds, NorrorelTypedId formulaId)
    {
        return EntityIdTree.Contains(new Tuple<string, NorrorelTypedId>(parentFormulaIds, formulaId));
    }

    public AnalysisValueCollection MaterialAnalysis { get; }
    public Contract Contract { get; }
    public bool UseSupply { get; }
    public bool Evaporate { get; }

    public bool HasEvaporationTill { get; }

    public bool HasTotalOnSub { get; }
    public MaterialConstraint MaterialConstraint { get; }
    public MainMaterialConstraint MainMaterialConstraint { get; }
    public bool IsConcentrate { get; }
    public bool IsFixed { get; }
    public bool IsFixedFormula { get; }
    public bool HasHistoricalPrice { get; }
    public bool IsBlocked { get; }

    public eConstraintAsBound ConstraintAsBound { get; }

    public SolverVariable SolverVariable { get; }

    public double Factor { get; }
    public double PriceCorrection { get; set; }
    public double ExtraCosts { get; set; }
    public bool NotAppliedAddedCostBecauseNoPrice { get; set; }
    public Dictionary<NorrorelTypedId, double> EvaporationFactors { get; set; }

    public bool IsSlack { get; }

    public List<PhytaseColumn> PhytaseColumns { get; set; }
    public int? PhytateNutrientId { get; set; }
    public double? PhytateMaximumUse { get; set; }
    public double? AverageInclusion { get; set; }

    /// <summary>
    /// Where the column sits among the occurrences of a recipe that occurs several times, used to
    /// equalize those occurrences.
    /// </summary>
    public string LocalReference { get; set; }
    public NorrorelTypedId ParentFormulaTypedId { get; set; }
    public int MinimumNumberOfOccurrences { get; set; }
    public (NorrorelTypedId formulaTypedId, double? exactTotalAmount, double? minimumAmount, double? maximumAmount, double? factor, int? minimumNumberOfOccurrences) ChildConstraints { get; set; }

    /// <summary>
    /// Values are No 0, NormalConstraint 1, FixedConstraint 2 and LB 3. An alias equals its target,
    /// so the two names can't both be case labels in one switch.
    /// </summary>
    public enum eConstraintAsBound
    {
        No,
        NormalConstraint,
        FixedConstraint,
        // Names the business layer uses for these members (aliases of the members above) and its further kinds.
        LB = 3,
        None = No,
        Na = No,
        EQ = FixedConstraint,
        LowerUpper = NormalConstraint,
        Bound = NormalConstraint,
    }

    /// <summary>
    /// Keeps lists, dictionaries and the analysis by reference. entityIdTree must be non-null, and
    /// mainEntity must be non-null whenever a tree entry after the first is a product or an include
    /// with a negative Id.
    /// </summary>
    public SolverColumn(ICanOptimize mainEntity, NorrorelTypedId firstLevelEntityTypedId,
        NorrorelTypedId mainEntityTypedId, int? mappedDimensionId, NorrorelTypedId entityTypedId, NorrorelTypedId baseTypedId, NorrorelTypedId topFixedTypedId, string topFixedTree,
        double fixedAmount, int siteId, List<Tuple<string, NorrorelTypedId>> entityIdTree, List<Tuple<string, NorrorelTypedId>> baseIdTree,
        AnalysisValueCollection materialAnalysis, bool useSupply, bool evaporate, bool hasEvaporationTill, MaterialConstraint materialConstraint,
        MainMaterialConstraint mainMaterialConstraint, Contract contract, bool isConcentrate, bool isFixed, bool isFixedFormula, bool hasHistoricalPrice,
        bool isBlocked, bool hasTotalOnSub, eConstraintAsBound constraintAsBound,
        SolverVariable solverVariable, double factor, Dictionary<NorrorelTypedId, double> evaporationFactors, bool isSlack,
        Func<NorrorelTypedId, NorrorelTypedId> determineMaterialTypedIdGroup)
    {
        // A MaterialConstraint whose MaterialTypedId is null falls back as if there were no
        // constraint. Without a delegate or a constraint id, the group is MaterialTypedId itself.
        var materialTypedId = materialConstraint?.MaterialTypedId;
        MaterialTypedId = materialTypedId ?? entityTypedId;
        if (materialTypedId != null && determineMaterialTypedIdGroup != null)
        {
            MaterialTypedIdGroup = determineMaterialTypedIdGroup(materialTypedId);
        }
        else
        {
            MaterialTypedIdGroup = MaterialTypedId;
        }
        FirstLevelEntityTypedId = firstLevelEntityTypedId;
        MainEntityTypedId = mainEntityTypedId;
        MappedDimensionId = mappedDimensionId;
        EntityTypedId = entityTypedId;
        BaseTypedId = baseTypedId;
        TopFixedTypedId = topFixedTypedId;
        TopFixedTree = topFixedTree;
        FixedAmount = fixedAmount;
        SiteId = siteId;
        EntityIdTree = entityIdTree;
        BaseIdTree = baseIdTree;
        MaterialAnalysis = materialAnalysis;
        Contract = contract;
        UseSupply = useSupply;
        Evaporate = evaporate;
        HasEvaporationTill = hasEvaporationTill;
        MaterialConstraint = materialConstraint;
        MainMaterialConstraint = mainMaterialConstraint;
        IsConcentrate = isConcentrate;
        IsFixed = isFixed;
        IsFixedFormula = isFixedFormula;
        HasHistoricalPrice = hasHistoricalPrice;
        IsBlocked = isBlocked;
        HasTotalOnSub = hasTotalOnSub;
        ConstraintAsBound = constraintAsBound;
        SolverVariable = solverVariable;
        Factor = factor;
        EvaporationFactors = evaporationFactors;
        IsSlack = isSlack;

        // Every tree id after the first goes through ReplaceMaterialType before its string form is
        // joined with pipes.
        DeclarationKey = String.Join("|", EntityIdTree.Skip(1).Select(x => ReplaceMaterialType(mainEntity, x.Item2).ToString()));
        // Example: the tree (r, A), (p, B), (q, C) with group G gives B|C and then |B|C|G, where B
        // and C are the replaced ids. A tree of zero or one entries gives |G.
        DeclarationKey = $"{(String.IsNullOrWhiteSpace(DeclarationKey) ? "" : "|" + DeclarationKey)}|{MaterialTypedIdGroup}";
    }

    /// <summary>
    /// A product becomes a ProductMaster id built from the found entity's ProductMasterId; an
    /// include becomes the same domain type with the found CloneFromId. Ids that don't qualify or
    /// aren't found, and includes with CloneFromId 0, come back unchanged.
    /// </summary>
    private static NorrorelTypedId ReplaceMaterialType(ICanOptimize mainEntity, NorrorelTypedId materialTypedId)
    {
        // && binds tighter than ||, so a product qualifies at any Id and an include only with a
        // negative Id: include 7 is skipped, include -7 is looked up.
        if (materialTypedId.IsProduct() || materialTypedId.IsInclude() && materialTypedId.Id < 0)
        {
            var mainEntityIncludeOrProduct = mainEntity.GetSelfOrInclude(materialTypedId);
            if (mainEntityIncludeOrProduct != null)
            {
                if (materialTypedId.IsProduct())
                {
                    materialTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductMaster, mainEntityIncludeOrProduct.ProductMasterId);
                }
                else if (mainEntityIncludeOrProduct.CloneFromId != 0)
                {
                    materialTypedId = NorrorelTypedId.Create(materialTypedId.DomainTypeName, mainEntityIncludeOrProduct.CloneFromId);
                }
            }
        }

        return materialTypedId;
    }
}
