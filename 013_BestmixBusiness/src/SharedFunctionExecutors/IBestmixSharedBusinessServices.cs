/*
 * Extends ISharedBusinessServices with the working data set and application settings, both of
 * which UnitConverterFactory reads.
 */
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors;

public interface IBestmixSharedBusinessServices : ISharedBusinessServices
{
    WorkingDataSet WorkingDataSet { get; }

    ApplicationSettings ApplicationSettings { get; }
}
