using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.DomainObjects.Common;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The settings dialog requires a base unit for each unit type that has units; the base volume unit
/// is checked like the weight, other and currency base units.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ApplicationSettingsBaseUnitValidationTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void AMissingBaseVolumeUnitIsAnErrorOnlyWhileVolumeUnitsExist()
    {
        var settings = new ApplicationSettings(new Dictionary<string, IApplicationSetting>())
        {
            MyAfzConnectorCrossReferenceTables = new ConnectorCrossReferenceTableSelections(),
            MyCvbConnectorCrossReferenceTables = new ConnectorCrossReferenceTableSelections(),
        };

        settings.Validate(false, false, true, false, false, false, false, false);
        Assert.True(settings.FieldErrors.HasError(nameof(ApplicationSettings.BaseUnitVolume)));

        settings.Validate(false, false, false, false, false, false, false, false);
        Assert.False(settings.FieldErrors.HasError(nameof(ApplicationSettings.BaseUnitVolume)));
    }
}
