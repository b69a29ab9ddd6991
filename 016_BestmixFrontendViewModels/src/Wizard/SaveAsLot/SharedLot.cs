using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsLot;

/// <summary>
///  The state of the SaveAsLotWizard.    
/// </summary>
public class SharedLot : ISharedLot
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    public SharedLot()
    {

    }

    /// <summary>
    /// Constructor with lot and quantity.
    /// </summary>
    /// <param name="lot">The lot.</param>
    /// <param name="quantity">The quantity.</param>
    public SharedLot(Lot lot, double? quantity)
    {
        // Quantity is kept apart from the lot because the view model sets it as the lot's
        // available quantity only after the lot is created.
        Lot = lot;
        Quantity = quantity;
    }

    /// <summary>
    /// Gets or sets the lot.
    /// </summary>
    public Lot Lot { get; set; }

    /// <summary>
    /// Gets or sets the quantity.
    /// </summary>
    public double? Quantity { get; set; }
}
