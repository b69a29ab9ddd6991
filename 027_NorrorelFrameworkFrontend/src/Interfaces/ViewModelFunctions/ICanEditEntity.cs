/*
 * Opens a list object for editing, with an optional entity password.
 */
using System.Threading.Tasks;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanEditEntity
{
    Task EditEntity(IListObject dto, string entityPassword = null);
}
