using System.Globalization;
using System.Windows;
using Microsoft.Win32;

namespace Bestmix
{
    /// <summary>
    /// Keeps the resolution of the screen the client last ran on in the user's registry.
    /// </summary>
    public static class ResolutionHelper
    {
        private const string RegistryKeyPath = @"Software\BESTMIX";

        public static void SetCurrentScreenResolution()
        {
            using var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
            key.SetValue("ScreenResolution", string.Format(CultureInfo.InvariantCulture, "{0}x{1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
        }
    }
}
