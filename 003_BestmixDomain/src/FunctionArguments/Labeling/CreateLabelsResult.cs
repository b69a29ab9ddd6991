/*
 * Returns the created labels together with the products. The products are held in an
 * OverwritableCollection, not in the plain list that CreateLabelsArg takes in.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ProductMasters;
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Labeling;
public class CreateLabelsResult : CustomFunctionArgument
{
    public CreateLabelsResult(List<Label> labels, OverwritableCollection<Product> products)
    {
        Labels = labels;
        Products = products;
    }

    public List<Label> Labels { get; set; }
    public OverwritableCollection<Product> Products { get; set; }
}
