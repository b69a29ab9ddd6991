/*
 * Collection of formula template constraint values whose WithoutEmpty returns a new collection of
 * the same type that keeps only entries with a FormulaId. The sequence constructor fills itself
 * through AddRange.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ParameterRecipeTemplateConstraintValueCollection : BlobValueCollection<ParameterFormulaTemplateConstraintValue>
    {
        public ParameterRecipeTemplateConstraintValueCollection()
        {
        }

        public ParameterRecipeTemplateConstraintValueCollection(IEnumerable<ParameterFormulaTemplateConstraintValue> content) 
        {
            base.AddRange(content);
        }

        public override BlobValueCollection<ParameterFormulaTemplateConstraintValue> WithoutEmpty()
        {
            // An entry counts as empty only when its FormulaId is null, whatever its code or
            // value; the result is a new collection.
            return new ParameterRecipeTemplateConstraintValueCollection(this.Where(x => x.FormulaId != null));
        }
    }
}
