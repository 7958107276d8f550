using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICAL.Invoices.Export;
using ICAL.Invoices.Util;

namespace ICAL.Invoices.KTA.MarkView.Export
{
    /// <summary>
    /// Sends an invoice to MarkView: its header values, formatted as the other exporters format
    /// them, go as one row into MarkView's invoice table MV_IPA_INVOICE, over the connection group
    /// that EXP.MarkviewConnectionGroup names. Exporting a document again replaces its row. When
    /// the proxy hands in a debug folder, the values sent are written there as well.
    /// </summary>
    public class MarkViewExporter : DocumentExporter
    {
        private const string InvoiceTable = "MV_IPA_INVOICE";

        private static readonly string[] Columns =
        {
            "INVOICENUMBER", "INVOICEDATE", "INVOICETYPE", "COMPANYCODE", "VENDORID", "SITEID",
            "CURRENCY", "AMOUNTTOTAL", "PONUMBER", "EMPLOYEEID", "DOCUMENTLINK"
        };

        public MarkViewExporter(ProjectContext ctx)
            : base(ctx, "%MV")
        {
        }

        public override void Export(ExportDocument doc, string path)
        {
            var values = new List<object> { doc.Workdoc.Id };
            values.AddRange(Columns.Select(column => (object)GetFieldValue(column, doc, out _)));
            var insert = $"INSERT INTO {InvoiceTable} (DOCUMENTID, {string.Join(", ", Columns)}) " +
                         $"VALUES ({string.Join(", ", values.Select((value, i) => "@" + i))})";

            using (var db = new DBUtils(ctx, Log).GetConnectionByGroupName("EXP", "MarkviewConnectionGroup"))
            {
                db.BeginTrans();
                try
                {
                    db.ExecuteNonQueryTransConnection($"DELETE FROM {InvoiceTable} WHERE DOCUMENTID = @0", new List<object> { doc.Workdoc.Id });
                    db.ExecuteNonQueryTransConnection(insert, values);
                    db.CommitTrans();
                }
                catch
                {
                    db.RollbackTrans();
                    throw;
                }
            }
            Log.Info($"[MarkView Export] Document {doc.Workdoc.Id} sent to MarkView");

            if (!string.IsNullOrEmpty(path))
            {
                var sent = new[] { "DOCUMENTID" }.Concat(Columns).Select((column, i) => $"{column}={values[i]}");
                File.WriteAllLines(Path.Combine(path, "MarkViewExport.txt"), sent);
            }
        }
    }
}
