using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Gets the extra ingredient value type.
    /// </summary>
    public class BestmixExtraIngredientValueType : NorrorelEnum, IHasTranslateToken
    {

        /// <summary>
        /// Percentual shows as "%" and RelativePercentage as "Relative %"; the member names differ
        /// from the captions.
        /// </summary>
        [DefaultTranslation("%")]
        public static BestmixExtraIngredientValueType Percentual;
        [DefaultTranslation("Batch")]
        public static BestmixExtraIngredientValueType Batch;

        [DefaultTranslation("Relative %")]
        public static BestmixExtraIngredientValueType RelativePercentage;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Converts the instance to a non-static clone for translation.
        /// </summary>
        public BestmixExtraIngredientValueType ToNonStaticCloneForTranslation()
        {
            // Creates a separate instance so a translated token can be set without changing the
            // shared static member.
            BestmixExtraIngredientValueType clone = new BestmixExtraIngredientValueType();
            // Copies the name so that comparisons by name still match the original member.
            clone.InternalSetName(Name);
            // Only the reference to the token is copied, so the clone and the original share one
            // token object until it is replaced.
            clone.TranslateToken = TranslateToken;
            return clone;
        }

        /// <summary>
        /// Gets the <see cref="BestmixExtraIngredientValueType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixExtraIngredientValueType GetByName(string name) => GetByName<BestmixExtraIngredientValueType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixExtraIngredientValueType"/> instances.
        /// </summary>
        public static List<BestmixExtraIngredientValueType> GetAll() => GetAll<BestmixExtraIngredientValueType>();

        /// <summary>
        /// Gets selected extra ingredient values.
        /// </summary>
        public static List<BestmixExtraIngredientValueType> GetDefault() => new List<BestmixExtraIngredientValueType> { Percentual, Batch};
    }
}
