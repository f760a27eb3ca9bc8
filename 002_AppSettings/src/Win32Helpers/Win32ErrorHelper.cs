using System.Runtime.InteropServices;

namespace Win32Helpers {

  internal static class Win32ErrorHelper {
     
    // A helper that throws for last win32 error
    
    /// <exception cref="System.Runtime.InteropServices.COMException">Throws if the last win32 error was set</exception>
    internal static void ThrowLastWin32Error() {
        // Read right after the failing call, before any other interop call can overwrite the last
        // error.
        int error = Marshal.GetLastWin32Error();
        
        if (error != 0) {
            Marshal.ThrowExceptionForHR(HResultFromWin32(error));
        }
    }
    
    private static int HResultFromWin32(int error) {
      if (error > 0) {
        // Same mapping as in HttpServiceConfigurator: 5 becomes 0x80070005, and zero or negative
        // values pass through unchanged.
        return ((int)(error & 0xffff) | 0x70000 | unchecked((int)0x80000000));
      } else {
        return (int)error;
      }
    }
  }
}
