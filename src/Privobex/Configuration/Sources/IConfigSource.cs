namespace Privobex.Configuration.Sources
{
    /// <summary>
    /// Provides persistence for application configurations.
    /// </summary>
    public interface IConfigSource
    {
        /// <summary>
        /// Retrieves the value of an config from the specified scope and key.
        /// </summary>
        /// <param name="scope">The scope from which to read the config.</param>
        /// <param name="key">The key to which the config is associated.</param>
        string ReadConfigValue(string scope, string key);
        /// <summary>
        /// Writes the value of an config to the specified scope and key.
        /// </summary>
        /// <param name="scope">The scope in which to write the config.</param>
        /// <param name="key">The key to which the config is to be associated.</param>
        /// <param name="value">The value to write</param>
        void WriteConfigValue(string scope, string key, string value);
    }
}
