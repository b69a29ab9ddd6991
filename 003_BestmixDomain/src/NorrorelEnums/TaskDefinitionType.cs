/*
 * Names the four kinds of action a task definition performs (import, export, report or external
 * link) as static NorrorelEnum fields with default display text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Determines the type of action being performed for an <see cref="TaskDefinition">
/// </summary>
public class TaskDefinitionType : NorrorelEnum, IHasTranslateToken
{
    /// <summary>
    /// Import, Export and Report share their names with the import, export and report type classes
    /// in this folder.
    /// </summary>
    [DefaultTranslation("Import")]
    public static TaskDefinitionType Import;

    [DefaultTranslation("Export")]
    public static TaskDefinitionType Export;

    [DefaultTranslation("Report")]
    public static TaskDefinitionType Report;

    [DefaultTranslation("External link")]
    public static TaskDefinitionType ExternalLink;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
