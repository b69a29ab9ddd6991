/*
 * Lists task definitions that are either public or private to one user, and a nullable user id
 * decides which. The user id feeds both the domain key and the security key, together with the
 * inherited code and folder. Its setter therefore re-announces those keys and the private and
 * public flags. Type and item names are plain stored strings, and the display text is the
 * description in the current data language.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListTaskDefinition : ListObjectWithCodeDescFolder<TaskDefinition>, IHasIsPrivate
    {
        private int? _userId;
        private string _typeName;
        private string _itemName;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // UserId is null for public definitions, so a public and a private definition
                // sharing a code pass different inputs to the key.
                return CreateDomainKey(this.Code, this.UserId);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(this.FolderId, this.UserId);
            }
        }

        public int? UserId
        {
            get
            {
                return this._userId;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so every switch between public and private raises notifications.
                if (Nullable.Equals(this._userId, value))
                {
                    return;
                }

                this._userId = value;

                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.SecurityKey));
                NotifyOfPropertyChange(nameof(this.IsPrivate));
                NotifyOfPropertyChange(nameof(this.IsPublic));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool IsPrivate
        {
            get
            {
                // Any user id, including 0, makes the definition private; only null makes it
                // public.
                return this.UserId.HasValue;
            }
        }

        [JsonIgnore]
        public bool IsPublic
        {
            get
            {
                return this.IsPrivate == false;
            }
        }

        public string TypeName
        {
            get
            {
                return this._typeName;
            }
            set
            {
                if (string.Equals(this._typeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._typeName = value;

                // Nothing else is derived from this name, so only its own change is raised.
                NotifyOfPropertyChange();
            }
        }

        public string ItemName
        {
            get
            {
                return this._itemName;
            }
            set
            {
                if (string.Equals(this._itemName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._itemName = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // Takes the description text for the current data language, then applies the
                // no-description fallback to it.
                return this.Description.GetCurrentDataLanguageText().DescriptionOrNoDescription();
            }
        }
    }
}
