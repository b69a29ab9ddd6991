using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Lookup of cross-reference kinds; the Get*Types lists decide which kinds are offered for
    /// default, ingredient and product cross references.
    /// </summary>
    public class BestmixCrossReferenceType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Cross reference type for <see cref="CrossReferenceTable"/>.
        /// </summary>
        [DefaultTranslation("Cross reference table")]
        public static BestmixCrossReferenceType CrossReferenceTable;

        /// <summary>
        /// Cross reference type for <see cref="Article"/>.
        /// </summary>
        [DefaultTranslation("Article")]
        public static BestmixCrossReferenceType Article;

        /// <summary>
        /// Cross reference type for <see cref="NameSystem"/>.
        /// </summary>
        [DefaultTranslation("Name system")]
        public static BestmixCrossReferenceType NameSystem;

        /// <summary>
        /// Cross reference type for expression.
        /// </summary>
        [DefaultTranslation("Expression")]
        public static BestmixCrossReferenceType Expression;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Returns the enum type by its name.
        /// </summary>
        /// <param name="name">Name to lookup by.</param>
        /// <returns></returns>
        public static BestmixCrossReferenceType GetByName(string name)
        {
            // Lookup goes through the NorrorelEnum base; this wrapper only fixes the type argument.
            return GetByName<BestmixCrossReferenceType>(name);
        }

        /// <summary>
        /// Returns a list with all available possibilities.
        /// </summary>
        /// <returns></returns>
        public static List<BestmixCrossReferenceType> GetAll()
        {
            return GetAll<BestmixCrossReferenceType>();
        }

        /// <summary>
        /// Returns a <see cref="List{BestmixCrossReferenceType}"/> with all item except tokens in the exception list.
        /// </summary>
        /// <param name="exceptions">Exceptions.</param>
        /// <returns>The list of all <see cref="BestmixCrossReferenceType"/>s with the exceptions.</returns>
        public static List<BestmixCrossReferenceType> GetAllExcept(IReadOnlyCollection<BestmixCrossReferenceType> exceptions)
        {
            // Except compares by reference equality unless NorrorelEnum overrides equality, and it
            // also drops duplicates. An empty exception list returns every type.
            return GetAll<BestmixCrossReferenceType>().Except(exceptions).ToList();
        }

        /// <summary>
        /// Gets a list with the <see cref="BestmixCrossReferenceType"/>s that are displayed for default cross references.
        /// </summary>
        public static List<BestmixCrossReferenceType> GetDefaultTypes()
        {
            // A new list is built on each call, so callers may change it without affecting later
            // calls. Default cross references offer only a table or an expression.
            return new List<BestmixCrossReferenceType>
            {
                CrossReferenceTable,
                Expression
            };
        }

        /// <summary>
        /// Gets a list with the <see cref="BestmixCrossReferenceType"/>s that are displayed for ingredient cross references.
        /// </summary>
        public static List<BestmixCrossReferenceType> GetIngredientTypes()
        {
            // Ingredients are the only owner that also offers the name system kind.
            return new List<BestmixCrossReferenceType>
            {
                CrossReferenceTable,
                Article,
                NameSystem,
                Expression
            };
        }

        /// <summary>
        /// Gets a list with the <see cref="BestmixCrossReferenceType"/>s that are displayed for product cross references.
        /// </summary>
        public static List<BestmixCrossReferenceType> GetProductTypes()
        {
            // Products offer articles but not the name system.
            return new List<BestmixCrossReferenceType>
            {
                CrossReferenceTable,
                Article,
                Expression
            };
        }
    }
}
