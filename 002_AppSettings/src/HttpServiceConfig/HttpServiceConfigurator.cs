/*
 * Configures the Windows HTTP Server API (httpapi.dll) and Internet zone mappings from managed
 * code. The HTTP part reserves or removes URL ACL entries, and binds or unbinds SSL certificates
 * to an IP endpoint. Each public HTTP method opens a config-only API session, marshals a managed
 * struct into a co-task memory block, and calls the set or delete configuration function. It then
 * frees the block, ends the session and turns any remaining Win32 code into an exception. Adding
 * replaces an existing entry, and deleting treats a missing entry as success; the zone part
 * creates and releases its own COM security manager on each call.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace HttpServiceConfig
{
  /// <summary>
  /// Under code access security this demands full trust from callers of every member of the class.
  /// </summary>
  [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
  public static class HttpServiceConfigurator {

    /// <summary>
    /// Adds or deletes a URL reservation for account on url. If HttpInitialize fails, its code
    /// skips the whole block and is thrown at the end; otherwise result holds the code of the last
    /// configuration call.
    /// </summary>
    public static void ConfigureUrlAcl(string url, string account, HttpServerApiConfigurationAction action) {
      // Initialize HTTP Api Version 1.0
      uint result = NativeMethods.HttpInitialize(NativeMethods.ApiVersion1, (uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

      // Every step that needs the session, HttpTerminate included, sits inside this branch, so a
      // failed initialize is never followed by a terminate.
      if(result == (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) 
      {
        NativeMethods.UrlKey key = new NativeMethods.UrlKey(url);
        string secdesc = BuildSecurityDescriptor(account);
        NativeMethods.SecurityDescriptor param = new NativeMethods.SecurityDescriptor(secdesc);

        NativeMethods.UrlAclConfigSet config = new NativeMethods.UrlAclConfigSet();
        config.UrlKey = key;
        config.Descriptor = param;
        

        // Create native pointer to config
        var ptrUrlReservationConfig = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.UrlAclConfigSet)));
        // fDeleteOld is false because the block is freshly allocated and holds no earlier
        // structure. StructureToPtr writes the Url and Sddl strings into the block as native
        // wide-string pointers.
        Marshal.StructureToPtr(config, ptrUrlReservationConfig, false);

        // Any action value other than Delete is handled as an add.
        if(action == HttpServerApiConfigurationAction.Delete) {
          result = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero,
            NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
            ptrUrlReservationConfig,
            Marshal.SizeOf(config),
            IntPtr.Zero);

          // A reservation that is not there counts as deleted, so deleting twice does not throw.
          if(result == (uint) NativeMethods.HTTP_API_ErrorCode.ERROR_FILE_NOT_FOUND) {
            // Ignore
            result = (uint) NativeMethods.HTTP_API_ErrorCode.NO_ERROR;
          }
        } else {
          // Add the URL
          result = NativeMethods.HttpSetServiceConfiguration (IntPtr.Zero,
            NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
            ptrUrlReservationConfig,
            Marshal.SizeOf(config),
            IntPtr.Zero);

          // URL is in the list
          if(result == (uint)NativeMethods.HTTP_API_ErrorCode.ERROR_ALREADY_EXISTS) {
            // An existing reservation for the same URL is removed and the set is repeated, so the
            // new descriptor replaces the old one. If this delete fails, its code is the one
            // thrown and no second set is tried.
            result = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero,
              NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
              ptrUrlReservationConfig,
              Marshal.SizeOf(config), 
              IntPtr.Zero);

            if(result == (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
              result = NativeMethods.HttpSetServiceConfiguration (IntPtr.Zero,
                NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigUrlAclInfo,
                ptrUrlReservationConfig,
                Marshal.SizeOf(config),
                IntPtr.Zero);
            }
          }
        }

        // Clean up the unmanaged structure
        Marshal.FreeCoTaskMem(ptrUrlReservationConfig);

        // Only result from the configuration calls decides whether to throw; the value returned
        // here is not stored.
        NativeMethods.HttpTerminate ((uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
      }

      if(result != (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
        // Example: ERROR_ALREADY_EXISTS (0xB7) from a retried set becomes HRESULT 0x800700B7 and
        // then the matching exception.
        throw Marshal.GetExceptionForHR(HResultFromWin32(result));
      }
    }

    /// <summary>
    /// Registers or removes the certificate binding for SSL (HTTPS) on the given IP address and port.
    /// </summary>
    public static void ConfigureSslCert(string ipAddress, int port, byte[] certificateHash, StoreName storeName, HttpServerApiConfigurationAction action) {      
      // Initialize HTTP Api Version 1.0
      uint result = NativeMethods.HttpInitialize(NativeMethods.ApiVersion1, (uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
      
      // The binding is keyed by IP and port. Delete removes it, and any other action adds it or
      // replaces it.
      if(result == (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
        NativeMethods.SslCertBinding config = new NativeMethods.SslCertBinding();
        NativeMethods.SockAddrPointer key = new NativeMethods.SockAddrPointer();
        NativeMethods.SslCertConfig param = new NativeMethods.SslCertConfig();

        // Accept connection from the IP address and port specified in the IPEndpoint.
        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAddress), port);
        // IPAddress.Parse throws FormatException for text that is not an address, and IPEndPoint
        // rejects ports outside 0 to 65535. Serialize yields the sockaddr bytes used as the
        // binding key.
        SocketAddress address = ep.Serialize();
        byte[] buffer = new byte[address.Size];

        // The buffer is pinned so that the pointer stored in the key stays valid while the native
        // call reads through it. The marshaled block carries only that pointer, not the bytes.
        GCHandle pinnedAddress = GCHandle.Alloc(buffer, GCHandleType.Pinned);	

        // SocketAddress exposes its bytes only through the indexer, so they are copied one at a
        // time: 16 bytes for IPv4, 28 for IPv6.
        for (int i = 0; i < address.Size; i++)
        {
          buffer[i] = address[i];
        }

        key.Address = pinnedAddress.AddrOfPinnedObject();
        config.SockAddrKey = key;

        // Select the certificate to use.
        // Get GUID to use to identify this application in certificate store.

        GCHandle pinnedID = GCHandle.Alloc(certificateHash, GCHandleType.Pinned);
        // A new AppId is generated on every call, so each binding gets a different application
        // GUID.
        param.AppId = Guid.NewGuid();
        param.Flags = 0x00010000;
        param.RevocationFlags = 0;
        param.CertCheckMode = 0;
        param.RevocationFreshnessTime = 0;
        // The enum name becomes the store name; for example, StoreName.My is passed as "My".
        param.StoreName = storeName.ToString();
        // The hash array is pinned just above, so this pointer stays valid while the native side
        // reads HashLength bytes from it.
        param.Hash = pinnedID.AddrOfPinnedObject();
        param.HashLength = certificateHash.Length;
        config.Config = param;

        // Create native pointer to config
        IntPtr ptrSSLReservationConfig = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.SslCertBinding)));
        // The StoreName string is marshaled into the block as a pointer. Hash and the address key
        // are already raw pointers into pinned managed arrays.
        Marshal.StructureToPtr(config, ptrSSLReservationConfig, false);


        // If delete, then just try to delete the config information
        if (action == HttpServerApiConfigurationAction.Delete)
        {
          result = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero,
            NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
            ptrSSLReservationConfig,
            Marshal.SizeOf(config),
            IntPtr.Zero);

            // A binding that is not there counts as removed.
            if(result == (uint)NativeMethods.HTTP_API_ErrorCode.ERROR_FILE_NOT_FOUND ) {
              // Ignore
              result = (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR;
            }
        }
        // If create, then attempt to create, if fails because it exists, then delete and then attempt again
        else
        {
          result = NativeMethods.HttpSetServiceConfiguration(IntPtr.Zero,
            NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
            ptrSSLReservationConfig,
            Marshal.SizeOf(config),
            IntPtr.Zero);

            // An existing binding on the same endpoint is deleted and set again, so the new hash
            // and store replace the old ones.
            if(result == (uint)NativeMethods.HTTP_API_ErrorCode.ERROR_ALREADY_EXISTS ) {
              result = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero,
                NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                ptrSSLReservationConfig,
                Marshal.SizeOf(config),
                IntPtr.Zero);

              if(result == (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
                result = NativeMethods.HttpSetServiceConfiguration(IntPtr.Zero,
                  NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                  ptrSSLReservationConfig,
                  Marshal.SizeOf(config),
                  IntPtr.Zero);
              }
            }
        }

        // Clean up the unmanaged structure
        Marshal.FreeCoTaskMem(ptrSSLReservationConfig);

        NativeMethods.HttpTerminate ((uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
      }

      if(result != (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
        throw Marshal.GetExceptionForHR(HResultFromWin32(result));
      }
    }


    /// <summary>
    /// Removes the SSL binding for ipAddress and port. Unlike ConfigureSslCert, it supplies no hash
    /// or store; it fills only the address key and a fresh AppId.
    /// </summary>
    public static void DeleteSslCert(string ipAddress, int port) {      
      // Initialize HTTP Api Version 1.0
      uint result = NativeMethods.HttpInitialize(NativeMethods.ApiVersion1, (uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
      
      if(result == (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
        NativeMethods.SslCertBinding config = new NativeMethods.SslCertBinding();
        NativeMethods.SockAddrPointer key = new NativeMethods.SockAddrPointer();
        NativeMethods.SslCertConfig param = new NativeMethods.SslCertConfig();

        // Accept connection from the IP address and port specified in the IPEndpoint.
        IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAddress), port);
        SocketAddress address = ep.Serialize();
        byte[] buffer = new byte[address.Size];

        GCHandle pinnedAddress = GCHandle.Alloc(buffer, GCHandleType.Pinned);	

        for (int i = 0; i < address.Size; i++)
        {
          buffer[i] = address[i];
        }

        key.Address = pinnedAddress.AddrOfPinnedObject();
        config.SockAddrKey = key;

        // Get GUID to use to identify this application in certificate store.
        param.AppId = Guid.NewGuid();
        config.Config = param;

        // Create native pointer to config
        var ptrSSLReservationConfig = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.SslCertBinding)));
        Marshal.StructureToPtr(config, ptrSSLReservationConfig, false);


        // Try to delete the config information
        result = NativeMethods.HttpDeleteServiceConfiguration(IntPtr.Zero,
          NativeMethods.HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
          ptrSSLReservationConfig,
          Marshal.SizeOf(config),
          IntPtr.Zero);

        // A missing binding is treated as success, matching the delete path of ConfigureSslCert.
        if(result == (uint) NativeMethods.HTTP_API_ErrorCode.ERROR_FILE_NOT_FOUND ) {
          // Ignore
          result = (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR;
        }

        // Clean up the unmanaged structure
        Marshal.FreeCoTaskMem(ptrSSLReservationConfig);

        NativeMethods.HttpTerminate ((uint)NativeMethods.HTTP_INITIALIZE_FLAG.HTTP_INITIALIZE_CONFIG, IntPtr.Zero);
      }

      if(result != (uint)NativeMethods.HTTP_API_ErrorCode.NO_ERROR) {
        throw Marshal.GetExceptionForHR(HResultFromWin32(result));
      }
    }

    /// <summary>
    /// Substitutes account into a format string from resources using the invariant culture, so the
    /// current thread culture does not affect the result. A null account is formatted as an empty
    /// string.
    /// </summary>
    private static string BuildSecurityDescriptor(string account) {
      return string.Format(CultureInfo.InvariantCulture, StringLookup.ResourceStrings.GetString2(4664), account);
    }

    /// <summary>
    /// Keeps the low 16 bits and sets facility 7 and the failure bit. Example:
    /// ERROR_INVALID_PARAMETER 0x57 becomes 0x80070057. Because the parameter is unsigned, only
    /// zero reaches the else branch and is returned as 0.
    /// </summary>
    private static int HResultFromWin32(uint error) {
      if (error > 0) {
        return ((int)(error & 0xffff) | 0x70000 | unchecked((int)0x80000000));
      } else {
        return (int)error;
      }
    }

    /// <summary>
    /// Holds the P/Invoke declarations and native layouts. Each struct is marshaled field by field
    /// in order, so the field order must match the httpapi structures.
    /// </summary>
    internal static class NativeMethods
    {
      // HTTPAPI
      internal enum HTTP_API_ErrorCode : uint {
          NO_ERROR                  = 0x00000000,
          ERROR_FILE_NOT_FOUND      = 0x00000002,
          ERROR_INVALID_PARAMETER   = 0x00000057,
          ERROR_ALREADY_EXISTS      = 0x000000B7
      };

      [Flags()]
      internal enum HTTP_INITIALIZE_FLAG : uint {
          HTTP_INITIALIZE_SERVER    = 0x00000001, // initialize SERVER
          HTTP_INITIALIZE_CONFIG    = 0x00000002, // Initialize the configuration
      };

      internal static readonly HTTPAPI_VERSION       ApiVersion1  = new HTTPAPI_VERSION(1, 0); // Windows XP

      // HTTP API Version 2.0
      internal static readonly HTTPAPI_VERSION       ApiVersion2  = new HTTPAPI_VERSION(2, 0); // Windows .NET Server


      /// <summary>
      /// The values are implicit: IPListenList is 0, SSLCertInfo 1 and UrlAclInfo 2, so reordering
      /// the members changes what is sent.
      /// </summary>
      internal enum HTTP_SERVICE_CONFIG_ID : int {
          HttpServiceConfigIPListenList,
          HttpServiceConfigSSLCertInfo,
          HttpServiceConfigUrlAclInfo,
          HttpServiceConfigMax
      };

      [Flags()]
      internal enum HTTP_SERVICE_CONFIG_SSL_FLAG : uint
      {
          HTTP_SERVICE_CONFIG_SSL_FLAG_USE_DS_MAPPER = 0x00000001,
          HTTP_SERVICE_CONFIG_SSL_FLAG_NEGOTIATE_CLIENT_CERT = 0x00000002,
          HTTP_SERVICE_CONFIG_SSL_FLAG_NO_RAW_FILTER = 0x00000004
      }

      /// <summary>
      /// Set and delete both take a pointer to a marshaled block plus its byte length from
      /// Marshal.SizeOf. Callers check the returned Win32 code, not the last-error value.
      /// </summary>
      [DllImport("httpapi.dll", EntryPoint="HttpSetServiceConfiguration", SetLastError=true)]
      internal static extern uint HttpSetServiceConfiguration(
          /*VOID*/ IntPtr                  ServiceIntPtr,
          HTTP_SERVICE_CONFIG_ID         ConfigId,
          IntPtr                         pConfigInformation,
          Int32                          ConfigInformationLength,
          /*OPTIONAL*/ IntPtr              pOverlapped    // OPTIONAL
      );

      [DllImport("httpapi.dll", EntryPoint="HttpDeleteServiceConfiguration", SetLastError=true)]
      internal static extern uint HttpDeleteServiceConfiguration(
          /*VOID*/ IntPtr                  ServiceIntPtr,
          HTTP_SERVICE_CONFIG_ID         ConfigId,
          IntPtr                         pConfigInformation,
          Int32                          ConfigInformationLength,
          /*OPTIONAL*/ IntPtr              pOverlapped    // OPTIONAL
      );

      [DllImport("httpapi.dll", EntryPoint="HttpInitialize", SetLastError=true)]
      internal static extern uint HttpInitialize(
          HTTPAPI_VERSION Version,
          uint Flags,
          IntPtr pReserved
      );

      [DllImport("httpapi.dll", EntryPoint="HttpTerminate", SetLastError=true)]
      internal static extern uint HttpTerminate(
          uint Flags,
          IntPtr pReserved
      );

      /// <summary>
      /// Uses default sequential layout: the URL pointer first, then the SDDL pointer, forming the
      /// key and parameter pair the URL ACL calls read.
      /// </summary>
      internal struct UrlAclConfigSet {
          public UrlKey  UrlKey;
          public SecurityDescriptor Descriptor;
      }

      /// <summary>
      /// Pack=2 keeps the two ushorts at 4 bytes in total; the struct is passed by value to
      /// HttpInitialize.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack=2)]
      internal struct HTTPAPI_VERSION {
          public ushort Major;
          public ushort Minor;
          public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion) {        
              Major = majorVersion;
              Minor = minorVersion;
          }
      }
      
      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
      internal struct UrlKey {
          [MarshalAs(UnmanagedType.LPWStr)]
          public string Url;
          public UrlKey(string urlprefix) {
              Url = urlprefix;
          }
      }

      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
      internal struct SecurityDescriptor {
          [MarshalAs(UnmanagedType.LPWStr)]
          public string Sddl;
          public SecurityDescriptor(string stringSecurityDescriptor) {
              Sddl = stringSecurityDescriptor;            
          }
      }
      
      /// <summary>
      /// Holds the key followed by the parameters in one block, whose size is passed to the SSL
      /// calls.
      /// </summary>
      internal struct SslCertBinding {
          public SockAddrPointer SockAddrKey;
          public SslCertConfig Config;
      }

      /// <summary>
      /// Holds only a pointer to sockaddr bytes, which the caller must keep pinned.
      /// </summary>
      internal struct SockAddrPointer {
          public IntPtr Address;
      }

      /// <summary>
      /// Follows the native SSL parameter structure; changing the order or size of any field would
      /// misalign every field after it.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
      internal struct SslCertConfig {
          public int HashLength;
          public IntPtr Hash;
          public Guid AppId;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string StoreName;
          public uint Flags;
          public int CertCheckMode;
          public int RevocationFreshnessTime;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string DefaultCertName;
          [MarshalAs(UnmanagedType.LPWStr)]
          public string Reserved;
          public uint RevocationFlags;
      }

      internal struct SockAddr
      {
          public ushort Family;
          public IntPtr Data;
      }
    }
  }
}

