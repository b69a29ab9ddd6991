/*
 * Lists workflow types and maps each one to the domain type it belongs to, either through
 * GetDomainType or through an explicit cast. Only RecipeWorkflow is mapped, to
 * BestmixDomainType.Recipe; any other member makes both routes throw NotImplementedException.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainTypes;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixWorkflowType : NorrorelDomainSubType
    {
        [DefaultTranslation("Recipe")]
        public static BestmixWorkflowType RecipeWorkflow;

        /// <summary>
        /// Compares by Name, not by reference. Because the method is declared new and not override,
        /// only calls made through a BestmixWorkflowType reference reach this mapping.
        /// </summary>
        public new NorrorelDomainType GetDomainType()
        {
            if (this.Name == RecipeWorkflow.Name) return BestmixDomainType.Recipe;
            throw new NotImplementedException("Status type " + this.Name + " is not yet implemented or mapped to its domain!");
        }

        /// <summary>
        /// The explicit cast checks for null first and then defers to GetDomainType. A null value
        /// therefore raises NotImplementedException with its own message instead of a null
        /// reference error.
        /// </summary>
        public static explicit operator NorrorelDomainType(BestmixWorkflowType workflowType)
        {
            if (workflowType == null) throw new NotImplementedException("Worklow type cannot be null. Forgot to add new member in this enum?");
            return workflowType.GetDomainType();
        }

        public static new BestmixWorkflowType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixWorkflowType>(name);
        }

        public new static List<BestmixWorkflowType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixWorkflowType>();
        }
    }
}
