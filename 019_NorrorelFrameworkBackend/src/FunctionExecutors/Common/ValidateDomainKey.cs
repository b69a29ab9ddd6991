/*
 * Checks whether a domain key sent as JSON is already used by another entity of the same domain
 * type, and answers with a translatable token rather than an error.
 */
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common
{
    [ExecutesFunction(nameof(NorrorelApiFunction.ValidateDomainKey))]
    public class ValidateDomainKey : FunctionExecutor<IDomainObject>
    {
        public override async Task<Core.FunctionResponse> Execute(Core.FunctionArgument args)
        {
            var timer = Stopwatch.StartNew();
            var typedId = args.TypedId;
            try
            {
                NorrorelDomainKey domainKey = JsonConvert.DeserializeObject<NorrorelDomainKey>(args.Json);
                IEntityRepository repository = BackendServices.RepoFactory.GetRepository(typedId.DomainType);

                // For example, when editing entity 5, a match on id 5 is the entity itself and
                // gives a plain Ok, while a match on id 7 gives a token.
                int? existingId = await repository.GetIdByDomainKey(domainKey);
                if(existingId.HasValue &&
                       existingId != typedId.Id)
                {
                    // One key field yields NotUnique, and several fields yield
                    // CombinationNotUnique.
                    NorrorelTranslateToken token = domainKey.FieldNames.Count() == 1 ? NorrorelTranslateToken.NotUnique : NorrorelTranslateToken.CombinationNotUnique;
                    return Core.FunctionResponse.Ok(new TokenWithParameters(token));
                }
                return Core.FunctionResponse.Ok();
            }
            finally
            {
                timer.Stop();
                // Logging sits in finally, so the timing is written even when deserialization or
                // the lookup throws.
                Debug.WriteLine($"[VALIDATE][VALIDATEDOMAINKEY][{typedId.DomainTypeName}] {timer.ElapsedMilliseconds} ms");
            }
        }
    }
}
