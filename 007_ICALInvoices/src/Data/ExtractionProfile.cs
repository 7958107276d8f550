/*
 * Settings record for extraction that links an analysis profile and an evaluation profile. It
 * carries weighting, distance and word-limit values plus case and spacing switches. Region
 * settings come in three sets, for the first, subsequent and last pages, each with an enable flag
 * and top, bottom, left and right edges.
 */
namespace ICAL.Invoices.Data
{
	public class ExtractionProfile
	{
		public int ExtractionProfileID { get; set; }
		public string Description { get; set; }
		public AnalysisProfile AnalysisProfile { get; set; }
		public EvaluationProfile EvaluationProfile { get; set; }
		/// <summary>
		/// EvaluationDistance and Distance are separate settings; neither is derived from the other
		/// here.
		/// </summary>
		public double EvaluationDistance { get; set; }
		public double BaseWeighting { get; set; }
		public bool OverwriteWithSearchString { get; set; }
		public bool RemoveNoNumberCandidates { get; set; }
		public double Distance { get; set; }
		public int MaxWordCount { get; set; }
		public int MaxWordGap { get; set; }
		public int MaxWordLen { get; set; }
		public bool CaseSensitive { get; set; }
		public bool KeepSpaces { get; set; }
		public bool UseRegions { get; set; }
		public bool UseFirstPage { get; set; }
		public int FirstTop { get; set; }
		public int FirstBottom { get; set; }
		public int FirstLeft { get; set; }
		public int FirstRight { get; set; }
		public bool UseSubseqPage { get; set; }
		public int SubsequentTop { get; set; }
		public int SubsequentBottom { get; set; }
		public int SubsequentLeft { get; set; }
		public int SubsequentRight { get; set; }
		public bool UseLastPage { get; set; }
		public int LastTop { get; set; }
		public int LastBottom { get; set; }
		public int LastLeft { get; set; }
		public int LastRight { get; set; }
	}
}
