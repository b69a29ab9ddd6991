/*
 * Display order values for common fields: identity fields use 1 to 4, Custom uses 10, audit fields
 * use 96 to 99, and article fields use 100 and 101. Because they are doubles, values can fit in
 * between.
 */
namespace Norrorel.Framework.Enums
{
    public class FieldDisplaySequence
    {
        public const double Code = 1;
        public const double Description = 2;
        public const double ExtendedDescription = 3;
        public const double Folder = 4;
        public const double Custom = 10;
        public const double ModifiedBy = 96;
        public const double ModifiedOn = 97;
        public const double CreatedBy = 98;
        public const double CreatedOn = 99;
        public const double ArticleCode = 100;
        public const double ArticleDescription = 101;
    }
}
