/*
 * Keeps an equation model's settings under a given key in step with a list of codes, and turns
 * such settings into cross-reference rows. FillMissingSettings creates the collection if the key
 * is missing. It adds a blob-reference setting, tagged with the list object type's name, for each
 * code that has none, then sorts the collection by the codes. Existing settings are kept.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Business.Helpers;

public class EquationModelHelper
{
    private readonly EquationModel _equationModel;

    public EquationModelHelper(EquationModel equationModel)
    {
        _equationModel = equationModel;
    }

    public void FillMissingSettings<TListObject>(BestmixEquationModelSettingsKey settingKey, IEnumerable<string> codes) where TListObject : class, IListObject
    {
        EquationModelSettingCollection settingsCollection;
        if (_equationModel.EquationModelSettings.ContainsKey(settingKey.Name))
        {
            settingsCollection = _equationModel.EquationModelSettings[settingKey.Name].Value;
        }
        else
        {
            settingsCollection = [];
            _equationModel.EquationModelSettings.Add(settingKey.Name, settingsCollection);
        }

        foreach (var code in codes)
        {
            if (settingsCollection.ContainsCode(code) == false)
            {
                var valueReference = new EquationModelBlobValueReference(typeof(TListObject).Name);
                var setting = new EquationModelSetting(code, Norrorel.Framework.NorrorelEnums.NorrorelDataType.BlobObject, valueReference);
                settingsCollection.Add(setting);
            }

        }

        settingsCollection.Sort(codes);
    }

    public List<EquationModelCrossReferenceRow> BuildCrossReferencesRows(EquationModelSettingCollection settings)
    {
        var rows = new List<EquationModelCrossReferenceRow>(settings.Count);
        foreach (var setting in settings)
        {
            var blobValueReference = setting.Value as EquationModelBlobValueReference;
            // Every setting must hold an EquationModelBlobValueReference; any other value makes
            // the null-forgiving access throw a NullReferenceException.
            EquationModelCrossReferenceRow row = new(setting.Key, blobValueReference!.ReferenceId);
            rows.Add(row);
        }

        return rows;
    }
}
