/*
 * Builds the rows of one external constraint tab when comparing the source and target formulas
 * from client-side shared state. The tab's constraint subtype name arrives as args.String. Both
 * formulas first get their external constraint values calculated, then their external material
 * constraints of that subtype are paired by Id. For the Sum subtype the swing minimum and maximum
 * are copied onto those constraints, which belong to the shared formulas, so the values stay on
 * them after the call. Rows for constraints in the source come first, followed by rows for
 * constraints found only in the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	/// <summary>
	/// DO NOT rename this executor without first renaming the references in the client side code.
	/// </summary>
	[ExecutesSharedFunction("CompareFormulaGetRowsForExternalConstraintTabs")]
	public class CompareFormulaGetRowsForExternalConstraintTabs:BestmixSharedFunctionExecutor<Formula>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForExternalConstraintTabs requires CompareRecipeSharedState");

            var sharedState = args.PassThroughObject as CompareRecipeSharedState;
			var compareRecipeHelper = new CompareRecipeHelper(BusinessServices);
			var helper = new FormulaCalculateExternalConstraintValuesHelper(BusinessServices);
		    // Compared against each constraint's DomainSubTypeName; the Ratio name also selects
		    // the translated ratio enum key instead of the general one.
		    var extMaterialType = args.String;

			var translatedEnumKey = extMaterialType == BestmixExternalMaterialConstraintType.Ratio.Name ? sharedState.TranslatedRatioEnumKey : sharedState.TranslatedEnumKey;
			var result = new CompareRecipeExternalConstraintRowCollection();
			var sourceFormula = sharedState.SourceFormula;
			var targetFormula = sharedState.TargetFormula;
            // Values are calculated before the constraints are read so the rows show them; each
            // formula is passed as both arguments.
            await helper.Calculate(sourceFormula, sourceFormula);
            await helper.Calculate(targetFormula, targetFormula);

			// These Where queries are deferred, so every FirstOrDefault and Except below filters
			// the formula's constraint list again.
			var sourceExternalConstraintCollection= sharedState.SourceFormula.ExternalMaterialConstraints.Where(
				x => x.ExternalConstraint.DomainSubTypeName == extMaterialType);
			var targetExternalConstraintCollection= sharedState.TargetFormula.ExternalMaterialConstraints.Where(
				x => x.ExternalConstraint.DomainSubTypeName == extMaterialType);
		    var sourceSwingExternalConstraints = new List<SwingExternalMaterialConstraint>();
		    var targetSwingExternalConstraints = new List<SwingExternalMaterialConstraint>();
			// Swing constraints are only extracted for Sum; for other subtypes the lists stay
			// empty and no swing values are assigned.
			if (extMaterialType == BestmixExternalMaterialConstraintType.Sum.Name)
			{
				sourceSwingExternalConstraints = await compareRecipeHelper.ExtractSwingExternalConstraints(sourceFormula);
				targetSwingExternalConstraints = await compareRecipeHelper.ExtractSwingExternalConstraints(targetFormula);
			}
			foreach (var sourceExtMaterialConstraint in sourceExternalConstraintCollection)
			{
				var externalConstraint = sourceExtMaterialConstraint.ExternalConstraint;
				// Null when the target has no constraint with this Id, in which case the row is
				// built with a null target side.
				var targetExtMaterialConstraint = targetExternalConstraintCollection.FirstOrDefault(x => x.Id == sourceExtMaterialConstraint.Id);
                if (extMaterialType == BestmixExternalMaterialConstraintType.Sum.Name)
                {
                    // Matched on the external constraint's Id; when no swing constraint matches,
                    // the visual value becomes null.
                    sourceExtMaterialConstraint.VisualSwingMinimum = sourceSwingExternalConstraints.FirstOrDefault( x => x.ExternalConstraintId == sourceExtMaterialConstraint.ExternalConstraint.Id)?.Minimum;
                    sourceExtMaterialConstraint.VisualSwingMaximum = sourceSwingExternalConstraints.FirstOrDefault( x => x.ExternalConstraintId == sourceExtMaterialConstraint.ExternalConstraint.Id)?.Maximum;
                    if (targetExtMaterialConstraint != null)
                    {
                        targetExtMaterialConstraint.VisualSwingMinimum = targetSwingExternalConstraints.FirstOrDefault( x => x.ExternalConstraintId == targetExtMaterialConstraint.ExternalConstraint.Id)?.Minimum;
                        targetExtMaterialConstraint.VisualSwingMaximum = targetSwingExternalConstraints.FirstOrDefault( x => x.ExternalConstraintId == targetExtMaterialConstraint.ExternalConstraint.Id)?.Maximum;
                    }
                }
                // SetDifferences runs after both sides are set so it can compare them.
                result.Add(new CompareRecipeExternalConstraintRow(externalConstraint, translatedEnumKey)
				           .SetSourceExternalMaterialConstraintAndValue(sourceExtMaterialConstraint)
				           .SetTargetExternalMaterialConstraintAndValue(targetExtMaterialConstraint)
				           .SetDifferences());
			}
			// Target-only Ids, each listed once and kept in target order.
			var targetExternalConstraintIdList = targetExternalConstraintCollection.Select(x => x.Id).Except(sourceExternalConstraintCollection.Select(x => x.Id)).ToList();
			
			foreach (var targetId in targetExternalConstraintIdList)
			{
				var targetExtMaterialConstraint = targetExternalConstraintCollection.FirstOrDefault(x => x.Id == targetId);
				// A null source marks a constraint that exists only in the target formula.
				result.Add(new CompareRecipeExternalConstraintRow(targetExtMaterialConstraint.ExternalConstraint, translatedEnumKey)
				           .SetSourceExternalMaterialConstraintAndValue(null)
				           .SetTargetExternalMaterialConstraintAndValue(targetExtMaterialConstraint)
				           .SetDifferences());
			}

			return FunctionResponse.Ok(result);
		}
	}
}
