namespace Bestmix.Domain.Dtos.ProductMasters;

/// <summary>
/// Information utile du ListProductMaser pour la génération des étiquettes à partir d'ids de ProductMaster 
/// </summary>
public class LabelProductMasterInfo
{
    public int Id { get; set; }
    public bool UseRecipeLabel { get; set; }

    /// <summary>
    /// Equality and hashing use Id only. In sets or dictionaries, two entries with the same Id but
    /// different UseRecipeLabel collapse into one.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is LabelProductMasterInfo other && Id == other.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}
