/*
 * An immutable row describing a user role, with every value fixed at construction.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class UserRoleRow(int id, string code, string description, string extendedDescription, string folderDisplayValue, bool hasReadPermission)
{
    public int Id { get; } = id;
    public string Code { get; } = code;
    public string Description { get; } = description;
    public string ExtendedDescription { get; } = extendedDescription;
    /// <summary>
    /// Without read permission, the Security_Blocked token replaces the folder value. For example,
    /// hasReadPermission false gives that token whatever folderDisplayValue was passed.
    /// </summary>
    public string FolderDisplayValue { get; } = hasReadPermission ? folderDisplayValue : NorrorelTranslateToken.Security_Blocked;
    public bool HasReadPermission { get; } = hasReadPermission;
}
