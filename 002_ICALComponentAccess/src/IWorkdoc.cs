/*
 * Represents one processed document through its id, file name, class name and counts of pages,
 * fields, blocks, lines and words. It also gives access to images, pages, words, fields, candidate
 * lists, storage values, storage tables and the source file. GetTextForPageArea reads the text
 * inside a rectangle on one page.
 */
namespace ICAL.ComponentAccess
{
    public interface IWorkdoc : IComponentWrapper
    {
        string Id { get; }
        string FileName { get; }
        string DocClassName { get; }
        int PageCount { get; }
        string Text { get; }
        int FieldCount { get; }
        int TextBlockCount { get; }
        int TextLineCount { get; }
        int WordCount { get; }

        IImage GetImage(int pageNo);
        string GetTextForPageArea(int pageNo, int left, int top, int width, int height, bool includePartial = false);
        /// <summary>
        /// The parameter here is a word ID, the same kind of value as IWord.ID and
        /// ITextBlock.GetWordID, not a position index.
        /// </summary>
        IWord GetWord(int wordID);
        void AnalyzeLines();
        void AnalyzeBlocks(double xDist, double yDist);
        IField GetField(object fieldIdentifier);
        ICandidateList GetCandidateList(string name);
        bool FieldExists(string fieldName);
        string GetDocFileName(int docIndex);
        ITextBlock GetTextLine(int lineIndex);
        ITextBlock GetTextBlock(int idx);
        IDocPage GetPage(int idx);
        string GetStorageFieldValue(string fieldName);
        void SetStorageFieldValue(string fieldName, string value);
        IStorageTable GetStorageTable(string name);
        SourceFile GetSourceFile();
    }

}
