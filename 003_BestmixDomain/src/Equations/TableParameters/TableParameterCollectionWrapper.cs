/*
 * Script-facing wrapper over a ParameterValueCollection of table parameters. Tables and columns
 * named by equation code are turned into ids through the Cache map and then handled by the id
 * overloads. Each of those overloads builds a fresh table or column wrapper. GetTableParameter
 * finds the stored table by its id string and, when it is absent, asks the runtime's missing-row
 * adder to create it, logging the addition.
 */
using System.ComponentModel;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Equations.TableParameters
{
	public class TableParameterCollectionWrapper : NorrorelScriptCustomObject
	{
		#region properties
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableParameterWrapperCache Cache { get; internal set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ParameterValueCollection TableParameters => (ParameterValueCollection)SourceObject;
		#endregion

		#region methods
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual TableParameterTableWrapper Table(string tableName)
		{
			// The name overloads are virtual, so a subclass can change how codes are resolved,
			// while the id overloads are fixed.
			int tableParamId = Cache.ParametersEquationCodeToId.GetValueForKey(tableName);
			return Table(tableParamId);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableParameterTableWrapper Table(int tableParamId)
		{
			return TableParameterTableWrapper.Create(this, tableParamId);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual TableParameterColumnWrapper Parameter(string tableParamName, string columnParameterName)
		{
			int tableParamId = Cache.ParametersEquationCodeToId.GetValueForKey(tableParamName);
			int paramId = Cache.ParametersEquationCodeToId.GetValueForKey(columnParameterName);
			return Parameter(tableParamId, paramId);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableParameterColumnWrapper Parameter(int tableParamId, int columnParamId)
		{
			return TableParameterColumnWrapper.Create(this, tableParamId, columnParamId);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public ParameterValue GetTableParameter(int parameterId)
		{
			// The domain key is the id as text, so id 42 is looked up as "42".
			ParameterValue par = TableParameters.GetByDomainKey(parameterId.ToString());
			if (par == null)
			{
				AppendToOutputLog($"Adding table '{Cache.ParametersIdToEquationCode.GetValueForKey(parameterId)}' to parameters");
				// Null is returned if the runtime has no adder for this collection type or the
				// adder's result is not a ParameterValue.
				par = Runtime.GetMissingRowAdderForCollectionType(typeof(ParameterValueCollection))?.Invoke(TableParameters, parameterId.ToString()) as ParameterValue;
			}
			return par;
		}
		#endregion
	}
}
