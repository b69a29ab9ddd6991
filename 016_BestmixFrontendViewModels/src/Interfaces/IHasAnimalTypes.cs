/*
 * Exposes the list of animal types of an implementing view.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IHasAnimalTypes
{
    List<ListAnimalType> AnimalTypes { get; }
}
