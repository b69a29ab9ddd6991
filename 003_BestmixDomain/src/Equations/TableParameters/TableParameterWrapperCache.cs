/*
 * Builds four lookups over the parameter list once. Script wrappers use them to find any parameter
 * or any table parameter by id, and to convert between equation codes and ids in either direction.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Properties;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using JetBrains.Annotations;

namespace Bestmix.Domain.Equations.TableParameters
{
    public class TableParameterWrapperCache : INorrorelScriptCacheObject
    {
        public TableParameterWrapperCache([NotNull] IEnumerable<IParameter> allParameters)
        {
            // ToDictionary throws on a duplicate key, so ids and equation codes must each be
            // unique in the list. The list is enumerated four times.
            AllParameters = allParameters.ToDictionary(x => x.Id, x => x);
            TableParameters = allParameters.Where(x => x.DataTypeName == NorrorelDataType.Table.Name).ToDictionary(x => x.Id, x => x);
            ParametersEquationCodeToId = allParameters.ToDictionary(x => x.EquationCode, x => x.Id);
            ParametersIdToEquationCode = allParameters.ToDictionary(x => x.Id, x => x.EquationCode);
        }

        // Dictionary<Id,[Parameter] IParameter>
        public Dictionary<int, IParameter> AllParameters { get; }

        // Dictionary<Id,[Table Parameter] IParameter >
        public Dictionary<int, IParameter> TableParameters { get; }

        // Dictionary<EquationCode, Id>
        public Dictionary<string, int> ParametersEquationCodeToId { get; }

        //Dictionary<Id, EquationCode>
        public Dictionary<int, string> ParametersIdToEquationCode { get; }
    }
}
