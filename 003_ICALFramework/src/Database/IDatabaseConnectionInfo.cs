/*
 * Exposes connection settings to .NET and COM callers as read-only properties. These cover server
 * type and address, authentication mode, credentials, TNS and service-name options, and the
 * connection string with any encrypted password.
 */
using System.Runtime.InteropServices;

namespace ICAL.Framework.Database
{
    [ComVisible(true)]
    [Guid("E8EDD782-5503-4904-8632-CF6939B739A0")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatabaseConnectionInfo
    {
        string ServerType { get; }
        string ServerName { get; }
        string Host { get; }
        string Port { get; }
        string DatabaseName { get; }
        bool WindowsAuthentication { get; }
        bool UseTNSNames { get; }
        bool PersistentSecurity { get; }
        string UserName { get; }
        string Password { get; }
        bool IsServiceName { get; }
        string ServiceName { get; }
        string ConnectionString { get; }
        bool HasEncryptedPassword { get; }
        string EncryptedPassword { get; }
    }
}
