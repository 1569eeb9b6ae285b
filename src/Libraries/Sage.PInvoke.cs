using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Sage.PInvoke
{
    /// <summary>
    /// SQLRETURN: the result of an ODBC call.
    /// </summary>
    public enum SqlReturnCode : short
    {
        Error = -1,
        Success = 0,
        SuccessWithInfo = 1,
        NoData = 100,
    }

    /// <summary>
    /// The kinds of ODBC handle.
    /// </summary>
    public enum SqlHandleType : short
    {
        Env = 1,
    }

    /// <summary>
    /// Which data source SQLDataSources fetches.
    /// </summary>
    public enum SqlDSNFetch : ushort
    {
        NEXT = 1,
        USER = 31,
    }

    /// <summary>
    /// The requests of SQLConfigDataSource.
    /// </summary>
    public enum RequestFlags : ushort
    {
        ODBC_ADD_DSN = 1,
    }

    /// <summary>
    /// The ODBC driver manager (odbc32.dll).
    /// </summary>
    public static class Odbc32
    {
        public const int SQL_OV_ODBC3 = 3;

        /// <summary>
        /// Attributes of an environment handle.
        /// </summary>
        public enum EnvAttribute
        {
            ODBC_VERSION = 200,
        }

        /// <summary>
        /// Allocates a handle; <paramref name="inputHandle"/> is the handle it belongs to, 0 for none.
        /// </summary>
        public static SqlReturnCode SQLAllocHandle(SqlHandleType handleType, int inputHandle, out IntPtr outputHandle)
        {
            return SQLAllocHandle(handleType, new IntPtr(inputHandle), out outputHandle);
        }

        [DllImport("odbc32.dll")]
        private static extern SqlReturnCode SQLAllocHandle(SqlHandleType handleType, IntPtr inputHandle, out IntPtr outputHandle);

        [DllImport("odbc32.dll")]
        public static extern SqlReturnCode SQLSetEnvAttr(IntPtr environmentHandle, EnvAttribute attribute, IntPtr value, int stringLength);

        [DllImport("odbc32.dll")]
        public static extern SqlReturnCode SQLDataSources(IntPtr environmentHandle, SqlDSNFetch direction,
            StringBuilder serverName, short bufferLength1, ref short nameLength1,
            StringBuilder description, short bufferLength2, ref short nameLength2);

        [DllImport("odbc32.dll")]
        public static extern SqlReturnCode SQLFreeHandle(SqlHandleType handleType, IntPtr handle);
    }

    /// <summary>
    /// The ODBC installer (odbccp32.dll).
    /// </summary>
    public static class ODBCCP32
    {
        /// <summary>
        /// Adds, changes or removes a data source; <paramref name="attributes"/> is a list of
        /// keyword=value pairs, each ended by a NUL, the list by a second NUL.
        /// </summary>
        public static bool SQLConfigDataSource(IntPtr hwndParent, RequestFlags request, string driver, string attributes)
        {
            // Handed on as bytes: Mono cuts a string parameter at its first NUL.
            return SQLConfigDataSource(hwndParent, request, driver, Encoding.Default.GetBytes(attributes));
        }

        [DllImport("odbccp32.dll")]
        private static extern bool SQLConfigDataSource(IntPtr hwndParent, RequestFlags request, string driver, byte[] attributes);

        [DllImport("odbccp32.dll")]
        public static extern short SQLInstallerError(ushort errorIndex, out int errorCode, StringBuilder errorMessage,
            short errorMessageMax, out short errorMessageLength);
    }
}
