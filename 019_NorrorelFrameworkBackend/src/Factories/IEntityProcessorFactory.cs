using Norrorel.Framework.Backend.EntityProcessors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.Factories
{
    public interface IEntityProcessorFactory
    {
        /// <summary>
        /// Creates a processor per call, handing it the services it will be initialised with.
        /// </summary>
        IEntityProcessor<T> CreateEntityProcessor<T>(IBackendServices backendServices) where T : class, IDomainObject; // med mulighed for en interface til hver konkret type.
    }
}
