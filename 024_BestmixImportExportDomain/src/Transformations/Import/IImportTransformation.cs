/*
 * Declares one asynchronous operation that turns ImportTransformationData into an IImportExport
 * object.
 */
using System.Threading.Tasks;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Transformations.Dtos;

namespace Bestmix.ImportExport.Domain.Transformations.Import
{
    public interface IImportTransformation
    {
        Task<IImportExport> Transform(ImportTransformationData data);
    }
}
