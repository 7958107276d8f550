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
