/*
 * Declares delegate shapes for handler lookup. Three take GetHandlerParams and return a bool, a
 * handler or a string; one processes an HttpContext.
 */
using System.Web;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.Web.Handlers
{
    public delegate bool CanGetHandlerDelegate(GetHandlerParams args);
    public delegate IHttpHandler GetHandlerDelegate(GetHandlerParams args);
    public delegate void ProcessRequestDelegate(HttpContext context);
    public delegate string SearchDelegate(GetHandlerParams args);
}
