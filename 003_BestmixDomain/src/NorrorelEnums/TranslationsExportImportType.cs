/*
 * Two plain NorrorelEnum values, with no translation attributes and no token.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums;

public class TranslationsExportImportType : NorrorelEnum
{
    public static TranslationsExportImportType Field;

    public static TranslationsExportImportType ListItemCode;
}
