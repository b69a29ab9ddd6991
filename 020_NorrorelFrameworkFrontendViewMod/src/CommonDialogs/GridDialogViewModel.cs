/*
 * Hosts a grid context in a dialog window with a given title, an optional image and a remembered
 * size, and shows the process's private memory in the footer. CreateForPerformanceTimings is a
 * ready-made setup: it builds a typed grid with description, start, stop and duration columns over
 * PerformanceTiming items and assigns it to a new dialog.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class GridDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private readonly NorrorelImage? _image;

    public INorrorelGridContext GridContext
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }


    public GridDialogViewModel(NorrorelTranslateToken title, NorrorelUserSettingKey? windowSettingsKey = null, NorrorelImage? overrideImage = null, double defaultwidth = 1024d, double defaultheight = 600d)
    {
        DisplayToken = title;
        UseModernStyle = false;
        // Without a key, the window setting falls back to NoSetting but still uses the given
        // default width and height.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowSettingsKey ?? NorrorelUserSettingKey.NoSetting, defaultwidth, defaultheight);
        _image = overrideImage;

        // Private bytes divided by 1024 twice give megabytes, and the int cast truncates them, so
        // 157,286,400 bytes show as 150 Mb. The value is read once here and is not refreshed.
        FooterText = $"Current memory usage : {(int)(System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64.ToDouble() / 1024 / 1024)} Mb";
    }

    public static GridDialogViewModel CreateForPerformanceTimings(string title, IEnumerable<PerformanceTiming> timings)
    {
        var vm = new GridDialogViewModel(title.AsToken(), overrideImage: NorrorelImage.Funnel, defaultheight: 600, defaultwidth: 1024);
        var gridContext = new NorrorelGridContext<PerformanceTiming>();

        gridContext.AddFieldLabel("Description".AsToken(), x => x.Description).WithWidthInPixels(600);
        gridContext.AddFieldDate("Start".AsToken(), x => x.StartTimeUtc, setDateTimeUnspecifiedToUtc: true).WithWidthInPixels(150);
        gridContext.AddFieldDate("Stop".AsToken(), x => x.StopTimeUtc, setDateTimeUnspecifiedToUtc: true).WithWidthInPixels(150);
        gridContext.AddFieldNumeric("Duration (secs.)".AsToken(), x => x.Duration, false, 2).WithWidthInPixels(100);
        // ToList reads the timings once, at creation, so later changes to the source sequence do
        // not reach the grid.
        gridContext.Items = timings.ToList();
        vm.GridContext = gridContext;

        return vm;
    }

    /// <summary>
    /// With no override image, the dialog falls back to NotSet.
    /// </summary>
    public override NorrorelImage Image => _image ?? NorrorelImage.NotSet;
}
