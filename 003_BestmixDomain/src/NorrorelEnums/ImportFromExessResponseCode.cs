/*
 * Import result codes are numbered from 1, so 0 matches no member.
 */
namespace Bestmix.Domain.NorrorelEnums;

public enum ImportFromExessResponseCode
{
    OkImportedCorrectly = 1,
    InvalidURL = 2,
    Error = 3,
    MissingFolder = 4,
    LanguageCrossReference = 5
}
