/*
 * Holds two user-setting key strings, fixed at construction and exposed read-only through
 * ISelectConfigurationUserSettingKeys; null arguments are stored as given.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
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
