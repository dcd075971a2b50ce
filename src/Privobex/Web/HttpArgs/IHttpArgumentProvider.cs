using System;
using System.Collections.Generic;
using Privobex.Web.Handlers;

namespace Privobex.Web.HttpArgs
{
    /// <summary>
    /// Provides HTTP argument types.
    /// </summary>
    public interface IHttpArgumentProvider
    {
        /// <summary>
        /// Gets a collection of types that implement IHttpArgument.
        /// </summary>
        IEnumerable<Type> GetArgumentTypes();
    }
}
