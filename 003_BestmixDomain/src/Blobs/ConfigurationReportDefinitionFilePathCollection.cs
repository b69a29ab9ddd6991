using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Stores all the Business objects that are involved to build the association for ReportDefinitions for a configuration.
    /// <para>For example, we store all selected ReportDefinition for ReportDefinitionFilePath.</para>
    /// </summary>
    public class ConfigurationReportDefinitionFilePathCollection : BlobValueCollection<ReportDefinitionFilePath>
    {
        /// <summary>
        /// Retrieves the Norrorel.Framework.NorrorelEnums.DomainType value that the collection covers.
        /// </summary>
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName("ReportDefinition");

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationReportDefinitionFilePathCollection"/> class.
        /// </summary>
        public ConfigurationReportDefinitionFilePathCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationReportDefinitionFilePathCollection"/> class.
        /// </summary>
        /// <param name="content"></param>
        public ConfigurationReportDefinitionFilePathCollection(IEnumerable<ReportDefinitionFilePath> content)
        {
            // Items are added in the order given; WithoutEmpty relies on this constructor to build
            // its filtered copy.
            AddRange(content);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a new copy of this collection without any items that have 0 or below as an Id or have no filepath.
        /// </summary>
        public override BlobValueCollection<ReportDefinitionFilePath> WithoutEmpty()
            => new ConfigurationReportDefinitionFilePathCollection(this.Where(x => x.ReportDefinitionId > 0 && x.FilePath.IsNotNullOrEmpty()));
        #endregion
    }
}
