using System;
using System.Diagnostics;
using ICAL.Framework.Logger;

namespace ICAL.Invoices.KTA.MarkView.Import
{
    /// <summary>
    /// Times the block of a using statement: created at its start, it logs at Debug level how many
    /// milliseconds the named step took when the block ends.
    /// </summary>
    public sealed class TimeLogger : IDisposable
    {
        private readonly ILogger logger;
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public TimeLogger(ILogger logger, string name)
        {
            this.logger = logger;
            this.name = name;
        }

        public void Dispose()
        {
            logger?.Debug($"{name} took {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
