/*
 * Wraps one table field of a capture document and reads and writes its cells through the
 * document's DocumentService. Two lazily filled caches back it. The first holds the table
 * properties: the column and row collections plus the table error text, loaded together in one
 * call. The second is a row-by-column grid of cell values, loaded in one batch call on first cell
 * access. Cell setters change only that local grid, and each cell keeps its own modification
 * flags; SubmitChanges, or AddModifiedProperties when a caller batches several fields, turns those
 * flags into one update request.
 */
using System;
using System.Collections.Generic;
using Agility.Sdk.Model.Capture;
using System.Diagnostics;
using ICAL.ComponentAccess;
#pragma warning disable CS1591
namespace ICAL.KTAAccess
{
	/// <summary>
	/// This type represents a table.
	/// </summary>
	/// <remarks>
	/// Use the AddRow method to add a row, and the DeleteRow method to delete a row.
	/// Use the other methods to access cell values. Note that a column number
	/// and a row number must be passed to access cell values.
	/// </remarks>
	public class FieldTable : ITable, IComponentWrapper
	{
		/// <summary>
		/// Stores references only; nothing is fetched from the server until a property or cell is
		/// first read or written.
		/// </summary>
		public FieldTable (CoreDocument document, Field field)
		{
			this.document = document;
			this.field = field;
		}

		public int ColumnCount
		{
			get
			{
				// Columns come from the same single load as rows, keyed on runtimeTableRows being
				// null, so this reloads them after any row insert, delete or removal.
				this.EnsureTablePropertiesLoaded ();
				return this.runtimeTableColumns.Count;
			}
		}

		public int RowCount
		{
			get
			{
				this.EnsureTablePropertiesLoaded ();
				return this.runtimeTableRows.Count;
			}
		}

		public string TableErrorDescription
		{
			get
			{
				this.EnsureTablePropertiesLoaded ();
				return this.tableErrorMessage;
			}

			set
			{
				// Loading first means the value set here is not replaced by the first load; the
				// flag makes AddModifiedProperties send it as a table-level property.
				this.EnsureTablePropertiesLoaded ();
				this.tableErrorMessage = value;
				this.tableErrorModified = true;
			}
		}

		public bool Valid
		{
			get
			{
				// Validity of the whole field is delegated to the wrapped field object, not
				// derived from rows or cells.
				return field.Valid;
			}

			set
			{
				field.Valid = value;
			}
		}

		public int AddRow ()
		{
			// The returned number is the row count read before the insert plus one, so a table
			// with 3 rows returns 4.
			int newRowIndex = this.RowCount + 1;
			document.DocumentService.InsertTableFieldRow (document.SessionId, null, document.DocumentID, field.Name, -1);
			// The grid must exist before a row of cells can be appended to it.
			this.EnsureTableFieldValuesLoaded ();
			// One cell per column, each with empty text, keeps the grid rectangular so
			// AddModifiedProperties addresses the new row's cells by correct column numbers.
			List<CacheCell> rowOfCells = new List<CacheCell> ();
			for (int iCol = 0; iCol < this.ColumnCount; iCol++)
			{
				rowOfCells.Add (new CacheCell (""));
			}

			this.cellCache.Add (rowOfCells);
			// Dropping the row collection makes RowCount and row lookups reload from the server
			// after the insert.
			this.runtimeTableRows = null;
			return newRowIndex;
		}

		public void DeleteRow (int rowIndex)
		{
			// Indices at or past the row count are ignored without calling the server, e.g.
			// rowIndex 5 in a 5-row table does nothing.
			if (rowIndex >= this.RowCount)
				return;
			RowIndexCollection rowIndices = new RowIndexCollection ();
			rowIndices.Add (new RowIndex () { Index = rowIndex });
			document.DocumentService.DeleteTableFieldRow (document.SessionId, null, document.DocumentID, field.Name, rowIndices);
			this.EnsureTableFieldValuesLoaded ();
			// The cache entry removed is the same zero-based rowIndex as the server row deleted.
			this.cellCache.RemoveAt (rowIndex);
			// Forces the row collection to reload so later row counts and row indices follow the
			// server after the deletion.
			this.runtimeTableRows = null;
		}

