/*
 * A shared base for list objects that carry a code, description and folder. It stores the folder
 * id, resolves the ListFolder from it on read, and turns the creator and modifier identifiers into
 * user names.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using System.Diagnostics;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public abstract class ListObjectWithCodeDescFolder<T> : Norrorel.Framework.ListObjects.ListObjectWithCodeDesc<T>, IHasFolder
    {
        int folderId;

        public int FolderId
        {
            get => folderId;
            set
            {
                if (folderId == value) return;
                folderId = value;
                // Folder is computed from FolderId, so it is notified first.
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => FolderId);
            }
        }

        [JsonIgnore]
        public virtual ListFolder Folder
        {
            get { return GetListObject<ListFolder>(FolderId); }
        }

        [JsonIgnore]
        public override string CreatedByUserName
        {
            // This looks up the ListUser by a domain key built from CreatedBy. When no user is
            // found, the raw CreatedBy value is shown instead of null.
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy; }
        }

        [JsonIgnore]
        public override string ModifiedByUserName
        {
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy; }
        }

    }
}
