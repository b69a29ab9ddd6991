/*
 * A blob row keyed by forecast list id and formula id that holds a nullable forecast for comparing
 * forecast lists. Changing either id raises change notices for the domain key and for the list
 * objects looked up from that id.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportForecastListCompareRow : BlobValue{
    /// <summary>
    /// Combines both ids, forecast list first, so the key changes whenever either id does.
    /// </summary>
    public override string DomainKey => CreateDomainKey(ForecastListId, FormulaId);

    private int forecastListId;
    [DomainKeyField(1)]
    public int ForecastListId{
        get => forecastListId;
        set{
            if(forecastListId == value){
                return;
            }

            forecastListId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ForecastList));
            NotifyOfPropertyChange(nameof(ForecastListId));
        }
    }

    /// <summary>
    /// Resolved from ForecastListId on each read and kept out of JSON, which carries the id
    /// instead.
    /// </summary>
    [JsonIgnore]
    public ListForecastList ForecastList => GetListObject<ListForecastList>(ForecastListId);

    private int recipeId;
    [DomainKeyField(2)]
    public int FormulaId{
        // The same id resolves both Recipe and Ration, so a change must notify both.
        get => recipeId;
        set{
            if(recipeId == value){
                return;
            }

            recipeId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(Ration));
            NotifyOfPropertyChange(nameof(FormulaId));
        }
    }

    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(FormulaId);

    [JsonIgnore]
    public ListRation Ration => GetListObject<ListRation>(FormulaId);

    /// <summary>
    /// A plain field, so assigning it raises no change notice, unlike the ids.
    /// </summary>
    public double? Forecast;
}