namespace UrlZoneSecurity
{
  public static class UrlZoneManager {

    public enum URLZONE : uint {
        URLZONE_LOCAL_MACHINE       = 0,
        URLZONE_INTRANET            = 1,
        URLZONE_TRUSTED             = 2,
        URLZONE_INTERNET            = 3,
        URLZONE_UNTRUSTED           = 4,
    }

    /// <summary>
    /// Returns the zone for url. A COMException carrying the HRESULT is thrown when MapUrlToZone
    /// returns anything but 0.
    /// </summary>
    public static URLZONE GetZone(string url) {
      var manager = (IInternetSecurityManager)Activator.CreateInstance(Type.GetTypeFromCLSID(SecurityManagerClsid));

      try {
        uint zone = 0;
        int hr = manager.MapUrlToZone(url, ref zone, 0);

        if (hr != 0) {
            throw new System.Runtime.InteropServices.COMException(StringLookup.ResourceStrings.GetString2(4698) + hr.ToString(StringLookup.ResourceStrings.GetString2(4778)), hr);
        }

        // Clears bit 0x100, the same bit SetZoneMapping ORs in. For example, a raw 0x102 comes
        // back as URLZONE_TRUSTED (2).
        return (URLZONE)(zone & 0xfffffeff);
      } finally {
        // Releases the instance this call created, even when the lookup throws.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(manager);
      }
    }

