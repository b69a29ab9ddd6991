/*
 * Declares the kinds of user settings tables as typed static members, each tagged with a default
 * caption, a display position and an image name, and offers typed lookups plus a list filtered by
 * permissions. The four ration template members carry a RequiredFeature tag for Feed.
 * GetAllByPermissions does not read those tags: it names the members itself. A new member
 * therefore reaches that list only when it is also added there by hand.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixUserSettingsTableType : NorrorelDomainSubType
    {
        [DefaultTranslation("Recipe template - percentual")]
        [DisplaySequence(1)]
        [ImageName("UserSettingsTable")]
        public static BestmixUserSettingsTableType RecipeTemplatePercentualUserSettingsTable;

        [DefaultTranslation("Recipe template - absolute")]
        [DisplaySequence(2)]
        [ImageName("UserSettingsTable")]
        public static BestmixUserSettingsTableType RecipeTemplateAbsoluteUserSettingsTable;

        /// <summary>
        /// Ration templates one to four are tagged as needing the Feed feature. GetAllByPermissions
        /// adds these same four only when Feed is present.
        /// </summary>
        [DefaultTranslation("Ration template - percentual")]
        [DisplaySequence(3)]
        [ImageName("UserSettingsTable")]
        [RequiredFeature(nameof(BestmixFeature.Feed))]
        public static BestmixUserSettingsTableType RationTemplatePercentualUserSettingsTable;

        [DefaultTranslation("Ration template - absolute")]
        [DisplaySequence(4)]
        [ImageName("UserSettingsTable")]
        [RequiredFeature(nameof(BestmixFeature.Feed))]
        public static BestmixUserSettingsTableType RationTemplateAbsoluteUserSettingsTable;

        [DefaultTranslation("Ration template - percentual concentrate")]
        [DisplaySequence(5)]
        [ImageName("UserSettingsTable")]
        [RequiredFeature(nameof(BestmixFeature.Feed))]
        public static BestmixUserSettingsTableType RationTemplatePercConcentrateUserSettingsTable;

        [DefaultTranslation("Ration template - absolute concentrate")]
        [DisplaySequence(6)]
        [ImageName("UserSettingsTable")]
        [RequiredFeature(nameof(BestmixFeature.Feed))]
        public static BestmixUserSettingsTableType RationTemplateAbsoluteConcentrateUserSettingsTable;

        /// <summary>
        /// Has no RequiredFeature tag, so GetAllByPermissions always includes it, as it does the
        /// two recipe templates.
        /// </summary>
        [DefaultTranslation("Product master template")]
        [DisplaySequence(7)]
        [ImageName("UserSettingsTable")]
        public static BestmixUserSettingsTableType ProductMasterTemplate;

        /// <summary>
        /// Declared new, this hides the base lookup so callers get a BestmixUserSettingsTableType
        /// without a cast; the generic NorrorelEnum lookup does the work.
        /// </summary>
        public static new BestmixUserSettingsTableType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixUserSettingsTableType>(name);
        }

        /// <summary>
        /// Declared new for the same reason as GetByName: the result is typed to this class.
        /// </summary>
        public new static List<BestmixUserSettingsTableType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixUserSettingsTableType>();
        }

        /// <summary>
        /// Remark: Excludes the ration template variants if the Feed feature is not available
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixUserSettingsTableType> GetAllByPermissions(PermissionSet permissionSet)
        {
            // Despite its name, this list holds table types, not features: the three that need no
            // feature are always returned.
            var requiredFeatures = new List<BestmixUserSettingsTableType>()
            {
                RecipeTemplatePercentualUserSettingsTable, RecipeTemplateAbsoluteUserSettingsTable, ProductMasterTemplate,
            };           

            // With Feed the result grows from 3 to 7 entries. Without it, none of the four ration
            // templates is included.
            if (permissionSet.HasFeature(BestmixFeature.Feed, false))
            {
                requiredFeatures.Add(RationTemplatePercentualUserSettingsTable);
                requiredFeatures.Add(RationTemplateAbsoluteUserSettingsTable);
                requiredFeatures.Add(RationTemplatePercConcentrateUserSettingsTable);
                requiredFeatures.Add(RationTemplateAbsoluteConcentrateUserSettingsTable);
            }

            // Sorting uses the translated caption, not DisplaySequence, so the order depends on
            // the current language. If the captions equal their default texts, "Product master
            // template" comes first (P before R), then the ration templates ("Ra" before "Re"),
            // then the recipe templates. That is the reverse of DisplaySequence for the product
            // master template, which has sequence 7.
            return requiredFeatures.OrderBy(x => x.TranslateToken.TokenTranslatedValue).ToList();
        }
    }
}
