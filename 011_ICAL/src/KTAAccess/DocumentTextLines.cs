using System.Collections.Generic;
using System.Linq;

namespace ICAL.KTAAccess
{
    public partial class Document
    {
        /// <summary>
        /// The server gives words with their line index on the page but no text lines: a line is
        /// built once from the words of one page and line index, in the order the words come, with
        /// their texts joined by a space and the rectangle that bounds them.
        /// </summary>
        private void ResolveTextLines()
        {
            if (textLines != null)
            {
                return;
            }
            textLines = new List<TextLine>();
            foreach (var line in CoreDocument.Words.GroupBy(word => new { word.PageIndex, word.LineIndex }))
            {
                int left = line.Min(word => word.Left);
                int top = line.Min(word => word.Top);
                textLines.Add(new TextLine(CoreDocument, new Agility.Sdk.Model.Capture.TextLine
                {
                    Text = string.Join(" ", line.Select(word => word.Text)),
                    PageIndex = line.Key.PageIndex,
                    Left = left,
                    Top = top,
                    Width = line.Max(word => word.Left + word.Width) - left,
                    Height = line.Max(word => word.Top + word.Height) - top
                }));
            }
        }
    }
}
