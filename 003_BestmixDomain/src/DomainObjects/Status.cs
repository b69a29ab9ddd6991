/*
 * Describes a status record whose behaviour hangs off one stored string, DomainSubTypeName. Three
 * read-only properties are derived from it in a chain. StatusType parses the name as a
 * BestmixStatusType, ForDomainType asks that status type for GetDomainTypeForDynamicSelections,
 * and ForDomainTypeName takes that result's Name. None of these is cached, so the name setter
 * raises a notice for every link. The constructor gives each new status an empty StatusSettings
 * collection, and an Id of -1 blanks both display strings.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class Status : DomainObjectWithCodeDescFolder,
        IHasDomainSubType<NorrorelEnums.BestmixStatusType>
    {
        
        /// <summary>
        /// Starts StatusSettings as an empty collection, so a new status reads an empty collection
        /// rather than null until a caller assigns something else.
        /// </summary>
        public Status()
		{
			this.StatusSettings = new StatusSettingCollection();
		}

        #region NorrorelInternal Members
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

        #region Overrides
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // An Id of -1 yields an empty string. Any other Id joins Code and the description:
                // Code "S1" with description "Open" gives "S1 - Open".
                if (Id != -1)
                {
                    return Code + " - " + DescriptionOrNoDescription;
                }
                return string.Empty;
            }
        }

        [JsonIgnore]
        public override string DescriptionOrNoDescription
        {
            get
            {
                // Applies the same Id check as DisplayValue; otherwise it defers to the base class
                // result.
                if (Id != -1)
                {
                    return base.DescriptionOrNoDescription;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Re-declared only to attach these attributes; both accessors delegate straight to the
        /// base FolderId, which SecurityKey also reads.
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Folder))]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set { base.FolderId = value; }
        }
        #endregion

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

                // Every property notified below is computed from this field, directly or through
                // StatusType, so each must be refreshed when the name changes.
                this._domainSubTypeName = value;
                this.NotifyOfPropertyChange(nameof(this.DomainSubType));
                this.NotifyOfPropertyChange(nameof(this.StatusType));
                this.NotifyOfPropertyChange(nameof(this.ForDomainType));
                this.NotifyOfPropertyChange(nameof(this.ForDomainTypeName));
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

        [JsonIgnore]
        public NorrorelEnums.BestmixStatusType StatusType
        {
            get { return NorrorelEnums.BestmixStatusType.GetByName(this.DomainSubTypeName); }
        }

        /// <summary>
        /// NonDatabaseField marks this as unstored; it is recomputed on every read from the
        /// ForDomainType chain.
        /// </summary>
        [NonDatabaseField]
        [JsonIgnore]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Type))]
        [EnumNameField(nameof(ForDomainType))]
        public string ForDomainTypeName
        {
            get { return this.ForDomainType.Name; }
        }

        [JsonIgnore]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Type))]
        public NorrorelDomainType ForDomainType
        {
            get { return this.StatusType.GetDomainTypeForDynamicSelections(); }
        }

        private int? _sequence;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Sequence))]
        public int? Sequence
		{
			get	{ return this._sequence; }
			set
			{
				// Nullable.Equals treats two nulls as equal and null versus 0 as different, so
				// clearing a sequence of 0 to null still notifies.
				if (Nullable.Equals(this._sequence, value))
					return;

				this._sequence = value;
                this.NotifyOfPropertyChange("Sequence");
			}
		}

        private StatusSettingCollection _statusSettings;
        [DatabaseField]
        [RefMapId(193)]
        [AlwaysAvailableField]
        public StatusSettingCollection StatusSettings
        {
            get { return this._statusSettings; }
            set
            {
                // object.Equals returns early for the same reference or two nulls; otherwise it
                // leaves equality to the collection's own Equals.
                if (object.Equals(this._statusSettings, value))
                    return;

                this._statusSettings = value;
                this.NotifyOfPropertyChange("StatusSettings");
            }
        }

        private Nullable<Boolean> _setDefaultVersion;
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_SetDefaultVersion))]
        public Nullable<Boolean> SetDefaultVersion
        {
            get { return this._setDefaultVersion; }
            set
            {
                if (Nullable.Equals(this._setDefaultVersion, value))
                    return;

                this._setDefaultVersion = value;
                this.NotifyOfPropertyChange("SetDefaultVersion");
            }
        }

    }
}
