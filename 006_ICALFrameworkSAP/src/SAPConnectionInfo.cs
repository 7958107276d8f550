using System.Collections.Generic;
using SAP.Middleware.Connector;

namespace ICAL.Framework.SAP {
  /// <summary>
  /// Sapconnection info.
  /// </summary>
  public class SAPConnectionInfo : IDestinationConfiguration {
    /// <summary>
    /// Holds the parameters by destination name; the connector reads them through GetParameters
    /// when it resolves a destination.
    /// </summary>
    Dictionary<string, RfcConfigParameters> dictDestinations;

    /// <summary>
    /// Occurs when configuration changed.
    /// </summary>
    public event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;

    /// <summary> 
    /// Initializes a new instance of the <see cref="SAPConnectionInfo"/> class.
    /// </summary>
    public SAPConnectionInfo() {
      dictDestinations = new Dictionary<string, RfcConfigParameters>();
    }

    /// <summary>
    /// Adds the modify destinations.
    /// </summary>
    /// <param name="destinationName">Destination name.</param>
    /// <param name="parms">Parms.</param>
    public void AddModifyDestinations(string destinationName, RfcConfigParameters parms) {
      // The change event is raised only for a name already present, and before the new parameters
      // are stored.
      if (dictDestinations.ContainsKey(destinationName) && ConfigurationChanged != null) {
        RfcConfigurationEventArgs eventArgs = new RfcConfigurationEventArgs(RfcConfigParameters.EventType.CHANGED, parms);
        ConfigurationChanged(destinationName, eventArgs);
      }
      dictDestinations[destinationName] = parms;
    }

    #region IDestinationConfiguration Implementation

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    /// <returns>The parameters.</returns>
    /// <param name="destinationName">Destination name.</param>
    public RfcConfigParameters GetParameters(string destinationName) {
      RfcConfigParameters parameters = new RfcConfigParameters();
      // TryGetValue overwrites the initial instance, so an unknown name returns null, which tells
      // the connector the destination does not exist.
      if (dictDestinations.TryGetValue(destinationName, out parameters)) {
        return parameters;
      }
      return null;
    }

    /// <summary>
    /// Changes the events supported.
    /// </summary>
    /// <returns><c>true</c>, if events supported was changed, <c>false</c> otherwise.</returns>
    public bool ChangeEventsSupported() {
      // True tells the connector to subscribe to ConfigurationChanged, which the update path
      // relies on.
      return true;
    }

    #endregion IDestinationConfiguration implementation

    /// <summary>
    /// Clears cache.
    /// </summary>
    public void ClearCache() {
      // Afterwards the dictionary is null, so any later add or lookup throws.
      dictDestinations = null;
    }

  }
}
