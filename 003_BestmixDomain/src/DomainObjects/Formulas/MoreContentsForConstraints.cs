using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Compositions of a formula besides its main composition that constraints are set on; SubCompositions is null
    /// when there are none.
    /// </summary>
    public class MoreContentsForConstraints
    {
        public SubCompositionCollection SubCompositions { get; set; }
    }

    public class SubCompositionCollection : List<SubComposition>
    {
        /// <summary>
        /// The sub-composition with this id and concentrate flag, or null.
        /// </summary>
        public SubComposition Find(int id, bool concentrate)
        {
            return this.FirstOrDefault(x => x.Id == id && x.Concentrate == concentrate);
        }
    }

    /// <summary>
    /// One sub-composition; Composition holds its rows.
    /// </summary>
    public class SubComposition
    {
        public int Id { get; set; }

        public bool Concentrate { get; set; }

        public SubCompositionContent Composition { get; set; }
    }

    /// <summary>
    /// The rows of a sub-composition with the id and concentrate flag of the sub-composition they belong to.
    /// </summary>
    public class SubCompositionContent
    {
        public int Id { get; set; }

        public bool Concentrate { get; set; }

        public CompositionValueCollection Values { get; set; } = new();

        /// <summary>
        /// Takes over the id, the concentrate flag and the rows of <paramref name="other"/>.
        /// </summary>
        public void OverwriteFrom(SubCompositionContent other, bool protectFields)
        {
            Id = other.Id;
            Concentrate = other.Concentrate;
            Values.OverwriteFrom(other.Values, protectFields);
        }
    }
}
