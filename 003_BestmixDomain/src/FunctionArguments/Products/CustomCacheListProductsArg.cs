/*
 * Custom function argument holding one optional folder id, which is null until set.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Products;

public class CustomCacheListProductsArg : CustomFunctionArgument
{
    public int? FolderIdFilter { get; set; }
}
