/*
 * Holds change hooks for price list, quantities-and-batches and batch count, with edit events for
 * the first two. Only the quantities call is awaited.
 */
namespace Bestmix.Frontend.ViewModels.Procision;

public interface IHasProcisionParameterFormContext
{
    void PricelistChanged();
    Task QuantitiesAndBatchesChanged();
    void NumberOfBatchesChanged();

    event EventHandler PricelistEdited;
    event EventHandler QuantitiesAndBatchesEdited;
}
