/*
 * Defines the two project kinds, batch and multiblend, as typed values with translations and
 * display order, and maps the finer BestmixFormulaProjectSpecificType values onto them: four
 * multiblend specific types give MultiblendProject, and every other name gives BatchProject.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaProjectType : NorrorelDomainSubType
    {
        [DisplaySequence(1.0d)]
        [DefaultTranslation("Batch")]
        public static BestmixFormulaProjectType BatchProject;

        /// <summary>
        /// Sequence 2.0 places it after BatchProject at 1.0, and only this value carries a
        /// RequiredFeature attribute.
        /// </summary>
        [DisplaySequence(2.0d)]
        [DefaultTranslation("Multiblend")]
        [RequiredFeature(new string[] {"MultiblendGold"})]
        public static BestmixFormulaProjectType MultiblendProject;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixFormulaProjectType GetByName(string name)
        {
            return GetByName<BestmixFormulaProjectType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static List<BestmixFormulaProjectType> GetAll()
        {
            return GetAll<BestmixFormulaProjectType>();
        }

        /// <summary>
        /// Passes specificType.Name on, so a null argument throws NullReferenceException before the
        /// string overload runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixFormulaProjectType GetBySpecificType(BestmixFormulaProjectSpecificType specificType)
        {
            return GetBySpecificType(specificType.Name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixFormulaProjectType GetBySpecificType(string specificTypeName)
        {
            // Plain string equality is ordinal and case-sensitive, so a name that differs only in
            // case, an unknown name or null falls through to BatchProject.
            if (specificTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name ||
                specificTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name ||
                specificTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name ||
                specificTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name)
            {
                return MultiblendProject;
            }

            return BatchProject;
        }
    }
}
