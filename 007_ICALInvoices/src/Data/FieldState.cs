namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The outcome of a field check: whether the value is valid and, if not, why.
	/// </summary>
	public class FieldState
	{
		public FieldState(bool valid, string message)
		{
			Valid = valid;
			Message = message;
		}

		public bool Valid { get; set; }
		public string Message { get; set; }
	}
}
