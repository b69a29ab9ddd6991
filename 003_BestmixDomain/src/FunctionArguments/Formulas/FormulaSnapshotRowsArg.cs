/*
 * Groups the snapshot row collections for composition, consolidated composition, analysis and
 * parameters, along with per-timestamp snapshot information.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.HasSnapshots;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSnapshotRowsArg : CustomFunctionArgument
	{
		/// <summary>
		/// A public field with no initializer, so it is null until assigned; because it is keyed by
		/// DateTime, adding a second entry with the same time throws.
		/// </summary>
		public Dictionary<DateTime, (bool IsInitial, string Description)> SnapshotInformationByTime;

		public SnapshotCompositionRowCollection SnapshotCompositionRowCollection { get; set; }
		public SnapshotConsolidatedCompositionRowCollection SnapshotConsolidatedCompositionRowCollection { get; set; }
		public SnapshotAnalysisRowCollection SnapshotAnalysisRowCollection { get; set; }
		public SnapshotParameterRowCollection SnapshotParameterRowCollection { get; set; }
	}
}
