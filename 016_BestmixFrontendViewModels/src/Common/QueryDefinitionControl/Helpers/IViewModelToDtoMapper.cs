/*
 * Converts a filter group view model into its IFilterGroup DTO.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;

public interface IViewModelToDtoMapper
{
    IFilterGroup Map(FilterGroupViewModel filter);
}
