/*
 * Carries one label to save with its initialized product, the product communication ids to link,
 * and the recipe version number with its multilingual version information.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Labeling;

public class SaveLabelArg : CustomFunctionArgument
{
    public SaveLabelArg(Label label, Product product, List<int> productCommunicationIds, 
            int recipeVersion, MultiLanguageText recipeVersionInformation)
    {
        Label = label;
        // The product parameter is exposed as InitializedProduct. SaveLabelsArg holds the same
        // data as lists for several labels.
        InitializedProduct = product;
        ProductCommunicationIds = productCommunicationIds;
        RecipeVersion = recipeVersion;
        RecipeVersionInformation = recipeVersionInformation;
    }

    public Label Label { get; set; }
    public Product InitializedProduct { get; set; }
    public List<int> ProductCommunicationIds { get; set; }
    public int RecipeVersion { get; set; }
    public MultiLanguageText RecipeVersionInformation { get; set; }
}
