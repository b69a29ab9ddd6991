/*
 * Presents one column of a table parameter to scripts as a list of cells that can be indexed and
 * enumerated. Create loads the table through the parent wrapper and walks its rows in Index order,
 * collecting this column's cell from each. A row without such a cell gets an empty one added, so
 * list position i is the i-th row by Index. Reads and writes pass through the runtime's cell
 * converter and are logged. Writes are refused when the column is missing from the table
 * definition or is read-only, and each accepted write assigns the value table back to the
 * parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Equations.TableParameters
{
	public class TableParameterColumnWrapper : NorrorelScriptCustomObject, IEnumerable
	{
		#region variables
		private int _tableParameterId;
		private int _columnParameterId;
		private TableParameterCollectionWrapper _parentWrapper;
		private INorrorelScriptValueConverter _converter;
		private ParameterValue _table;
		private TableParameterValue _values;
		/// <summary>
		/// Holds the very cell objects stored in the rows, so assigning entry.Value changes the row
		/// data in place.
		/// </summary>
		private IList<TableParameterCellValue> _list;
		bool _readonly; // readonly parameter cannot be changed by the script
		bool _columnExists; // if false, means that 'column' doesn't exist for the 'table'
		#endregion

		#region properties
		string TableName => _parentWrapper.Cache.ParametersIdToEquationCode.GetValueForKey(_tableParameterId);
		string ColumnName => _parentWrapper.Cache.ParametersIdToEquationCode.GetValueForKey(_columnParameterId);
		#endregion

		#region public methods
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static TableParameterColumnWrapper Create(TableParameterCollectionWrapper parentWrapper, int tableParameterId, int columnParameterId)
		{
			var item = new TableParameterColumnWrapper();
			item._tableParameterId = tableParameterId;
			item._columnParameterId = columnParameterId;
			item._parentWrapper = parentWrapper;
			item.SourceObject = parentWrapper.SourceObject;
			item.ParentSourceObject = parentWrapper.ParentSourceObject;
			item.SetRuntime(parentWrapper.Runtime);
			// The converter is looked up by its interface type and bound to the parent's runtime.
			item._converter = parentWrapper.Runtime.GetConverter(typeof(ITableParameterCellValueScriptConverter));
			item._converter.Runtime = parentWrapper.Runtime;
			item._table = parentWrapper.GetTableParameter(tableParameterId);
			item._values = (TableParameterValue)item._table.Value;
			item._list = new System.Collections.Generic.List<TableParameterCellValue>();
			// Sorting by Index fixes the meaning of script indexes regardless of the order rows
			// are stored in.
			foreach (TableParameterRow row in item._values.TableParameterRowCollection.OrderBy(x => x.Index))
			{
				// SingleOrDefault throws if a row holds two cells for the same column.
				var entry = row.ParameterValues.SingleOrDefault(x => x.ParameterId == columnParameterId);
				if (entry == null)
				{
					// The new cell is added to the row itself, so creating a wrapper changes the
					// table even when the script never writes.
					row.ParameterValues.Add(entry = new TableParameterCellValue(columnParameterId));
				}
				item._list.Add(entry);
			}
			// Existence is taken from the table's definition ids, not from the rows, so the cells
			// added above do not make an undefined column count as existing.
			var parameterId = item._values.TableData.ParameterIds.GetByDomainKey(columnParameterId.ToString());
			item._columnExists = parameterId != null;
			item._readonly = parameterId?.IsReadOnly ?? false;
			return item;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public int Count => _list.Count;

		/// <summary>
		/// Index 0 is the row with the lowest Index; an index outside 0..Count-1 throws from the
		/// list.
		/// </summary>
		public object this[int index]
		{
			get => GetConvertedParameterValue(index);
			set => SetConvertedParameterValue(index, value);
		}
		#endregion

		#region private methods
		void SetConvertedParameterValue(int index, object value)
		{
			// Both checks run before the cell is touched, so a refused write changes nothing.
			if (!_columnExists)
				throw new NorrorelException(NorrorelExceptionCode.Scripting, $"Parameter '{ColumnName}' is not part of table '{TableName}'");
			if (_readonly)
				throw new NorrorelException(NorrorelExceptionCode.Scripting, $"It is not allowed to update table '{TableName}' readonly parameter '{ColumnName}'");

			TableParameterCellValue entry = _list[index];
			object theValue = value;
			if (_converter != null)
			{ // override value with resulted value from converter
				// The converter may return a different value from the one the script passed; that
				// result is what gets stored and logged.
				theValue = _converter.ConvertSetObj(entry, nameof(TableParameterCellValue.Value), value, AppendToOutputLog);
			}
			entry.Value = theValue;
			// Reassigns _values after each cell change so the parameter's Value setter runs, even
			// though the cell was already changed in place.
			_table.Value = _values;
			AppendToOutputLog($"Set Table:'{TableName}' Column:'{ColumnName}' Index:'{index}'=> '{FormatValue(theValue)}' ('{theValue?.GetType().Name}')");
		}

		object GetConvertedParameterValue(int index)
		{
			TableParameterCellValue cell = _list[index];
			// Reads are not blocked for missing or read-only columns; a missing column returns the
			// cells added in Create.
			var theValue = _converter == null
				? cell.Value
				: _converter.ConvertGetObj(cell, nameof(TableParameterCellValue.Value), cell.Value, AppendToOutputLog);
			AppendToOutputLog($"Get Table:'{TableName}' Column:'{ColumnName}' Index:'{index}'=> '{FormatValue(theValue)}' ('{theValue?.GetType().Name}')");
			return theValue;
		}
		#endregion
	}
}
