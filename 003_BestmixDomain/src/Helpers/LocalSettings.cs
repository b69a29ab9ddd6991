/*
 * Keeps a per-user license key inside the EquationModelSettingCollection stored in the context's
 * local settings under the CNCPSSettings key, with one entry for each session username. The
 * property reads and rewrites the whole collection and raises a change notification. The two copy
 * methods move that collection to and from a user-settings vault as JSON, under a key built by
 * CreateUserSettingKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Data;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
	public class LocalSettings : OverwritableObjectWithListObjects
	{
		private readonly INorrorelContext _context;

		public string AMTSLicenseKey
		{
			get
			{
				// Without a context, no key can be stored, so the getter returns null.
				if (_context == null)
				{
					return null;
				}
				// A missing entry, or one of another type, acts as an empty collection, so the
				// getter returns null.
				EquationModelSettingCollection equationModelSettingsCollection = _context.LocalSettings[BestmixLocalSettingsKey.CNCPSSettings] as EquationModelSettingCollection ?? new EquationModelSettingCollection();
				return equationModelSettingsCollection[_context.Session.Username]?.Value as string;
			}
			set
			{
				// The comparison goes through the getter, so assigning the stored value writes
				// nothing and raises no notification.
				if (string.Equals(AMTSLicenseKey, value))
				{
					return;
				}
				// Without a context the value is not kept, but listeners are still notified; the
				// getter will keep returning null.
				if (_context == null)
				{
					NotifyOfPropertyChange();
					return;
				}
				EquationModelSettingCollection equationModelSettingCollection = _context.LocalSettings[BestmixLocalSettingsKey.CNCPSSettings] as EquationModelSettingCollection ?? new EquationModelSettingCollection();
				EquationModelSetting equationModelSetting = equationModelSettingCollection[_context.Session.Username];
				if (equationModelSetting == null)
				{
					equationModelSetting = new EquationModelSetting(_context.Session.Username, NorrorelDataType.Text);
					equationModelSettingCollection.Add(equationModelSetting);
				}
				equationModelSetting.Value = value;
				// The collection is written back even when it already existed, because one created
				// at the lookup above exists only in this method.
				_context.LocalSettings[BestmixLocalSettingsKey.CNCPSSettings] = equationModelSettingCollection;
				NotifyOfPropertyChange();
			}
		}

		public LocalSettings(INorrorelContext context)
		{
			_context = context;
		}

		public void CopyLocalSettingsToUserSettings(IDataUserSettingsVault settingsVault)
		{
			// Requires a non-null context, because _context is used without a check.
			string valueForKey = _context.LocalSettings[BestmixLocalSettingsKey.CNCPSSettings].ToJson(null);
			settingsVault.SetValueForKey(CreateUserSettingKey(BestmixLocalSettingsKey.CNCPSSettings), valueForKey, false);
		}

		public void CopyUserSettingsToLocalSettings(IDataUserSettingsVault settingsVault)
		{
			string valueForKey = settingsVault.GetValueForKey(CreateUserSettingKey(BestmixLocalSettingsKey.CNCPSSettings));
			// A null deserialization result is replaced by an empty collection, so the getter
			// finds a collection afterwards.
			_context.LocalSettings[BestmixLocalSettingsKey.CNCPSSettings] = valueForKey.FromJson(NorrorelDataType.BlobObject, typeof(EquationModelSettingCollection)) ?? new EquationModelSettingCollection();
		}

		/// <summary>
		/// Both copy methods use this key, so a value written by one is read back by the other.
		/// </summary>
		public static string CreateUserSettingKey(NorrorelLocalSettingsKey key)
		{
			return NorrorelUserSettingKey.GetOrCreateKey(NorrorelUserSettingCategory.LocalSettings, key.Name).Name;
		}
	}
}
