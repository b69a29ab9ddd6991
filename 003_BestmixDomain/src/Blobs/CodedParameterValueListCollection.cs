/*
 * Lets a set of coded parameter lists report, and drop, references to parameters held in their
 * nested values.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
    public class CodedParameterValueListCollection : BlobValueCollection<CodedParameterValueList>, IHasCustomBlobReferences
    {
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // Flattens every list's ParameterValues into their ParameterId values and removes
            // duplicates. For example, lists holding ids {1, 2} and {2, 3} report 1, 2, 3 as
            // Parameter references with delete action Both.
            return new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter,
                                                    this.SelectMany(x => x.ParameterValues, (x, y)=>y.ParameterId)
                                                    .Distinct(), NorrorelForeignKeyDeleteAction.Both);
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            var count = 0;
            foreach (var codedParameterValueList in this)
            {
                // The id is formatted as a string to look up by domain key. domainType is not
                // read, so the same id is removed whatever type is passed.
                var pv = codedParameterValueList.ParameterValues.GetByDomainKey($"{id}");
                if (pv == null)
                {
                    continue;
                }

                codedParameterValueList.ParameterValues.Remove(pv);
                // Counts the lists changed, with at most one removal per list; with the example
                // lists above and id 2, the result is 2.
                ++count;
            }

            return count;
        }
    }
}
