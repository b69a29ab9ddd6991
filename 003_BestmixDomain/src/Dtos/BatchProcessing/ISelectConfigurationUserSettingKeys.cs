/*
 * Supplies the user-setting key names for using and choosing a configuration.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

public interface ISelectConfigurationUserSettingKeys
{
    string UseConfigurationKey { get; }
    string ChosenConfigurationKey { get; }
}
