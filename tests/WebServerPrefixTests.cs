/*
 * Checks that WebServerPrefix.Parse accepts only http URLs made of a host and an optional port,
 * fills in port 80, and that prefixes compare host names case-sensitively.
 */
using System;
using Privobex.Web.Server;
using Xunit;

namespace Privobex.Tests
{
    public class WebServerPrefixTests
    {
        [Fact]
        public void ParsesPlainHttpPrefixesAndRejectsTheRest()
        {
            var prefix = WebServerConfiguration.WebServerPrefix.Parse("http://localhost/");
            Assert.Equal("localhost", prefix.HostName);
            Assert.Equal("http://localhost:80/", prefix.ToString());
            // A missing trailing slash still parses, and equal host and port give equal prefixes.
            Assert.Equal(new WebServerConfiguration.WebServerPrefix("host", 8080), WebServerConfiguration.WebServerPrefix.Parse("http://host:8080"));
            Assert.NotEqual(new WebServerConfiguration.WebServerPrefix("Host", 8080), WebServerConfiguration.WebServerPrefix.Parse("http://host:8080/"));

            Assert.Throws<FormatException>(() => WebServerConfiguration.WebServerPrefix.Parse("https://host/"));
            // A path after the host is a FormatException, like the https scheme.
            Assert.Throws<FormatException>(() => WebServerConfiguration.WebServerPrefix.Parse("http://host/path"));
            Assert.Throws<ArgumentNullException>(() => WebServerConfiguration.WebServerPrefix.Parse(null));
        }
    }
}
