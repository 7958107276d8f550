/*
 * Holds data for one calendar month: its name, number, day limit, the spellings a document may
 * use, and optional exception and misread lookup tables. The constructors chain, so each longer
 * one sets everything the shorter one does plus one more table; tables not passed stay null.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;
using System.Collections.Generic;

namespace ICAL.Invoices.Util
{
    class Month
    {
        public string Name { get; set; } /* ex: Avril, April */
        public int Number { get; set; } /* ex: 1 */
        public int MaxDays { get; set; } /* ex: 31 */
        public string[] Names { get; set; } /* Names that doc is using */
        public Dictionary<string,string> Misreads { get; set; } /* Misread dates mapped to target date */
        public Dictionary<string, string> Exceptions { get; set; }

        public Month(string name, int number, int maxDays, string[] names)
        {
            this.Name = name;
            this.Number = number;
            this.Names = names;
            this.MaxDays = maxDays;
            this.Misreads = null;
            this.Exceptions = null;
        }

        /// <summary>
        /// Misreads stays null with this constructor.
        /// </summary>
        public Month(string name, int number, int maxDays, string[] names, Dictionary<string,string> exceptions) : this (name, number, maxDays, names)
        {
            this.Exceptions = exceptions;

        }

        /// <summary>
        /// Exceptions is set by the chained constructor before Misreads is assigned here.
        /// </summary>
        public Month(string name, int number, int maxDays, string[] names, Dictionary<string,string> exceptions, Dictionary<string, string> misreads)
            : this(name, number, maxDays, names, exceptions)
        {
            this.Misreads = misreads;
        }
    }
}
