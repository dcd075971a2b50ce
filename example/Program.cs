/*
 * Reserves the parsed prefix for NetworkService, serves the given folder at the site root with an
 * optional authentication scheme, and after Enter stops the server and removes the reservation.
 */
using System;
using System.Net;
using Privobex.Web.Server;

namespace Privobex.Example
{
    /// <summary>
    /// Serves a folder behind a reserved prefix until Enter is pressed:
    /// Privobex.Example.exe &lt;prefix&gt; &lt;folder&gt; [&lt;scheme&gt;]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Prints the usage and exits with 1 when the prefix or folder is missing; the third
            // argument is optional.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Privobex.Example.exe <prefix> <folder> [<scheme>]");
                return 1;
            }

            var prefix = WebServerConfiguration.WebServerPrefix.Parse(args[0]);
            PrefixRegistration.SetServiceUrl(prefix.ToString(), null, "NetworkService");

            var configuration = new WebServerConfiguration { VirtualPath = "/", PhysicalPath = args[1] };
            configuration.Prefixes.Add(prefix.HostName, prefix.Port);
            if (args.Length > 2)
            {
                // Matches the scheme name regardless of case; an unknown name makes Enum.Parse
                // throw before the server starts.
                var scheme = (AuthenticationSchemes)Enum.Parse(typeof(AuthenticationSchemes), args[2], true);
                configuration.SelectAuthenticationScheme += (sender, e) => e.AuthenticationScheme = scheme;
            }

            var server = new WebServer(configuration);
            server.Start();
            Console.WriteLine("Serving {0} at {1}; press Enter to stop.", args[1], prefix);
            // Blocks until a line is entered or input ends.
            Console.ReadLine();

            server.Stop();
            PrefixRegistration.DeleteServiceUrl(prefix.ToString(), null, "NetworkService");
            return 0;
        }
    }
}
