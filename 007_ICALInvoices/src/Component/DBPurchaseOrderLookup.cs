/*
 * Loads a purchase order from a relational repository, either with a SELECT on a configured table
 * or through a configured stored procedure, and turns the rows into PurchaseOrder, POLine and
 * GRLine objects. GetPurchaseOrder drives the flow. It runs the header query with "PON" settings
 * and rejects missing or duplicated PO numbers. It then lets a user exit veto the result and, if
 * enabled, calls GetLines, which reads its query settings from the "LPR" group. GetLines maps each
 * row with GetPOLine. Only while exporting, it also fetches GR lines for each line whose GR/IV
 * flag is on, after CheckMandatorySettings has chosen how invoiced GR values are filled. Column,
 * table and procedure names all come from settings, and GetStringColumn and GetFloatColumn turn
 * unmapped or unreadable columns into null or 0 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using DBUtils = ICAL.Invoices.Util.DBUtils;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Keeps no per-order state between calls: each GetPurchaseOrder call opens its own
    /// connections, and the fields below are set in the constructor and only read afterwards.
    /// </summary>
    public class DBPurchaseOrderLookup : IPurchaseOrderLookup
    {
        /// <summary>
        /// Settings group for line-level and GR settings; header settings are read from the "PON"
        /// group.
        /// </summary>
        private string lprGroup = "LPR";
        private IProjectSettingStore settings;
        private ILogger logger;
        private TextMessageLookup errorMessageLookup;
        private POUtils poUtils;
        private ProjectContext ctx;
        private DBUtils dbUtils;
        /// <summary>
        /// When false, GetPurchaseOrder skips the RejectPOForLinePairing user exit and GetLines
        /// stops after the PO lines, so no GR settings are checked and no GR queries run.
        /// </summary>
        private bool isExporting;

        /// <summary>
        /// Every helper is built from the same settings object taken from ctx, so they all see one
        /// configuration; error texts come from the "ERR" group and are later fetched by number.
        /// </summary>
        public DBPurchaseOrderLookup(ProjectContext ctx, DatabaseConnectionFactory dbConnectionFactory, Data.ProjectData projectData, ILogger logger, bool exporting = true)
        {
            this.settings = ctx.Settings;
            this.logger = logger;
            this.errorMessageLookup = new TextMessageLookup(settings, "ERR", projectData, true);
            this.poUtils = new POUtils(settings);
            this.dbUtils = new DBUtils(dbConnectionFactory, ctx.Settings, projectData, logger);
            this.ctx = ctx;
            this.isExporting = exporting;
        }

        /// <summary>
        /// Returns null when no "PON" connection is available, when a reader comes back null, or
        /// when the user exit rejects the order. Throws PONotFoundException when the header query
        /// yields no row. Throws DuplicatePOException when it yields two or more rows, unless
        /// PON/SkipDuplicatePOCheck is set. Lines are loaded only when LPR/GetPOLinesFromDB is
        /// true.
        /// </summary>
        public PurchaseOrder GetPurchaseOrder(InvoiceDocument doc, POKey key, bool loadAdditionalInfo = true)
        {
            PurchaseOrder purchaseOrder = new PurchaseOrder();

            DbDataReader dbDataReader = null;

            bool found = false;
            string orderVendor = string.Empty;
            bool hasSecondRow = false;

            // With this setting on, a PO number that matches several rows is accepted and the
            // header is filled from the first row the query returns.
            bool skipPOCheck = this.settings.GetBooleanSetting("PON", "SkipDuplicatePOCheck", false);
            bool dataIsRejected = false;

            using (IDatabaseConnection db = this.GetDbConnection(false))
            {
                if (db == null)
                {
                    return null;
                }

                // Read the first one and check if a second one exists
                using (dbDataReader = this.settings.GetBooleanSetting("PON", "UseStoredProcedure", false) ? this.GetDataFromStoredProcedure(false, key, doc, db) : this.GetDataFromTable(key, false, db))
                {
                    if (dbDataReader == null)
                    {
                        return null;
                    }

                    // The first Read moves onto row one if there is one, and the second Read
                    // reports whether a second row exists. A forward-only reader cannot go back,
                    // so this pass only counts rows and the same query is run again below to fill
                    // the header.
                    dbDataReader.Read();
                    hasSecondRow = dbDataReader.Read();
                }

                // Runs the identical query on the same connection; the first reader has been
                // disposed at the end of the block above before this one is opened.
                using (dbDataReader = this.settings.GetBooleanSetting("PON", "UseStoredProcedure", false) ? this.GetDataFromStoredProcedure(false, key, doc, db) : this.GetDataFromTable(key, false, db))
                {
                    if (dbDataReader == null)
                    {
                        return null;
                    }

                    dbDataReader.Read();

                    // found comes from HasRows rather than from the result of Read, so it is true
                    // exactly when the query returned at least one row; the fields below come from
                    // that first row.
                    found = dbDataReader.HasRows;

                    if (found)
                    {
                        // Populate the PO header details to return

                        purchaseOrder.PONumber = key.PONumber;

                        purchaseOrder.VendorID = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBVENDORID", null));
                        // GetOrderVendor throws RepositoryLookupException when the vendor column
                        // is unmapped, unreadable or empty, so a found header without a vendor
                        // stops here.
                        orderVendor = this.GetOrderVendor(dbDataReader, key, doc);
                        purchaseOrder.CompanyCode = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBCOMPANYCODE", null));
                        purchaseOrder.Curr = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBCURRENCY", null));
                        purchaseOrder.OrderVendor = orderVendor;
                        purchaseOrder.BusinessUnit = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBBUSINESSUNIT", null));
                        purchaseOrder.Status = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBSTATUS", null));
                        purchaseOrder.DocType = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBDOCTYPE", null));
                        purchaseOrder.SiteID = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBSITEID", null));


                        // These header fields have no column mapping and are set to empty strings;
                        // the profile comes from the client settings and the partition is copied
                        // from the key, not from the row.
                        purchaseOrder.DiffInv = string.Empty;
                        purchaseOrder.ReleaseFlag = String.Empty;
                        purchaseOrder.DocCond = String.Empty;
                        purchaseOrder.ExRate = String.Empty;
                        purchaseOrder.ProfileID = this.ctx.Settings.ClientData.ProfileID.ToString();
                        purchaseOrder.POPartition = key.POPartition;

                    }


                    // The user exit runs only for a single acceptable row and only while
                    // exporting. It receives the reader still positioned on the header row and may
                    // set dataIsRejected through the ref argument. With no exit registered, the ?.
                    // call does nothing and the flag stays false.
                    if (found && (!hasSecondRow || skipPOCheck) && this.isExporting)
                    {
                        this.ctx.UserExits.RejectPOForLinePairing?.Invoke(
                            doc.Workdoc, dbDataReader, null, key, ref dataIsRejected, false);
                    }
                }
            }
            // These checks run after the connection is closed, in a fixed order. Not found wins
            // over duplicate, and both win over a user-exit rejection, which can only be set when
            // neither applies.
            if (!found)
            {
                throw new PONotFoundException("Purchase order " + key.PONumber + " not found");
            }

            if (hasSecondRow && !skipPOCheck)
            {
                throw new DuplicatePOException("Line pairing cannot be performed: PO number not unique in database - " + key.PONumber);
            }

            // A rejected order is logged and returned as null rather than thrown, so callers must
            // handle a null result.
            if (dataIsRejected)
            {
                this.logger.Info("Purchase order " + key.PONumber + " rejected via user exit");
                return null;
            }



            // Lines are read on a fresh connection. GetDbConnection(false) selects the "PON"
            // connection group here too, while GetLines reads the query settings from the "LPR"
            // group.
            if (this.settings.GetBooleanSetting(this.lprGroup, "GetPOLinesFromDB", false))
            {
                using (IDatabaseConnection db = this.GetDbConnection(false))
                {
                    if (db == null)
                    {
                        return null;
                    }

                    this.GetLines(purchaseOrder, key, orderVendor, doc, db);
                }
            }

            return purchaseOrder;
        }

        /// <summary>
        /// Builds the order vendor key from the vendor column and, only when the invoice document
        /// has a non-empty SiteID field, from the site column of the same row. A null vendor
        /// (unmapped setting or unreadable column) and an empty vendor (for example a database
        /// NULL, whose DBNull ToString is empty) raise different error texts. An empty site column
        /// is an error only when the document carries a site.
        /// </summary>
        private string GetOrderVendor(DbDataReader dbDataReader, POKey poKey, InvoiceDocument doc)
        {
            string vendorId = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBVENDORID", null));
            if (vendorId == null)
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(135));
            }

            if (vendorId == string.Empty)
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(132) + " - PO: " + poKey.PONumber);
            }

            // Stays empty unless the document has a site, so BuildVendorKey receives an empty site
            // for documents without one.
            string sitaId = String.Empty;
            if (doc.FieldExists("SiteID") && !String.IsNullOrEmpty(doc.GetFieldValue("SiteID")))
            {
                sitaId = GetStringColumn(dbDataReader, this.settings.GetStringSetting("PON", "DBSITEID", null));
                if (String.IsNullOrEmpty(sitaId))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(101) + " - PO: " + poKey.PONumber);
                }
            }

            VendorUtils vendorUtils = new VendorUtils(settings);
            return vendorUtils.BuildVendorKey(vendorId, sitaId, vendorId);

        }


        /// <summary>
        /// Fills po.POLines from the line query. While exporting, it also attaches GR lines to each
        /// GR/IV-enabled line, using the same connection db. Whether a stored procedure is used is
        /// read here from the "LPR" group, so it can differ from the header's choice.
        /// </summary>
        private void GetLines(PurchaseOrder po, POKey key, string orderVendor, InvoiceDocument doc, IDatabaseConnection db)
        {
            bool useStoredProcedure = this.settings.GetBooleanSetting(this.lprGroup, "UseStoredProcedure", false);
            using (DbDataReader dbDataReader = useStoredProcedure ? this.GetDataFromStoredProcedure(true, key, doc, db) : this.GetDataFromTable(key, true, db))
            {
                // A null reader leaves POLines null rather than empty, which differs from the
                // empty list set when the query returns no rows; the GR loop below is not reached
                // in that case.
                if (dbDataReader == null)
                {
                    po.POLines = null;
                    return;
                }
                List<POLine> lines = new List<POLine>();

                // HasRows only decides which debug message is written; with no rows the loop would
                // not run either, and POLines still becomes an empty list.
                if (dbDataReader.HasRows)
                {
                    while (dbDataReader.Read())
                    {
                        this.logger.Debug(string.Format("DBPurchaseOrderLookup, received PO line: \"{0}\"", RowLogInfo(dbDataReader)));
                        lines.Add(this.GetPOLine(dbDataReader, orderVendor));
                    }
                }
                else
                {
                    this.logger.Debug("DBPurchaseOrderLookup, DataReader(PO lines) returned nothing.");

                }

                po.POLines = lines;

                // Fully invoiced lines are removed before the GR loop, so GR lookups run only for
                // whatever po.POLines holds after POLookupUtils has worked on it.
                if (this.settings.GetBooleanSetting(this.lprGroup, "IgnoreCompletedPOLines", false))
                {
                    POLookupUtils.RemoveFullyInvoicedLines(po);
                }
            }

            // Get GR lines if required by any PO lines

            if (!this.isExporting)
            {
                return;
            }

            // The PO line reader is disposed by this point, so the GR queries below run on db
            // without that reader still open. grLinesChecked makes CheckMandatorySettings run at
            // most once, and only when some line is GR/IV-enabled. A configuration without GR
            // settings therefore still works when no line needs GR data.
            bool grLinesChecked = false;
            // Chosen once by CheckMandatorySettings and then reused for every GR row of every line
            // in this call.
            Action<GRLine, DbDataReader> setGRLineProperties = null;
            // Read from the "PON" group even though the GR query columns and the GR partition
            // column come from "LPR".
            bool usePoPartition = this.settings.GetBooleanSetting("PON", "UsePOPartition", false);
            foreach (POLine poLine in po.POLines)
            {
                if (!poLine.GRIVEnabled)
                {
                    continue;
                }

                if (!grLinesChecked)
                {
                    this.CheckMandatorySettings(useStoredProcedure, out setGRLineProperties);
                    grLinesChecked = true;
                }

                ProcessGRIV(poLine, db, doc, useStoredProcedure, usePoPartition, setGRLineProperties);
            }
        }

        /// <summary>
        /// Maps the current row to a POLine using column names from the "LPR" group. Any unmapped
        /// or missing column yields null for text and 0 for numbers rather than an error. The order
        /// vendor is the header's computed vendor key, not a column of the line row.
        /// </summary>
        private POLine GetPOLine(DbDataReader dbDataReader, string orderVendor)
        {
            POLine line = new POLine();
            line.PONumber = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPO", null));
            line.POLine = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBLINE", null));
            line.Description = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBDESCRIPTION", null));
            line.POQuantity = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPOQUANTITY", null));
            line.MaterialNo = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBMATERIALNO", null));
            line.MaterialGroup = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBMATERIALGROUP", null));
            line.Plant = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPLANT", null));
            line.UnitPrice = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBUNITPRICE", null));
            line.UOM = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBUOM", null));
            line.PUOM = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPUOM", null));
            line.PriceUnit = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPRICEUNIT", null));
            line.POTotal = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPOTOTAL", null));
            line.ChargeCode = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBCHARGECODE", null));
            line.ChargeCodeID = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBCHARGECODEID", null));
            line.TaxCode = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTAXCODE", null));
            line.TaxJurisdictionCode = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTAXJURCODE", null));
            line.ItemCategory = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBITEMCATEGORY", null));
            line.QuantityDelivered = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTOTALQUANTITYDELIVERED", null));
            line.QuantityInvoiced = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTOTALQUANTITYINVOICED", null));
            line.TotalDelivered = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTOTALVALUEDELIVERED", null));
            line.TotalInvoiced = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBTOTALVALUEINVOICED", null));
            line.CompanyCode = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBCOMPANYCODE", null));
            line.POType = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBERPPOTYPE", null));
            line.BusinessUnit = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBBUSINESSUNIT", null));
            line.OrderVendor = orderVendor;
            line.POPartition = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBPARTITIONID", null));
            line.ProfileID = this.settings.ClientData.ProfileID.ToString();
            // BuildPOKey receives the line after the fields above are filled; moving this call
            // earlier would hand it a partly filled line.
            line.POKey = this.poUtils.BuildPOKey(line);
            line.ERSIndicator = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBERS", null));
            string grIvFlag = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRIVFlag", null));
            // GRIVEnabled is set before CompletePOLine runs, and GetLines later uses it to decide
            // whether GR lines are fetched for this line.
            line.GRIVEnabled = this.CheckGRIVEnabled(grIvFlag);
            POLookupUtils.CompletePOLine(line);


            return line;
        }

        /// <summary>
        /// With no LPR/DBGRIVIndicator configured, any non-empty flag enables GR/IV: flag "N" gives
        /// true and a null flag gives false. With an indicator, the flag must equal it ignoring
        /// case: indicator "X" with flag "x" gives true, and a null flag gives false.
        /// </summary>
        private bool CheckGRIVEnabled(string poLineGRIndicator)
        {
            string grivIndicator = this.settings.GetStringSetting(this.lprGroup, "DBGRIVIndicator", null);
            if (string.IsNullOrEmpty(grivIndicator))
            {
                return !string.IsNullOrEmpty(poLineGRIndicator);
            }

            return grivIndicator.Equals(poLineGRIndicator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs one GR query for a single PO line and always replaces poLine.GRLines, with an empty
        /// list when nothing matches. Both GR query methods throw instead of returning a null
        /// reader, so a failed query ends the whole lookup with RepositoryLookupException.
        /// </summary>
        private void ProcessGRIV(POLine poLine, IDatabaseConnection db, InvoiceDocument doc, bool useStoredProcedure, bool usePOPartition, Action<GRLine, DbDataReader> setGRLineInvoicedProperties)
        {
            using (DbDataReader dbDataReader = useStoredProcedure ? this.GetGRDataFromStoredProcedure(poLine, doc, db, usePOPartition) : this.GetGRDataFromTable(poLine, db, usePOPartition))
            {
                List<GRLine> grLines = new List<GRLine>();

                if (dbDataReader.HasRows)
                {
                    while (dbDataReader.Read())
                    {
                        this.logger.Debug(string.Format("DBPurchaseOrderLookup, received GR line: \"{0}\"", RowLogInfo(dbDataReader)));
                        grLines.Add(this.GetGRLine(poLine, dbDataReader, setGRLineInvoicedProperties));
                    }
                }
                else
                {
                    this.logger.Debug("DBPurchaseOrderLookup, DataReader(GR lines) returned nothing.");
                }

                poLine.GRLines = grLines;
            }
        }

        /// <summary>
        /// Formats the current row for debug logs as "name : value" pairs joined by "; ". Example:
        /// columns PO = 4711 and LINE = 10 give "PO : 4711; LINE : 10".
        /// </summary>
        private static string RowLogInfo(DbDataReader dbDataReader)
        {
            string info = string.Empty;
            for (int i = 0; i < dbDataReader.FieldCount; i++)
            {
                object data = dbDataReader.GetValue(i);
                // A value of null prints as "null". A database NULL comes back as DBNull.Value,
                // whose ToString is empty, so it prints as nothing after the colon.
                info = info + dbDataReader.GetName(i) + " : " + (data?.ToString() ?? "null") + "; ";
            }

            // Drops only the trailing separator; with zero columns the string is empty and nothing
            // is removed.
            if (info.EndsWith("; "))
            {
                info = info.Remove(info.Length - 2);
            }


            return info;
        }

        /// <summary>
        /// Throws RepositoryLookupException on the first required GR setting that is empty; the
        /// table path and the stored-procedure path need different settings. It then picks the
        /// strategy that fills invoiced GR values. If both DBGRQuantityInvoiced and
        /// DBGRTotalInvoiced are set, they are read as columns. Otherwise, if both
        /// DBGRInvoicingStatus and DBGRInvoicingStatusValue are set, the values come from the
        /// status. Otherwise every GR line counts as not invoiced.
        /// </summary>
        private void CheckMandatorySettings(bool useStoredProcedure, out Action<GRLine, DbDataReader> setGRLineSet)
        {
            if (!useStoredProcedure)
            {
                this.CheckSettingsWasSet("DBGRLinesTableName", 257);
                this.CheckSettingsWasSet("DBGRPO", 258);
                this.CheckSettingsWasSet("DBGRPOLine", 259);
            }
            else
            {
                this.CheckSettingsWasSet("DBGRStoredProcedureName", 265);
                this.CheckSettingsWasSet("DBGRStoredProcedureParameters", 256);
            }

            this.CheckSettingsWasSet("DBGRIVFlag", 260);
            this.CheckSettingsWasSet("DBGRQuantity", 261);
            this.CheckSettingsWasSet("DBGRTotal", 262);
            this.CheckSettingsWasSet("DBGRDocNo", 263);
            this.CheckSettingsWasSet("DBGRDocItem", 264);

            if (!string.IsNullOrEmpty(this.settings.GetStringSetting(this.lprGroup, "DBGRQuantityInvoiced", null))
                && !string.IsNullOrEmpty(this.settings.GetStringSetting(this.lprGroup, "DBGRTotalInvoiced", null)))
            {
                setGRLineSet = this.PopulateGRLineInvoicedPropertiesFromMappedColumns;
            }
            else if (!string.IsNullOrEmpty(this.settings.GetStringSetting(this.lprGroup, "DBGRInvoicingStatus", null))
                     && !string.IsNullOrEmpty(this.settings.GetStringSetting(this.lprGroup, "DBGRInvoicingStatusValue", null)))
            {
                // Values are split on commas and upper-cased but not trimmed. "OPEN,PARTIAL" gives
                // OPEN and PARTIAL, while "OPEN, PARTIAL" keeps a leading space on the second
                // value, which then matches only a status with that space.
                List<string> statuses = this.settings.GetStringSetting(this.lprGroup, "DBGRInvoicingStatusValue", null)?.Split(',').Select(s => s.ToUpper()).ToList(); //read from settings
                if (statuses == null)
                {
                    statuses = new List<string>();
                }
                // The status list is built once here and captured by the lambda, so it is not
                // re-read from settings for each GR row.
                setGRLineSet = (l, r) => { this.PopulateGRLineInvoicedPropertiesViaStatus(l, r, statuses); };
            }
            else
            {
                setGRLineSet = this.PopulateGRLineInvoicedPropertiesAsAllOpen;
            }
        }

        /// <summary>
        /// Checks only the "LPR" group; errorMessage is the number of the error text reported when
        /// that setting is empty.
        /// </summary>
        private void CheckSettingsWasSet(string settingsName, int errorMessage)
        {
            if (string.IsNullOrEmpty(this.settings.GetStringSetting(this.lprGroup, settingsName, null)))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(errorMessage));
            }
        }

        /// <summary>
        /// Calls the configured GR procedure with parameters built from the "SPC" settings. It
        /// supplies this line's PO number and line number, plus its partition when partitioning is
        /// on. A DbException and a null reader both end in RepositoryLookupException, with the
        /// database message appended to the looked-up text when one was caught.
        /// </summary>
        private DbDataReader GetGRDataFromStoredProcedure(POLine poLine, InvoiceDocument doc, IDatabaseConnection db, bool usePoPartition)
        {
            string storedProcedureName = this.settings.GetStringSetting(this.lprGroup, "DBGRStoredProcedureName", null);
            string parameterList = this.settings.GetStringSetting(this.lprGroup, "DBGRStoredProcedureParameters", null);
            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(108) + " (" + this.lprGroup + ")");
            }

            if (string.IsNullOrEmpty(parameterList))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(109) + " (" + this.lprGroup + ")");
            }

            List<DbParameter> parameters = this.CreateStoredProcedureParameters(poLine.PONumber, parameterList, doc, db, poLine.POLine, usePoPartition ?poLine.POPartition : null);

            DbDataReader dbDataReader = null;
            string errMsg = null;

            try
            {
                dbDataReader = db.ExecuteStoredProcedure(storedProcedureName, parameters, (s, p) =>
                {
                    this.logger.Debug(string.Format("DBPurchaseOrderLookup, getting GR lines information from the stored procedure - \"{0}\", with parameters: \"{1}\"", s, p));
                });
            }
            catch (DbException e)
            {
                errMsg = e.Message;
            }

            if (dbDataReader == null)
            {
                errMsg = this.errorMessageLookup.GetText(134) + (errMsg != null ? " : " + errMsg : string.Empty);
                this.logger.Error(errMsg);
                throw new RepositoryLookupException(errMsg);

            }
            return dbDataReader;
        }

        private DbDataReader GetGRDataFromTable(POLine poLine, IDatabaseConnection db, bool usePoPartition)
        {
            // Check we can do the select

            string repositoryTable = this.settings.GetStringSetting(this.lprGroup, "DBGRLinesTableName", null);
            // The PO column name is not checked here; CheckMandatorySettings requires DBGRPO
            // before GetLines runs any table-based GR query.
            string poSettingName = this.settings.GetStringSetting(this.lprGroup, "DBGRPO", null);
            string poLineSettingName = this.settings.GetStringSetting(this.lprGroup, "DBGRPOLine", null);
            string partitionColumn = this.settings.GetStringSetting(this.lprGroup, "DBGRPartition", null);

            if (string.IsNullOrEmpty(repositoryTable))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(47));
            }

            if (string.IsNullOrEmpty(poLineSettingName))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(124));
            }

            if (usePoPartition && string.IsNullOrEmpty(partitionColumn))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(275));
            }

            List<Object> parameters = new List<Object> ();
            parameters.Add(poLine.PONumber);
            parameters.Add(poLine.POLine);

            // Only the table name is upper-cased; column names are used exactly as configured, and
            // the list order must match the @0, @1, @2 placeholders.
            string sqlSelect = "SELECT * FROM " + repositoryTable.ToUpper() + " WHERE " + poSettingName + " = @0 and " + poLineSettingName + " = @1 ";
            if (usePoPartition)
            {
                parameters.Add(poLine.POPartition);
                sqlSelect = sqlSelect + $" AND {partitionColumn} = @2 ";
            }
            DbDataReader dbDataReader = null;
            string errMsg = null;
            try
            {
                dbDataReader = db.ExecuteQueryConnection(sqlSelect, parameters, s =>
                {
                    this.logger.Debug(string.Format("DBPurchaseOrderLookup, getting GR lines information from the table: \"{0}\"", s));
                });

                parameters.Clear();
            }
            catch (DbException e)
            {
                errMsg = e.Message;
            }

            if (dbDataReader == null)
            {
                errMsg = this.errorMessageLookup.GetText(268) + (errMsg != null ? " : " + errMsg : string.Empty);
                this.logger.Error(errMsg);
                throw new RepositoryLookupException(errMsg);

            }

            return dbDataReader;
        }

        /// <summary>
        /// Status values compare without case because both sides are upper-cased. Example with
        /// statuses [OPEN]: a row status "open" counts as not invoiced, so invoiced is 0 and
        /// remaining equals delivered. A row status "DONE" counts as fully invoiced, so invoiced
        /// equals delivered and remaining is 0.
        /// </summary>
        private void PopulateGRLineInvoicedPropertiesViaStatus(GRLine grLine, DbDataReader dbDataReader, List<string> statuses)
        {
            string status = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRInvoicingStatus", null));

            if (statuses.Contains(status.ToUpper()))
            {
                grLine.QuantityInvoiced = 0;
                grLine.TotalInvoiced = 0;
            }
            else
            {
                grLine.QuantityInvoiced = grLine.QuantityDelivered;
                grLine.TotalInvoiced = grLine.TotalDelivered;
            }
        }

        /// <summary>
        /// Fallback when neither invoiced columns nor a status mapping are configured: every GR
        /// line is treated as fully open, so its remaining values equal its delivered values.
        /// </summary>
        private void PopulateGRLineInvoicedPropertiesAsAllOpen(GRLine grLine, DbDataReader dbDataReader)
        {
            grLine.QuantityInvoiced = 0;
            grLine.TotalInvoiced = 0;
        }

        /// <summary>
        /// Reads invoiced quantity and total straight from the mapped columns; a missing or
        /// unparsable value becomes 0 through GetFloatColumn, which makes that GR line look fully
        /// open.
        /// </summary>
        private void PopulateGRLineInvoicedPropertiesFromMappedColumns(GRLine grLine, DbDataReader dbDataReader)
        {
            grLine.QuantityInvoiced = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRQuantityInvoiced", null));
            grLine.TotalInvoiced = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRTotalInvoiced", null));
        }

        /// <summary>
        /// Delivered values must be set before setGRLineInvoicedProperties runs, because the status
        /// strategy copies them; remaining values are computed last. Example: delivered 10 at 250.0
        /// and invoiced 4 at 100.0 give remaining 6 and 150.0.
        /// </summary>
        private GRLine GetGRLine(POLine poLine, DbDataReader dbDataReader, Action<GRLine, DbDataReader> setGRLineInvoicedProperties)
        {
            GRLine grLine = new GRLine(poLine);
            grLine.RefDocNo = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRDocNo", null));
            grLine.RefDocItem = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRDocItem", null));
            grLine.RefDocYear = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRDocYear", null));
            grLine.DeliveryNoteNumber = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRDeliveryNoteNumber", null));

            grLine.QuantityDelivered = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRQuantity", null));
            grLine.TotalDelivered = this.GetFloatColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRTotal", null));
            grLine.POPartition = GetStringColumn(dbDataReader, this.settings.GetStringSetting(this.lprGroup, "DBGRPartition", null));

            setGRLineInvoicedProperties(grLine, dbDataReader);

            grLine.QuantityRemaining = grLine.QuantityDelivered - grLine.QuantityInvoiced;
            grLine.TotalRemaining = grLine.TotalDelivered - grLine.TotalInvoiced;

            return grLine;
        }

        /// <summary>
        /// Returns null when colName is empty or the column cannot be found or read, because
        /// GetOrdinal throws for an unknown name and the catch swallows it. Non-string values are
        /// converted with ToString, so a database NULL becomes an empty string, not null.
        /// GetOrderVendor depends on that difference to choose its error text.
        /// </summary>
        private static string GetStringColumn(DbDataReader dbDataReader, string colName)
        {
            if (string.IsNullOrEmpty(colName))
            {
                return null;
            }

            try
            {
                int colIx = dbDataReader.GetOrdinal(colName);
                object colValue = dbDataReader.GetValue(colIx);
                return colValue as string ?? (colValue != null ? colValue.ToString() : null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private float GetFloatColumn(DbDataReader dbDataReader, string colName)
        {
            if (string.IsNullOrEmpty(colName))
            {
                return 0;
            }

            try
            {
                int colIx = dbDataReader.GetOrdinal(colName);
                return dbDataReader.GetDataTypeName(colIx) == "decimal"
                    ? (float)dbDataReader.GetDecimal(colIx)
                    : (float)StringUtils.ToDouble(dbDataReader.GetValue(colIx).ToString(), true);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds and runs a parameterized SELECT for the header (isLinesSection false, "PON"
        /// settings) or for the lines ("LPR" settings). Mandatory settings are validated first,
        /// each failure with an error text chosen by section. Key fields (partition, company code,
        /// extension) are checked only for the header. The JDEPO, PeopleSoftPO,
        /// POKeyIncludesCompanyCode and UsePOPartition flags are always read from "PON", so header
        /// and line queries take the same shape.
        /// </summary>
        private DbDataReader GetDataFromTable(POKey key, bool isLinesSection, IDatabaseConnection db)
        {
            string repositoryTable;
            string poNumColumn;
            string companyCodeColumn;
            string postingPeriodColumn;
            string businessUnitColumn;
            string lineColumn = null;
            string sqlSelect;
            string vendorIdColumn = null;
            string errMsg = null;
            bool isJdePo = this.settings.GetBooleanSetting("PON", "JDEPO", false);
            bool isPeopleSoft = this.settings.GetBooleanSetting("PON", "PeopleSoftPO", false);
            bool companyCodeIsPartOfPoKey = this.settings.GetBooleanSetting("PON", "POKeyIncludesCompanyCode", false);
            bool usePoPartiton = this.settings.GetBooleanSetting("PON", "UsePOPartition", false);
            string sectionGroup = isLinesSection ? this.lprGroup : "PON";
            repositoryTable = this.settings.GetStringSetting(sectionGroup, "DBTableName", null);
            poNumColumn = this.settings.GetStringSetting(sectionGroup, "DBPO", null);
            companyCodeColumn = this.settings.GetStringSetting(sectionGroup, "DBCompanyCode", null);
            businessUnitColumn = this.settings.GetStringSetting(sectionGroup, "DBBusinessUnit", null);
            string poPartition = this.settings.GetStringSetting(sectionGroup, "DBPartitionID", null);
            if (!isLinesSection)
            {
                vendorIdColumn = this.settings.GetStringSetting("PON", "DBVENDORID", null);
                // postingPeriodColumn holds the DBDocType column for the header and DBERPPOType
                // for lines; in the isJdePo branch it is matched against key.POExtension.
                postingPeriodColumn = this.settings.GetStringSetting("PON", "DBDocType", null);
            }
            else
            {
                lineColumn = this.settings.GetStringSetting(this.lprGroup, "DBLINE", null);
                postingPeriodColumn = this.settings.GetStringSetting(this.lprGroup, "DBERPPOType", null);
            }

            // Check we can do the select
            if (string.IsNullOrEmpty(repositoryTable))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(47));
            }

            if (usePoPartiton && string.IsNullOrEmpty(poPartition))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(isLinesSection ? 207 : 206));
            }

            if (string.IsNullOrEmpty(poNumColumn))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(isLinesSection ? 123 : 45));
            }

            if ((isJdePo || companyCodeIsPartOfPoKey) && string.IsNullOrEmpty(companyCodeColumn))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(isLinesSection ? 127 : 105));
            }

            if (isJdePo && string.IsNullOrEmpty(postingPeriodColumn))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(isLinesSection ? 128 : 106));
            }

            if (isPeopleSoft && string.IsNullOrEmpty(businessUnitColumn))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(isLinesSection ? 126 : 125));
            }

            if (isLinesSection)
            {
                if (string.IsNullOrEmpty(lineColumn))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(124));
                }
            }
            else
            {
                // Error text 208 has its %CLT token replaced with the client ID before it is
                // thrown.
                if (usePoPartiton && string.IsNullOrEmpty(key.POPartition))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(208).Replace("%CLT", this.settings.ClientData.ClientID.ToString()));
                }

                if (string.IsNullOrEmpty(vendorIdColumn))
                {
                    throw new RepositoryLookupException(
                        this.errorMessageLookup.GetText(48));
                }

                if ((isJdePo || companyCodeIsPartOfPoKey) && string.IsNullOrEmpty(key.CompanyCode))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(129));
                }

                if (isJdePo && string.IsNullOrEmpty(key.POExtension))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(130));
                }

                if (isPeopleSoft && string.IsNullOrEmpty(key.POExtension))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(131));
                }
            }



            List<Object> parameters = new List<Object>();
            parameters.Add(key.PONumber);




            // Placeholder @0 is always the PO number, so extra conditions start at 1. Each
            // parameterIndex++ must pair with exactly one parameters.Add, in the same order.
            int parameterIndex = 1;


            string extraCondition;
            // Only one branch applies, checked in this order: isJdePo, isPeopleSoft,
            // companyCodeIsPartOfPoKey. Example with isJdePo and partitioning: WHERE PO = @0 AND
            // CO = @1 AND DOCTYPE = @2 AND PART = @3, bound to PONumber, CompanyCode, POExtension
            // and POPartition.
            if (isJdePo)
            {
                parameters.Add(key.CompanyCode);
                parameters.Add(key.POExtension);
                extraCondition = $" AND {companyCodeColumn} = @{parameterIndex++} AND {postingPeriodColumn} = @{parameterIndex++} ";
            }
            else if (isPeopleSoft)
            {
                // For this flag the key's POExtension is matched against the business unit column.
                parameters.Add(key.POExtension);
                extraCondition = $" AND {businessUnitColumn} = @{parameterIndex++} ";
            }
            else if (companyCodeIsPartOfPoKey)
            {
                parameters.Add(key.CompanyCode);
                extraCondition = $" AND {companyCodeColumn} = @{parameterIndex++} ";
            }
            else
            {
                extraCondition = " ";
            }

            // The partition condition is appended after the branch's conditions, so its
            // placeholder takes the next free index, from @1 to @3 depending on the branch.
            if (usePoPartiton)
            {
                parameters.Add(key.POPartition);

                extraCondition = extraCondition + $" AND {poPartition} = @{parameterIndex++} ";
            }

            sqlSelect = $"SELECT * FROM {repositoryTable.ToUpper()} WHERE {poNumColumn} = @0 {extraCondition} ";



            DbDataReader dbDataReader = null;

            try
            {

                dbDataReader = db.ExecuteQueryConnection(sqlSelect, parameters, s =>
                {
                    this.logger.Debug(string.Format("DBPurchaseOrderLookup, getting PO lines information from the table: \"{0}\"", s));
                });

                parameters.Clear();
            }
            catch (DbException e)
            {
                errMsg = e.Message;
            }

            // Both a caught DbException and a null reader end here. The error text number depends
            // on the section, the database message is appended when one was caught, and the error
            // is logged before it is thrown.
            if (dbDataReader == null)
            {
                errMsg = this.errorMessageLookup.GetText(isLinesSection ? 134 : 133) + (errMsg != null ? " : " + errMsg : string.Empty);
                this.logger.Error(errMsg);
                throw new RepositoryLookupException(errMsg);

            }

            return dbDataReader;
        }

        /// <summary>
        /// Takes the procedure name and parameter list from the section's group. No PO line number
        /// is passed on, so a parameter whose value setting is "POLine" is resolved from the
        /// document or sent literally, as for any other name.
        /// </summary>
        private DbDataReader GetDataFromStoredProcedure(bool isLinesSection, POKey key, InvoiceDocument doc, IDatabaseConnection db)
        {
            bool isUsePOPartition = this.settings.GetBooleanSetting("PON", "UsePOPartition", false);
            string sectionGroup = isLinesSection ? this.lprGroup : "PON";
            string storedProcedureName = this.settings.GetStringSetting(sectionGroup, "StoredProcedureName", null);
            string parameterList = this.settings.GetStringSetting(sectionGroup, "StoredProcedureParameters", null);

            if (string.IsNullOrEmpty(storedProcedureName))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(108) + " (" + sectionGroup + ")");
            }

            if (string.IsNullOrEmpty(parameterList))
            {
                throw new RepositoryLookupException(this.errorMessageLookup.GetText(109) + " (" + sectionGroup + ")");
            }

            List<DbParameter> parameters = this.CreateStoredProcedureParameters(key.PONumber, parameterList, doc, db, poPartition: isUsePOPartition? key.POPartition : null);

            DbDataReader dbDataReader = null;
            string errMsg = null;
            try
            {
                dbDataReader = db.ExecuteStoredProcedure(storedProcedureName, parameters, (s, p) =>
                {
                    this.logger.Debug(string.Format("DBPurchaseOrderLookup, getting PO lines information from the stored procedure - \"{0}\", with parameters: \"{1}\"", s, p));
                });
            }
            catch (DbException e)
            {
                errMsg = e.Message;
            }

            if (dbDataReader == null)
            {
                errMsg = this.errorMessageLookup.GetText(isLinesSection ? 134 : 133) + (errMsg != null ? " : " + errMsg : string.Empty);
                this.logger.Error(errMsg);
                throw new RepositoryLookupException(errMsg);

            }

            return dbDataReader;
        }

        /// <summary>
        /// Each entry of parameterList is a key into the "SPC" dictionaries PARAMETERNAME,
        /// PARAMETERTYPE, PARAMETERSIZE, PARAMETERVALUE and PARAMETERDIRECTION. Parameters are
        /// built in list order. A key missing from PARAMETERNAME, or one whose name is null, raises
        /// error text 137 with the key appended.
        /// </summary>
        private List<DbParameter> CreateStoredProcedureParameters(string PONumber, string parameterList, InvoiceDocument doc, IDatabaseConnection db, string poLine = null, string poPartition = null)
        {
            List<string> parameterNames = StringUtils.Split(parameterList);
            IDictionary<string, ISettingSimple> parameterNameSetting = this.settings.GetDictionarySetting("SPC", "PARAMETERNAME");
            IDictionary<string, ISettingSimple> parameterTypeSetting = this.settings.GetDictionarySetting("SPC", "PARAMETERTYPE");
            IDictionary<string, ISettingSimple> parameterSizeSetting = this.settings.GetDictionarySetting("SPC", "PARAMETERSIZE");
            IDictionary<string, ISettingSimple> parameterValueSetting = this.settings.GetDictionarySetting("SPC", "PARAMETERVALUE");
            IDictionary<string, ISettingSimple> parameterDirectionSetting = this.settings.GetDictionarySetting("SPC", "PARAMETERDIRECTION");

            List<DbParameter> parameters = new List<DbParameter>();

            foreach (string parameterName in parameterNames)
            {
                if (!parameterNameSetting.ContainsKey(parameterName))
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(137) + ": " + parameterName);
                }

                string name = parameterNameSetting[parameterName].GetStringValue();
                if (name == null)
                {
                    throw new RepositoryLookupException(this.errorMessageLookup.GetText(137) + ": " + parameterName);
                }

                string type = parameterTypeSetting[parameterName].GetStringValue();

                DbType dbType;
                int size = 0;


                // Type strings are matched exactly and case-sensitively. INT maps to Int64, and a
                // null or unknown type maps to DbType.Object. Only VARCHAR sets a size; every
                // other type keeps 0.
                switch (type)
                {
                    case "BOOLEAN":
                        dbType = DbType.Boolean;
                        break;
                    case "INT":
                        dbType = DbType.Int64;
                        break;
                    case "DATE":
                        dbType = DbType.Date;
                        break;
                    case "DOUBLE":
                        dbType = DbType.Double;
                        break;
                    case "VARCHAR":
                        dbType = DbType.AnsiStringFixedLength;
                        string sizeStr = parameterSizeSetting[parameterName].GetStringValue();
                        // A size is taken only when the setting is numeric and under 10
                        // characters, otherwise 50 is used. Example: "120" gives 120, while "abc"
                        // and "12345678901" both give 50.
                        if (StringUtils.IsNumeric(sizeStr) && sizeStr.Length < 10)
                        {
                            if (!Int32.TryParse(sizeStr, out size))
                            {
                                size = 50;
                            }
                        }
                        else
                        {
                            size = 50;
                        }

                        break;
                    default:
                        dbType = DbType.Object;
                        break;
                }

                string direction = parameterDirectionSetting[parameterName].GetStringValue();
                // Only the exact value "I" gives an input parameter; null, "O" or anything else
                // gives InputOutput.
                ParameterDirection parameterDirection = direction != null && direction == "I" ? ParameterDirection.Input : ParameterDirection.InputOutput;
                string parameterValue = parameterValueSetting[parameterName].GetStringValue();
                string parameterValueReplaced = null;


                // Input values resolve in this order: the literals PONumber, POLine and
                // POPartition (the last two only when supplied), then a document field of that
                // name, then a workdoc storage field, and otherwise the setting text itself.
                // Example: "InvoiceDate" gives the document field's value if the field exists,
                // else the text "InvoiceDate".
                if (parameterDirection == ParameterDirection.Input)
                {
                    if (parameterValue == "PONumber")
                    {
                        parameterValueReplaced = PONumber;
                    }
                    else if (parameterValue == "POLine" && !string.IsNullOrEmpty(poLine))
                    {
                        parameterValueReplaced = poLine;
                    }
                    else if (parameterValue == "POPartition" && !string.IsNullOrEmpty(poPartition))
                    {
                        parameterValueReplaced = poPartition;
                    }
                    else if (doc.FieldExists(parameterValue))
                    {
                        parameterValueReplaced = doc.GetFieldValue(parameterValue);
                    }
                    else if (doc.Workdoc.GetStorageFieldValue(parameterValue) != null)
                    {
                        parameterValueReplaced = doc.Workdoc.GetStorageFieldValue(parameterValue);
                    }
                    else
                    {
                        parameterValueReplaced = parameterValue;
                    }
                }

                // Non-input parameters, and inputs that resolved to null (such as a null document
                // field value), are sent as an empty string.
                parameterValueReplaced = parameterValueReplaced ?? string.Empty;

                DbParameter parameter = db.BuildDbParameter(name, dbType, size, parameterDirection, parameterValueReplaced);

                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        /// Looks up the connection configured under SQLConnectionGroup in the "PON" or "LPR" group;
        /// callers treat a null result as no connection and return null.
        /// </summary>
        private IDatabaseConnection GetDbConnection(bool isLinesSection)
        {
            string sectionGroup = isLinesSection ? this.lprGroup : "PON";
            return this.dbUtils.GetConnectionByGroupName(sectionGroup, "SQLConnectionGroup");

        }
    }
}
