/*
 * Display sequence numbers for the fields of a declaration category.
 */
namespace Bestmix.Domain.Enums;

public struct DeclarationCategoryFieldDisplaySequence
{
    public const double Code = 1;
    public const double Description = 2;
    public const double PluralDescription = 3;
    public const double Folder = 4;
    public const double Type = 5;
    public const double Remove = 6;
    public const double Threshold = 7;
    /// <summary>
    /// This shares 7 with Threshold, so both fields sort to the same position.
    /// </summary>
    public const double ActionForThreshold = 7;
    public const double ModifiedBy = 98;
    public const double ModifiedOn = 99;
}
