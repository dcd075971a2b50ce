/*
 * Holds a one-time flag: EnsureInitialized sets it on the first call and returns early on later
 * ones.
 */
using System.Web;
using System.Web.Hosting;
using Privobex.Web.Handlers;

namespace Privobex.Web.VirtualPathing
{
    public sealed class VirtualPathManager
    {
        private bool _initialized = false;
        private void EnsureInitialized()
        {
            if (this._initialized) return;

            this._initialized = true;
        }
    }
}
