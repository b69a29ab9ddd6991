/*
 * Combines the save and close-check contracts with one SaveAndClose action.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSaveAndClose : ICanSave, ICanClose
{
    Task SaveAndClose();
}
