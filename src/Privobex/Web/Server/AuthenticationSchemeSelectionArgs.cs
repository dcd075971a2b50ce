using System;
using System.Net;

namespace Privobex.Web.Server
{
    /// <summary>
    /// Passed to the subscribers of WebServerConfiguration.SelectAuthenticationScheme, which set
    /// the scheme the server is to use.
    /// </summary>
    public sealed class AuthenticationSchemeSelectionArgs : EventArgs
    {
        public AuthenticationSchemes AuthenticationScheme { get; set; }
    }
}
