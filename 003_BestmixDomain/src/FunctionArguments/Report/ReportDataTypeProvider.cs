using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Domain.FunctionArguments.Report
{
    /// <summary>
    /// Resolves the CLR type that report data of a given name deserializes into.
    /// </summary>
    public static class ReportDataTypeProvider
    {
        public const string ExcludedData = "ExcludedDataSourceCategories";
        public const string Parametrics = "Parametrics";
        public const string MaterialAnalysis = "Material analysis";
        public const string Remark = "Remark";
        public const string UserInfo = "User info";
        public const string ReportParameters = "Report parameters";

        /// <summary>
        /// Fixed names take precedence over domain type names, because this dictionary is checked
        /// first.
        /// </summary>
        private static readonly Dictionary<string, Type> _predefinedReportDataTypes =
            new Dictionary<string, Type>
            {
                {ExcludedData, typeof(HashSet<string>)},
                {Parametrics, typeof(DomainObjects.Parametrics)},
                {MaterialAnalysis, typeof(ReportMaterialAnalysis)},
                {Remark, typeof(string)},
                {UserInfo, typeof(DomainObjects.User)},
                {ReportParameters, typeof(Domain.Blobs.ParameterValueCollection)}
            };

        /// <summary>
        /// For example, a domain type resolved from the name becomes List of that type when
        /// isOverviewReport is true. A predefined name returns its type regardless of the flag.
        /// Throws NorrorelException with the Internal code when the name matches nothing.
        /// </summary>
        public static Type GetType(string typeName, bool isOverviewReport)
        {
            if (_predefinedReportDataTypes.TryGetValue(typeName, out var type))
            {
                return type;
            }

            // The null conditional means an unknown name falls through to the exception below
            // instead of failing with a null reference.
            var domainType = NorrorelDomainType.GetByName(typeName)?.DomainObjectType;

            if (domainType == null)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.Internal,
                    "Report data type not found.");
            }

            return isOverviewReport
                ? typeof(List<>).MakeGenericType(domainType)
                : domainType;
        }
    }
}
