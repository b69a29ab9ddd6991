/*
 * Immutable settings for a wizard window: display token, image, window user setting and the
 * user-setting key that records whether the progress bar is collapsed. The shorter constructor
 * passes singlePageWizard false and isResizable true, so a wizard built with it has several pages
 * and can be resized.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.Classes.WizardEx;

public class WizardExSettings : IWizardExSettings
{
  public WizardExSettings(NorrorelTranslateToken displayToken, NorrorelImage image, WindowUserSetting windowUserSetting, NorrorelUserSettingKey isProgressBarCollapsedKey) :
    this(displayToken, image, windowUserSetting, isProgressBarCollapsedKey, false, true)
  {
  }

  /// <summary>
  /// singlePageWizard comes before isResizable in the parameter list, although the body assigns
  /// them in the reverse order.
  /// </summary>
  public WizardExSettings(NorrorelTranslateToken displayToken, NorrorelImage image, WindowUserSetting windowUserSetting, NorrorelUserSettingKey isProgressBarCollapsedKey, bool singlePageWizard, bool isResizable)
  {
    DisplayToken = displayToken;
    Image = image;
    WindowUserSetting = windowUserSetting;
    IsProgressBarCollapsedKey = isProgressBarCollapsedKey;
    IsResizable = isResizable;
    SinglePageWizard = singlePageWizard;
  }

  public NorrorelTranslateToken DisplayToken { get; }

  public NorrorelImage Image { get; }

  public WindowUserSetting WindowUserSetting { get; }

  public NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

  public bool SinglePageWizard { get; }

  public bool IsResizable { get; }
}
