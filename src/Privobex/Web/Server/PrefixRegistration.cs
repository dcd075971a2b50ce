/*
 * Reserves and removes URL prefix access entries in the Windows HTTP Server API (httpapi.dll) for
 * one account. Each public method first turns the domain and user into an SDDL string with
 * GetSddl. It then opens an HttpApi session, which calls HttpInitialize in its constructor and
 * HttpTerminate on Dispose, and passes the URL and SDDL to ReserveUrl or DeleteUrl. Those methods
 * fill managed structures laid out like the native URL ACL records, copy them into unmanaged
 * memory and call the native set or delete function. A using block scopes each session, so every
 * public call initializes and terminates the API once.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Privobex.Web.Server
{
    public static class PrefixRegistration
	{
		#region Structures

        /// <summary>
        /// Passed by value to HttpInitialize. Pack 2 keeps the two ushorts adjacent, and the
        /// session always asks for version 1.0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                HttpApiMajorVersion = majorVersion;
                HttpApiMinorVersion = minorVersion;
            }
        }


        //http://msdn.microsoft.com/en-us/library/cc307236.aspx
        private enum HTTP_SERVICE_CONFIG_ID
        {
            /// <summary>
            /// Members take the implicit values 0, 1, 2 and 3 in declaration order, and the native
            /// functions receive them as integers, so the order must not change; only
            /// HttpServiceConfigUrlAclInfo is passed here.
            /// </summary>
            HttpServiceConfigIPListenList = 0,
            HttpServiceConfigSSLCertInfo,
            HttpServiceConfigUrlAclInfo,
            HttpServiceConfigMax,
        }

        //http://msdn.microsoft.com/en-us/library/cc307236.aspx
        private enum HTTP_SERVICE_CONFIG_QUERY_TYPE
        {
            HttpServiceConfigQueryExact = 0,
            HttpServiceConfigQueryNext,
            HttpServiceConfigQueryMax
        }

        //http://msdn.microsoft.com/en-us/library/cc307250.aspx
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_KEY
        {
            /// <summary>
            /// Marshalled as a pointer to a UTF-16 string: StructureToPtr allocates the native copy
            /// and DestroyStructure frees it.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pUrlPrefix;

            public HTTP_SERVICE_CONFIG_URLACL_KEY(string urlPrefix)
            {
                pUrlPrefix = urlPrefix;
            }
        }

        //http://msdn.microsoft.com/en-us/library/cc307252.aspx
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HTTP_SERVICE_CONFIG_URLACL_PARAM
        {
            /// <summary>
            /// Holds the SDDL text produced by GetSddl, marshalled the same way as the URL prefix.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pStringSecurityDescriptor;

            public HTTP_SERVICE_CONFIG_URLACL_PARAM(string securityDescriptor)
            {
                pStringSecurityDescriptor = securityDescriptor;
            }
        }

        //http://msdn.microsoft.com/en-us/library/cc307251.aspx
        private struct HTTP_SERVICE_CONFIG_URLACL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public uint dwToken;
        }

        //http://msdn.microsoft.com/en-us/library/cc307253.aspx
        private struct HTTP_SERVICE_CONFIG_URLACL_SET
        {
            /// <summary>
            /// Key first, then parameter, each a single string pointer; Marshal.SizeOf of this
            /// struct is the length given to every native call.
            /// </summary>
            public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
        }

        #endregion

		#region P/Invoke

        /// <summary>
        /// Each import returns a Win32 status code as uint, with 0 meaning success; callers test
        /// that return value directly.
        /// </summary>
        private static class NativeMethods
        {
            //http://msdn.microsoft.com/en-us/library/cc307242.aspx
            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpSetServiceConfiguration(IntPtr ServiceIntPtr, HTTP_SERVICE_CONFIG_ID ConfigId, IntPtr pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

            //http://msdn.microsoft.com/en-us/library/cc307239.aspx
            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpDeleteServiceConfiguration(IntPtr ServiceIntPtr, HTTP_SERVICE_CONFIG_ID ConfigId, IntPtr pConfigInformation, int ConfigInformationLength, IntPtr pOverlapped);

            //http://msdn.microsoft.com/en-us/library/cc307243.aspx
            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpInitialize(HTTPAPI_VERSION Version, uint Flags, IntPtr pReserved);

            //http://msdn.microsoft.com/en-us/library/cc307245.aspx
            [DllImport("httpapi.dll", SetLastError = true)]
            public static extern uint HttpTerminate(uint Flags, IntPtr pReserved);
        }

        /// <summary>
        /// One HTTP Server API session. Constructing it initializes the API, and disposing or
        /// finalizing it terminates the API at most once.
        /// </summary>
        private sealed class HttpApi : IDisposable
        {
            /// <summary>
            /// True only between a successful HttpInitialize and the first Dispose; ReserveUrl
            /// checks it and Dispose uses it to terminate once.
            /// </summary>
            private bool initialized;

            public HttpApi()
            {
                //http://msdn.microsoft.com/en-us/library/cc307242.aspx, Remarks
                HTTPAPI_VERSION version = new HTTPAPI_VERSION(1, 0);
                // 0x00000002 is the HTTP_INITIALIZE_CONFIG flag that the configuration calls need.
                // On a non-zero result the constructor throws before initialized is set, so the
                // finalizer that still runs for this object skips HttpTerminate.
                uint retVal = NativeMethods.HttpInitialize(version, 0x00000002, IntPtr.Zero);
                if (retVal != 0)
                    throw new Win32Exception((int)retVal);

                this.initialized = true;
            }

            /// <summary>
            /// Covers a session that was never disposed; it terminates the API when the object is
            /// collected.
            /// </summary>
            ~HttpApi()
            {
                this.Dispose(false);
            }

            /// <summary>
            /// Throws ObjectDisposedException once the session has been disposed. A native failure
            /// is raised as a Win32Exception carrying the returned code.
            /// </summary>
            public void ReserveUrl(string url, string sddl)
            {
                if (!this.initialized)
                    throw new ObjectDisposedException("HttpApi");

                HTTP_SERVICE_CONFIG_URLACL_KEY key = new HTTP_SERVICE_CONFIG_URLACL_KEY(url);
                HTTP_SERVICE_CONFIG_URLACL_PARAM param = new HTTP_SERVICE_CONFIG_URLACL_PARAM(sddl);
                HTTP_SERVICE_CONFIG_URLACL_SET set = new HTTP_SERVICE_CONFIG_URLACL_SET();
                set.KeyDesc = key;
                set.ParamDesc = param;

                // The native call takes a pointer, so the set structure is copied into unmanaged
                // memory. Its string fields become native strings there, and the finally block
                // frees them and then the block.
                IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_URLACL_SET)));
                try
                {
                    // fDeleteOld is false because the block is freshly allocated and holds no
                    // earlier strings to free.
                    Marshal.StructureToPtr(set, pInputConfigInfo, false);

                    // The same block and size are reused for the delete and the retry below, so
                    // all three calls see the same key and SDDL.
                    uint retVal = NativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfo, Marshal.SizeOf(set), IntPtr.Zero);

                    // On result 183 the entry for this key is deleted, and the set is tried once
                    // more with the same data.
                    if (retVal == 183)
                    {
                        retVal = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfo, Marshal.SizeOf(set), IntPtr.Zero);
                        // The second set runs only if the delete succeeded. Any other non-zero
                        // result is raised below.
                        if (retVal == 0)
                            retVal = NativeMethods.HttpSetServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfo, Marshal.SizeOf(set), IntPtr.Zero);
                    }
                    // Reached with the first set's result, the delete's failure code, or the
                    // retried set's result.
                    if (retVal != 0)
                        throw new Win32Exception((int)retVal);
                }
                finally
                {
                    Marshal.DestroyStructure(pInputConfigInfo, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                    Marshal.FreeCoTaskMem(pInputConfigInfo);
                }
            }

            /// <summary>
            /// Unlike ReserveUrl, this checks neither the initialized flag nor the native result,
            /// so no Win32Exception comes from the delete itself.
            /// </summary>
            public void DeleteUrl(string url, string sddl)
            {
                HTTP_SERVICE_CONFIG_URLACL_KEY key = new HTTP_SERVICE_CONFIG_URLACL_KEY(url);
                HTTP_SERVICE_CONFIG_URLACL_PARAM param = new HTTP_SERVICE_CONFIG_URLACL_PARAM(sddl);
                HTTP_SERVICE_CONFIG_URLACL_SET set = new HTTP_SERVICE_CONFIG_URLACL_SET();
                set.KeyDesc = key;
                set.ParamDesc = param;

                IntPtr pInputConfigInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_URLACL_SET)));
                try
                {
                    Marshal.StructureToPtr(set, pInputConfigInfo, false);

                    NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero, HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo, pInputConfigInfo, Marshal.SizeOf(set), IntPtr.Zero);
                }
                finally
                {
                    Marshal.DestroyStructure(pInputConfigInfo, typeof(HTTP_SERVICE_CONFIG_URLACL_SET));
                    Marshal.FreeCoTaskMem(pInputConfigInfo);
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Terminates with the same flag used at initialization. Clearing initialized makes
            /// repeated Dispose calls and the later finalizer do nothing; the disposing argument
            /// does not change the path.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (this.initialized)
                {
                    NativeMethods.HttpTerminate(0x00000002, IntPtr.Zero);
                    this.initialized = false;
                }
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// The only access right placed in the DACL that GetSddl builds.
        /// </summary>
        private const int GENERIC_EXECUTE = 0x20000000;

        #endregion

        #region Public Members

        /// <summary>
        /// Grants the specified user the right to serve requests for the specified prefix.
        /// </summary>
        /// <param name="url">URL to grant access to.</param>
        /// <param name="domain">Domain of the user to grant control to.</param>
        /// <param name="user">User to grant control to.</param>
        /// <exception cref="System.ComponentModel.Win32Exception">If the HTTP API cannot be initialized.</exception> 
        public static void SetServiceUrl(string url, string domain, string user)
        {
            // The SDDL is built before the API session opens, so an account that cannot be
            // resolved fails before HttpInitialize runs.
            string sddl = GetSddl(domain, user);
            // The using block terminates the API even when ReserveUrl throws.
            using (HttpApi api = new HttpApi())
            {
                api.ReserveUrl(url, sddl);
            }
        }

        /// <summary>
        /// Deletes the specified URL.
        /// </summary>
        /// <param name="url">URL to delete.</param>
        /// <param name="domain">Domain of the user to grant control to.</param>
        /// <param name="user">User to grant control to.</param>
        public static void DeleteServiceUrl(string url, string domain, string user)
        {
            // The account must still resolve, because GetSddl runs before the delete.
            string sddl = GetSddl(domain, user);
            using (HttpApi api = new HttpApi())
            {
                api.DeleteUrl(url, sddl);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Builds a security descriptor with a single Allow entry for the account and returns only
        /// its DACL in SDDL form.
        /// </summary>
        private static string GetSddl(string domain, string user)
        {
            SecurityIdentifier userIdentifier;

            // Both spellings of each service account are compared case-insensitively and mapped to
            // well-known SIDs without using domain. For example, "network service" with any domain
            // gives NetworkServiceSid.
            if (string.Equals(user, "LocalSystem", StringComparison.InvariantCultureIgnoreCase) || string.Equals(user, "LOCAL SYSTEM", StringComparison.InvariantCultureIgnoreCase))
                userIdentifier = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            else if (string.Equals(user, "NetworkService", StringComparison.InvariantCultureIgnoreCase) || string.Equals(user, "NETWORK SERVICE", StringComparison.InvariantCultureIgnoreCase))
                userIdentifier = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            else
            {
                // Any other account is resolved through NTAccount; Translate throws if the domain
                // and user do not map to a SID.
                var userAccount = new NTAccount(domain, user);
                userIdentifier = (SecurityIdentifier)userAccount.Translate(typeof(SecurityIdentifier));
            }
            


            // Not a container and not a directory-object ACL, with initial room for 16 entries.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, 16);
            dacl.AddAccess(AccessControlType.Allow, userIdentifier, GENERIC_EXECUTE, InheritanceFlags.None, PropagationFlags.None);
            // Owner and group are null and flagged as defaulted, and the DACL is marked present,
            // so the access section carries the ACL.
            CommonSecurityDescriptor csd = new CommonSecurityDescriptor(false, false, ControlFlags.OwnerDefaulted | ControlFlags.GroupDefaulted | ControlFlags.DiscretionaryAclPresent, null, null, null, dacl);
            // AccessControlSections.Access emits only the DACL part. For NetworkService the result
            // is D:(A;;GX;;;NS).
            return csd.GetSddlForm(AccessControlSections.Access);
        }

        #endregion
	}
}
