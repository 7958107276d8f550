/*
 * Writes one invoice document into configured database tables inside a single transaction: a
 * header row, then optional tax, line-item and GL rows, all tied together by a document key.
 * Export validates the EXP settings, derives the key from a storage field or the file name, and
 * opens a connection chosen by connection group. It then builds SQL text from the configured table
 * and column names and binds every value as a positional @n parameter. The SQL builders and the
 * parameter builders walk the same DBCOLUMNNAME dictionaries, so placeholder numbers line up with
 * values by enumeration order. Per-row values come from key-based switches over the tax, line and
 * GL data.
 */
using ICAL.Framework.Database;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Export
{
  /// <summary>
  /// Exports the document details to a database
  /// </summary>
  public class DBExporter : DocumentExporter
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="ctx"></param>
    public DBExporter(ProjectContext ctx) : base(ctx, "%DB") { }

    /// <summary>
    /// Is the database exporter enabled?
    /// </summary>
    public override bool Enabled
    {
      // Defaults to false, so the exporter stays off unless EXP/ExportToDB is set.
      get { return Settings.GetBooleanSetting("EXP", "ExportToDB", false); }
    }

    /// <summary>
    /// Resolves one header field for the database export. The base class supplies the value, and
    /// two later steps may rewrite it.
    /// </summary>
    protected override string GetFieldValue(string fieldName, ExportDocument exportdoc, out bool nvc)
    {
      string val = base.GetFieldValue(fieldName, exportdoc, out nvc);
      // Only the document link gets apostrophe doubling, and only when it actually contains an
      // apostrophe; every other field keeps the base value.
      if (fieldName == "DOCUMENTLINK")
      {
        if (exportdoc.DocLink.IndexOf("'") > -1 == true)
        {
          // Rebuilds the value from DocLink itself rather than from the base result, so anything
          // the base class did to this field is replaced.
          val = exportdoc.DocLink.Replace("\'", "\'\'");
        }
      }
      // The optional user exit sees the field name, work document and link, and can change the
      // value by reference. It runs last, so its output is what gets exported.
      if (ctx.UserExits.DBHeaderExport != null)
        ctx.UserExits.DBHeaderExport(fieldName, exportdoc.Workdoc, exportdoc.DocLink, ref val);

      return val;
    }

    /// <summary>
    /// Derives the key that links the header row to its tax, line and GL rows. Every delete and
    /// every first parameter in Export uses it. An empty result aborts the export with message 30.
    /// </summary>
    private string GetDocKey(ExportDocument doc)
    {
      // Uses the first document file, index 0, as the source for the file-name based key.
      string file = doc.Workdoc.GetDocFileName(0);

      string key = null;
      // DBKEy - if we are exporting URN - extract the URN and store
      if (Settings.GetStringSetting("EXP", "DBKey", null) == "URN")
      {
        // In URN mode the stored URN field is preferred. The work document's file name is parsed
        // only when that field is empty.
        key = this.GetStorageFieldValue("URN", doc);
        if (string.IsNullOrEmpty(key))
        {
          key = this.ExtractFromFileName("URN", doc.Workdoc.FileName);
        }
      }
      else
      {
        // Removes the directory part using the platform separator. For example,
        // "C:\scans\INV001.pdf" on Windows gives "INV001.pdf".
        string temp = (!string.IsNullOrEmpty(file) && file.Contains(System.IO.Path.DirectorySeparatorChar))
         ? file.Substring(file.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1) : file;

        // Removes the last extension, so "INV001.pdf" becomes "INV001" and "a.b.pdf" becomes
        // "a.b". A name without a dot falls to the other branch, which returns file.
        key = (!string.IsNullOrEmpty(temp) && temp.Contains("."))
          ? temp.Substring(0, temp.LastIndexOf('.')) : file;
      }

      if (string.IsNullOrEmpty(key))
        throw new ExportException(GetErrorMessage(30));

      return key;
    }

    /// <summary>
    /// Opens the connection for the configured SQL connection group. Any failure here is logged and
    /// rethrown as an ExportException with message 10, keeping the original exception as the inner
    /// one.
    /// </summary>
    private IDatabaseConnection GetConnection(ExportDocument doc)
    {
      try
      {
        IDictionary<string, ISettingSimple> connectionstrings;
        string passwordstring;
        // Group "1" is used when EXP/SQLConnectionGroup is empty.
        string default_conn = "1";
        string connection_grp = null;

       
        connectionstrings = Settings.GetDictionarySetting("SQL", "ConnectionString");
        connection_grp = Settings.GetSetting("EXP", "SQLConnectionGroup").GetStringValue();
        
        if (string.IsNullOrEmpty(connection_grp))
        {
          connection_grp = default_conn;
        }

        // The connection string and the encrypted password are looked up under the same group key.
        // A group missing from either dictionary throws, which the catch below turns into an
        // ExportException.
        string constring = connectionstrings[connection_grp].GetStringValue();  
        
        passwordstring = Settings.GetDictionarySetting("SQL", "EncryptedPassword")[connection_grp].GetStringValue();

        // The factory receives the password string as it is stored in the settings.
        return this.ctx.DatabaseConnectionFactory.GetDatabaseConnection(constring, passwordstring);
      }
      catch (Exception e)
      {
        Log.Error("[DB Export] " + GetErrorMessage(10) + ". Message: " + e.Message);
        throw new ExportException("[DB Export] " + GetErrorMessage(10) + ". Message: " + e.Message, e);
      }
    }

    /// <summary>
    /// Export the document to the database
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="path"></param>
    public override void Export(ExportDocument doc, string path)
    {
      string headertable = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBHEADERTABLE", null)) ? Settings.GetStringSetting("EXP", "DBHEADERTABLE", null).ToUpper() : string.Empty;
      string lineitemstable = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBLINEITEMSTABLE", null)) ? Settings.GetStringSetting("EXP", "DBLINEITEMSTABLE", null).ToUpper() : string.Empty;
      string headeroperationtype = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBHeaderOperation", null)) ? Settings.GetStringSetting("EXP", "DBHeaderOperation", null).ToUpper() : string.Empty;
      string gltable = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBGLItemsTable", null)) ? Settings.GetStringSetting("EXP", "DBGLItemsTable", null).ToUpper() : string.Empty;
      string taxtable = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBTaxTable", null)) ? Settings.GetStringSetting("EXP", "DBTaxTable", null).ToUpper() : string.Empty;
      string headerkey = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBHeaderKey", null)) ? Settings.GetStringSetting("EXP", "DBHeaderKey", null) : string.Empty;
      string linekey = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBLineItemsKey", null)) ? Settings.GetStringSetting("EXP", "DBLineItemsKey", null) : string.Empty;
      string taxkey = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBTaxKey", null)) ? Settings.GetStringSetting("EXP", "DBTaxKey", null) : string.Empty;
      
      // The key is resolved before any table setting is checked, so a missing key is reported
      // ahead of configuration errors.
      string docKey = GetDocKey(doc);

      if (string.IsNullOrEmpty(headertable))
        throw new ExportException(GetErrorMessage(27));

      // Only INSERT and UPDATE pass this check, so the switch below never takes its default
      // branch.
      if (headeroperationtype != "UPDATE" && headeroperationtype != "INSERT")
        throw new ExportException(GetErrorMessage(28));

      if (string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBHeaderKey", null)))
        throw new ExportException(GetErrorMessage(63));

      if (!string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBLineItemsTable", null))
        && string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBLineItemsKey", null)))
        throw new ExportException(GetErrorMessage(64));


      // A GL table without a GL key column does not stop the export. The document gets error 65
      // and the GL block below is skipped, while the tax and line checks either side of it throw
      // instead.
      if (!string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBGLItemsTable", null))
        && string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBGLItemsKey", null)))
        doc.ExportError = GetErrorMessage(65);

      if (!string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBTaxTable", null))
        && string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBTaxKey", null)))
        throw new ExportException(GetErrorMessage(171));

      // The using block disposes the connection on every path. The header is written in its own
      // try block, so a header failure rolls back before any detail table is touched.
      using (IDatabaseConnection db = this.GetConnection(doc))
      {
          try
          {
            Log.Info("[DB Export] Transaction Begins...");
            db.BeginTrans();
            //Export to the header table
            string sqlexec = string.Empty;
            List<object> headerparams = new List<object>();
            if (!string.IsNullOrEmpty(headertable) && !string.IsNullOrEmpty(headerkey))
            {
              switch (headeroperationtype)
              {
                // INSERT mode first deletes any existing header row with this key, which makes a
                // re-export replace the row instead of duplicating it.
                case "INSERT":
                  List<object> deleteparams = new List<object>();
                  deleteparams.Add(docKey);
                  sqlexec = "delete from " + headertable + " where " + headerkey + " = @0 ";
                  db.ExecuteNonQueryTransConnection(sqlexec, deleteparams);
                  deleteparams.Clear();

                  // INSERT parameters are [key, v0, v1, ...]. With two header columns, the SQL
                  // becomes "INSERT INTO T(key, c0, c1) VALUES (@0,@1,@2)".
                  headerparams = this.GetDBExportHeaderParams(doc, docKey, false);
                  sqlexec = "INSERT INTO " + headertable + this.GetDBExportHeaderInsertColums(db) + " VALUES " + this.GetDBExportHeaderInsertUpdateValues(doc, docKey, doc.DocLink, false);
                  break;
                case "UPDATE":
                  // UPDATE parameters are [v0, v1, ..., key]. With two columns, the SET list is
                  // "c0=@0,c1=@1", so the key is bound last.
                  headerparams = this.GetDBExportHeaderParams(doc, docKey, true);
                  sqlexec = "UPDATE " + headertable + " SET " + this.GetDBExportHeaderInsertUpdateValues(doc, string.Empty, doc.DocLink, true);
                  // Count-1 addresses the key appended at the end of the update parameters. For
                  // two columns it gives "@2".
                  sqlexec = sqlexec + " where " + headerkey + " = @" + (headerparams.Count - 1).ToString(CultureInfo.InvariantCulture);
                  break;
                default:
                  break;
              }
            }
            Log.Debug("[DB Export] Executing SQL: " + sqlexec);
            // Exactly one header row must be affected. An UPDATE that matches no row, or more than
            // one, rolls the transaction back and fails with message 29.
            int result = db.ExecuteNonQueryTransConnection(sqlexec, headerparams);
            if (result != 1)
            {
              db.RollbackTrans();
              Log.Info("[DB Export] Transaction rolled back...");
              throw new ExportException(GetErrorMessage(29));
            }
            Log.Info("[DB Export] SQL executed successfully: " + sqlexec);
          }
          catch (ExportException)
          {
            throw;
          }
          catch (Exception e)
          {
            // Any other failure, such as SQL errors from the delete or the write, is rolled back
            // and reported as message 29. Only the log keeps the underlying message.
            db.RollbackTrans();
            Log.Info("[DB Export] Transaction rolled back...");
            Log.Error("[DB Export] " + e.Message);
            throw new ExportException(GetErrorMessage(29));
          }

          // The detail tables share the transaction begun above. Nothing is committed until the
          // tax, line and GL blocks all succeed.
          try
          {
            // Tax rows are replaced only when tax data exists. With no tax data, earlier tax rows
            // for this key are left in place.
            if (!string.IsNullOrEmpty(taxtable) && !string.IsNullOrEmpty(headerkey) && !string.IsNullOrEmpty(taxkey) && doc.TaxData != null && doc.TaxData.Count > 0)
            {
              List<object> deleteparams = new List<object>();
              deleteparams.Add(docKey);
              
              // Detail rows are found through the header key column in the detail table, so every
              // detail table needs a column with the same name as the header key.
              string sqlexec = "delete from " + taxtable + " where " + headerkey + " = @0 ";
              db.ExecuteNonQueryTransConnection(sqlexec, deleteparams);
              deleteparams.Clear();

              // Row numbers start at 1 for each table and are bound as @1 next to the document key
              // at @0.
              int rowCount = 1;
              // insert the tax lines
              foreach (TaxData line in doc.TaxData)
              {
                sqlexec = this.GetDBExportLineInsertTaxSql(line, rowCount, docKey, db);
                Log.Debug("[DB Export] Executing SQL: " + sqlexec);
                // The lambda takes each EXPTAX settings key and returns the matching tax value.
                // Keys the tax switch does not know get an empty string.
                db.ExecuteNonQueryTransConnection(sqlexec, this.GetDBExportLineParams(docKey, rowCount, "EXPTAX", k => this.GetTaxColumnValue(k, line)));
                Log.Info("[DB Export] SQL executed successfully: " + sqlexec);
                rowCount++;
              }
            }

            // Line rows are exported only when the document requires lines. Unlike the tax and GL
            // blocks, the delete runs even when there are no lines, which clears earlier rows.
            if (!string.IsNullOrEmpty(lineitemstable) && !string.IsNullOrEmpty(headerkey) && !string.IsNullOrEmpty(linekey) && doc.LinesRequired == true)
            {
              List<object> deleteparams = new List<object>();
              deleteparams.Add(docKey);
              
              string sqlexec = "delete from " + lineitemstable + " where " + headerkey + " = @0 ";
              db.ExecuteNonQueryTransConnection(sqlexec, deleteparams);
              deleteparams.Clear();

              // A null LineData becomes -1, so both a null and an empty list skip the insert loop.
              int totalLIRowCount = doc.LineData != null ? doc.LineData.Count : -1;
              int rowCount = 1;
              if (totalLIRowCount > 0)
              {
                // insert the line items
                foreach (LineData line in doc.LineData)
                {
                // Lines whose pairing result type is "A" are skipped without using up a row
                // number, so the exported rows stay numbered 1, 2, 3 with no gaps.
                if (line.PairingResultType == "A")
                  continue;
                  sqlexec = this.GetDBExportLineInsertSql(line, rowCount, docKey, db);
                  Log.Debug("[DB Export] Executing SQL: " + sqlexec);
                  // Each EXPLINES settings key is first passed through GetLineDataKey, and its
                  // result selects the case in GetLineColumnValue.
                  db.ExecuteNonQueryTransConnection(sqlexec, this.GetDBExportLineParams(docKey, rowCount, "EXPLINES", k => this.GetLineColumnValue(this.GetLineDataKey(k), line)));
                  Log.Info("[DB Export] SQL executed successfully: " + sqlexec);
                  rowCount++;
                }
              }
            }
            
            // The GL block checks the GL key, which the insert writes to the GL key column from
            // DBGLItemsKey.
            if (!string.IsNullOrEmpty(gltable) && !string.IsNullOrEmpty(headerkey) && !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBGLItemsKey", null)) && doc.GLData != null && doc.GLData.Count>0)
            {
              // Like the tax block, GL rows are replaced only when GL data exists.
              List<object> deleteparams = new List<object>();
              deleteparams.Add(docKey);
              
              string sqlexec = "delete from " + gltable + " where " + headerkey + " = @0 ";
              db.ExecuteNonQueryTransConnection(sqlexec, deleteparams);
              deleteparams.Clear();

              int rowCount = 1;
              foreach (AccountingData gitem in doc.GLData)
              {
                sqlexec = this.GetDBExportLineInsertGLSql(gitem, rowCount, docKey, db);
                Log.Debug("[DB Export] Executing SQL: " + sqlexec);
                db.ExecuteNonQueryTransConnection(sqlexec, this.GetDBExportLineParams(docKey, rowCount, "EXPGL", k => this.GetGLLineColumnValue(k, gitem)));
                Log.Info("[DB Export] SQL executed successfully: " + sqlexec);
                rowCount++;
              }
            }

            // The commit is reached only after every detail insert succeeds. Any exception before
            // it leaves all of this document's writes uncommitted.
            db.CommitTrans();
            Log.Info("[DB Export] Transaction Committed");
          }
          catch (ExportException)
          {
            throw;
          }
          catch (Exception e)
          {
            // A detail failure rolls back the header write as well, and the original message is
            // carried in the new ExportException.
            db.RollbackTrans();
            Log.Info("[DB Export] Transaction rolled back...");
            Log.Error("[DB Export] " + e.Message);
            throw new ExportException("[DB Export] " + e.Message, e);
          }
      }
    }

    /// <summary>
    /// Builds the INSERT column list: the header key column first, then each configured header
    /// column. Its order must match the placeholders and parameters built from the same dictionary.
    /// </summary>
    private string GetDBExportHeaderInsertColums(IDatabaseConnection db)
    {
      string columns = string.Empty;
      columns = "(" + db.FormatColumnName(Settings.GetStringSetting("EXP", "DBHeaderKey", null));
      foreach (ISettingSimple setting in Settings.GetDictionarySetting("EXPHEADER", "DBCOLUMNNAME").Values)
      {
          columns += ", " + db.FormatColumnName(setting.GetStringValue()); 
      }
      columns += ")";
      return columns;
    }

    private string GetDBExportHeaderInsertUpdateValues(ExportDocument expdoc, string key, string docLink, bool isupdate)
    {
      string keyvalues = string.Empty;
      int index = 0;
      // Reserving @0 for the key only in insert mode shifts every column placeholder by one, which
      // matches the parameter order in GetDBExportHeaderParams.
      if (!isupdate)
      {
        keyvalues = "(@" + index.ToString(CultureInfo.InvariantCulture) + ",";
        index++;
      }
      foreach (string k in Settings.GetDictionarySetting("EXPHEADER", "DBCOLUMNNAME").Keys)
      {
        string placeholder = "@" + index.ToString(CultureInfo.InvariantCulture);
        if (!isupdate)
        {
          keyvalues = keyvalues + placeholder + ",";
        }
        else
        {
          // Update mode reads the database column name from the setting value, while the
          // dictionary key serves only for iteration. Column names here are not passed through
          // FormatColumnName.
          keyvalues = keyvalues + Settings.GetDictionarySetting("EXPHEADER", "DBCOLUMNNAME")[k].GetStringValue() + "=" + placeholder + ",";
        }
        index++;
      }
      // Removes the trailing comma left by the loop. With no configured columns, an insert yields
      // "(@0)" and an update yields an empty SET list.
      keyvalues = keyvalues.TrimEnd(new char[] { ',' });
      if (!isupdate)
      {
        keyvalues += ")";
      }
      return keyvalues;
    }

    /// <summary>
    /// Collects header parameter values in the same order as the placeholders above. The key goes
    /// first for an insert and last for an update.
    /// </summary>
    private List<object> GetDBExportHeaderParams(ExportDocument expdoc, string key, bool isupdate)
    {
      List<object> values = new List<object>();
      bool nvc = false;
      if (!isupdate)
      {
        values.Add(key);
      }
      foreach (string k in Settings.GetDictionarySetting("EXPHEADER", "DBCOLUMNNAME").Keys)
      {
        // Each settings key is mapped to an internal field name. The key itself is used when no
        // mapping exists.
        string field = ctx.FieldNameMapping.GetInternalName(k.ToUpper());
        if (string.IsNullOrEmpty(field))
        {
          field = k;
        }
        string exportfield = GetFieldValue(field.ToUpper(), expdoc, out nvc);
        // Every apostrophe is removed before binding, including those doubled by GetFieldValue. A
        // value that is empty or made only of apostrophes is sent as a single space.
        values.Add(!string.IsNullOrEmpty(exportfield) && exportfield.Replace("'", string.Empty).Length > 0 ? exportfield.Replace("'", string.Empty) : " ");
      }
      if (isupdate)
      {
        values.Add(key);
      }
      return values;
    }

    private List<object> GetDBExportLineParams(string key, int row, string section, Func<string, string> columnvalue)
    {
      List<object> values = new List<object>();
      values.Add(key);
      values.Add(row.ToString(CultureInfo.InvariantCulture));
      // A missing column dictionary gives just the key and the row number. These still fill @0 and
      // @1 of the insert.
      IDictionary<string, ISettingSimple> columns = Settings.GetDictionarySetting(section, "DBCOLUMNNAME");
      if (columns != null)
      {
        foreach (string k in columns.Keys)
        {
          values.Add(columnvalue(k));
        }
      }
      return values;
    }

    /// <summary>
    /// Builds the tax INSERT with the header key and tax key columns first, then the EXPTAX column
    /// names from the setting values. The tax and headerkey arguments are not used in the SQL.
    /// </summary>
    private string GetDBExportLineInsertTaxSql(ICAL.Invoices.Data.TaxData tax, int row, string headerkey, IDatabaseConnection db)
    {
      string columns = string.Empty;
      List<string> columnnames = new List<string>();
      string val = string.Empty;

      //"TaxTable"
      string taxtablename = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBTaxTable", null)) ? Settings.GetStringSetting("EXP", "DBTaxTable", null).ToUpper() : string.Empty;

      StringBuilder taxsql = new StringBuilder();
      IDictionary<string, ISettingSimple> taxcolumns = Settings.GetDictionarySetting("EXPTAX", "DBCOLUMNNAME");
      if (taxcolumns != null)
      {
          foreach (KeyValuePair<string, ISettingSimple> kvp in taxcolumns)
          {          
              columnnames.Add(kvp.Value.GetStringValue());
          }
      }
      taxsql.Append("Insert into " + taxtablename);                    
      taxsql.Append("(");
      taxsql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBHeaderKey", null)));
      taxsql.Append(",");
      taxsql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBTaxKey", null)));
      taxsql.Append(",");

      foreach (string val1 in columnnames)
      {
          columns = columns + db.FormatColumnName(val1)+ ",";
      }
      columns = columns.TrimEnd(new char[] { ',' });
      columns += ")";
      taxsql.Append(columns);
      taxsql.Append(" VALUES ");
      // Placeholders continue from @2 for the configured columns. For example, three tax columns
      // give "(@0,@1,@2,@3,@4)".
      taxsql.Append("(@0,@1");

      columns = string.Empty;
      for (int i = 0; i < columnnames.Count; i++)
      {
          columns += ",@" + (i + 2).ToString(CultureInfo.InvariantCulture);
      }
      columns += ")";
      taxsql.Append(columns);

      return taxsql.ToString();
    }

    /// <summary>
    /// Builds the line-item INSERT in the same shape as the tax one, with DBLineItemsKey as the
    /// second column. Here each column is added with a leading ", ", so no trimming is needed.
    /// </summary>
    private string GetDBExportLineInsertSql(LineData line, int rowCount, string key, IDatabaseConnection db)
    {
      string keyvalues = string.Empty;
      List<string> linecolumns = new List<string>();
      string val = string.Empty;
      //"LineItemsTable"
      string lineitemstablename = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBLINEITEMSTABLE", null)) ? Settings.GetStringSetting("EXP", "DBLINEITEMSTABLE", null).ToUpper() : string.Empty;

      StringBuilder linesql = new StringBuilder();
      IDictionary<string, ISettingSimple> lineconfigcolumns = Settings.GetDictionarySetting("EXPLINES", "DBCOLUMNNAME");
      if (lineconfigcolumns != null)
      {
          foreach (KeyValuePair<string, ISettingSimple> kvp  in lineconfigcolumns)
          {
              linecolumns.Add(kvp.Value.GetStringValue());
          }
      }
      linesql.Append("Insert into " + lineitemstablename);
      linesql.Append("(");
      linesql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBHeaderKey", null)));
      linesql.Append(",");
      linesql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBLineItemsKey", null)));

      foreach (string val1 in linecolumns)
      {
          keyvalues = keyvalues + ", " + db.FormatColumnName(val1);
      }
      keyvalues += ")";
      linesql.Append(keyvalues);
      linesql.Append(" VALUES ");
      linesql.Append("(@0");
      linesql.Append(", @1");

      keyvalues = string.Empty;
      // Each configured line column gets a placeholder from @2 upward. The order matches
      // GetDBExportLineParams, which walks the same EXPLINES dictionary.
      for (int i = 0; i < linecolumns.Count; i++)
      {
          keyvalues += ", @" + (i + 2).ToString(CultureInfo.InvariantCulture);
      }
      keyvalues += ")";
      linesql.Append(keyvalues);

      return linesql.ToString();
    }

    /// <summary>
    /// Builds the GL INSERT with the header key and DBGLItemsKey columns, followed by the EXPGL
    /// column names.
    /// </summary>
    private string GetDBExportLineInsertGLSql(AccountingData gldata, int rownum, string key, IDatabaseConnection db)
    {
      string columns = string.Empty;
      List<string> columnnames = new List<string>();
      string val = string.Empty;

      //"GLTable"
      string gltablename = !string.IsNullOrEmpty(Settings.GetStringSetting("EXP", "DBGLItemsTable", null)) ? Settings.GetStringSetting("EXP", "DBGLItemsTable", null).ToUpper() : string.Empty;

      StringBuilder glsql = new StringBuilder();
      IDictionary<string, ISettingSimple> glconfigcolumns = Settings.GetDictionarySetting("EXPGL", "DBCOLUMNNAME");

      if (glconfigcolumns != null)
      {
          foreach (KeyValuePair<string, ISettingSimple> kvp in glconfigcolumns)
          {
              columnnames.Add(kvp.Value.GetStringValue());
          }
      }
      glsql.Append("Insert into " + gltablename);
      glsql.Append("(");
      glsql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBHeaderKey", null)));
      glsql.Append(",");
      glsql.Append(db.FormatColumnName(Settings.GetStringSetting("EXP", "DBGLItemsKey", null)));
      // Starting with "," and trimming trailing commas means that with no configured columns the
      // list closes right after the GL key column.
      columns = ",";
      foreach (string val1 in columnnames)
      {
          columns = columns + db.FormatColumnName(val1) + ",";
      }
      columns = columns.TrimEnd(new char[] { ',' });
      columns += ")";

      glsql.Append(columns);
      glsql.Append(" VALUES ");
      glsql.Append("(@0,@1");

      columns = string.Empty;
      for (int i = 0; i < columnnames.Count; i++)
      {
          columns += ",@" + (i + 2).ToString(CultureInfo.InvariantCulture);
      }
      columns += ")";

      glsql.Append(columns);
      return glsql.ToString();
    }

    /// <summary>
    /// Converts a value to the text passed as a SQL parameter
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string SqlText(object value)
    {
      // Null becomes an empty string; any other value is bound as its ToString text.
      return value == null ? string.Empty : value.ToString();
    }

    /// <summary>
    /// Gets the tax item column value based on the key passed
    /// </summary>
    /// <param name="key"></param>
    /// <param name="tax"></param>
    /// <returns></returns>
    private string GetTaxColumnValue(string key, TaxData tax)
    {
      string val = string.Empty;
      switch (key)
      {
        case "TaxableAmount":
          val = this.FormatAmountForExport(tax.TaxBase, "AMOUNTTOTAL");
          break;
        case "TaxAmount":
          val = this.FormatAmountForExport(tax.TaxAmount, "AMOUNTTOTAL");
          break;
        case "TaxCode":
          val = SqlText(tax.TaxCode);
          break;
        case "TaxRate":
          val = this.FormatAmountForExport((double)tax.TaxRate, "AMOUNTTOTAL");
          break;
      }
      return val;
    }

    /// <summary>
    /// Gets the line item column value based on the key passed
    /// </summary>
    /// <param name="key"></param>
    /// <param name="line"></param>
    /// <returns></returns>
    private string GetLineColumnValue(string key, LineData line)
    {
      string val = string.Empty;
      switch (key)
      {
        case "Description":
          // Removes apostrophes and cuts the description to 100 characters. For example, a
          // 120-character text with no apostrophes keeps its first 100 characters, and null gives
          // an empty string.
          val = (!string.IsNullOrEmpty(line.Description) && line.Description.Replace("'", string.Empty).Length > 100 ? line.Description.Replace("'", string.Empty).Substring(0, 100) : line.Description != null ? line.Description.Replace("'", string.Empty).Substring(0) : string.Empty);
          break;
        case "PO":
          val = SqlText(line.PONumber);
          break;
        case "Quantity":
          val = this.FormatAmountForExport((double)line.Quantity, "AMOUNTTOTAL");
          break;
        case "TaxCode":
          val = SqlText(line.TaxCode);
          break;
        case "Total":
          val = this.FormatAmountForExport((double)line.Item_Amount, "AMOUNTTOTAL");
          break;
        case "UnitPrice":
          val = this.FormatAmountForExport((double)line.UnitPrice, "AMOUNTTOTAL");
          break;
        case "UOM":
          val = SqlText(line.POUnit);
          break;
        case "BusinessUnit":
          val = SqlText(line.BusinessUnit);
          break;
        case "ChargeCode":
          val = SqlText(line.ChargeCode);
          break;
        case "ChargeCodeID":
          val = SqlText(line.ChargeCodeID);
          break;
        case "CompanyCode":
          val = SqlText(line.CompanyCode);
          break;
        case "ConditionCount":
          val = SqlText(line.CondCount);
          break;
        case "ConditionStepNo":
          val = SqlText(line.CondStNo);
          break;
        case "ConditionType":
          val = SqlText(line.CondType);
          break;
        case "DistillerLine":
          val = SqlText(line.DistillerLine);
          break;
        case "ERPPOType":
          val = SqlText(line.POType);
          break;
        case "FreightVendor":
          val = SqlText(line.FreightVen);
          break;
        case "GRDocItem":
          val = SqlText(line.RefDocIt);
          break;
        case "GRDocYear":
          val = SqlText(line.RefDocYear);
          break;
        case "GRDocNo":
          val = SqlText(line.RefDoc);
          break;
        case "LineType":
          val = SqlText(line.LineType);
          break;
        case "MaterialGroup":
          // The material group follows the same rule as Description: apostrophes removed, at most
          // 100 characters, and empty for null.
          val = (!string.IsNullOrEmpty(line.MaterialGroup) && line.MaterialGroup.Replace("'", string.Empty).Length > 100 ? line.MaterialGroup.Replace("'", string.Empty).Substring(0, 100) : line.MaterialGroup != null ? line.MaterialGroup.Replace("'", string.Empty).Substring(0) : string.Empty);
          break;
        case "MaterialNo":
          val = SqlText(line.MaterialNo);
          break;
        case "Plant":
          val = SqlText(line.Plant);
          break;
        case "POLine":
          val = SqlText(line.POItem);
          break;
        case "PUOM":
          val = SqlText(line.PO_PR_UOM);
          break;
        case "QtyPUOM":
          val = this.FormatAmountForExport((double)line.PO_PR_QNT, "AMOUNTTOTAL");
          break;
        case "SheetItem":
          val = SqlText(line.SheetItem);
          break;
        case "SheetNo":
          val = SqlText(line.SheetNo);
          break;
        case "SubDebIndicator":
          val = SqlText(line.DE_CRE_IND);
          break;
        case "TaxJurCode":
          val = SqlText(line.TaxJurCode);
          break;
        case "TaxRate":
          // TaxRate on a line is converted from text to a number before formatting, unlike the tax
          // section, which casts its rate directly.
          val = this.FormatAmountForExport(ICAL.Framework.Util.StringUtils.ToDouble(line.TaxRate, false), "AMOUNTTOTAL");
          break;
        default:
          Log.Warn("Trying to export non-supported line property "+ key +"!");
          val = string.Empty;
          break;
      }
      return val;
    }

    /// <summary>
    /// Gets the GL line item column value based on the key passed
    /// </summary>
    /// <param name="key"></param>
    /// <param name="gldata"></param>
    /// <returns></returns>
    private string GetGLLineColumnValue(string key, AccountingData gldata)
    {
      string val = string.Empty;
      switch (key)
      {
        case "Activity":
          val = SqlText(gldata.Activity);
          break;
        case "BusinessArea":
          val = SqlText(gldata.BusArea);
          break;
        case "CompanyCode":
          val = SqlText(gldata.CompCode);
          break;
        case "CostCenter":
          val = SqlText(gldata.CostCenter);
          break;
        case "GLAccount":
          val = SqlText(gldata.GLAccount);
          break;
        case "Indicator":
          val = SqlText(gldata.DB_CR_IND);
          break;
        case "InternalOrder":
          val = SqlText(gldata.OrderID);
          break;
        case "Network":
          val = SqlText(gldata.Network);
          break;
        case "ProfitCenter":
          val = SqlText(gldata.Profit_Ctr);
          break;
        case "SalesOrder":
          val = SqlText(gldata.SDDoc);
          break;
        case "SalesOrderItem":
          val = SqlText(gldata.SDocItem);
          break;
        case "TaxCode":
          val = SqlText(gldata.TaxCode);
          break;
        case "TaxJurCode":
          val = SqlText(gldata.TaxJurCode);
          break;
        case "Total":
          val = this.FormatAmountForExport((double)gldata.ItemAmount, "AMOUNTTOTAL");
          break;
        case "WBSElem":
          val = SqlText(gldata.WBSElem);
          break;
      }
      return val;
    }
  }
}
