namespace Privobex.Web.ClientResources.Resources
{
    /// <summary>
    /// The version of client resources to serve.
    /// </summary>
    public enum ResourceVersion
    {
        Latest
    }
}
