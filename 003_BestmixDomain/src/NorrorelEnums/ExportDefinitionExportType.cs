/*
 * Separates exporting individual elements from exporting a total result, as two framework-enum
 * values with default translations and a settable translate token. GetByName and GetAll wrap the
 * generic base helpers, so callers get this type back without naming it.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ExportDefinitionExportType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Individual elements")]
        public static ExportDefinitionExportType Individual;
        [DefaultTranslation("Total result")]
        public static ExportDefinitionExportType Total;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static ExportDefinitionExportType GetByName(string name)
        {
            return GetByName<ExportDefinitionExportType>(name);
        }

        public static List<ExportDefinitionExportType> GetAll()
        {
            return GetAll<ExportDefinitionExportType>();
        }
    }
}
