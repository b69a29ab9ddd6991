#region using statements

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    ///   Status.
    /// </summary>
    public class ListStatus : ListObjectWithCodeDescFolder<Status>, IHasDomainSubType<BestmixStatusType>, ICustomFilterDisplayValue
    {
        #region Properties

        /// <summary>
        /// Gets value if is System-Status.
        /// </summary>
        [JsonIgnore]
        public bool IsSystemStatus
        {
            // Id -1 marks the system status; DisplayValue and DescriptionOrNoDescription show it
            // as empty text.
            get { return Id == -1; }
        }

        /// <summary>
        ///   Gets the DomainKey.
        ///   Must be unique for complete table.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        /// <summary>
        ///   Gets the SecurityKey.
        ///   (Folderid)
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        /// <summary>
        /// Gets value to use on (e.g. combo box) lists.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Id switch
        {
            -1 => string.Empty,
            -2 => BestmixToken.UiLabel_AllStatuses,
            _ => Code + " - " + DescriptionOrNoDescription
        };

        /// <summary>
        /// Gets value to use as DisplayValue on list filter's select button.
        /// </summary>
        [JsonIgnore]
        public string FilterDisplayValue
        {
            get { return DescriptionOrNoDescription; }
        }

        /// <summary>
        /// Gets value to use as DescriptionOrNoDescription on (e.g. combo box) lists.
        /// </summary>
        [JsonIgnore]
        public override string DescriptionOrNoDescription
        {
            get
            {
                // Id -1 yields empty text and -2 the label for all statuses; every other id uses
                // the base description.
                if (Id == -1) return string.Empty;
                if (Id == -2) return BestmixToken.Navigation_All_Statuses;
                return base.DescriptionOrNoDescription;
            }
        }

        private string _DomainSubTypeName;

        /// <summary>
        /// Storage for DomainSubType
        /// </summary>
        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                if (string.Equals(_DomainSubTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _DomainSubTypeName = value;
                // StatusType, ForDomainType and ForDomainTypeName all derive from this name, so
                // each is notified when it changes.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => StatusType);
                NotifyOfPropertyChange(() => ForDomainType);
                NotifyOfPropertyChange(() => ForDomainTypeName);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// Gets DomainSubType.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }

        /// <summary>
        /// Gets BestmixStatusType.
        /// </summary>
        [JsonIgnore]
        public BestmixStatusType StatusType
        {
            get { return BestmixStatusType.GetByName(DomainSubTypeName); }
        }

        /// <summary>
        /// Gets name of referenced Domain type for dynamic DomainTypeSelections.
        /// </summary>
        [JsonIgnore]
        public string ForDomainTypeName
        {
            // Goes through StatusType, so its result depends on what StatusType returns for the
            // stored name.
            get { return ForDomainType.Name; }
        }

        /// <summary>
        /// Gets referenced Domain type for dynamic DomainTypeSelections.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType ForDomainType
        {
            get { return StatusType.GetDomainTypeForDynamicSelections(); }
        }

        private int? _Sequence;

        ///<summary>
        ///Gets or sets sequence within a status context (itemstatus).
        ///</summary>
        public int? Sequence
        {
            get { return _Sequence; }
            set
            {
                // Null means no sequence is set; an equal value, including null to null, raises no
                // event.
                if (_Sequence.Equals(value)) return;

                _Sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        /// <summary>
        /// Gets value to use on (e.g. combo box) lists.
        /// </summary>
        [JsonIgnore]
        public string ValueOnList
        {
            // Returns the base display value, bypassing the overrides for ids -1 and -2.
            get { return base.DisplayValue; }
        }

        private StatusSettingCollection _StatusSettings;

        ///<summary>
        ///Gets or sets  blob containing detail settings for status definitions..
        ///</summary>
        public StatusSettingCollection StatusSettings
        {
            get { return _StatusSettings; }
            set
            {
                // Uses object Equals, so a different collection instance counts as a change unless
                // the collection type defines its own equality.
                if (Equals(_StatusSettings, value)) return;

                _StatusSettings = value;
                NotifyOfPropertyChange(() => StatusSettings);
            }
        }

        private bool? _SetDefaultVersion;

        ///<summary>
        ///Gets or sets if this status is associated with a default version.
        ///</summary>
        public bool? SetDefaultVersion
        {
            get { return _SetDefaultVersion; }
            set
            {
                if (_SetDefaultVersion.Equals(value)) return;

                _SetDefaultVersion = value;
                NotifyOfPropertyChange(() => SetDefaultVersion);
            }
        }

        #endregion
    }
}
