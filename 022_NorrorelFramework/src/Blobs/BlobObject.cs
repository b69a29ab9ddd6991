/*
 * Base for blob objects that can load list objects. ToDbJson serializes the object with the same
 * JSON settings that the blob value collections use for database storage.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Blobs;

public abstract class BlobObject : OverwritableObjectWithListObjects, IBlob, IMetaModelObject
{
    public virtual string ToDbJson() 
    {
        return this.ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues);
    }
}
