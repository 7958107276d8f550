using SAP.Middleware.Connector;
namespace ICAL.Framework.SAP {
  /// <summary>
  /// SAPConnection is a wrapper class for RfcDestination.
  /// </summary>
  public class SAPConnection : ISAPConnection {
    /// <summary>
    /// The destination is set once by the constructor and never replaced; every member reads from
    /// it, and the property getters assume it is not null.
    /// </summary>
    private RfcDestination rfcDestination;

    /// <summary>
    /// SAPConfigInfo.
    /// </summary>
    /// <value>The SAP config info.</value>
    public RfcConfigParameters SAPConfigInfo {
      get {
        return rfcDestination.Parameters;
      }
    }

    /// <summary>
    /// SAPDestination.
    /// </summary>
    /// <value>The SAP destination.</value>
    public RfcDestination SAPDestination {
      get {
        return rfcDestination;
      }
    }

    /// <summary>
    /// Gets the name of the destination.
    /// </summary>
    /// <value>The name of the destination.</value>
    public string DestinationName {
      get {
        // The Name parameter is the destination name the factory builds, so it is also the key
        // under which this connection is cached.
        return (string)rfcDestination.Parameters[RfcConfigParameters.Name];
      }
    }

    /// <summary>
    /// Definition of all allowed SAP BAPIs
    /// </summary>
    private const string SAP_BAPI_TRANSACTION_ROLLBACK = "BAPI_TRANSACTION_ROLLBACK";
    private const string SAP_BAPI_TRANSACTION_COMMIT = "BAPI_TRANSACTION_COMMIT";


    /// <summary>
    /// Initializes a new instance of the <see cref="ICAL.Framework.SAP.SAPConnection" /> class.
    /// </summary>
    /// <param name="rfcDestination">Rfc destination.</param>
    public SAPConnection(RfcDestination rfcDestination) {
      this.rfcDestination = rfcDestination;
    }

    /// <summary>
    /// Gets the RFC function.
    /// </summary>
    /// <returns>The RFC function.</returns>
    /// <param name="bapiFunctionName">Bapi function name.</param>
    public IRfcFunction GetRFCFunction(string bapiFunctionName) {
      if (!string.IsNullOrEmpty(bapiFunctionName)) {
        // CreateFunction fetches the function metadata from the back end through the repository,
        // so an unknown name surfaces as a connector exception rather than a null return.
        IRfcFunction bapiFunction = rfcDestination.Repository.CreateFunction($"{bapiFunctionName}");
        if (bapiFunction != null) {
          return bapiFunction;
        }
      }
      // Null comes back for a null or empty name, so callers must check the result before invoking
      // it.
      return null;
    }

    /// <summary>
    /// Gets the repository.
    /// </summary>
    /// <returns>The repository.</returns>
    public RfcRepository GetRepository() {
      if (rfcDestination != null) {
        return rfcDestination.Repository;
      } else {
        return null;
      }
    }

    /// <summary>
    /// Rollbacks the RFC transaction.
    /// </summary>
    public bool RollbackWork() {
      bool result = false;
      if (rfcDestination != null) {
        RfcRepository repository = GetRepository();
        // The rollback and commit BAPIs run on the same destination as the work they close, so
        // they apply to the calls made through this connection.
        IRfcFunction bapiRollback = repository.CreateFunction($"{SAP_BAPI_TRANSACTION_ROLLBACK}");
        bapiRollback.Invoke(rfcDestination);
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Commits the RFC transaction.
    /// </summary>
    /// <returns>
    /// 'true' when commit is successful
    /// 'false' when commit is unsuccessful
    /// </returns>
    public bool CommitWork() {
      // True only means the commit function was invoked without throwing; its return structure is
      // not read here.
      bool result = false;
      if (rfcDestination != null) {
        RfcRepository repository = GetRepository();
        IRfcFunction bapiCommit = repository.CreateFunction($"{SAP_BAPI_TRANSACTION_COMMIT}");
        bapiCommit.Invoke(rfcDestination);
        result = true;
      }
      return result;
    }


    /// <summary>
    /// Gets the transaction.
    /// </summary>
    public RfcTransaction GetTransaction() {
      if (rfcDestination != null) {
        // The transaction is not tied to this destination; it is created only to signal that a
        // destination exists, and the caller submits it.
        return new RfcTransaction();
      } else {
        return null;
      }
    }

    /// <summary>
    /// Gets the transaction.
    /// </summary>
    /// <returns>The transaction.</returns>
    /// <param name="tid">Tid.</param>
    public RfcTransaction GetTransaction(RfcTID tid) {
      if (rfcDestination != null) {
        return new RfcTransaction(tid);
      } else {
        return null;
      }
    }
  }
}
