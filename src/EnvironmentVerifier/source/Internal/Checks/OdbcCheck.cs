using System;
using Sage.LinkedSourceCodeFiles.LS1.ServiceHost;
using Sage.Configuration;
using Sage.Environment.Verification.ObjectModel;
using Sage.PInvoke;
using System.Text;
using System.Globalization;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Ensures a user ODBC data source named "Solvinor Data Source" exists, creating it with
    /// tsSimba.dll from the shared folder when absent.
    /// </summary>
    [ExecutionContextCondition(ExecutionContext.Desktop | ExecutionContext.Site | ExecutionContext.ThinClient)]
    sealed class OdbcCheck : SystemCheck
    {
        /// <summary>
        /// Instantiates a new instance of OdbcCheck.
        /// </summary>
        public OdbcCheck()
            : base(Strings.OdbcCheckTitle)
        {
        }

        /// <summary>
        /// Execute the check.
        /// </summary>
        protected override ISystemCheckResult DoExecute()
        {
            // Only a missing DSN is created; an existing one is left as it is and the check
            // passes.
            if (!UserSolvinorDSNExists())
            {
                string installationPath = Sage.Configuration.Paths.SharedFolderItem("tsSimba.dll");
                // Attributes are NUL-separated key=value pairs ended by a double NUL, the layout
                // SQLConfigDataSource expects.
                string driverPath = string.Format(CultureInfo.InvariantCulture, "DSN=Solvinor Data Source\0Driver={0}\0StandardMode=1\0MaxColSupport=1500\0\0", installationPath);
                // A zero parent window handle means the ODBC installer shows no dialog.
                bool result = ODBCCP32.SQLConfigDataSource(IntPtr.Zero, RequestFlags.ODBC_ADD_DSN, "Solvinor Data", driverPath);

                if (result == false)
                {
                    System.Text.StringBuilder errorMessage = new System.Text.StringBuilder(512);
                    Int32 errorCode; Int16 position;
                    // Reads the first installer error; text beyond the 512-character buffer is cut
                    // off.
                    ODBCCP32.SQLInstallerError(1, out errorCode, errorMessage, Convert.ToInt16(errorMessage.Capacity), out position);
                    AddDetailsItem(errorMessage.ToString());
                    return SystemCheckResult.CreateFailResult(this, Strings.OdbcDsnNotFound);                    
                }
                else
                {
                    AddDetailsItem("Created 'Solvinor Data' ODBC Data Source.");
                }
            }
            return SystemCheckResult.CreatePassResult(this, Strings.OdbcCheckPassed);
        }

        /// <summary>
        /// Checks if the user 'Solvinor Data Source' ODBC data source exists.
        /// </summary>
        /// <returns>returns True if the user 'Solvinor Data Source' ODBC data source exists.</returns>
        public bool UserSolvinorDSNExists()
        {
            bool dataSourceFound = false; // target value
            IntPtr hEnv = IntPtr.Zero; // ODBC Environment handle
            SqlReturnCode rc = SqlReturnCode.Error; // result of last ODBC API call
            // Capacity 32 holds "Solvinor Data Source" (20 characters); longer names come back
            // truncated and cannot match.
            StringBuilder dsn = new StringBuilder(32); // receives DSN name or null if not found
            StringBuilder driverDescription = new StringBuilder(128); // receives driver description, e.g. 'Simba Odbc Solvinor Driver'
            Int16 dsnReturned = 0; // will indicate strlen(DSN name) or 0 if not found
            Int16 driverDescriptionReturned = 0; // will indicate strlen(DriverDescription) or 0 if not found

            try
            {
                // allocate the environment handle
                rc = Odbc32.SQLAllocHandle(SqlHandleType.Env, 0, out hEnv);
                if ((rc != SqlReturnCode.Success) && (rc != SqlReturnCode.SuccessWithInfo))
                {
                    AddDetailsItem("Could not allocate ODBC Environment handle.");
                }

                // setup the environment handle
                rc = Odbc32.SQLSetEnvAttr(hEnv, Odbc32.EnvAttribute.ODBC_VERSION, (IntPtr)Odbc32.SQL_OV_ODBC3, 0);
                if ((rc != SqlReturnCode.Success) && (rc != SqlReturnCode.SuccessWithInfo))
                {
                    AddDetailsItem("Could not setup ODBC Environment handle.");                    
                }

                // get the first data source
                rc = Odbc32.SQLDataSources(hEnv, SqlDSNFetch.USER, dsn, (short)dsn.Capacity, ref dsnReturned, driverDescription, (short)driverDescription.Capacity, ref driverDescriptionReturned);
                if ((rc != SqlReturnCode.Success) && (rc != SqlReturnCode.SuccessWithInfo) && (rc != SqlReturnCode.NoData))
                {
                    AddDetailsItem("Error getting ODBC Data Sources.");
                }

                // loop until done (ok means another DSN, data means no more DSNs)
                while ((rc == SqlReturnCode.Success) || (rc == SqlReturnCode.SuccessWithInfo))
                {
                    // The match ignores case. NoData or any error ends the loop, so an enumeration
                    // error reports not found.
                    if (string.Compare(dsn.ToString(), "Solvinor Data Source", true, CultureInfo.CurrentCulture) == 0)
                    {
                        dataSourceFound = true;
                        break;
                    }

                    // get the next DSN
                    rc = Odbc32.SQLDataSources(hEnv, SqlDSNFetch.NEXT, dsn, (short)dsn.Capacity, ref dsnReturned, driverDescription, (short)driverDescription.Capacity, ref driverDescriptionReturned);
                    if ((rc != SqlReturnCode.Success) && (rc != SqlReturnCode.SuccessWithInfo) && (rc != SqlReturnCode.NoData))
                    {
                        AddDetailsItem("Error getting ODBC Data Sources.");
                    }
                }
            }
            finally
            {
                // Runs even if a call above throws, so an allocated handle is freed on every path.
                if (hEnv != IntPtr.Zero)
                {
                    // free the environment handle
                    rc = Odbc32.SQLFreeHandle(SqlHandleType.Env, hEnv);

                    if ((rc != SqlReturnCode.Success) && (rc != SqlReturnCode.SuccessWithInfo))
                    {
                        AddDetailsItem("Could not free ODBC Environment handle.");
                    }
                }
            }

            if(dataSourceFound)
            {
                AddDetailsItem("'Solvinor Data' ODBC Data Source found.");
            }
            else
            {
                AddDetailsItem("'Solvinor Data' ODBC Data Source was not found.");
            }

            return dataSourceFound;
        }
    }
}
