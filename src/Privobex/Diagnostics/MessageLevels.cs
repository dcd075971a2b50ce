/*
 * Defines message severities from Debug to Error, in steps of ten.
 */
namespace Privobex.Diagnostics
{
    public enum MessageLevels
    {
        Debug = 0,
        Information = 10,
        Warning = 20,
        Error = 30
    }
}
