namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// Describes a request whose handler is being looked up.
    /// </summary>
    public class GetHandlerParams
    {
    }
}
