namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Project-wide state shared by the components of one context.
	/// </summary>
	public class ProjectData
	{
		/// <summary>
		/// True when running in the verifier (an operator sees the document), false in the
		/// unattended server.
		/// </summary>
		public bool IsVerifier { get; set; }

		/// <summary>
		/// Two-letter language of the texts shown, the prefix of the message keys; EN by default.
		/// </summary>
		public string Language { get; set; } = "EN";
	}
}
