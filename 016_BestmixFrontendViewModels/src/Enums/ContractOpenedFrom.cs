/*
 * Byte-sized marker of where a contract view was opened from.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum ContractOpenedFrom : byte
{
    Overview,
    Multiblend
}
