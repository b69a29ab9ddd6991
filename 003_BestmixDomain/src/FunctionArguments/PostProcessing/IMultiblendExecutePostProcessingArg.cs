/*
 * Read-only arguments for multiblend post processing. The pricelist override, the GHS feature flag
 * and the save-as-ingredient settings come through
 * IPostProcessingGetFormulaRelatedDataForBatchArg. It adds approval roles, compendium rules and a
 * map from orphaned recipes to their main recipes. A single flag replaces the per-product-master
 * id set used by IExecutePostProcessingArg.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using System;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
	public interface IMultiblendExecutePostProcessingArg : IPostProcessingGetFormulaRelatedDataForBatchArg
	{
		List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
		List<int> MainRecipeIds { get; }
		List<int> OrphanedIncludedRecipeIds { get; }
		/// <summary>
		/// Keyed by orphaned included recipe id, so each orphan maps to one main recipe id, while
		/// several orphans may share a main recipe.
		/// </summary>
		Dictionary<int, int> MainRecipeIdByOrphanedIncludedRecipeId { get; }
		List<ComplianceFramework> ActiveComplianceFrameworks { get; }
		List<ApprovalRole> ApprovalRoles { get; }
		List<CompendiumRule> CompendiumRulesWithConditions { get; }
		DateTime? ValidFrom { get; }
		DateTime? ValidTill { get; }
		string PostProcessingProductActivationTypeName { get; }
		MultiLanguageText VersionInformation { get; }
		double? BatchWeightOverride { get; }
		bool AutomaticRunEvaluationEquation { get; }
		bool AutomaticRunFinancialEquation { get; }
		bool MainGenerateLabels { get; }
		bool SubGenerateLabels { get; }
		bool SendMainProducts { get; }
		bool SendSubProducts { get; }
		bool SetValidTillDateForPreviousProductVersion { get; }
		Dictionary<int, int> ProductMasterIdWithPriceListId { get; }
		List<ListTag> LinkedTags { get; }
		string ReasonForChange { get; }
	}
}
