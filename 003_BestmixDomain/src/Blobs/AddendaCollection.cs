/*
 * Typed blob-value collection of addenda values; it adds nothing to its base collection.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class AddendaCollection : BlobValueCollection<AddendaValue>
    {
        public AddendaCollection() 
        {
        }    
    }        
}
