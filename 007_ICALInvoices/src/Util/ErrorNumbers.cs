namespace ICAL.Invoices.Util
{
    /// <summary>
    /// class to hold and control error numbers on components
    /// </summary>
    public class ErrorNumbers
    {
        /// <summary>
        /// -1 marks that no error number is set.
        /// </summary>
        const int DEFAULTERROR = -1;

        /// <summary>
        /// The steps of the SAP components (009), set before each step so that a failure tells
        /// which one failed; connecting and getting a function are also the numbers of their ERR
        /// messages.
        /// </summary>
        public const int ERROR_NO_SAP_CONNECTION = 2;
        public const int ERROR_SAP_RFC_FUNCTION_INVOCATION = 50;
        public const int ERROR_SAP_RFC_FUNCTION_READ_PROBLEM = 52;
        public const int SAPCallOne = 1;
        public const int SAPConnect = ERROR_NO_SAP_CONNECTION;
        public const int SAPConfigurationRFCReadTableFunctionNameProblem = ERROR_SAP_RFC_FUNCTION_READ_PROBLEM;
        public const int SAPCallRoot = 3;
        public const int SAPCallObjIns = 4;
        public const int SAPCallRelCre = 5;
        public const int SAPCallArchcreate = 6;
        public const int SAPCommitTransaction = 7;
        public const int SAPRollbackTransaction = 8;
        public const int CopyImageToStorageDirectory = 9;

        private int errorNumber;        // holds if workdoc has pushed errors on to a field

        /// <summary>
        /// default constructor sets all fields to defaults
        /// </summary>
        public ErrorNumbers()
        {
            errorNumber = DEFAULTERROR;
        }

        /// <summary>
        /// gets the worknumber of the validationerror
        /// </summary>
        public int ErrorNumber
        {
            get
            {
                return errorNumber;
            }
        }

        /// <summary>
        /// sets the number of the validation error
        /// </summary>
        public void SetErrorNumber(int value)
        {
            // Only positive numbers are accepted; zero is rejected along with negatives, despite
            // the message text.
            if (value > 0 && value != DEFAULTERROR)
            {
                errorNumber = value;
            }
            else
            {
                throw new System.ArgumentException("Error Number cannot be negative.");
            }
        }

        /// <summary>
        /// resets the error number to default
        /// </summary>
        public void ResetErrorNumber()
        {
            errorNumber = DEFAULTERROR;
        }
    }
}
