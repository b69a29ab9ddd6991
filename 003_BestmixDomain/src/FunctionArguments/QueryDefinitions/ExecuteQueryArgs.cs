/*
 * Argument and response types for running query definitions. Each Execute…QueryArgs class wraps
 * one filter DTO for one entity kind in a get-only property set by the constructor, so running a
 * different filter means building a new argument. ExecuteQueryResponse carries a flat list of ids.
 * ExecuteUsedInRecipeQueryResult and FormulaPushFrameworkQueryResponse carry richer results. The
 * two push framework argument types add framework-specific inputs next to their filters.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Label;
using Bestmix.Domain.Dtos.QueryDefinitions.PackagingMaterial;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication;
using Bestmix.Domain.Dtos.QueryDefinitions.ProductMaster;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Sample;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;

namespace Bestmix.Domain.FunctionArguments.QueryDefinitions;

/// <summary>
/// Wraps a RecipeFilter; the filter cannot be replaced after construction.
/// </summary>
public class ExecuteRecipeQueryArgs : CustomFunctionArgument
{
    public ExecuteRecipeQueryArgs(RecipeFilter filter)
    {
        Filter = filter;
    }

    public RecipeFilter Filter { get; }
}

/// <summary>
/// Input for the used-in-recipe query, which answers with ExecuteUsedInRecipeQueryResult rather
/// than a bare id list.
/// </summary>
public class ExecuteUsedInRecipeQueryArgs : CustomFunctionArgument
{
    public ExecuteUsedInRecipeQueryArgs(UsedInRecipeFilter filter)
    {
        Filter = filter;
    }

    public UsedInRecipeFilter Filter { get; }
}

/// <summary>
/// Result of the used-in-recipe query: a get-only list of UsedInRecipeResult rows instead of ids.
/// </summary>
public class ExecuteUsedInRecipeQueryResult : CustomFunctionArgument
{
    public ExecuteUsedInRecipeQueryResult(List<UsedInRecipeResult> usedInRecipeResults)
    {
        UsedInRecipeResults = usedInRecipeResults;
    }

    public List<UsedInRecipeResult> UsedInRecipeResults { get; }
}

/// <summary>
/// Wraps a RationFilter, which is fixed once the argument exists.
/// </summary>
public class ExecuteRationQueryArgs : CustomFunctionArgument
{
    public ExecuteRationQueryArgs(RationFilter filter)
    {
        Filter = filter;
    }

    public RationFilter Filter { get; }
}

/// <summary>
/// Wraps a ProductFilter, which is fixed once the argument exists.
/// </summary>
public class ExecuteProductQueryArgs : CustomFunctionArgument
{
    public ExecuteProductQueryArgs(ProductFilter filter)
    {
        Filter = filter;
    }

    public ProductFilter Filter { get; }
}

public class ExecuteIngredientQueryArgs : CustomFunctionArgument
{
    public ExecuteIngredientQueryArgs(IngredientFilter filter)
    {
        Filter = filter;
    }

    public IngredientFilter Filter { get; }
}

public class ExecuteLabelQueryArgs : CustomFunctionArgument
{
    public ExecuteLabelQueryArgs(LabelFilter filter)
    {
        Filter = filter;
    }

    public LabelFilter Filter { get; }
}

public class ExecutePackagingMaterialQueryArgs : CustomFunctionArgument
{
    public ExecutePackagingMaterialQueryArgs(PackagingMaterialFilter filter)
    {
        Filter = filter;
    }

    public PackagingMaterialFilter Filter { get; }
}

public class ExecuteProductMasterQueryArgs : CustomFunctionArgument
{
    public ExecuteProductMasterQueryArgs(ProductMasterFilter filter)
    {
        Filter = filter;
    }

    public ProductMasterFilter Filter { get; }
}

/// <summary>
/// Generic id list result; it does not record which entity kind the ids belong to, so the caller
/// must know which query produced it.
/// </summary>
public class ExecuteQueryResponse : CustomFunctionArgument
{
    public ExecuteQueryResponse(List<int> ids)
    {
        Ids = ids;
    }

    public List<int> Ids { get; }
}

/// <summary>
/// Wraps a ProductCommunicationFilter in the same get-only pattern.
/// </summary>
public class ExecuteProductCommunicationQueryArgs : CustomFunctionArgument
{
    public ExecuteProductCommunicationQueryArgs(ProductCommunicationFilter filter)
    {
        Filter = filter;
    }

    public ProductCommunicationFilter Filter { get; }
}

public class ExecuteSampleQueryArgs : CustomFunctionArgument
{
    public ExecuteSampleQueryArgs(SampleFilter filter)
    {
        Filter = filter;
    }

    public SampleFilter Filter { get; }
}

/// <summary>
/// Besides the filter, this input names the framework recipe row, the domain sub type and whether
/// the push cascades.
/// </summary>
public class ExecuteFormulaPushFrameworkQueryArgs : CustomFunctionArgument
{
    public ExecuteFormulaPushFrameworkQueryArgs(FormulaPushPullFrameworkFilter filter,
        int frameworkRecipeId,
        string domainSubTypeName,
        bool cascadePush)
    {
        Filter = filter;
        FrameworkRecipeId = frameworkRecipeId;
        DomainSubTypeName = domainSubTypeName;
        CascadePush = cascadePush;
    }

    public FormulaPushPullFrameworkFilter Filter { get; }
    public int FrameworkRecipeId { get; }
    public string DomainSubTypeName { get; }
    public bool CascadePush { get; }
}

/// <summary>
/// Response of the formula push framework query; it does not derive from CustomFunctionArgument and
/// all its properties are settable.
/// </summary>
public class FormulaPushFrameworkQueryResponse
{
    /// <summary>
    /// The parameterless constructor leaves Rows and both id sets null, so readers must check them
    /// before use.
    /// </summary>
    public FormulaPushFrameworkQueryResponse()
    {
    }

    /// <summary>
    /// Framework recipe ids that hit a cascade loop and those with insufficient rights come back as
    /// two separate sets, kept apart from Rows.
    /// </summary>
    public FormulaPushFrameworkQueryResponse(List<PushFrameworkRecipeRow> rows,
        HashSet<int> frameworkRecipeIdsWithCascadeLoop,
        HashSet<int> frameworkRecipeIdsWithInsufficientRights)
    {
        Rows = rows;
        FrameworkRecipeIdsWithCascadeLoop = frameworkRecipeIdsWithCascadeLoop;
        FrameworkRecipeIdsWithInsufficientRights = frameworkRecipeIdsWithInsufficientRights;
    }

    public List<PushFrameworkRecipeRow> Rows { get; set; }
    public HashSet<int> FrameworkRecipeIdsWithCascadeLoop { get; set; }
    public HashSet<int> FrameworkRecipeIdsWithInsufficientRights { get; set; }
}

/// <summary>
/// Ingredient counterpart of the formula push query: only a filter and a framework ingredient id,
/// with no cascade flag or domain sub type.
/// </summary>
public class ExecuteIngredientPushFrameworkQueryArgs : CustomFunctionArgument
{
    public ExecuteIngredientPushFrameworkQueryArgs(IngredientPushPullFrameworkFilter filter, int frameworkIngredientId)
    {
        Filter = filter;
        FrameworkIngredientId = frameworkIngredientId;
    }

    public IngredientPushPullFrameworkFilter Filter { get; }
    public int FrameworkIngredientId { get; }
}
