/*
 * A plain property bag describing one parsed database connection, exposed to COM through
 * IDatabaseConnectionInfo under a fixed GUID. Providers fill it from a connection string;
 * SqlServerProvider sets the server type, the cleaned string, the authentication fields, the
 * server name and the database name. The connection factory caches one instance per connection
 * string.
 */
using System.Runtime.InteropServices;

namespace ICAL.Framework.Database
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IDatabaseConnectionInfo)), Guid("357FAA04-E155-4F23-9205-E074805DE2D9")]
    public class DatabaseConnectionInfo : IDatabaseConnectionInfo
    {
        /// <summary>
        /// COM clients can only create a class that has a public parameterless constructor.
        /// </summary>
        public DatabaseConnectionInfo() {

        }

        public string ConnectionString { get; set; }

        public string DatabaseName { get; set; }

        public string EncryptedPassword { get; set; }

        public bool HasEncryptedPassword { get; set; }

        public string Host { get; set; }

        public bool IsServiceName { get; set; }

        public string Password { get; set; }

        public bool PersistentSecurity { get; set; }

        public string Port { get; set; }

        public string ServerName { get; set; }

        public string ServerType { get; set; }

        public string ServiceName { get; set; }

        public string UserName { get; set; }

        public bool UseTNSNames { get; set; }

        public bool WindowsAuthentication { get; set; }
    }
}
