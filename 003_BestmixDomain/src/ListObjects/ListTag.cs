/*
 * Represents a tag as a list item whose code serves as both its display text and its domain key.
 * Its folder sets its security key and resolves to a folder object on demand. Tags compare equal
 * by code regardless of case, and the hash follows the same rule, so hashed collections treat
 * "Red" and "RED" as one tag. Creator and modifier names are looked up as users, falling back to
 * the stored raw value.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListTag : ListObject<Tag>, IHasFolder, IEquatable<ListTag>
    {
        private string _code;
        private int _folderId;

        public string Code
        {
            get
            {
                return this._code;
            }
            set
            {
                // The ordinal check means a case-only change such as "red" to "Red" is still
                // stored and announced, even though Equals treats both codes as the same tag.
                if (string.Equals(this._code, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._code = value;

                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // Gives empty text instead of null when no code is set.
                return this.Code ?? string.Empty;
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(this.Code);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(this.FolderId);
            }
        }

        public int FolderId
        {
            get
            {
                return this._folderId;
            }
            set
            {
                if (this._folderId == value)
                {
                    return;
                }

                this._folderId = value;

                // SecurityKey is built from FolderId, so it changes along with it.
                NotifyOfPropertyChange(nameof(this.SecurityKey));
                NotifyOfPropertyChange(nameof(this.Folder));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListFolder Folder
        {
            get
            {
                return this.GetListObject<ListFolder>(this.FolderId);
            }
        }

        [JsonIgnore]
        public override string CreatedByUserName
        {
            get
            {
                // Builds a user domain key from the raw CreatedBy value; when no user matches, the
                // raw value itself is shown.
                var user = this.GetListObjectByDomainKey<ListUser>(ListUser.CreateDomainKey(this.CreatedBy));

                return user?.Name ?? this.CreatedBy;
            }
        }

        [JsonIgnore]
        public override string ModifiedByUserName
        {
            get
            {
                // Same lookup and fallback as CreatedByUserName, applied to ModifiedBy.
                var user = this.GetListObjectByDomainKey<ListUser>(ListUser.CreateDomainKey(this.ModifiedBy));

                return user?.Name ?? this.ModifiedBy;
            }
        }

        public bool Equals(ListTag other)
        {
            // A null argument is never equal to a tag.
            if (other is null)
            {
                return false;
            }

            bool result = this.Code.IsEqualTo(other?.Code, StringComparison.OrdinalIgnoreCase);

            return result;
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive rule as Equals, so equal tags get equal hashes; a
            // null code hashes to 0.
            return this.Code == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Code);
        }
    }
}
