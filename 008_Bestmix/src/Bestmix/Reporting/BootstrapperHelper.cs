using Norrorel.Framework.Reporting;
using Bestmix.Domain.Dtos.Labeling;
using DevExpress.Drawing;
using DevExpress.Utils;

namespace Bestmix.Reporting;

public static class BootstrapperHelper
{
    public static void InitializeReporting()
    {
        // ensure the DevExpress drawing services are initialized - required for XtraRepots in particularly Barcode generation
        Settings.DrawingEngine = DrawingEngine.Skia;

        // add certain assemblies to the trusted list so reports containing these can be deserialized successfully
        DeserializationSettings.RegisterTrustedAssembly(typeof(NorrorelReportDataSource).Assembly);
        DeserializationSettings.RegisterTrustedAssembly(typeof(LabelDataSource).Assembly);
    }
}
