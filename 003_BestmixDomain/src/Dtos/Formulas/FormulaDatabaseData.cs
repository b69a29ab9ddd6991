/*
 * Snapshot of a formula's material, main-material and nutrient constraints and its material infos.
 * It can be built in three ways: from a Formula, from a Formula with its FormulaProject, or from
 * database row models. The row-model path parses stored JSON through HydrateCollection, which
 * chooses per collection between the formula's own JSON and the dimension's JSON. Every collection
 * ends up non-null on the row-model path.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaDatabaseData
    {
        public FormulaDatabaseData() { }

        /// <summary>
        /// Leaves SubRecipesToSave null and HasChanges false; only the two-argument constructor
        /// sets them.
        /// </summary>
        public FormulaDatabaseData(DomainObjects.Formulas.Formula formula)
        {
            this.MaterialConstraints = NorrorelCloner.Clone(formula.MaterialConstraints);
            this.MainMaterialConstraints = NorrorelCloner.Clone(formula.MainMaterialConstraints);
            this.NutrientConstraints = NorrorelCloner.Clone(formula.NutrientConstraints);
            this.MaterialInfos = NorrorelCloner.Clone(formula.MaterialInfos);
        }

        public FormulaDatabaseData(DomainObjects.Formulas.Formula formula, FormulaProject formulaProject)
        {
            this.MaterialConstraints = NorrorelCloner.Clone(formula.MaterialConstraints);
            this.MainMaterialConstraints = NorrorelCloner.Clone(formula.MainMaterialConstraints);
            this.NutrientConstraints = NorrorelCloner.Clone(formula.NutrientConstraints);
            this.MaterialInfos = NorrorelCloner.Clone(formula.MaterialInfos);
            this.SubRecipesToSave = NorrorelCloner.Clone(formula.SubFormulaChanges.SubRecipesToSave);
            // Requires formulaProject.SubWorkingCopies to hold an entry whose DomainObjectId
            // equals formula.Id, otherwise FirstOrDefault yields null before HasChanges is read.
            this.HasChanges = formulaProject.SubWorkingCopies.FirstOrDefault(x => x.DomainObjectId == formula.Id).HasChanges;
        }

        /// <summary>
        /// The flag decides which JSON is parsed and the other string is ignored even when present.
        /// A null string, or JSON that deserializes to null, gives a new empty T. For example, with
        /// the flag true, dimension JSON null and formula JSON set, the result is empty rather than
        /// the formula's constraints.
        /// </summary>
        public static T HydrateCollection<T, U>(string formulaConstraintsJson, string formulaDimensionConstraintsJson, bool useDimensionConstraints)
            where T : BlobValueCollection<U>, new()
            where U : BlobValue, new()
        {
            T hydratedCollection = useDimensionConstraints
                    ? (formulaDimensionConstraintsJson != null
                        ? formulaDimensionConstraintsJson.FromJson<T>()
                        : null)
                    : (formulaConstraintsJson != null
                        ? formulaConstraintsJson.FromJson<T>()
                        : null);

            if (hydratedCollection == null)
            {
                hydratedCollection = new T();
            }

            return hydratedCollection;
        }

        public FormulaDatabaseData(FormulaRowModel formulaRowModel, RecipeDimensionRowModel recipeDimensionRowModel, DomainObjects.Dimension dimension)
        {
            // A null dimension makes this false, so the formula's JSON is used. If the flag is
            // true but recipeDimensionRowModel is null, ?. passes null JSON and both composition
            // collections come back empty.
            bool useConstraintsFromDimension = dimension != null && dimension.UseDimensionCompositionConstraints;

            this.MaterialConstraints = HydrateCollection<MaterialConstraintCollection, MaterialConstraint>(formulaRowModel.FormulaMaterialConstraintsJson,
                recipeDimensionRowModel?.MaterialConstraintsJson, 
                useConstraintsFromDimension);

            this.MainMaterialConstraints = HydrateCollection<MainMaterialConstraintCollection, MainMaterialConstraint>(formulaRowModel.FormulaMainMaterialConstraintsJson,
                recipeDimensionRowModel?.MainMaterialConstraintsJson, 
                useConstraintsFromDimension);

            // Nutrient constraints follow a separate flag, so composition and analysis constraints
            // can come from different sources for the same dimension.
            bool useAnalysisFromDimension = dimension != null && dimension.UseDimensionAnalysisConstraints;
            this.NutrientConstraints = HydrateCollection<NutrientConstraintCollection, NutrientConstraint>(formulaRowModel.FormulaNutrientConstraintsJson,
                recipeDimensionRowModel?.NutrientConstraintsJson, 
                useAnalysisFromDimension);

            // Material infos always come from the formula row, never from the dimension. Missing
            // JSON gives an empty collection.
            this.MaterialInfos = formulaRowModel.FormulaMaterialInfosJson != null ? formulaRowModel.FormulaMaterialInfosJson.FromJson<MaterialInfoCollection>() : new MaterialInfoCollection();
        }

        public MaterialConstraintCollection MaterialConstraints { get; set; }
        public MainMaterialConstraintCollection MainMaterialConstraints { get; set; }
        public NutrientConstraintCollection NutrientConstraints { get; set; }
        public MaterialInfoCollection MaterialInfos { get; set; }
        /// <summary>
        /// Get-only, so after construction it can only be set by the two-argument constructor;
        /// otherwise it is null.
        /// </summary>
        public IEnumerable<NorrorelTypedId> SubRecipesToSave { get; }
        public bool HasChanges { get; set; }
    }
}
