/*
 * Options for a replace dialog, with helpers that return fixed subsets: the three numeric math
 * operations, the two replace choices, and those two plus Expression for text.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelReplaceDialogOption : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Add")]
    public static NorrorelReplaceDialogOption Add;

    [DefaultTranslation("Multiply")]
    public static NorrorelReplaceDialogOption Multiply;

    [DefaultTranslation("Divide")]
    public static NorrorelReplaceDialogOption Divide;

    [DefaultTranslation("Replace with")]
    public static NorrorelReplaceDialogOption ReplaceWith;

    [DefaultTranslation("Replace value with")]
    public static NorrorelReplaceDialogOption ReplaceValueWith;

    [DefaultTranslation("Expression")]
    public static NorrorelReplaceDialogOption Expression;

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region getters

    public static NorrorelReplaceDialogOption GetByName(string name)
    {
        return GetByName<NorrorelReplaceDialogOption>(name);
    }

    public static List<NorrorelReplaceDialogOption> GetAll()
    {
        return GetAll<NorrorelReplaceDialogOption>();
    }

    /// <summary>
    /// Enumerable.Except is a set difference with default equality: the result keeps GetAll's
    /// order, drops duplicates, and an empty exceptions collection gives back every option.
    /// </summary>
    public static List<NorrorelReplaceDialogOption> GetAllExcept(IReadOnlyCollection<NorrorelReplaceDialogOption> exceptions)
    {
        return GetAll().Except(exceptions).ToList();
    }

    public static List<NorrorelReplaceDialogOption> GetAllExcept(NorrorelReplaceDialogOption option)
    {
        // Wraps the single option in a collection expression and reuses the collection overload.
        return GetAllExcept([option]);
    }

    /// <summary>
    /// Builds a new list on every call, so a caller changing it does not affect other callers.
    /// </summary>
    public static List<NorrorelReplaceDialogOption> GetNumericMath()
    {
        return [Add, Multiply, Divide];
    }
    
    public static List<NorrorelReplaceDialogOption> GetReplaceWith()
    {
        return [ReplaceWith, ReplaceValueWith];
    }

    /// <summary>
    /// The same as GetReplaceWith plus Expression.
    /// </summary>
    public static List<NorrorelReplaceDialogOption> GetReplaceText()
    {
        return [ReplaceWith, ReplaceValueWith, Expression];
    }

    #endregion
}
