using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Tracking;

namespace Bestmix.Tests.Reporting;

/// <summary>
/// Fills the domain catalogues (layout formats, field orders, domain types...) once per process, the
/// way the client does at start-up (RunFrameworkStartup): the tracker first, then the enums.
/// </summary>
public class ReportingCatalogueFixture
{
    static ReportingCatalogueFixture()
    {
        NorrorelTracker.InitializeForTesting();
        NorrorelEnumInitializer.InitDomainEnumsForAssembly(typeof(BestmixDomainType).Assembly);
    }
}
