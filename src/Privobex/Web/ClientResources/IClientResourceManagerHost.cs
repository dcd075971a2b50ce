using System.Web;
using Privobex.Web.ClientResources.Resources;

namespace Privobex.Web.ClientResources
{
    /// <summary>
    /// Provides access to the methods in the client resource manager that are used
    /// by the client resource protocol handler.
    /// </summary>
    public interface IClientResourceManagerHost
    {
        /// <summary>
        /// The script version to which all enqueued scripts should adhere, based on the parameter value of found 
        /// client resource references in the HTTP request. If the version is set to <see cref="ResourceVersion.Latest"/>,
        /// the most recent version of each resource should be served.
        /// </summary>
        ResourceVersion TargetClientScriptVersion { get; }

        /// <summary>
        /// Enqueues the client script for serving at the end of the HTTP response.
        /// </summary>
        /// <param name="script">Script to enqueue.</param>
        void IncludeScript(ClientResource script);
    }
}
