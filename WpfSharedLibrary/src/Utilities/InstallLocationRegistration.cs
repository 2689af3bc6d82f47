using Serilog;

namespace WpfSharedLibrary.Utilities
{
    /// <summary>
    /// Utility for registering the application's install location in the registry.
    /// </summary>
    public static class InstallLocationRegistration
    {
        /// <summary>
        /// Attempts to save the specified paths to the given registry location.
        /// </summary>
        /// <param name="registryKeyPath">The registry key path where the install location should be stored.</param>
        /// <param name="exePath">The full path to the application executable to store.</param>
        /// <param name="version">The file version string to store.</param>
        /// <remarks>
        /// This method will not throw an exception if the registry operation fails, it will log an error instead.
        /// </remarks>
        public static void Register(string registryKeyPath, string exePath, string? version = null)
        {
            try
            {
                // Writes under HKLM, which normally needs elevation. Without it the failure is
                // logged and the caller continues. CreateSubKey creates any missing keys along the
                // path.
                using var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(registryKeyPath, true);
                SetValueIfChanged(key, "ExePath", exePath);
                // A null or empty version leaves any existing Version value untouched.
                if (!string.IsNullOrEmpty(version))
                {
                    SetValueIfChanged(key, "Version", version);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to register install location in the registry at \"{KeyPath}\".", registryKeyPath);
            }
        }

        /// <summary>
        /// Sets a registry value only if the existing value differs from the new one.
        /// </summary>
        private static void SetValueIfChanged(Microsoft.Win32.RegistryKey key, string name, string value)
        {
            // A missing value or a value that is not a string reads as a mismatch, so it is
            // overwritten as REG_SZ. Equal values are not written again.
            if (key.GetValue(name) as string != value)
            {
                key.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
            }
        }
    }
}
