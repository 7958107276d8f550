/*
 * Reports every value as existing after replacing it in place with the result of a configurable
 * transformation, which leaves it unchanged when none is given.
 */
using System;
using System.ComponentModel;

namespace ICAL.Invoices.Component
{
    public class NullValueChecker : IValueChecker
    {
        private readonly Func<string, string> defaultTransformation;

        public NullValueChecker() : this(s => s)
        {
        }

        public NullValueChecker(Func<string, string> defaultTransformation)
        {
            this.defaultTransformation = defaultTransformation;
        }

        public bool Exists(ref string value)
        {
            value = defaultTransformation(value);
            return true;
        }
    }
}
