using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Privobex.Web.Server
{
    [Serializable]
    public sealed class WebServerConfiguration
    {
        /// <summary>
        /// The event's explicit backing field, so Clone can copy the whole subscriber list in one
        /// assignment.
        /// </summary>
        private EventHandler<AuthenticationSchemeSelectionArgs> SelectAuthenticationSchemeEvent;

        public WebServerConfiguration()
        {
            this.Prefixes = new WebServerPrefixCollection();
            // Default pages start enabled and the prefix list starts empty.
            this.UseDefaultPages = true;
        }

        public string VirtualPath { get; set; }
        public string PhysicalPath { get; set; }
        public bool UseDefaultPages { get; set; }

        /// <summary>
        /// The setter is private, so callers always add to this instance's own collection and
        /// cannot replace it.
        /// </summary>
        public WebServerPrefixCollection Prefixes { get; private set; }

        public event EventHandler<AuthenticationSchemeSelectionArgs> SelectAuthenticationScheme
        {
            add { this.SelectAuthenticationSchemeEvent += value; }
            remove { this.SelectAuthenticationSchemeEvent -= value; }
        }

        internal AuthenticationSchemes OnSelectAuthenticationScheme()
        {
            if (this.SelectAuthenticationSchemeEvent != null)
            {
                var args = new AuthenticationSchemeSelectionArgs();
                // All subscribers share one args object, so the scheme set by the last one to run
                // is the one returned.
                this.SelectAuthenticationSchemeEvent(this, args);
                return args.AuthenticationScheme;
            }
            else
                return AuthenticationSchemes.Anonymous;
        }

        /// <summary>
        /// The prefixes go into a new list, but the prefix objects are shared, which is fine
        /// because they are immutable. Event subscribers are copied too.
        /// </summary>
        internal WebServerConfiguration Clone()
        {
            var clone = new WebServerConfiguration()
            {
                VirtualPath = this.VirtualPath,
                PhysicalPath = this.PhysicalPath,
                UseDefaultPages = this.UseDefaultPages,
                SelectAuthenticationSchemeEvent = this.SelectAuthenticationSchemeEvent
            };

            foreach (var p in this.Prefixes)
                clone.Prefixes.Add(p);

            return clone;
        }

        [Serializable]
        public sealed class WebServerPrefix
        {
            private static readonly Regex parser =
                new Regex(@"^http://(?<host>[^:/]+)(:(?<port>\d+))?/?$",
                    RegexOptions.IgnoreCase | RegexOptions.Compiled);

            public WebServerPrefix()
            {
                this.HostName = "localhost";
                this.Port = 80;
            }

            public WebServerPrefix(string hostName)
            {
                this.HostName = hostName;
                this.Port = 80;
            }

            public WebServerPrefix(string hostName, int port)
            {
                this.HostName = hostName;
                this.Port = port;
            }

            public string HostName { get; private set; }
            public int Port { get; private set; }

            /// <summary>
            /// A missing port becomes 80. The port has no range check, and a digit string too long
            /// for an int makes int.Parse throw OverflowException rather than FormatException.
            /// </summary>
            public static WebServerPrefix Parse(string s)
            {
                if (s == null)
                    throw new ArgumentNullException("s");

                var match = parser.Match(s);
                if (match == null || !match.Success || !match.Groups["host"].Success)
                    throw new FormatException();

                if (!match.Groups["port"].Success)
                    return new WebServerPrefix(match.Groups["host"].Value);
                else
                    return new WebServerPrefix(match.Groups["host"].Value, int.Parse(match.Groups["port"].Value));
            }

            public override string ToString()
            {
                return string.Format("http://{0}:{1}/", this.HostName, this.Port);
            }

            public override int GetHashCode()
            {
                // Hashing only the port stays consistent with Equals, since equal prefixes share a
                // port.
                return this.Port;
            }

            public override bool Equals(object obj)
            {
                // The host comparison is ordinal and case-sensitive, so "SRV" and "srv" are
                // different prefixes.
                var other = obj as WebServerPrefix;
                return other != null
                    && this.HostName == other.HostName
                    && this.Port == other.Port;
            }
        }

        [Serializable]
        public sealed class WebServerPrefixCollection : List<WebServerPrefix>
        {
            internal WebServerPrefixCollection()
            {
            }

            public WebServerPrefix Add(string hostName)
            {
                var prefix = new WebServerPrefix(hostName);
                base.Add(prefix);
                return prefix;
            }

            public WebServerPrefix Add(string hostName, int port)
            {
                var prefix = new WebServerPrefix(hostName, port);
                base.Add(prefix);
                return prefix;
            }
        }
    }
}
