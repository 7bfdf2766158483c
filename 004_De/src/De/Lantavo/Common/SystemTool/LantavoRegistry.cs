namespace De.Lantavo.Common.SystemTool
{
    using De.Lantavo.Common;
    using Microsoft.Win32;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Security;

    /// <summary>
    /// Offers access to registry (independently of the OS running).
    /// </summary>
    public static class LantavoRegistry
    {
        /// <summary>
        /// Open a registry key under the local machine node.
        /// </summary>
        /// <param name="name">The name or path of the subkey to open, as a fully qualified path including the rootkey name.</param>
        [ExcludeFromCodeCoverage]
        public static RegistryKey GetLocalMachineRegistryKey(string name)
        {
            // Stays null when the name is blank or opening fails, so callers must handle a null
            // key.
            RegistryKey result = null;
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Each expected failure of OpenSubKey is traced and swallowed rather than passed
                // on to the caller.
                try
                {
                    // Opens the key read-only, and OpenSubKey returns null when the subkey does
                    // not exist.
                    result = Registry.LocalMachine.OpenSubKey(name);
                }
                catch (ObjectDisposedException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (SecurityException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (IOException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
            else
            {
                // With a null name the interpolation gives just '', so the message still shows
                // which input was rejected.
                LantavoTracer.TraceWarning($"'{name}' is null, empty or consists only of white-space characters");
            }

            // The caller owns the returned key and must dispose it.
            return result;
        }
    }
}
