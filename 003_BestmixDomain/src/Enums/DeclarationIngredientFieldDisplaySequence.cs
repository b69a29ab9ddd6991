/*
 * Display sequence numbers for declaration ingredient fields: 1 to 11, then 98 and 99.
 */
namespace Bestmix.Domain.Enums;

public struct DeclarationIngredientFieldDisplaySequence
{
    public const double Code = 1;
    public const double Description = 2;
    public const double Folder = 3;
    public const double Type = 4;
    public const double Enumber = 5;
    public const double Categories = 6;
    public const double PrintPercentage = 7;
    public const double Remove = 8;
    public const double Water = 9;
    public const double Threshold = 10;
    public const double ActionForThreshold = 11;
    /// <summary>
    /// The gap up to 98 keeps the modified-by and modified-on fields last.
    /// </summary>
    public const double ModifiedBy = 98;
    public const double ModifiedOn = 99;
}
