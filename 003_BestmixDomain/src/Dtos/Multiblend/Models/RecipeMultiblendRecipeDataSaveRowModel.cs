/*
 * Typed save row for one multiblend recipe: the same data that the read row carries as JSON
 * strings, here as collection and settings objects, plus swing deviations, sensitivity data and
 * dimension read-table data. It implements IHasMultiblendEditableFormulaCollections, so code
 * written against that interface can fill or read these collections. The constructor sets fourteen
 * of the collection and settings properties to null; any type that accepts null already defaults
 * to null, so a new instance holds null in all of them, including those the constructor does not
 * list.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using System;

namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendRecipeDataSaveRowModel : IHasMultiblendEditableFormulaCollections
    {
        public RecipeMultiblendRecipeDataSaveRowModel()
        {
            Analysis = null;
            Composition = null;
            MaterialConstraints = null;
            NutrientConstraints = null;
            MainMaterialConstraints = null;
            MaterialInfos = null;
            ConsolidatedMaterialConstraints = null;
            ExternalMaterialConstraints = null;
            InternalMaterialConstraints = null;
            MaterialCostConstraints = null;
            NutrientCostConstraints = null;
            ListIngredientsSettings = null;
            RecipeDeclarationSettings = null;

            ParameterValues = null;
        }

        public int Id { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool IsMainFormula { get; set; }
        public bool HasIncludedMaster { get; set; }
        /// <summary>
        /// A plain double, so it reads 0 when never set; it cannot show "no value" the way the read
        /// row's nullable factor can.
        /// </summary>
        public double EvaporationFactor { get; set; }
        /// <summary>
        /// Composition state is kept by name as a string, so the exact text must be one the reader
        /// recognises.
        /// </summary>
        public string CompositionStateName { get; set; }
        public AnalysisValueCollection Analysis { get; set; }
        public CompositionValueCollection Composition { get; set; }
        public SensitivityData SensitivityData { get; set; }
        public MaterialConstraintCollection MaterialConstraints { get; set; }
        public NutrientConstraintCollection NutrientConstraints { get; set; }
        public MainMaterialConstraintCollection MainMaterialConstraints { get; set; }
        public UsedMainMaterialConstraintCollection UsedMainMaterialConstraints { get; set; }
        public MaterialInfoCollection MaterialInfos { get; set; }
        public SwingMaterialDeviationCollection SwingMaterialDeviations { get; set; }
        public SwingExternalMaterialDeviationCollection SwingExternalMaterialDeviations { get; set; }
        public SwingNutrientDeviationCollection SwingNutrientDeviations { get; set; }
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
        public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; }
        public MaterialCostConstraintCollection MaterialCostConstraints { get; set; }
        public NutrientCostConstraintCollection NutrientCostConstraints { get; set; }
        public ListIngredientsSettings ListIngredientsSettings { get; set; }
        public RecipeDeclarationSettings RecipeDeclarationSettings { get; set; }
        public ParameterValueCollection ParameterValues { get; set; }
        public FormulaDimensionReadTableEntityData FormulaDimensionReadTableEntityData { get; set; }
    }
}