		/// <summary>
		/// Resolves a column given either as its zero-based index or its name. An int is returned
		/// unchanged with no range check, so bounds errors surface where the index is used. A
		/// string is compared exactly against column names and the first match wins, e.g. "Amount"
		/// in columns [Date, Amount] gives 1. A non-null value of any other type fails the string
		/// cast with InvalidCastException, and an unmatched name raises ArgumentException.
		/// </summary>
		private int GetColumnIndex (object columnIdentifier)
		{
			if (columnIdentifier is int)
			{
				return (int)columnIdentifier;
			}

			EnsureTablePropertiesLoaded ();

			for (int i = 0; i < this.runtimeTableColumns.Count; i++)
			{
				if (this.runtimeTableColumns [i].Name == (string)columnIdentifier)
				{
					return i;
				}
			}

			throw new ArgumentException ("Illegal column identifier: " + columnIdentifier);
		}

		public string GetCellErrorDescription (object columnIdentifier, int rowIndex)
		{
			EnsureTableFieldValuesLoaded ();
			// Reads from the local grid, so an error description set earlier and not yet submitted
			// is returned as set.
			return this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].ErrorDescription;
		}

		public void SetCellErrorDescription (object columnIdentifier, int rowIndex, string value)
		{
			EnsureTableFieldValuesLoaded ();
			// Only the cached cell changes; the value reaches the server when SubmitChanges or
			// AddModifiedProperties runs.
			this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].ErrorDescription = value;
		}

		public BoundingBox GetCellLocation (object columnIdentifier, int rowIndex)
		{
			this.EnsureTableFieldValuesLoaded ();
			CacheCell cell = this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)];
			// Cells store width and height, so right and bottom are derived: Left 100 and Width 50
			// give Right 150.
			return new BoundingBox () { Left = cell.Left, Top = cell.Top, Right = cell.Left + cell.Width, Bottom = cell.Top + cell.Height, PageIndex = cell.PageIndex };
		}

		public void SetCellLocation (object columnIdentifier, int rowIndex, BoundingBox box)
		{
			this.EnsureTableFieldValuesLoaded ();
			CacheCell cell = this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)];
			cell.Left = box.Left;
			cell.Top = box.Top;
			// Inverse of GetCellLocation: Right 150 and Left 100 store Width 50.
			cell.Width = box.Right - box.Left;
			cell.Height = box.Bottom - box.Top;
			cell.PageIndex = box.PageIndex;
		}


		public string GetCellText (object columnIdentifier, int rowIndex)
		{
			this.EnsureTableFieldValuesLoaded ();
			return this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].Text;
		}

		public void SetCellText (object columnIdentifier, int rowIndex, string cellValue)
		{
			this.EnsureTableFieldValuesLoaded ();
			this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].Text = cellValue;
		}

		public ITextContainer GetCellTextContainer (object columnIdentifier, int rowIndex)
		{
			this.EnsureTableFieldValuesLoaded ();
			// Returns the live cached cell, so changes made through the returned object act on the
			// same cell that AddModifiedProperties later reads.
			return this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)];
		}

		public void SetCellTextContainer (object columnIdentifier, int rowIndex, ITextContainer textContainer)
		{
			this.EnsureTableFieldValuesLoaded ();
			// Only the text of the given container is copied; its location and other properties
			// are not applied to the cell.
			SetCellText (columnIdentifier, rowIndex, textContainer.Text);
		}

		public bool GetCellValidState (object columnIdentifier, int rowIndex)
		{
			this.EnsureTableFieldValuesLoaded ();
			return this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].Valid;
		}

		public void SetCellValidState (object columnIdentifier, int rowIndex, bool value)
		{
			this.EnsureTableFieldValuesLoaded ();
			this.cellCache [rowIndex] [GetColumnIndex (columnIdentifier)].Valid = value;
		}

		public string GetColumnName (int columnIndex)
		{
			EnsureTablePropertiesLoaded ();
			return this.runtimeTableColumns [columnIndex].Name;
		}

		public string GetRowErrorDescription (int rowIndex)
		{
			EnsureTablePropertiesLoaded ();
			// Row error text comes from the server row collection, not from the cell grid.
			return this.runtimeTableRows [rowIndex].ErrorDescription;
		}

		public void SetRowErrorDescription (int rowIndex, string value)
		{
		}

		public BoundingBox GetRowLocation (int rowIndex)
		{
			EnsureTablePropertiesLoaded ();
			// Only the first page rectangle of the row is used; a row without rectangles gets a
			// box with every coordinate and the page set to -1.
			if (this.runtimeTableRows [rowIndex].PageRectangles.Count > 0)
			{
				PageRectangle r = this.runtimeTableRows [rowIndex].PageRectangles [0];
				// Converts width and height to edges, e.g. Top 20 and Height 10 give Bottom 30.
				return new BoundingBox () { PageIndex = r.PageIndex, Top = r.Top, Left = r.Left, Bottom = r.Top + r.Height, Right = r.Left + r.Width };
			}
			else
				return new BoundingBox () { PageIndex = -1, Top = -1, Left = -1, Bottom = -1, Right = -1 };
		}

		public int GetRowPageNr (int rowIndex)
		{
			EnsureTablePropertiesLoaded ();

			return this.runtimeTableRows [rowIndex].PageIndex;
		}

		public bool IsColumnValid (object columnIdentifier)
		{
			EnsureTablePropertiesLoaded ();
			// Stops at the first invalid cell; a table with no rows counts as valid.
			for (int i = 0; i < this.runtimeTableRows.Count; i++)
			{
				// Each call resolves the column identifier again and reads the cell grid, loading
				// it on first use.
				if (!GetCellValidState (columnIdentifier, i))
					return false;
			}

			return true;
		}

		public void SetColumnValid (object columnIdentifier, bool valid)
		{
		}

		public bool IsRowValid (int rowIndex)
		{
			EnsureTablePropertiesLoaded ();
			// Row validity is read from the server row collection, independent of the validity of
			// its cells.
			return this.runtimeTableRows [rowIndex].Valid;
		}

		public void SetRowValid (int rowIndex, bool valid)
		{
		}

		public void RemoveAllRows ()
		{
			EnsureTableFieldValuesLoaded ();
			Stopwatch watch = new Stopwatch ();
			watch.Start ();
			// Collects every index from 0 to the row count minus one so all rows go in one server
			// request.
			RowIndexCollection rows = new RowIndexCollection ();
			for (int i = 0; i < this.runtimeTableRows.Count; i++)
			{
				rows.Add (new RowIndex () { Index = i });
			}

			document.DocumentService.DeleteTableFieldRow (document.SessionId, null, document.DocumentID, field.Name, rows);
			// An empty grid rather than null means no cell reload is triggered; rows added
			// afterwards are appended to it.
			this.cellCache = new List<List<CacheCell>> ();
			this.runtimeTableRows = null;
			// Elapsed time of the whole removal, including the server call, is logged under the
			// field name.
			KTAComponent.LogPerformance ("Remove all rows from table " + field.Name, watch.ElapsedMilliseconds);
		}

		public T unwrap<T> ()
		{
			// Calling unwrap on this wrapper always throws NotSupportedException.
			throw new NotSupportedException ();
		}

		/// <summary>
		/// Writes pending document changes back to KTA. Please
		/// call this method when you are done modifying the
		/// document.
		/// </summary>
		public void SubmitChanges ()
		{
			FieldPropertiesCollection fieldPropertiesCollection = new FieldPropertiesCollection ();

			// Gathers the table error text if it was set and one entry for each modified cell.
			AddModifiedProperties (fieldPropertiesCollection);

			if (fieldPropertiesCollection.Count > 0)
			{
				document.DocumentService.UpdateDocumentFieldPropertyValues (document.SessionId, null, document.DocumentID, fieldPropertiesCollection);
			}

			// Flags are cleared only after the update call returns, so if that call throws the
			// changes stay marked and a later submit sends them again.
			this.tableErrorModified = false;
			if (this.cellCache == null)
			{
				return;
			}

			int iRow = 0;

			foreach (List<CacheCell> rowOfCells in this.cellCache)
			{
				int iCol = 0;
				foreach (CacheCell cell in rowOfCells)
				{
					// Resets each modified cell so the same changes are not sent again by a later
					// submit.
					if (cell.Modified != Modification.None)
					{

						cell.Modified = Modification.None;
					}

					iCol++;
				}

				iRow++;
			}
		}

		/// <summary>
		/// Appends this table's pending changes to a caller-supplied collection without sending
		/// them, so callers can combine updates of several fields in one request. The table error
		/// text is added with row and column -1. Each modified cell adds one entry addressed by its
		/// zero-based row and column, holding one property per modification flag set; a cell with
		/// only Text and Valid changed yields two properties. Flags are not cleared here.
		/// </summary>
		internal void AddModifiedProperties (FieldPropertiesCollection collection)
		{
			if (this.tableErrorModified)
			{
				FieldSystemPropertyCollection tableProperties = new FieldSystemPropertyCollection ();
				tableProperties.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "TableErrorDescription" }, this.tableErrorMessage));
				collection.Add (new FieldProperties (new RuntimeFieldIdentity (field.Name, -1, -1), tableProperties));
			}

			if (this.cellCache == null)
			{
				// the cache has never been touched.
				return;
			}

			int iRow = 0;

			foreach (List<CacheCell> rowOfCells in this.cellCache)
			{
				int iCol = 0;
				foreach (CacheCell cell in rowOfCells)
				{
					if (cell.Modified != Modification.None)
					{
						FieldSystemPropertyCollection propertyCollection = new FieldSystemPropertyCollection ();
						// Each test checks one bit of the flags value, so any combination of the
						// eight properties can be sent for a cell.
						if ((cell.Modified & Modification.Text) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Value", Id = "0B8889DC16EA4F32AFFED1A48E49A720" }, cell.Text));
						}

						if ((cell.Modified & Modification.Valid) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Valid", Id = "5B83535412F142669762C8C08CFE690F" }, cell.Valid));
						}

						if ((cell.Modified & Modification.ErrorDescription) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "ErrorDescription", Id = "D0D4F7EB416C4E91BD8A10FC805D5390" }, cell.ErrorDescription));
						}

						if ((cell.Modified & Modification.Left) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Left", Id = "9B3664814F774B37A0E8BA94288EFF4C" }, cell.Left));
						}

						if ((cell.Modified & Modification.Top) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Top", Id = "BC0BFE7CE83D448D86EF1EBB1308415E" }, cell.Top));
						}

						if ((cell.Modified & Modification.Width) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Width", Id = "57491C9612194E639DBF85ECD794ECB2" }, cell.Width));
						}

						if ((cell.Modified & Modification.Height) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "Height", Id = "0D5434EA13E643D19E84881202A74271" }, cell.Height));
						}

						if ((cell.Modified & Modification.PageIndex) > 0)
						{
							propertyCollection.Add (new FieldSystemProperty (new FieldSystemPropertyIdentity { Name = "PageIndex", Id = "41BDC0FFE6B84814813567D39A06D883" }, cell.PageIndex));
						}

						// Row and column are the cell's position in the grid, so the grid's row
						// order must match the server's.
						collection.Add (new FieldProperties (new RuntimeFieldIdentity () { Name = field.Name, TableColumn = iCol, TableRow = iRow }, propertyCollection));
					}

					iCol++;
				}

				iRow++;
			}
		}

		/// <summary>
		/// The grid is loaded once; afterwards it is changed in place by row operations or replaced
		/// by RemoveAllRows.
		/// </summary>
		private void EnsureTableFieldValuesLoaded ()
		{
			if (this.cellCache == null)
			{
				LoadTableFieldValues ();
			}
		}

		/// <summary>
		/// Requests all cells in one server call. Every cell gets an identity asking for the same
		/// eight properties, so a 3-row by 4-column table sends 12 identities and 96 property
		/// requests.
		/// </summary>
		private void LoadTableFieldValues ()
		{
			FieldPropertiesIdentityCollection tablePropertiesIdentityCollection = new FieldPropertiesIdentityCollection ();
			// The grid is built before the call with a cell for every position so results can be
			// placed by index.
			this.cellCache = new List<List<CacheCell>> ();
			// RowCount and ColumnCount load the table properties first if they are not cached.
			for (int iRow = 0; iRow < this.RowCount; iRow++)
			{
				List<CacheCell> rowOfCells = new List<CacheCell> ();
				this.cellCache.Add (rowOfCells);
				for (int iCol = 0; iCol < this.ColumnCount; iCol++)
				{
					rowOfCells.Add (new CacheCell (null));
					// We have to add to a propertiesIdentity for each CELL so that we can interpret
					// the result propertycollection easier, since all propertycollections are in the
					// same flat collection.
					FieldSystemPropertyIdentityCollection thisPropertyIdentity = new FieldSystemPropertyIdentityCollection ();
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Value" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Valid" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "ErrorDescription" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Left" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Top" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Width" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "Height" });
					thisPropertyIdentity.Add (new FieldSystemPropertyIdentity () { Name = "PageIndex" });

					tablePropertiesIdentityCollection.Add (new FieldPropertiesIdentity (new RuntimeFieldIdentity () { Name = field.Name, TableColumn = iCol, TableRow = iRow }, thisPropertyIdentity));
				}
			}

			FieldPropertiesCollection fieldPropertiesCollection = document.DocumentService.GetDocumentFieldPropertyValues (document.SessionId, null, document.DocumentID, tablePropertiesIdentityCollection);

			foreach (FieldProperties fieldProperties in fieldPropertiesCollection)
			{
				// Results are placed using the row and column carried in each result's identity,
				// not by their order in the response.
				CacheCell cell = this.cellCache [fieldProperties.Identity.TableRow] [fieldProperties.Identity.TableColumn];
				foreach (FieldSystemProperty systemProperty in fieldProperties.PropertyCollection)
				{
					// Property names not listed are ignored; a value of an unexpected type makes
					// its cast throw InvalidCastException.
					switch (systemProperty.SystemFieldIdentity.Name)
					{
						case "Value":
							cell.Text = (string)systemProperty.Value;
							break;
						case "Valid":
							cell.Valid = (bool)systemProperty.Value;
							break;
						case "ErrorDescription":
							cell.ErrorDescription = (string)systemProperty.Value;
							break;
						case "Left":
							cell.Left = (int)systemProperty.Value;
							break;
						case "Top":
							cell.Top = (int)systemProperty.Value;
							break;
						case "Width":
							cell.Width = (int)systemProperty.Value;
							break;
						case "Height":
							cell.Height = (int)systemProperty.Value;
							break;
						case "PageIndex":
							cell.PageIndex = (int)systemProperty.Value;
							break;
					}
				}

				// Called after all of the cell's properties are assigned, so the values just read
				// start out unmodified and are not sent back by AddModifiedProperties.
				cell.MarkUnmodified ();
			}
		}

		/// <summary>
		/// runtimeTableRows alone marks whether table properties are loaded; columns and error text
		/// reload with it.
		/// </summary>
		private void EnsureTablePropertiesLoaded ()
		{
			if (this.runtimeTableRows == null)
			{
				LoadTableProperties ();
			}
		}

		private void LoadTableProperties ()
		{
			Stopwatch watch = new Stopwatch ();
			watch.Start ();
			FieldPropertiesIdentityCollection fieldPropertiesIdentityCollection = new FieldPropertiesIdentityCollection ();
			// Uses the shared list of three table property names built in the static constructor.
			fieldPropertiesIdentityCollection.Add (new FieldPropertiesIdentity (field.Name, tablePropertyIdentityCollection));

			FieldPropertiesCollection properties = document.DocumentService.GetDocumentFieldPropertyValues (document.SessionId, null, document.DocumentID, fieldPropertiesIdentityCollection);

			// When the server returns nothing the cached fields keep their previous values.
			if (properties.Count > 0)
			{
				SetProperties (properties [0].PropertyCollection);
			}

			KTAComponent.LogPerformance ("Loading of table " + field.Name, watch.ElapsedMilliseconds);
		}

		/// <summary>
		/// Assigns only the properties present in the collection; other names are ignored and
		/// absent ones keep their current values. Internal, so code in the same assembly can fill
		/// the cache from an already fetched result.
		/// </summary>
		internal void SetProperties (FieldSystemPropertyCollection properties)
		{
			foreach (FieldSystemProperty prop in properties)
			{
				switch (prop.SystemFieldIdentity.Name)
				{
					case "TableColumns":
						this.runtimeTableColumns = (RuntimeTableColumnCollection)prop.Value;
						break;
					case "TableRows":
						this.runtimeTableRows = (RuntimeTableRowCollection)prop.Value;
						break;
					case "TableErrorDescription":
						this.tableErrorMessage = (string)prop.Value;
						break;
				}
			}
		}

		private CoreDocument document;
		private Field field;

		/// <summary>
		/// Null means the table properties must be loaded; set back to null after each row insert,
		/// delete or removal.
		/// </summary>
		private RuntimeTableRowCollection runtimeTableRows;
		private RuntimeTableColumnCollection runtimeTableColumns;

		private string tableErrorMessage;

		/// <summary>
		/// Set by the TableErrorDescription setter and cleared by SubmitChanges; decides whether
		/// the table error text is sent.
		/// </summary>
		private bool tableErrorModified;

		/// <summary>
		/// Indexed as cellCache[row][column], both zero-based; null until first cell access.
		/// </summary>
		private List<List<CacheCell>> cellCache;

		/// <summary>
		/// Shared by all instances and built once in the static constructor.
		/// </summary>
		private static FieldSystemPropertyIdentityCollection tablePropertyIdentityCollection;

		internal static FieldSystemPropertyIdentityCollection TablePropertyIdentityCollection
		{
			get
			{
				return FieldTable.tablePropertyIdentityCollection;
			}
		}

		/// <summary>
		/// Runs once before the class is first used, so the shared name list is ready before any
		/// instance loads table properties.
		/// </summary>
		static FieldTable ()
		{
			tablePropertyIdentityCollection = new FieldSystemPropertyIdentityCollection ();
			tablePropertyIdentityCollection.Add (new FieldSystemPropertyIdentity () { Name = "TableColumns" });
			tablePropertyIdentityCollection.Add (new FieldSystemPropertyIdentity () { Name = "TableRows" });
			tablePropertyIdentityCollection.Add (new FieldSystemPropertyIdentity () { Name = "TableErrorDescription" });
		}

	}
}
