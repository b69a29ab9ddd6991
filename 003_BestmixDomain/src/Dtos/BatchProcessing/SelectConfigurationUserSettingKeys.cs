namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// Names the two user-setting keys: one for whether a configuration is used and one for which
    /// configuration was chosen.
    /// </summary>
    public interface ISelectConfigurationUserSettingKeys
    {
        string UseConfigurationKey { get; }
        string ChosenConfigurationKey { get; }
    }

    public class SelectConfigurationUserSettingKeys : ISelectConfigurationUserSettingKeys
    {
        public SelectConfigurationUserSettingKeys(string useConfigurationKey, string chosenConfigurationKey)
        {
            UseConfigurationKey = useConfigurationKey;
            ChosenConfigurationKey = chosenConfigurationKey;
        }
        
        public string UseConfigurationKey { get; }
        public string ChosenConfigurationKey { get; }
    }
}
