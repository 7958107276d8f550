using System.Collections.Generic;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Util.FieldAccess
{
    /// <summary>
    /// Hosts the IField in the context of Invoices Processor.
    /// </summary>
    public class FieldAccessor : IFieldAccessor, IPageElement
    {
        private IWorkdoc doc;

        /// <summary>
        /// Gets the hosted IField instance
        /// </summary>
        public IField Field { get; private set; }

        /// <summary>
        /// Specifies the component utility services.
        /// </summary>
        private IComponentUtils componentUtils;

        /// <summary>
        /// Initialises an instance of the FieldAccessor class.
        /// </summary>
        /// <param name="doc">Workdoc.</param>
        /// <param name="field">IField instance.</param>
        /// <param name="utils">Component Utils Services.</param>
        public FieldAccessor(IWorkdoc doc, IField field, IComponentUtils utils)
        {
            this.doc = doc;
            this.Field = field;
            this.componentUtils = utils;
        }

        /// <summary>
        /// Gets the left position of hosted IPageElement.
        /// </summary>
        public int Left
        {
            get { return Field.Left; }
        }

        /// <summary>
        /// Gets the text of hosted ITextContainer.
        /// </summary>
        public string Text
        {
            get { return Field.Text; }
        }

        /// <summary>
        /// Gets the top position of hosted IPageElement.
        /// </summary>
        public int Top
        {
            get { return Field.Top; }
        }

        /// <summary>
        /// Gets the height of hosted IPageElement.
        /// </summary>
        public int Height
        {
            get { return Field.Height; }
        }

        /// <summary>
        /// Gets the width of hosted IPageElement.
        /// </summary>
        public int Width
        {
            get { return Field.Width; }
        }

        /// <summary>
        /// Gets Candidates
        /// </summary>
        public ICandidateList Candidates
        {
            get { return Field.Candidates; }
        }

        /// <summary>
        /// Gets TextContainer
        /// </summary>
        public ITextContainer TextContainer
        {
            get { return Field; }
        }

        /// <summary>
        /// Gets the page index of hosted IPageElement.
        /// </summary>
        public int PageIndex
        {
            get { return Field.PageIndex; }
        }

        /// <summary>
        /// Assigns the specified value to the field text.
        /// </summary>
        /// <param name="value">Value to be assigned to the field text.</param>
        public void AssignText(string value)
        {
            Field.Text = value;
        }

        /// <summary>
        /// Clears the value associated to this field.
        /// </summary>
        public void ClearValue()
        {
            Field.Text = "";
        }

        /// <summary>
        /// Selects specified candidate and matches with WordLocation
        /// </summary>
        public void SelectCandidate(ICandidate candidate)
        {
            componentUtils.CopyToField(doc, Field, candidate);
        }

        /// <summary>
        /// Copies the specified fieldAccessor source to this.
        /// </summary>
        /// <param name="source">The fieldAccessor Source</param>
        public virtual void CopyFrom(IFieldAccessor source)
        {
            // The source must be a FieldAccessor to match a candidate location. Any other accessor
            // simply has its text assigned.
            FieldAccessor sourceAccessor = source as FieldAccessor;
            if (sourceAccessor == null)
            {
                Field.Text = source.Text;
                return;
            }

            IField sourceField = sourceAccessor.Field;

            // search for cell location
            for (int i = 0; i < source.Candidates.Count; i++)
            {
                ICandidate candidate = source.Candidates[i];

                // same position ?
                if (candidate.Top == sourceField.Top &&
                    candidate.Left == sourceField.Left)
                {
                    List<IWord> listWords = new List<IWord>();

                    for (int j = 0; j < candidate.WordCount; j++)
                    {
                        listWords.Add(candidate.GetWord(j));
                    }

                    // create a copy
                    int c = Field.Candidates.Add(listWords);

                    // immediately match
                    this.componentUtils.CopyToField(doc, Field, Field.Candidates[c]);
                    return;
                }
            }

            // else simply assign text
            Field.Text = source.Text;
        }

        /// <summary>
        /// This method return whether a candidate has been selected.
        /// </summary>
        /// <returns>True if a candidate has been selected, false otherwise</returns>
        public bool IsSet()
        {
            return !string.IsNullOrEmpty(Field.Text);
        }

        /// <summary>
        /// Sorts field access candidates by weight.
        /// </summary>
        /// <param name="bestFirst">Specifies whether best candidates should appear first in the sorted array. By default true.</param>
        public void SortCandidatesByWeight(bool bestFirst = true)
        {
            Field.Candidates.SortByWeight(bestFirst);
        }

        /// <summary>
        /// Mark field access as 'dirty' when it needs to be re-resolved.
        /// </summary>
        public void MarkDirty()
        {
            // not required for FieldAccessors
        }
    }
}
