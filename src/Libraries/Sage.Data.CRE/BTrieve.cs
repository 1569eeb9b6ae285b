/*
 * Finds out whether a Btrieve engine answers by sending it a version request through w3btrv7.dll.
 * If the DLL cannot be found, this counts as no engine.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Data.CRE
{
    /// <summary>
    /// The Btrieve interface of the Pervasive PSQL engine.
    /// </summary>
    public static class BTrieve
    {
        private const ushort B_VERSION = 26;
        private const short B_NO_ERROR = 0;

        /// <summary>
        /// Asks the Btrieve engine for its version.
        /// </summary>
        /// <returns>true when the engine answered.</returns>
        public static bool TryFindEngine()
        {
            byte[] positionBlock = new byte[128];
            // The version reply goes into this 15-byte buffer. dataLength passes its size and is
            // passed by ref.
            byte[] versions = new byte[15];
            uint dataLength = (uint)versions.Length;
            byte[] keyBuffer = new byte[255];

            try
            {
                // Only status zero counts as found; any other status gives false.
                return NativeMethods.BTRCALL(B_VERSION, positionBlock, versions, ref dataLength,
                    keyBuffer, (byte)keyBuffer.Length, 0) == B_NO_ERROR;
            }
            catch (DllNotFoundException)
            {
                // Other exceptions, such as a missing entry point, are not caught and reach the
                // caller.
                return false;
            }
        }

        private static class NativeMethods
        {
            [DllImport("w3btrv7.dll", EntryPoint = "BTRCALL")]
            public static extern short BTRCALL(ushort operation, byte[] positionBlock, byte[] dataBuffer,
                ref uint dataLength, byte[] keyBuffer, byte keyLength, sbyte keyNumber);
        }
    }
}
