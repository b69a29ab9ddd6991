/*
 * Collection type for selection entries of model animal group properties.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class ModelAnimalGroupValueCollection : BlobValueCollection<ModelAnimalGroupValue>
    {
        public ModelAnimalGroupValueCollection()
        {
        }
    }
}
