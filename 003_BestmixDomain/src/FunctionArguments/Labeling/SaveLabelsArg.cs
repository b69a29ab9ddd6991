/*
 * Multi-label form of SaveLabelArg. It holds labels and initialized products as separate lists,
 * with one shared list of product communication ids and one recipe version with its information
 * for all of them.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;


namespace Bestmix.Domain.FunctionArguments.Labeling;

public class SaveLabelsArg : CustomFunctionArgument
{
    public SaveLabelsArg(List<Label> labels, List<Product> products, List<int> productCommunicationIds, 
            int recipeVersion, MultiLanguageText recipeVersionInformation)
    {
        Labels = labels;
        // Nothing here checks that this list matches Labels in count or order.
        InitializedProducts = products;
        ProductCommunicationIds = productCommunicationIds;
        RecipeVersion = recipeVersion;
        RecipeVersionInformation = recipeVersionInformation;
    }
    public List<Label> Labels { get; set; }
    public List<Product> InitializedProducts { get; set; }
    public List<int> ProductCommunicationIds { get; set; }
    public int RecipeVersion { get; set; }
    public MultiLanguageText RecipeVersionInformation { get; set; }
}
