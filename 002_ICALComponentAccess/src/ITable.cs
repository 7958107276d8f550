/*
 * Declares a grid of extracted values with RowCount rows and ColumnCount columns. Validity and
 * error text can be set for the whole table, for a column, for a row or for a single cell, and
 * each cell carries text and a BoundingBox location. Rows can be added, deleted one at a time, or
 * all removed.
 */
using System;

namespace ICAL.ComponentAccess
{
    public interface ITable : IComponentWrapper
    {
        int RowCount { get; }
        int ColumnCount { get; }

        bool Valid { get; set; }

        /// <summary>
        /// Error description for extraction error
        /// </summary>
        string TableErrorDescription { get; set; }

        BoundingBox GetRowLocation(int rowIndex);

        [Obsolete("Use GetRowLocation(rowIndex).PageIndex")]
        int GetRowPageNr(int rowIndex);
        string GetColumnName(int columnIndex);
        /// <summary>
        /// Cell members address the column through an untyped object and the row through an integer
        /// index.
        /// </summary>
        void SetCellValidState(object columnIdentifier, int rowIndex, bool value);
        bool GetCellValidState(object columnIdentifier, int rowIndex);
        void SetCellErrorDescription(object columnIdentifier, int rowIndex, string value);
        string GetCellErrorDescription(object columnIdentifier, int rowIndex);
        void SetRowErrorDescription(int rowIndex, string value);
        string GetRowErrorDescription(int rowIndex);
        void SetCellText(object columnIdentifier, int rowIndex, string cellValue);
        /// <summary>
        /// Besides a plain string, a cell can hold an ITextContainer, whose Insert, Substitute and
        /// Remove edit text in place.
        /// </summary>
        void SetCellTextContainer(object columnIdentifier, int rowIndex, ITextContainer textContainer);
        string GetCellText(object columnIdentifier, int rowIndex);
        ITextContainer GetCellTextContainer(object columnIdentifier, int rowIndex);
        BoundingBox GetCellLocation(object columnIdentifier, int rowIndex);
        void SetCellLocation(object columnIdentifier, int rowIndex, BoundingBox box);
        int AddRow();
        void RemoveAllRows();
        bool IsColumnValid(object columnIdentifier);
        void SetColumnValid(object columnIdentifier, bool valid);
        bool IsRowValid(int rowIndex);
        void SetRowValid(int rowIndex, bool valid);
        void DeleteRow(int rowIndex);
    }
}
