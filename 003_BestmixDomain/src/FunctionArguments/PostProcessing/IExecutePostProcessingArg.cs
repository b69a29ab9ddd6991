/*
 * Read-only arguments for running post processing: the recipe ids to process, validity dates,
 * activation and version details, optional overrides, flags for running equations, generating
 * labels and sending products, and the save-as-ingredient settings. Several settings come in Main
 * and Sub pairs. It declares the members of IPostProcessingGetFormulaRelatedDataForBatchArg itself
 * instead of inheriting that interface, so an implementation fits where that interface is expected
 * only if it also implements it.
 */
using System.Collections.Generic;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Blobs;

using Bestmix.Domain.ListObjects;
using System;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
	public interface IExecutePostProcessingArg
	{
		List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
		List<int> MainRecipeIds { get; }
		List<int> OrphanedIncludedRecipeIds { get; }
		List<ComplianceFramework> ActiveComplianceFrameworks { get; }
		DateTime? ValidFrom { get; }
		DateTime? ValidTill { get; }
		string PostProcessingProductActivationTypeName { get; }
		MultiLanguageText VersionInformation { get; }
		double? BatchWeightOverride { get; }
		int? IngredientPricelistIdOverride { get; }
		bool AutomaticRunEvaluationEquation { get; }
		bool AutomaticRunFinancialEquation { get; }
		bool MainGenerateLabels { get; }
		bool SubGenerateLabels { get; }
		bool SendMainProducts { get; }
		bool SendSubProducts { get; }
		bool HasGhsFeature { get; }
		/// <summary>
		/// Being a HashSet, it holds each product master id at most once.
		/// </summary>
		HashSet<int> ProductMasterIdsToSetValidTillDateForPreviousProductFor { get; }
		SaveAsIngredientSettings MainSaveAsIngredientSettings { get; }
		SaveAsIngredientSettings SubSaveAsIngredientSettings { get; }
		/// <summary>
		/// Keyed by product master id, so each product master maps to at most one price list id.
		/// </summary>
		Dictionary<int, int> ProductMasterIdWithPriceListId { get; }
		List<ListTag> LinkedTags { get; }
		string ReasonForChange { get; }
	}
}
