using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

/// <summary>
/// Matches the typed text against every visible column rather than only the display member.
/// </summary>
public class NorrorelLookUpEditStrategy : LookUpEditStrategy
{
	public NorrorelLookUpEditStrategy(LookUpEdit editor) : base(editor)
	{
	}

	/// <summary>
	/// Builds an OR of Contains checks, one per visible Norrorel column, so a row is kept if any of
	/// those columns contains the typed text.
	/// </summary>
	protected override CriteriaOperator CreateDisplayFilter()
	{
		NorrorelLookUpEditControl editor = (NorrorelLookUpEditControl)Editor;
		// An OR group with no operands is returned when nothing can be checked, so callers always
		// get a filter object.
		GroupOperator filter = new GroupOperator { OperatorType = GroupOperatorType.Or };

		if (editor?.GridContext?.GridFields is not { } gridFields)
		{
			return filter;
		}

		// If we can't get the grid control, return empty
		if (editor.GetGridControl()?.Columns is not { } columns)
		{
			return filter;
		}

		foreach (GridColumn column in columns)
		{
			if (column.Visible is false)
			{
				continue;
			}

			// If not our type column, skip
			if (column is not NorrorelGridColumn norrorelGridColumn)
			{
				continue;
			}

			List<CriteriaOperator> operands =
			[
				new OperandProperty { PropertyName = norrorelGridColumn.NorrorelGridField.FieldBindingPath },
				new OperandValue { Value = AutoSearchText }
			];

			filter.Operands.Add(new FunctionOperator(FunctionOperatorType.Contains, operands));
		}

		return filter;
	}
}
