/*
 * Holds one ingredient's data for the AMTS request: its code, its dry matter amount, and the
 * code/value entries that AMTSData enumerates to build the ingredient's JSON object.
 */
using System.Collections;
using System.Collections.Generic;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS;

public class AMTSIngredient : IEnumerable<AMTSObject>
{
    private readonly List<AMTSIngredientOverlay> _amtsIngredientOverlays;
    private readonly List<AMTSObject> _amtsObjects;
    
    public string IngredientCode { get; }
    /// <summary>
    /// Dry matter amount sent in the request's IngredAmts array rather than inside the ingredient's
    /// own object.
    /// </summary>
    public double? OldValue { get; }

    public AMTSIngredient(string ingredientCode, double? oldValue)
    {
        _amtsIngredientOverlays = new List<AMTSIngredientOverlay>();
        _amtsObjects = new List<AMTSObject>();

        IngredientCode = ingredientCode;
        OldValue = oldValue;
    }
    
    /// <summary>
    /// Overlays go into the same list as plain objects, so enumeration returns every entry in the
    /// order it was added.
    /// </summary>
    public void Add(AMTSIngredientOverlay amtsIngredientOverlay)
    {
        _amtsObjects.Add(amtsIngredientOverlay);
    }
    
    public void Add(AMTSObject amtsObject)
    {
        _amtsObjects.Add(amtsObject);
    }

    public IEnumerator<AMTSObject> GetEnumerator()
    {
        foreach (var amtsIngredientOverlay in _amtsIngredientOverlays)
        {
            yield return amtsIngredientOverlay;
        }
        
        foreach (var amtsObject in _amtsObjects)
        {
            yield return amtsObject;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
