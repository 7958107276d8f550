using SAP.Middleware.Connector;

namespace ICAL.Framework.SAP {
  /// <summary>
  /// This is an interface defentibtion for ICAL SAP connection
  /// </summary>
  public interface ISAPConnection {
    /// <summary>
    /// Implementations return the connection name that also serves as its cache key.
    /// </summary>
    string DestinationName { get; }
    RfcConfigParameters SAPConfigInfo { get; }
    RfcDestination SAPDestination { get; }
    RfcRepository GetRepository();
    IRfcFunction GetRFCFunction(string bapiFunctionName);
    bool RollbackWork();
    /// <summary>
    /// Both return false when there is no destination and true once the BAPI has been invoked.
    /// </summary>
    bool CommitWork();
    RfcTransaction GetTransaction();
    RfcTransaction GetTransaction(RfcTID tid);
  }

}
