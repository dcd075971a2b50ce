namespace Privobex.Web.ClientResources.Resources
{
    /// <summary>
    /// A client resource, such as a script, served with an HTTP response.
    /// </summary>
    public class ClientResource
    {
    }
}
