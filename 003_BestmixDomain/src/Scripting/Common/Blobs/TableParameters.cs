/*
 * Script-facing collection of table parameters. At registration it attaches an intellisense
 * callback that lists every table code and every table-plus-column pair from a runtime-wide cache.
 * SetRuntime gives the instance that same cache before the base class is initialised. The Table
 * and Parameter overrides only make the methods visible in the script editor, delegating to the
 * base implementation.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Equations.TableParameters;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Scripting.Helpers;

namespace Bestmix.Domain.Scripting.Common.Blobs
{
    /// <summary>
    /// Derives lookup behaviour from TableParameterCollectionWrapper and adds runtime registration
    /// and editor hints.
    /// </summary>
    public class TableParameters : TableParameterCollectionWrapper
    {
        /// <summary>
        /// Registeer the scriptobject in the runtime and assign intellisense
        /// </summary>
        /// <param name="runtime"></param>
        /// <exclude />
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // Passes PopulateIntellisense as the callback, so the editor's value lists come from
            // the runtime cache.
            runtime.AddScriptObjectType(typeof(TableParameters), PopulateIntellisense);
        }

        /// <summary>
        /// Populate intellisense method
        /// </summary>
        /// <param name="runtime"></param>
        /// <param name="editor"></param>
        /// <exclude />
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            // The same cache type SetRuntime assigns, so hints match what lookups can find.
            var cache = runtime.GetCacheObject<TableParameterWrapperCache>();
            var tables = new List<string>();
            var parameters = new List<string>();
            foreach (var table in cache.TableParameters.Values)
            {
                // One entry per table: its equation code in double quotes, then the editor's
                // separator.
                tables.Add($"\"{table.EquationCode}\"{editor.GetIntellisenseValueSeperator}");
                // One entry per column of each table, as the quoted table code and the quoted
                // column code, separated by a comma.
                foreach (var column in table.TableData.ParameterIds.ListObjects)
                    parameters.Add($"\"{table.EquationCode}\",\"{column.EquationCode}\"{editor.GetIntellisenseValueSeperator}");
            }

            // Entries are joined with an empty string, so the appended separator is the only
            // delimiter; an empty cache yields an empty list.
            editor.AddMethodIntellisense(typeof(TableParameters), "Table", String.Join(String.Empty, tables));
            // Registers the pairs for the Parameter method, whose two arguments match the two
            // quoted codes.
            editor.AddMethodIntellisense(typeof(TableParameters), "Parameter", String.Join(String.Empty, parameters));
        }


        /// <exclude/>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void SetRuntime(NorrorelScriptRuntime runtime)
        {
            // The cache is assigned before base.SetRuntime runs, so the base setup already sees
            // it.
            Cache = runtime.GetCacheObject<TableParameterWrapperCache>();
            base.SetRuntime(runtime);
        }
        /// <exclude/>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override TableParameterColumnWrapper Parameter(string tableParamName, string columnParameterName)
        {
            // Only the override's EditorBrowsable(Always) differs from the base call; the lookup
            // result comes unchanged from the base.
            return base.Parameter(tableParamName, columnParameterName);
        }
        /// <exclude/>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        public override TableParameterTableWrapper Table(string tableName)
        {
            // Same as Parameter: the attribute exposes the method in the editor, and the base
            // performs the lookup.
            return base.Table(tableName);
        }
    }
}
