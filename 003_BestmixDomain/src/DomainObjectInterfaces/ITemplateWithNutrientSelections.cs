/*
 * Lets a nutrient-selection template keep its analysis base as a name, which is what gets
 * serialized, while offering the typed value as a JSON-ignored property that converts on every get
 * and set. Assigning null stores a null name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface ITemplateWithNutrientSelections : IDomainObject, IHasNutrientSelections
    {
        string NutrientSelectionTypeName { get; set; }

        [JsonIgnore]
        BestmixAnalysisBase NutrientSelectionType
        {
            get { return NorrorelEnum.GetByName<BestmixAnalysisBase>(NutrientSelectionTypeName); }
            set { NutrientSelectionTypeName = value?.Name; }
        }
    }
}
