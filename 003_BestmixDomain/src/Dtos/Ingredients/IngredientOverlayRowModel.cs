using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Ingredients;

using System;
using Newtonsoft.Json;
using static Norrorel.Framework.Extensions.JsonExtensions;
using Bestmix.Domain.DomainObjectInterfaces;

public class IngredientOverlayRowModel : IHasDryMatterOverlay
{
    public int Id { get; set; }
    public int IngredientId { get; set; }
    public int SiteId { get; set; }
    public int CustomerId { get; set; }
    public string AnalysisValuesJson { get; set; }
    public DateTime CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTime ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
    public double? DryMatterValue { get; set; }
    public string OverlayDescription { get; set; }
    public string ReasonForChange { get; set; }

    public bool HasAnalysis()
    {
        // Compares the raw text only: exactly "[]" means no analysis. A null string, or an empty
        // array written another way, counts as having one.
        return AnalysisValuesJson != "[]";
    }
    
    public T ToDomainObject<T>() where T: IngredientOverlay, new()
    {
        // A null JSON string becomes an empty collection, and the ! only silences the nullable
        // warning. Ts is always left null.
        return new T
        {
            Id = Id,
            IngredientId = IngredientId,
            SiteId = SiteId,
            CustomerId = CustomerId,
            Analysis = AnalysisValuesJson != null
                ? AnalysisValuesJson.FromJson<AnalysisValueCollection>()!
                : new AnalysisValueCollection(),
            Ts = null,
            CreatedOn = CreatedOn,
            CreatedBy = CreatedBy,
            ModifiedOn = ModifiedOn,
            ModifiedBy = ModifiedBy,
            DryMatterValue = DryMatterValue,
            OverlayDescription = OverlayDescription,
            ReasonForChange = ReasonForChange
        };
    }
}
