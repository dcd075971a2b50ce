/*
 * Declares one boolean test over GetHandlerParams, with the same signature as
 * CanGetHandlerDelegate.
 */
using System.Web.Security;
using System.Web;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.Web.Handlers.Mapping
{
    public interface IHandlerMappingRule
    {
        bool CanGetHandler(GetHandlerParams args);
    }
}
