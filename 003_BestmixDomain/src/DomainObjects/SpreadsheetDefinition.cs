/*
 * Holds a spreadsheet definition record with a Code-based domain key, a folder-based security key,
 * a stored Layout string and a stored subtype name. DomainSubType is not stored. Each read
 * resolves it from DomainSubTypeName through NorrorelDomainSubType.GetByName, so the name setter
 * raises notices for both.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class SpreadsheetDefinition : DomainObjectWithCodeDescFolder,
        IHasDomainSubType<NorrorelEnums.BestmixSpreadsheetDefinitionType>
    {
        
        #region NorrorelInternal Members
        /// <summary>
        /// Computed from Code on every read rather than stored; JsonIgnore keeps it out of the
        /// serialized JSON.
        /// </summary>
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
        #endregion

        private string _layout;
        [DatabaseField]
        public string Layout
        {
            get { return this._layout; }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "Grid" to "grid" counts as
                // a change and notifies, while reassigning identical text does nothing.
                if (String.Equals(this._layout, value, StringComparison.Ordinal))
                    return;

                this._layout = value;
                this.NotifyOfPropertyChange("Layout");
            }
        }

        private string _domainSubTypeName;
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Type))]
        [EnumNameField(nameof(DomainSubType))]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        public string DomainSubTypeName
        {
            get { return this._domainSubTypeName; }
            set
            {
                if (String.Equals(this._domainSubTypeName, value, StringComparison.Ordinal))
                    return;

                this._domainSubTypeName = value;
                // DomainSubType is derived from this field, so its notice is raised as well, ahead
                // of the name's own notice.
                this.NotifyOfPropertyChange(nameof(this.DomainSubType));
                this.NotifyOfPropertyChange(nameof(this.DomainSubTypeName));
            }
        }

        [JsonIgnore]
        [OverviewField(10)]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Type))]
        public NorrorelDomainSubType DomainSubType
        {
            get { return NorrorelDomainSubType.GetByName(this.DomainSubTypeName); }
        }
    }
}
