/*
 * Exposes one table parameter to equation scripts, letting a script add a row, clear the table,
 * print it to the output log or count its rows. The wrapper holds only the parameter id, the
 * parent collection wrapper and a value converter, and it looks the parameter up through the
 * parent by id on every call. Instances come from Create, which copies the parent's source objects
 * and runtime and fetches the cell value converter. The parent's cache supplies the table's
 * equation code, which is used in messages.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Equations.TableParameters
{
    public class TableParameterTableWrapper : NorrorelScriptCustomObject
    {
        private int _tableParameterId;
        private TableParameterCollectionWrapper _parentWrapper;
        private INorrorelScriptValueConverter _converter;

        /// <summary>
        /// The table's equation code from the parent's cache; it is used only in log and error
        /// messages.
        /// </summary>
        private string TableName
        {
            get { return _parentWrapper.Cache.ParametersIdToEquationCode.GetValueForKey(_tableParameterId); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static TableParameterTableWrapper Create(TableParameterCollectionWrapper parentWrapper, int tableParameterId)
        {
            var wrapper = new TableParameterTableWrapper
            {
                _tableParameterId = tableParameterId, 
                _parentWrapper = parentWrapper,
                SourceObject = parentWrapper.SourceObject,
                ParentSourceObject = parentWrapper.ParentSourceObject
            };
            wrapper.SetRuntime(parentWrapper.Runtime);

            // Output renders cell values through this converter, which is given the parent's
            // runtime.
            wrapper._converter = parentWrapper.Runtime.GetConverter(typeof(ITableParameterCellValueScriptConverter));
            wrapper._converter.Runtime = parentWrapper.Runtime;

            return wrapper;
        }

        // Adds a new row at the end of the table.
        public void AddNewRow()
        {
            var p = _parentWrapper.GetTableParameter(_tableParameterId);

            // A table with a fixed row count rejects new rows with a scripting exception that
            // names the table.
            if (p.Parameter.HasFixedNumberOfRows)
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting, "It is not allowed to add a new row to table '" + TableName + "' (fixed number of rows)");
            }

            // A table without a value gets an empty TableParameterValue, so the first row can
            // still be added.
            if (p.Value == null) p.Value = new TableParameterValue(_tableParameterId);

            var tpValue = (TableParameterValue) p.Value;

            // The new index is one past the highest existing index, not the row count: indexes 0,
            // 1 and 4 give 5, and an empty table starts at 0.
            var row = new TableParameterRow(tpValue.TableParameterRowCollection.Any()
                ? tpValue.TableParameterRowCollection.Max(x => x.Index) + 1
                : 0);

            // The new row gets one empty cell for each column id in the table data, so every
            // column has a cell to write to.
            foreach (var id in tpValue.TableData.ParameterIds.EntityIds)
            {
                row.ParameterValues.Add(new TableParameterCellValue(id));
            };

            tpValue.TableParameterRowCollection.Add(row);
            p.Value = tpValue;
            AppendToOutputLog("Added new row to table '" + TableName + "', new number of rows: " + tpValue.TableParameterRowCollection.Count);
        }

        // Clears all values in table (empty the table)
        public void Clear()
        {
            var p = _parentWrapper.GetTableParameter(_tableParameterId);

            // A table with no value is left as it is, and nothing is logged.
            if (p.Value == null)
            {                
                return;  // Nothing to clear
            }

            var values = (TableParameterValue)p.Value;
            // The reference value is cleared along with the value. It may be null, which both the
            // Clear helper and the later null-conditional call allow.
            var refValues = (TableParameterValue) p.ReferenceValue;

            foreach (var tableDataEntry in values.TableData.ParameterIds)
            {
                if (tableDataEntry.IsReadOnly)
                {
                    continue; // Read only values cannot be cleared
                }

                Clear(values, tableDataEntry);
                Clear(refValues, tableDataEntry);
            }

            values.TableParameterRowCollection.RemoveEmptyValues();
            refValues?.TableParameterRowCollection.RemoveEmptyValues(); // Ref may or may not be base so must be null-safe

            AppendToOutputLog("Clearing table '" + TableName + "'");
        }

        /// <summary>
        /// Sets one column's cell to null in every row of the given value. Rows without that cell
        /// are skipped, and a null value does nothing.
        /// </summary>
        private static void Clear(TableParameterValue values, ParameterTableIdValue p)
        {
            if (values == null) return;

            foreach (var row in values.TableParameterRowCollection)
            {
                var cell = row.ParameterValues.GetByDomainKey(p.DomainKey);
                if (cell != null)
                {
                    cell.Value = null;
                }
            }
        }

        // Writes the table value to the scripting output log (This function is for debug purposes)
        public void Output()
        {
            AppendToOutputLog("Output of table '" + TableName + "' : ");
            // Like Count, a table with no value yet is treated as empty.
            var values = (TableParameterValue)_parentWrapper.GetTableParameter(_tableParameterId).Value;
            if (values == null) return;
            var index = 0;
            // Each column is 15 characters wide and the index column is 8, and every column is
            // followed by a bar.
            var maxWidth = 15;

            var sb = new StringBuilder();
            sb.Append($"{FormatString("index", 8)}");
            foreach (var tp in values.TableData.ParameterIds)
            {
                sb.Append(FormatString(tp.Parameter.EquationCode, maxWidth));
            }
            AppendToOutputLog(sb.ToString());

            // The printed index counts rows in collection order, not by the rows' own Index
            // values.
            foreach (var row in values.TableParameterRowCollection)
            {
                var sb2 = new StringBuilder();
                sb2.Append($"{FormatString(index.ToString(), 8)}");
                foreach (var tp in values.TableData.ParameterIds)
                {
                    var cell = row.ParameterValues.GetByDomainKey(tp.DomainKey);
                    // A missing cell prints blank. Otherwise the value goes through the converter
                    // when there is one, with the output log passed in as a callback.
                    var value = cell == null ? null : _converter == null ? cell.Value : _converter.ConvertGetObj(cell, nameof(cell.Value), cell.Value, AppendToOutputLog);
                    sb2.Append(FormatString(value == null ? null : value.ToString(), maxWidth));
                }

                AppendToOutputLog(sb2.ToString());
                index++;
            }
        }

        private string FormatString(string s, int maxWidth)
        {
            var formattedValue = s ?? "";
            // A string as long as the width or longer is cut to width minus 4 characters plus
            // "...". With width 15, a 20-character code becomes 11 characters and three dots, 14
            // in all, which is then padded to 15 with a bar appended.
            if (formattedValue.Length >= maxWidth) formattedValue = formattedValue.Substring(0, maxWidth - 4) + "...";
            formattedValue = formattedValue.PadRight(maxWidth) + "|";
            return formattedValue;
        }

        // Returns the number of rows in the table
        public int Count()
        {
            var val = (TableParameterValue)_parentWrapper.GetTableParameter(_tableParameterId).Value;
            AppendToOutputLog("Retrieving number of rows for table '" + TableName + "' : " + val?.TableParameterRowCollection?.Count);
            // A table with no value or no row collection counts as 0 rows, and the log then shows
            // an empty count.
            return val?.TableParameterRowCollection?.Count ?? 0;
        }
    }
}
