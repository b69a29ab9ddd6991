/*
 * Maps between the recipe domain type and flash report definition types, and handles only the
 * recipe case. The explicit cast turns a definition type into its domain type. The two static
 * helpers go the other way, from a domain type name to either the member or its Name. Every other
 * input, null included, throws NotImplementedException, so adding a member means extending all
 * three.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFlashReportDefinitionType : NorrorelDomainSubType
    {
        [DefaultTranslation("Recipe")]
        [DisplaySequence(1)]
        [ImageName("ReportDefinition")]
        public static BestmixFlashReportDefinitionType RecipeFlashReport;

        #region Cast Operators
        /// <summary>
        /// The match is by Name, not by reference, so any instance carrying the recipe member's
        /// name converts, not just the RecipeFlashReport object itself.
        /// </summary>
        public static explicit operator NorrorelDomainType(BestmixFlashReportDefinitionType bestmixReportDefinitionType)
        {
            // The cast to object makes this a reference null test, so no == overload on the type
            // can run here.
            if ((object)bestmixReportDefinitionType == null)
            {
                throw new System.NotImplementedException("Report definition type cannot be null. Forgot to add new member in this enum?");
            }
            if (bestmixReportDefinitionType.Name == RecipeFlashReport.Name)
            {
                return BestmixDomainType.Recipe;
            }
            else
            {
                throw new System.NotImplementedException("Report definition type " + bestmixReportDefinitionType.Name + " is not yet implemented!");
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// String == is exact and case-sensitive, so a name that differs from the recipe type's
        /// Name only in case still throws.
        /// </summary>
        public static BestmixFlashReportDefinitionType GetFlashReportDefinitionType(string domainTypeName)
        {
            if (domainTypeName == ((NorrorelEnum)BestmixDomainType.Recipe).Name)
            {
                return BestmixFlashReportDefinitionType.RecipeFlashReport;
            }
            else
            {
                throw new System.NotImplementedException("Domaintype " + domainTypeName + " is not yet implemented!");
            }
        }

        /// <summary>
        /// Returns the same value as GetFlashReportDefinitionType(domainTypeName).Name and throws
        /// in the same cases.
        /// </summary>
        public static string GetFlashReportDefinitionTypeName(string domainTypeName)
        {
            if (domainTypeName == ((NorrorelEnum)BestmixDomainType.Recipe).Name)
            {
                return BestmixFlashReportDefinitionType.RecipeFlashReport.Name;
            }
            else
            {
                throw new System.NotImplementedException("Domaintype " + domainTypeName + " is not yet implemented!");
            }
        }

        public new static BestmixFlashReportDefinitionType GetByName(string name)
        {
            return GetByName<BestmixFlashReportDefinitionType>(name);
        }
        #endregion
    }
}
