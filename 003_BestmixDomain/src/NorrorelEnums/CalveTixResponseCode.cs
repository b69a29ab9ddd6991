/*
 * Import outcome codes start at 1, so 0 matches none; three Ok values come first.
 */
namespace Bestmix.Domain.NorrorelEnums;

public enum CalveTixResponseCode
{
    OkImportedEverything = 1,
    OkImportedPartially = 2,
    OkNothingToImport = 3,
    CannotAuthorize = 4,
    FolderNotChoosen = 5,
    InvalidURL = 6,
    Error = 7
}
