/*
 * Defines a tag: a folder-scoped item identified by its Code. It derives from the plain
 * DomainObject, so it declares Code and FolderId itself and raises notifications for every value
 * computed from them. DomainKey and DisplayValue follow Code, while SecurityKey and Folder follow
 * FolderId. Creator and modifier names are resolved to user list entries when one matches.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Tag : DomainObject, IHasCode, IHasFolder, IHasFolderId
    {
        #region Properties

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private string _code;
        [DomainKeyField(1)]
        [RequiredField][MaxLength(255)]
        [DatabaseField]
        [OverviewField(1)][LookupEditField(1)]
        [ListviewField(1)]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Code))]
        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;
                _code = value;
                // DomainKey and DisplayValue are computed from Code, so they are notified too;
                // otherwise listeners holding them would keep stale values.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        int _folder;
        [Browsable(false)]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public int FolderId
        {
            get { return _folder; }
            set
            {
                // FolderId is a non-nullable int, so a new tag holds 0 until a folder is assigned.
                if (_folder == value)
                    return;
                _folder = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        /// <summary>
        /// Looked up by id on each read and never cached, which is why the FolderId setter must
        /// notify Folder.
        /// </summary>
        [JsonIgnore]
        [OverviewField(4, nameof(DisplayValue))]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId);

        #endregion

        #region IHasDisplayValue Members

        [JsonIgnore]
        public override string DisplayValue => Code ?? string.Empty;

        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
        #endregion
    }
}
