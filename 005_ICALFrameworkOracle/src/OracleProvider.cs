using ICAL.Framework.Database;
using ICAL.Framework.Util;

namespace ICAL.Framework.Oracle
{
  public class OracleProvider : DatabaseProvider
  {
    public const string ORACLE = "ORACLE";

    public override IDatabaseConnection CreateConnection(DatabaseConnectionInfo connectionInfo)
    {
      return new OracleDatabaseConnection(connectionInfo);
    }

    public override DatabaseConnectionInfo CreateConnectionInfo(IPasswordDecrypter passwordDecrypter, string connectionString, string encryptedPassword)
    {
      // Cleaning comes first so every later lookup reads the cleaned string, which already carries
      // the decrypted password.
      connectionString = CleanConnectionString(passwordDecrypter, connectionString, encryptedPassword);
      DatabaseConnectionInfo connectionInfo = new DatabaseConnectionInfo()
      {
        ServerType = ORACLE,
        ConnectionString = connectionString
      };

      string winAuth = GetParameterFromConnectionString("Integrated Security", connectionString, ';');
      // Only the value "true" in any case turns on Windows sign-in; values such as "SSPI" leave it
      // off and the login fields are read.
      connectionInfo.WindowsAuthentication = winAuth.ToUpper() == "TRUE";

      if (!connectionInfo.WindowsAuthentication)
      {
        // If it's not NT Auth,  get UID and Password.
        connectionInfo.UserName = GetParameterFromConnectionString("User Id", connectionString, ';');
        connectionInfo.Password = GetParameterFromConnectionString("Password", connectionString, ';');
        string persSecurity = GetParameterFromConnectionString("Persist Security Info", connectionString, ';');
        connectionInfo.PersistentSecurity = persSecurity.ToUpper() == "TRUE";
      }

      //Data Source isn't a "real" ConnectionStirng keyword, but I'm using it to parse out the
      //pieces of a DataSource. If we are using a DataSource instead of a tnsnames, then the 
      //DataSource keyword will be the entire DataSource value.
      string dataSource = GetParameterFromConnectionString("Data Source", connectionString, ';');
      // Any Data Source without the literal "(DESCRIPTION=" counts as a TNS alias; the match is
      // case- and space-sensitive, so "(DESCRIPTION =" is treated as an alias.
      connectionInfo.UseTNSNames = dataSource.IndexOf("(DESCRIPTION=") == -1;
      if (!connectionInfo.UseTNSNames)
      {
        //Host, Port, and Database. To parse them out of the DataSource, I'm assuming that
        //they'll each be in a paranthese pair, with the keyword in all caps.
        //ex. (DESCRIPTION=(ADDRESS = (PROTOCOL = TCP)(HOST = localhost)(PORT = 1234))(CONNECT_DATA = (SERVICE_NAME = ORCL)))
        connectionInfo.Host = GetParameterFromConnectionString("HOST", dataSource, ')');
        connectionInfo.Port = GetParameterFromConnectionString("PORT", dataSource, ')');
        connectionInfo.ServiceName = GetParameterFromConnectionString("SERVICE_NAME", dataSource, ')');

        //Hardcode to use ServiceName. There isn't a way to tell whether the Database value that we
        //have is SID or ServiceName. From my understanding, the intent of the defaults is
        //that data is brought into the system with a Service Name.
        connectionInfo.IsServiceName = true;
      }

      // ServerName keeps the whole Data Source value, alias or full descriptor, not just the host.
      connectionInfo.ServerName = dataSource;

      return connectionInfo;
    }

    public override bool Supports(string providerType)
    {
      // Matching is case-sensitive, so a provider name written in lower case is not picked.
      return providerType.Contains("ORAOLEDB");
    }
  }
}
