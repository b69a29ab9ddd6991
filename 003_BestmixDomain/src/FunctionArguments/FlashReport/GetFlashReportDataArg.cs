/*
 * Carries the request for flash report data: the report definition type name, entity ids, an
 * optional dimension, the user id, configuration settings and the data categories to exclude.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Blobs;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.FlashReport
{
    /// <summary>
    /// There is no constructor, so callers set the properties one by one. UserId stays 0 and every
    /// reference property stays null unless assigned.
    /// </summary>
    public class GetFlashReportDataArg : CustomFunctionArgument
    {
        public string FlashReportDefinitionTypeName { get; set; }
        public List<int> EntityIds { get; set; }

        public int? DimensionId { get; set; }
        public int UserId { get; set; }

        public ConfigurationSettings Settings { get; set; }
        public HashSet<string> ExcludedDataCategories { get; set; }
    }
}
