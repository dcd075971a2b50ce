/*
 * Checks that a reservation writes one line of prefix and SDDL to the file named by
 * HTTPAPI_URLACL, that reserving a prefix again replaces its line, that rejected input raises
 * exceptions, and that deletion removes only the named prefix.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Principal;
using Privobex.Web.Server;
using Xunit;

namespace Privobex.Tests
{
    /// <summary>
    /// Runs through the stand-in for httpapi.dll in stubs/, each test with a store file of its own.
    /// </summary>
    public class PrefixRegistrationTests : IDisposable
    {
        private readonly string store = Path.GetTempFileName();

        public PrefixRegistrationTests()
        {
            // The variable is process-wide, so each constructor sets it again to aim at this
            // instance's file.
            Environment.SetEnvironmentVariable("HTTPAPI_URLACL", this.store);
        }

        public void Dispose()
        {
            File.Delete(this.store);
        }

        [Fact]
        public void ReservesAPrefixAndReplacesAnEarlierReservation()
        {
            PrefixRegistration.SetServiceUrl("http://localhost:8080/", null, "NetworkService");
            Assert.Equal(new[] { "http://localhost:8080/ D:(A;;GX;;;NS)" }, File.ReadAllLines(this.store));

            // Reserving the same prefix for another account still leaves one line, whose trustee
            // turns from NS to SY.
            PrefixRegistration.SetServiceUrl("http://localhost:8080/", null, "Local System");
            Assert.Equal(new[] { "http://localhost:8080/ D:(A;;GX;;;SY)" }, File.ReadAllLines(this.store));
        }

        [Fact]
        public void RaisesWhatTheApiRejectsAndLeavesTheStoreAloneForAnUnknownAccount()
        {
            // A prefix without the trailing slash is rejected with a Win32Exception.
            Assert.Throws<Win32Exception>(() => PrefixRegistration.SetServiceUrl("http://localhost:8080", null, "NetworkService"));
            // Removing the file first lets the next assertion show that an unmapped account writes
            // nothing at all.
            File.Delete(this.store);
            Assert.Throws<IdentityNotMappedException>(() => PrefixRegistration.SetServiceUrl("http://localhost:8080/", "nowhere", "nobody"));
            Assert.False(File.Exists(this.store));
        }

        [Fact]
        public void DeletesAReservation()
        {
            PrefixRegistration.SetServiceUrl("http://localhost:8080/", null, "NetworkService");
            PrefixRegistration.SetServiceUrl("http://localhost:8081/", null, "NetworkService");
            PrefixRegistration.DeleteServiceUrl("http://localhost:8080/", null, "NetworkService");
            Assert.Equal(new[] { "http://localhost:8081/ D:(A;;GX;;;NS)" }, File.ReadAllLines(this.store));

            // Deleting a prefix that was never reserved must not throw.
            PrefixRegistration.DeleteServiceUrl("http://localhost:9090/", null, "NetworkService");
        }
    }
}
