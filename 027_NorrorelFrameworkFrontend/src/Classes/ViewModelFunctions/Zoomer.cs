/*
 * Process-wide holder of the application zoom factor, stored as JSON in user settings under the
 * ApplicationZoom key. GetInstance creates the single instance on first call; the factor is read
 * lazily on first access, defaulting to 100 when no setting exists, and each change is cached and
 * written back to the settings.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.ViewModelFunctions;

[AddINotifyPropertyChangedInterface]
public class Zoomer
{
  #region statics
  private static Zoomer _instance;
  private double? _zoomFactor;
  #endregion
  #region ctor
  private Zoomer(IUserSettingsService userSettingsService)
  {
    UserSettingsService = userSettingsService;
  }
  #endregion
  protected IUserSettingsService UserSettingsService { get; set; }
  #region static methods
  /// <summary>
  /// Only the settings service from the first call is kept; arguments to later calls are ignored.
  /// </summary>
  public static Zoomer GetInstance(IUserSettingsService userSettingsService)
  {
    return _instance ?? (_instance = new Zoomer(userSettingsService));
  }
  #endregion
  #region public properties members and events
  public double ZoomFactor
  {
    get
    {
      if (!_zoomFactor.HasValue)
      {
        var zoomValue = UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.ApplicationZoom.Name);
        _zoomFactor = zoomValue == null ? 100d : zoomValue.FromJson<double>();
      }

      return _zoomFactor.Value;
    }

    set
    {
      // Compares through the getter so the stored setting is loaded first; with no stored value,
      // assigning 100 returns here and writes nothing.
      if (ZoomFactor == value)
      {
        return;
      }

      _zoomFactor = value;

      UserSettingsService.Data.SetValueForKey(NorrorelUserSettingKey.ApplicationZoom.Name, _zoomFactor.Value.ToJson());
    }
  }

  /// <summary>
  /// E.g. a factor of 125 gives "125 %"; the number is formatted with the current culture, so 112.5
  /// may appear with a comma.
  /// </summary>
  public string ZoomFactorPercentage => $"{ZoomFactor} %";
  #endregion
}
