/*
 * Holds the id of the source stocklist to copy from and whether the target entity is newly
 * created; both are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class SaveCopyStocklistArg : CustomFunctionArgument
	{
		public SaveCopyStocklistArg(int sourceId, bool isNewlyCreatedEntity)
		{
			SourceId = sourceId;
			IsNewlyCreatedEntity = isNewlyCreatedEntity;
		}

		public int SourceId { get; }

		public bool IsNewlyCreatedEntity { get; }
	}
}
