/*
 * Internal contract for importing a list of domain objects, with optional progress reporting.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications.Interfaces;

namespace Norrorel.Framework.ApiClient.ProxyInterfaces;

internal interface INorrorelApiImportProxy
{
    Task Import<T>(IList<T> entitiesToImport, IProgressNotificationHandler? handler = null) where T : IDomainObject;
}
