/*
 * Sets the minimum or maximum of one general constraint on a ration from a displayed value, where
 * the constraint is named by its enum name. Execute checks the arguments and chooses a setter
 * closure for the requested field. It then finds the constraint on the entity or creates it, and
 * runs the setter last, because the closure reads a variable that is only assigned in that step.
 * The stored limit is the displayed value divided by a factor that depends on the constraint kind,
 * and silo constraints keep whole numbers. The ration's optimization is then marked invalid.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using System;
using System.Threading.Tasks;
using NorrorelDataType = Norrorel.Framework.NorrorelEnums.NorrorelDataType;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("RationSetGeneralConstraintValue")]
    public class RationSetGeneralConstraintValue : BestmixSharedFunctionExecutor<Ration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Parameters
            string? generalConstraintTypeName = args.EnumName;
            // The null-forgiving uses of the type name further down rely on this check.
            RequireCondition(generalConstraintTypeName != null, $"{nameof(generalConstraintTypeName)} cannot be empty");

            string? fieldName = args.String;
            RequireCondition(fieldName != null, $"{nameof(fieldName)} cannot be empty");

            // A null value is allowed: it clears the visual value, and dividing null by the factor
            // leaves Minimum or Maximum null.
            double? value = args.Double;

            // logic
            var isSiloConstraint = generalConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosBasis.Name ||
                                   generalConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosConcentrate.Name;

            // Silo constraints are integer-typed. Convert.ToInt32 rounds to the nearest integer
            // with ties to even, so 2.5 becomes 2 and 3.5 becomes 4.
            var ivalue = isSiloConstraint && value.HasValue ? Convert.ToInt32(value) : null as int?;
            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

            GeneralConstraint? generalConstraint = null;
            Action? setGeneralConstraint = null;

            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            // Amount constraints use the Absolute material factor and percent constraints use the
            // AmountRecipe factor. A percent constraint that is not also a percent-or-batch
            // constraint uses a fixed 100, and every other kind uses 1. ApplyFactor100 may then
            // adjust the factor, and a null result falls back to 1. If the factor stays 100, a
            // displayed 25 is stored as 0.25.
            Func<GeneralConstraint, double> generalConstraintFactor = (GeneralConstraint x) =>
            {
                BestmixFormulaMaterialConstraintType? materialConstraintType =
                    x.IsAmountConstraint ? BestmixFormulaMaterialConstraintType.Absolute :
                    x.IsPercentConstraint ? BestmixFormulaMaterialConstraintType.AmountRecipe : null;

                double factor = materialConstraintType == null ? 1 :
                    !x.IsPercentOrBatchConstraint && x.IsPercentConstraint ? 100 : // for consistency

                    formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(Entity, Entity,
                        materialConstraintType, null, unitConverterComposition);

                factor = formulaHelper.ApplyFactor100(Entity, Entity, factor, materialConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1);

                return factor;
            };

            // Only the two visual limit fields are supported. Any other name fails the requirement
            // and leaves no setter.
            switch (fieldName)
            {
                case nameof(GeneralConstraint.VisualMinimum):
                    // The closure captures generalConstraint by reference, so it must run only
                    // after the lookup or creation below has assigned it.
                    setGeneralConstraint = () =>
                    {
                        if (isSiloConstraint)                        
                            generalConstraint!.VisualMinimum.VisualValue = ivalue;                                                                
                        else                        
                            generalConstraint!.VisualMinimum.VisualValue = value;

                        // The internal minimum is the displayed value converted back by the
                        // factor, while the visual value keeps what was entered.
                        generalConstraint!.Minimum = value / generalConstraintFactor(generalConstraint);                        
                    }; 
                    break;

                case nameof(GeneralConstraint.VisualMaximum):
                    setGeneralConstraint = () =>
                    {
                        if (isSiloConstraint)
                            generalConstraint!.VisualMaximum.VisualValue = ivalue;
                        else                       
                            generalConstraint!.VisualMaximum.VisualValue = value;

                        generalConstraint!.Maximum = value / generalConstraintFactor(generalConstraint);
                    };
                    break;

                default:
                    RequireCondition(false, "Unsupported fieldName");
                    break;
            } 

            if (setGeneralConstraint != null)
            {
                // Constraints are looked up by their type name as the domain key.
                generalConstraint = Entity.GeneralConstraints.GetByDomainKey(generalConstraintTypeName!);

                if (generalConstraint == null)
                {
                    // A new constraint gets integer or general numeric data types, following the
                    // same silo rule as the rounding above.
                    var type =
                        generalConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosBasis.Name ||
                        generalConstraintTypeName == BestmixFormulaGeneralConstraintType.SilosConcentrate.Name ?
                        NorrorelDataType.NumericInt.Name : NorrorelDataType.Numeric.Name;

                    generalConstraint = new GeneralConstraint(generalConstraintTypeName!)
                    {
                        VisualValue = new VariableType() { DataTypeName = type },
                        VisualMinimum = new VariableType() { DataTypeName = type },
                        VisualMaximum = new VariableType() { DataTypeName = type },
                    };

                    // The new constraint is added to the ration first, so that the setter fills in
                    // a constraint that is already stored.
                    Entity.GeneralConstraints.Add(generalConstraint);
                }

                setGeneralConstraint();
            }

            // The optimization is invalidated after the change, so that earlier results are not
            // taken as current.
            formulaHelper.SetOptimizationInvalid(Entity);

            return FunctionResponse.Ok();
        }
    }
}