    public static void SetZone(string url, URLZONE zone) {
      // Flag 0 is SZM_CREATE, which adds url to the zone.
      SetZoneMapping(url, zone, 0);
    }

    public static void RemoveZone(string url, URLZONE zone) {
      // Flag 1 is SZM_DELETE, which removes url from the given zone.
      SetZoneMapping(url, zone, 1);
    }

    private static void SetZoneMapping(string url, URLZONE zone, uint flags) {
      var manager = (IInternetSecurityManager)Activator.CreateInstance(Type.GetTypeFromCLSID(SecurityManagerClsid));
      
      try {
        // Example: URLZONE_TRUSTED (2) is sent as 0x102, and GetZone masks the same bit off again.
        uint zoneValue = ((uint)zone) | 0x00000100;
        int hr = manager.SetZoneMapping(zoneValue, url, flags);

        if (hr != 0) {
            throw new System.Runtime.InteropServices.COMException(StringLookup.ResourceStrings.GetString2(4698) + hr.ToString(StringLookup.ResourceStrings.GetString2(4778)), hr);
        }
      } finally {
        System.Runtime.InteropServices.Marshal.ReleaseComObject(manager);
      }
    }

    /// <summary>
    /// Parsed once in the static initializer. A malformed resource string makes the Guid
    /// constructor throw, which surfaces as a TypeInitializationException on the first use of the
    /// class.
    /// </summary>
    private static readonly Guid SecurityManagerClsid = new Guid(StringLookup.ResourceStrings.GetString2(4784));
  }
}
