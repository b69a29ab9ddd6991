/*
 * Represents a report definition in folder-based list form, keyed by its code and secured by its
 * folder id, with two optional preview entity ids stored as given. The report type is stored only
 * as a name. ReportType, DomainSubType, DomainType, their names and the IsOverviewReport flag are
 * all looked up from that name on each read, so the name setter notifies every one of them.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListReportDefinition : ListObjectWithCodeDescFolder<ReportDefinition>, IHasDomainSubType<BestmixReportDefinitionType>
    {
        #region DomainKey / SecurityKey

        /// <inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <inheritdoc />
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #endregion

        #region PreviewEntityId

        public int? PreviewEntityId
        {
            get => _previewEntityId;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty id does
                // nothing.
                if(Nullable.Equals(_previewEntityId, value))
                {
                    return;
                }
                _previewEntityId = value;
                NotifyOfPropertyChange(() => PreviewEntityId);
            }
        }

        private int? _previewEntityId;

        #endregion

        #region OverviewPreviewEntityId

        public int? OverviewPreviewEntityId
        {
            get => _overviewPreviewEntityId;
            set
            {
                if (Nullable.Equals(_overviewPreviewEntityId, value))
                {
                    return;
                }
                _overviewPreviewEntityId = value;
                NotifyOfPropertyChange(() => OverviewPreviewEntityId);
            }
        }

        private int? _overviewPreviewEntityId;

        #endregion

        #region DomainSubType / ReportType

        /// <inheritdoc />
        public string DomainSubTypeName
        {
            // The interface name is served from the report-type field, so DomainSubTypeName and
            // every report-type property share one stored value.
            get => _reportTypeName;
            set
            {
                if(String.Equals(_reportTypeName, value))
                {
                    return;
                }
                // Every property listed below is derived from this name, so each must be notified
                // or bound views would keep the old type.
                _reportTypeName = value;
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => ReportType);
                NotifyOfPropertyChange(() => ReportTypeName);
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => DomainTypeName);
                NotifyOfPropertyChange(() => IsOverviewReport);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// If the name matches no BestmixReportDefinitionType, then ReportType, ReportTypeName,
        /// DomainType and DomainTypeName come out null and IsOverviewReport comes out false.
        /// DomainSubTypeName still returns the stored text.
        /// </summary>
        private string _reportTypeName;

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public string ReportTypeName => ReportType?.Name;

        /// <inheritdoc />
        [JsonIgnore]
        public BestmixReportDefinitionType ReportType => BestmixReportDefinitionType.GetByName(DomainSubTypeName);

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainType DomainType => ReportType == null ? null : (NorrorelDomainType)ReportType;

        /// <inheritdoc />
        [JsonIgnore]
        public string DomainTypeName => DomainType?.Name;

        /// <inheritdoc />
        [JsonIgnore]
        public bool IsOverviewReport => ReportType?.IsOverviewReport() ?? false;

        #endregion
    }
}
