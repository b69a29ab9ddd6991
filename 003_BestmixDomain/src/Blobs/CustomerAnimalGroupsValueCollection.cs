/*
 * Typed blob value collection for CustomerAnimalGroupsValue items, constructor only.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
	public class CustomerAnimalGroupsValueCollection : BlobValueCollection<CustomerAnimalGroupsValue>
	{
		public CustomerAnimalGroupsValueCollection()
		{			
		}
	}
}
