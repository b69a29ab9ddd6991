using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List entry for a communication route. It holds the export file and label-file settings, the
    /// number formatting names and the language references. Only the names and ids are stored; the
    /// enum-like and list objects are resolved on read.
    /// </summary>
    [Serializable]
    public class ListCommunicationRoute : ListObjectWithCodeDescFolder<CommunicationRoute>, IHasDomainSubType<BestmixCommunicationRouteType>
    {
        /// <summary>
        /// Key value for addressing the ListObject. From OverwritableObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// Every string setter in this class compares ordinally. Only an actual change raises a
        /// notification, so repeated assignment from bindings stays silent.
        /// </summary>
        private string exportFilePath;
        /// <summary>
        ///  File path for Export to file from communication route
        /// </summary>
        public string ExportFilePath
        {
            get => exportFilePath;
            set
            {
                if (String.Equals(exportFilePath, value, StringComparison.Ordinal)) return;
                this.exportFilePath = value;
                NotifyOfPropertyChange("ExportFilePath");
            }
        }

        private string fileActionName;
        /// <summary>
        ///  Name of file action to show in figure (report, bookmark etc)
        /// </summary>
        public string FileActionName
        {
            get => fileActionName;
            set
            {
                if (String.Equals(fileActionName, value, StringComparison.Ordinal)) return;
                fileActionName = value;
                NotifyOfPropertyChange("FileActionName");
            }
        }

        private string fileLayoutName;
        /// <summary>
        ///  Layout name for layout to use in figure-file
        /// </summary>
        public string FileLayoutName
        {
            get => fileLayoutName;
            set
            {
                if (String.Equals(fileLayoutName, value, StringComparison.Ordinal)) return;
                fileLayoutName = value;
                NotifyOfPropertyChange("FileLayoutName");
            }
        }

        /// <summary>
        /// Only the name is persisted. DomainSubType is looked up from it each time it is read.
        /// </summary>
        private string _domainSubTypeName;
        /// <summary>
        ///  CommunicationRouteType for ListCommunicationRoute
        /// </summary>
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                if (String.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) return;
                _domainSubTypeName = value;
                // DomainSubType is raised before DomainSubTypeName because the derived property
                // has no setter of its own to notify it.
                NotifyOfPropertyChange("DomainSubType");
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        /// <summary>
        /// The result depends entirely on GetByName. An unknown or null name yields whatever that
        /// lookup returns for it.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        private string labelLayoutName;
        /// <summary>
        ///  Layout name for layout to use in label-file
        /// </summary>
        public string LabelLayoutName
        {
            get => labelLayoutName;
            set
            {
                if (String.Equals(labelLayoutName, value, StringComparison.Ordinal)) return;
                labelLayoutName = value;
                NotifyOfPropertyChange("LabelLayoutName");
            }
        }

        private string labelActionName;
        /// <summary>
        ///  Name of label action to show in figure (report, bookmark etc)
        /// </summary>
        public string LabelActionName
        {
            get => labelActionName;
            set
            {
                if (String.Equals(labelActionName, value, StringComparison.Ordinal)) return;
                labelActionName = value;
                NotifyOfPropertyChange("LabelActionName");
            }
        }

        private string exportLabelFilePath;
        /// <summary>
        ///  File path for Export to label-file from communication route
        /// </summary>
        public string ExportLabelFilePath
        {
            get => exportLabelFilePath;
            set
            {
                if (String.Equals(exportLabelFilePath, value, StringComparison.Ordinal)) return;
                this.exportLabelFilePath = value;
                NotifyOfPropertyChange("ExportLabelFilePath");
            }
        }

        private string labelEndpointCode;
        /// <summary>
        ///  Endpoint code for Export to label-file from communication route
        /// </summary>
        public string LabelEndpointCode
        {
            get => labelEndpointCode;
            set
            {
                if (String.Equals(labelEndpointCode, value, StringComparison.Ordinal)) return;
                this.labelEndpointCode = value;
                NotifyOfPropertyChange("LabelEndpointCode");
            }
        }

        /// <summary>
        /// DelimiterName, DecimalSignName and ThousandSeparatorName hold names, not characters. The
        /// actual symbols are resolved elsewhere from these names.
        /// </summary>
        private string delimiterName;
        /// <summary>
        ///  Name of delimiter to use in export to file from communication route
        /// </summary>
        public string DelimiterName
        {
            get => delimiterName;
            set
            {
                if (String.Equals(delimiterName, value, StringComparison.Ordinal)) return;
                delimiterName = value;
                NotifyOfPropertyChange("DelimiterName");
            }
        }

        private string _decimalSignName;
        /// <summary>
        ///  Name of decimal sign to use in export to file from communication route
        /// </summary>
        public string DecimalSignName
        {
            get => _decimalSignName;
            set
            {
                if (String.Equals(_decimalSignName, value, StringComparison.Ordinal)) return;
                _decimalSignName = value;
                NotifyOfPropertyChange("DecimalSignName");
            }
        }

        private string _thousandSeparatorName;
        /// <summary>
        ///  Name of thousand separator to use in export to file from communication route
        /// </summary>
        public string ThousandSeparatorName
        {
            get => _thousandSeparatorName;
            set
            {
                if (String.Equals(_thousandSeparatorName, value, StringComparison.Ordinal)) return;
                _thousandSeparatorName = value;
                NotifyOfPropertyChange("ThousandSeparatorName");
            }
        }

        /// <summary>
        /// Null means no decimal count is configured for the export. This is distinct from 0, which
        /// means no decimals.
        /// </summary>
        private int? numberOfDecimals;
        public int? NumberOfDecimals
        {
            get => numberOfDecimals;
            set
            {
                if (numberOfDecimals == value) return;
                numberOfDecimals = value;
                NotifyOfPropertyChange("NumberOfDecimals");
            }
        }

        /// <summary>
        /// Decimal count for prices, kept separate from NumberOfDecimals. Null means it is not
        /// configured.
        /// </summary>
        private int? _numberOfPriceDecimals;
        public int? NumberOfPriceDecimals
        {
            get => _numberOfPriceDecimals;
            set
            {
                if (_numberOfPriceDecimals == value) return;
                _numberOfPriceDecimals = value;
                NotifyOfPropertyChange("NumberOfPriceDecimals");
            }
        }

        /// <summary>
        /// Optional reference to a language cross-reference table, stored only as an id.
        /// </summary>
        private int? _languageCrossReferenceTableId;
        public int? LanguageCrossReferenceTableId
        {
            get => _languageCrossReferenceTableId;
            set
            {
                if (_languageCrossReferenceTableId == value) return;
                _languageCrossReferenceTableId = value;
                NotifyOfPropertyChange("LanguageCrossReferenceTableId");
            }
        }

        private int? _dataLanguageId;

        public int? DataLanguageId
        {
            get => _dataLanguageId;
            set
            {
                if (_dataLanguageId == value) return;
                _dataLanguageId = value;
                // DataLanguage is derived from this id, so it is notified alongside it.
                NotifyOfPropertyChange("DataLanguage");
                NotifyOfPropertyChange("DataLanguageId");
            }
        }

        /// <summary>
        /// Resolved from the id on every read. Null is passed straight to GetListObject when no
        /// language is set.
        /// </summary>
        [JsonIgnore]
        public ListDataLanguage DataLanguage => GetListObject<ListDataLanguage>(DataLanguageId, true);

        /// <summary>
        /// Falls back to Code when the description is null, empty or whitespace only. Example: a
        /// description of "  " shows the Code.
        /// </summary>
        [JsonIgnore]
        public string NavigationDisplayValue => 
            !string.IsNullOrWhiteSpace(DescriptionText) ? DescriptionText : Code;
    }
}
