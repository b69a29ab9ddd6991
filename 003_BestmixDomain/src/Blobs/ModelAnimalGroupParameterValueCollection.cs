/*
 * Collection type for parameter values of model animal group properties.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ModelAnimalGroupParameterValueCollection : BlobValueCollection<ModelAnimalGroupParameterValue>
    {
        public ModelAnimalGroupParameterValueCollection()
        {
        }
    }
}
