/*
 * Bit flags naming the formula details that a batch processing run changes. Each member is a
 * distinct power of two, so several can be combined with bitwise OR and tested separately; for
 * example, ChangeSite | ChangeBatchWeight is 2 | 512 = 514.
 */
using System;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
	[Flags]
	public enum BatchProcessingFormulaDetailChanges
	{
		/// <summary>
		/// Because None is zero, HasFlag(None) is true for any value.
		/// </summary>
		None = 0,
		ChangeAnimalType = 1,
		ChangeSite = 2,
		ChangeIngredientPriceList = 4,
		ChangeConcentrateIngredientPriceList = 8,
		ChangeTemplate = 16,
		ChangeEvaporationMethod = 32,
		ChangeEvaporationPercent = 64,
		ChangeEvaporationTill = 128,
		ChangeWhenUsedInMultiblend = 256,
		ChangeBatchWeight = 512,
		ChangeReferenceNutrient = 1024,
		ChangeProductionCost = 2048,
		ChangeMargin = 4096,
		ChangeAddedCost = 8192,
		ChangeBlockedRecipe = 16384,
		ChangeRecipeCompositionState = 32768,
		ChangeRecipeCompositionStateInc = 65536,
		ChangeDefaultVersion = 131072,
		ChangeStatus = 262144,
	}
}
