// Stand-in for the TFS / Azure DevOps client's VssCredentials (package not served): the credentials of whoever runs the process.
using System.Net.Http;

namespace Microsoft.VisualStudio.Services.Common
{
    public class VssCredentials
    {
        /// <summary>
        /// The handler the HTTP clients send through: the default credentials of the process.
        /// </summary>
        internal HttpMessageHandler CreateHandler()
        {
            return new HttpClientHandler { UseDefaultCredentials = true };
        }
    }
}
