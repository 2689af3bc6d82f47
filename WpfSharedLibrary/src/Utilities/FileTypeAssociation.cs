/*
 * Registers a file extension for the current user under the registry's Classes key and asks
 * Windows which executable opens an extension. AssociateExtension lists the progID under the
 * extension's OpenWithProgids, can make it the extension's default, and writes the progID's icon
 * and open command. Each value is written only when it differs from what is stored, and the shell
 * is notified through SHChangeNotify only if something was written. HasDefaultHandler queries
 * Shlwapi for the associated executable and treats a failed call, an empty answer or a generic
 * picker host as no handler.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WpfSharedLibrary.Utilities
{
    public static partial class FileTypeAssociation
    {
        /// <summary>
        /// Shell event id passed to SHChangeNotify to announce that file associations changed.
        /// </summary>
        private const int SHCNE_ASSOCCHANGED = 0x8000000;

        [LibraryImport("Shell32.dll")]
        private static partial int SHChangeNotify(int eventId, int flags, nint item1, nint item2);

        /// <summary>
        /// Writes a UTF-16 string into outBuffer; outBufferSize carries the buffer's capacity in
        /// chars on input. HasDefaultHandler treats any nonzero return as failure.
        /// </summary>
        [LibraryImport("Shlwapi.dll", EntryPoint = "AssocQueryStringW", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial int AssocQueryString(
            uint flags,
            int str,
            string? assoc,
            string? extra,
            ref char outBuffer,
            ref uint outBufferSize
        );

        public static void AssociateExtension(string extension, string progID, string exePath, bool makeDefault)
        {
            // Set by every step that writes a value, so the shell is notified once, and only when
            // the registry actually changed.
            bool dirty = false;
            using (var extensionKey = Registry.CurrentUser.CreateSubKey($"SOFTWARE\\Classes\\{extension}", true))
            {
                using (var openWithProgIDs = extensionKey.CreateSubKey("OpenWithProgids", true))
                {
                    // at least add ours
                    if (openWithProgIDs.GetValue(progID) as string != string.Empty)
                    {
                        // An empty string value named after the progID lists it as an open-with
                        // choice; it is written when missing or holding any other value.
                        openWithProgIDs.SetValue(progID, string.Empty);
                        dirty = true;
                    }

                    // make ourselves default ?
                    if (makeDefault && extensionKey.GetValue(null) as string != progID)
                    {
                        // The extension key's default value names the progID Windows uses to open
                        // the file.
                        extensionKey.SetValue(null, progID);
                        dirty = true;
                    }

                    // create progID
                    using (var progIDKey = Registry.CurrentUser.CreateSubKey($"SOFTWARE\\Classes\\{progID}", true))
                    {
                        using (var iconKey = progIDKey.CreateSubKey("DefaultIcon", true))
                        {
                            using (var openKey = progIDKey.CreateSubKey("shell\\open\\command", true))
                            {
                                // save exe path
                                if (iconKey.GetValue(null) as string != exePath)
                                {
                                    iconKey.SetValue(null, exePath ?? "");
                                    dirty = true;
                                }

                                // Example: exePath C:\App\app.exe gives "C:\App\app.exe" "%1".
                                // Both parts are quoted so paths with spaces survive, and %1
                                // becomes the opened file's path.
                                var expectedOpenCommandValue = "\"" + exePath + "\" \"%1\"";
                                if (openKey.GetValue(null) as string != expectedOpenCommandValue)
                                {
                                    openKey.SetValue(null, expectedOpenCommandValue);
                                    dirty = true;
                                }

                                if (dirty)
                                {
                                    // if we changed anything, notify shell
                                    SHChangeNotify(SHCNE_ASSOCCHANGED, 0, nint.Zero, nint.Zero);
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }

        public static bool HasDefaultHandler(string extension)
        {
            // outSize starts as the buffer's capacity in chars, which the call needs in order to
            // know how much it may write.
            Span<char> outBuffer = stackalloc char[1024];
            var outSize = (uint)outBuffer.Length;
            // ASSOCSTR_EXECUTABLE = 2
            var result = AssocQueryString(0, 2, extension, null, ref MemoryMarshal.GetReference(outBuffer), ref outSize);
            if (result != 0)
            {
                return false;
            }
            // The answer ends at the first NUL inside the buffer; slicing there drops the unused
            // tail, and the whole buffer is kept if no NUL is found.
            var terminatorIndex = outBuffer.IndexOf('\0');
            var handler = new string(outBuffer.Slice(0, terminatorIndex >= 0 ? terminatorIndex : outBuffer.Length));
            if (string.IsNullOrEmpty(handler))
            {
                return false;
            }
            // If Windows returns OpenWith.exe or ApplicationFrameHost.exe (Win10/11),
            // there is no real usable default handler
            var handlerFileName = Path.GetFileName(handler);
            return !handlerFileName.Equals("OpenWith.exe", StringComparison.OrdinalIgnoreCase)
                && !handlerFileName.Equals("ApplicationFrameHost.exe", StringComparison.OrdinalIgnoreCase);
        }
    }
}
