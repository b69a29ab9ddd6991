/*
 * Names the product master details a batch processing run can change. None is 0, and the change
 * kinds are numbered one after another from 1 to 10.
 */
using System;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing.ProductMasterDetail
{
	[Flags]
	public enum BatchProcessingProductMasterDetailChanges
	{
		None = 0,
		ChangeTemplate = 1,
		ChangeStatus = 2,
		ChangePriceList = 3,
		ChangeBatchWeight = 4,
		ChangeActivateNewProduct = 5,
		ChangeUseHistoricalPrice = 6,
		ChangeUseHistoricalAnalysis = 7,
		ChangePerformGHSClassification = 8,
		ChangePostProcessingMain = 9,
		ChangePostProcessingSub = 10,
	}
}
