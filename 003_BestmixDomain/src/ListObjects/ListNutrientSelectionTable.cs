/*
 * A list entry for a NutrientSelectionTable that can belong to a single user. A non-null UserId
 * makes the table private. The user id is combined with Code for the domain key and with FolderId
 * for the security key, so tables of different users are keyed apart.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Diagnostics;
using Norrorel.Framework;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListNutrientSelectionTable : ListObjectWithCodeDescFolder<NutrientSelectionTable>, IHasIsPrivate
    {
        int? userId;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, UserId);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, UserId);

        public int? UserId
        {
            get { return this.userId; }
            set
            {
                // Both keys and both privacy flags are computed from UserId, so all of them are
                // notified on change. Setting the id back to null makes the table public.
                if (userId == value) return;
                userId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => IsPrivate);
                NotifyOfPropertyChange(() => IsPublic);
                NotifyOfPropertyChange(() => UserId);
            }
        }

        [JsonIgnore]
        public bool IsPrivate => UserId.HasValue;

        [JsonIgnore]
        public bool IsPublic => !IsPrivate;
    }
}
