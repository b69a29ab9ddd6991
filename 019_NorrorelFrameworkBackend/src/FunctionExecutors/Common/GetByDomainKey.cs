using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{

    /// <summary>
    /// Handles the GetByDomainKey request; the attribute ties the request name to this class
    /// through nameof, so renaming the class renames the request.
    /// </summary>
    [ExecutesFunction(nameof(GetByDomainKey))]
    public class GetByDomainKey : FunctionExecutor<IDomainObject>
    {
        /// <summary>
        /// Executes the function.
        /// </summary>
        /// <param name="args">Json = domain key, StringList = optional fields to include.</param>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            //suppose to be set by from json.
            NorrorelDomainKey domainKey = args?.Json.FromJson<NorrorelDomainKey>();
            // A null argument list, empty Json or Json that parses to null all end here as an
            // ApiFunction error.
            if (domainKey == null) throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Missing domainKey argument for the function executor!");
            var fields = args.StringList;
            // Any non-empty field list switches to SpecifiedFields; a null or empty list loads
            // every field.
            EntityFieldMode mode = fields.IsNotNullOrEmpty() ? EntityFieldMode.SpecifiedFields : EntityFieldMode.AllFields;
            var repository = GetRepository(DomainType);
            var result = await repository.GetByDomainKey(domainKey, mode, fields?.ToArray());
            // A record that is not found gives an empty Ok response, not an error.
            return result != null ? FunctionResponse.Ok(result) : FunctionResponse.Ok();
        }
    }
}
