/*
 * Carries a request to move a group of materials to a target formula, placed relative to a target
 * material. It also carries flags for setting concentrate, for automatic equation runs and for
 * fixed materials. All values are fixed at construction.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaMoveMaterialsArg : CustomFunctionArgument
    {
        public FormulaMoveMaterialsArg (FormulaMaterialsArg formulaMaterialsArg, NorrorelTypedId moveToFormulaTypedId,
            NorrorelTypedId moveToMaterialTypedId, bool moveBefore, bool setIsConcentrate, bool automaticRunEvaluationEquation,
            bool automaticRunFinancialEquation, bool hasFixedMaterials)
        {
            // Only the target formula is checked, so formulaMaterialsArg and moveToMaterialTypedId
            // may be null. Without a subrecipe, the root formula's typed id is expected.
            Ensure.NotNull(moveToFormulaTypedId, "The moveToFormula typedId cannot be null. If no subrecipe, it should be the TypedId of the root formula");
            FormulaMaterialsArg = formulaMaterialsArg;
            MoveToFormulaTypedId = moveToFormulaTypedId;
            MoveToMaterialTypedId = moveToMaterialTypedId;
            MoveBefore = moveBefore;
            SetIsConcentrate = setIsConcentrate;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            HasFixedMaterials = hasFixedMaterials;
        }
            
        /// <summary>
        /// Holds the same FormulaMaterialsArg instance the caller passed, so changes to its list
        /// remain visible here.
        /// </summary>
        public FormulaMaterialsArg FormulaMaterialsArg { get; private set; }

        public NorrorelTypedId MoveToFormulaTypedId { get; private set; }

        public NorrorelTypedId MoveToMaterialTypedId { get; private set; }

        public bool MoveBefore { get; private set; }

        public bool SetIsConcentrate { get; private set; }
        
        public bool AutomaticRunEvaluationEquation { get; private set; }
        public bool AutomaticRunFinancialEquation { get; private set; }
        public bool HasFixedMaterials { get; private set; }
    }
}
