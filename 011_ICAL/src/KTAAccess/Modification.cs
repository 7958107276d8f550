using System;

namespace ICAL.KTAAccess
{
    /// <summary>
    /// The properties of a field or table cell changed since it was loaded or last submitted; only
    /// these are written back to the server.
    /// </summary>
    [Flags]
    internal enum Modification
    {
        None = 0,
        Text = 1,
        Valid = 2,
        ErrorDescription = 4,
        Left = 8,
        Top = 16,
        Width = 32,
        Height = 64,
        PageIndex = 128
    }
}
