/*
 * Report data that holds a list of parametrics equation results; the constructor starts that list
 * empty rather than null.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Parametrics;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportParametricsData : IReportData, IMetaModelObject
    {
        public List<ParametricsEquationResult> ReportParametricsResult { get; set; }

        public ReportParametricsData()
        {
            InitializeLists();
        }

        /// <summary>
        /// Replaces any existing results with a new empty list.
        /// </summary>
        public void InitializeLists()
        {
            ReportParametricsResult = new List<ParametricsEquationResult>();
        }
    }
}
