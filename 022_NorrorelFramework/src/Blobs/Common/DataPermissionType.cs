/*
 * Pairs a key with a SecurityDataPermissionMode value through BlobKeyValue and gives a collection
 * type for lists of such entries; neither class adds members.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.Blobs.Common
{
    public class DataPermissionType: BlobKeyValue<SecurityDataPermissionMode>
    {
        public DataPermissionType()
        {
            
        }
    }

    public class DataPermissionTypeCollection : BlobValueCollection<DataPermissionType>
    {
        public DataPermissionTypeCollection()
        {

        }
    }
}
