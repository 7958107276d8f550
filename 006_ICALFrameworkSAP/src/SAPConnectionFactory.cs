using System;
using System.Text;
using ICAL.Framework.Settings;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using ICAL.Framework.Util;
using SAP.Middleware.Connector;

namespace ICAL.Framework.SAP {
  /// <summary>
  /// SAPConnection factory.
  /// </summary>
  public class SAPConnectionFactory {
    private const string SAPSYSTEM = "SAP";
    private const string APPLICATIONSERVER = "ApplicationServer";
    private const string GROUPNAME = "GroupName";
    private const string PASSWORD = "Password";
    private const string ENCRYPTEDPASSWORD = "EncryptedPassword";
    private const string LANGUAGE = "Language";
    private const string MESSAGESERVER = "MessageServer";
    private const string SYSTEMNUMBER = "SystemNumber";
    private const string SYSTEMNAME = "SystemName";
    private const string USERID = "UserID";
    private const string CLIENT = "Client";
    private const string USER = "User";

    private IPasswordDecrypter passwordDecrypter;
    private ISettingStore settings;
    private Dictionary<string, ISAPConnection> sapConnections;
    /// <summary>
    /// Shared by all factory instances because the connector accepts one registered destination
    /// configuration, which every factory feeds.
    /// </summary>
    static private SAPConnectionInfo sapConnectionInfo = null;
    static private readonly object sapConnectionInfoLock = new object();
    
    /// <summary>
    /// Gets or sets the password decrypt.
    /// </summary>
    /// <value>The password decrypt.</value>
    public IPasswordDecrypter PasswordDecrypter {
      get {
        return passwordDecrypter;
      }
      set {
        this.passwordDecrypter = value;
      }
    }

    /// <summary>
    /// Class static constructor
    /// </summary>
    static SAPConnectionFactory() {
      sapConnectionInfo = new SAPConnectionInfo();
      // Registration happens once per process when the type is first used, before any destination
      // is looked up by name.
      RegisterSAPConfiguration();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ICAL.Framework.SAP.SAPConnectionFactory" /> class.
    /// </summary>
    /// <param name="settings">Settings.</param>
    /// <param name="passwordDecrypter">Password decrypt.</param>
    public SAPConnectionFactory(ISettingStore settings, IPasswordDecrypter passwordDecrypter) {
      this.settings = settings;
      sapConnections = GetSAPConnectionCache();
      this.PasswordDecrypter = passwordDecrypter;
    }

    /// <summary>
    /// Gets the password.
    /// </summary>
    /// <returns>The password.</returns>
    public virtual string GetPassword() {

      String password = settings.GetStringSetting(SAPSYSTEM, PASSWORD, null);
      // A plain Password setting takes precedence; EncryptedPassword is read only when Password is
      // null or empty.
      if (string.IsNullOrEmpty(password) &&
        !(string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, ENCRYPTEDPASSWORD, null)))) {
        password = settings.GetStringSetting(SAPSYSTEM, ENCRYPTEDPASSWORD, null);
        password = DecryptPassword(password);
      }
      return password;
    }

    /// <summary>
    /// Decrypt encrypted password
    /// </summary>
    /// <param name="encryptedPassword">Encrypted password</param>
    /// <returns>Decrypted password</returns>
    protected string DecryptPassword(string encryptedPassword)
    {
      if (this.PasswordDecrypter != null)
      {
          return this.PasswordDecrypter.DecryptPassword(encryptedPassword);
      }

      // With no decrypter set, the stored value is passed through unchanged as the password.
      return encryptedPassword;
    }

    /// <summary>
    /// Gets the SAP connection
    /// </summary>
    /// <returns>The SAPConnection object</returns>
    /// <exception cref="SAPConfigurationParameterMissingException">If the SAP config parameters are not found in configuration.</exception>
    public ISAPConnection GetSAPConnection() {
      // SystemName, Client and UserID are required because together they form the destination name
      // and cache key.
      if (string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, SYSTEMNAME, null))
        || string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, CLIENT, null))
        || string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, USERID, null))) {
        StringBuilder msgException = new StringBuilder("Missing mandatory parameters: ");
        if (string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, SYSTEMNAME, null))) {
          msgException.Append("[SYSID] : SystemName ");
        }
        if (string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, CLIENT, null))) {
          msgException.Append("[CLIENT] : Client ");
        }
        if (string.IsNullOrEmpty(settings.GetStringSetting(SAPSYSTEM, USERID, null))) {
          msgException.Append("[USER] : UserID ");
        }
        throw new SAPConfigurationParameterMissingException(msgException.ToString());
      }

      // Example: SystemName "PRD", Client "100", UserID "BATCH" give "PRDClient100UserBATCH", so
      // each system, client and user gets its own destination.
      string destinationName = settings.GetStringSetting(SAPSYSTEM, SYSTEMNAME, null) + CLIENT
        + settings.GetStringSetting(SAPSYSTEM, CLIENT, null) + USER
        + settings.GetStringSetting(SAPSYSTEM, USERID, null);

      return FindSAPConnection(destinationName);
    }

    /// <summary>
    /// Read Configuration from Settings
    /// </summary>
    /// <param name="destinationName">Destination name</param>
    /// <returns>Return SAP RfcConfigParameters</returns>
    private RfcConfigParameters ReadConfigurationFromSettings(string destinationName) {
      RfcConfigParameters sapConfigInfo = new RfcConfigParameters();
      // Settings that are absent are added as null values; the connector decides which combination
      // of server keys it needs.
      sapConfigInfo.Add(RfcConfigParameters.GroupName, settings.GetStringSetting(SAPSYSTEM, GROUPNAME, null));
      sapConfigInfo.Add(RfcConfigParameters.Client, settings.GetStringSetting(SAPSYSTEM, CLIENT, null));
      sapConfigInfo.Add(RfcConfigParameters.AppServerHost, settings.GetStringSetting(SAPSYSTEM, APPLICATIONSERVER, null));
      sapConfigInfo.Add(RfcConfigParameters.MessageServerHost, settings.GetStringSetting(SAPSYSTEM, MESSAGESERVER, null));
      sapConfigInfo.Add(RfcConfigParameters.SystemNumber, settings.GetStringSetting(SAPSYSTEM, SYSTEMNUMBER, null));
      sapConfigInfo.Add(RfcConfigParameters.SystemID, settings.GetStringSetting(SAPSYSTEM, SYSTEMNAME, null));
      sapConfigInfo.Add(RfcConfigParameters.Language, settings.GetStringSetting(SAPSYSTEM, LANGUAGE, null));
      sapConfigInfo.Add(RfcConfigParameters.User, settings.GetStringSetting(SAPSYSTEM, USERID, null));
      sapConfigInfo.Add(RfcConfigParameters.Password, GetPassword());
      sapConfigInfo.Add(RfcConfigParameters.Name, destinationName);

      return sapConfigInfo;
    }

    /// <summary>
    /// Synchronized method to find the SAP Connection
    /// </summary>
    /// <param name="destinationName">Destination name</param>
    /// <returns>SAPConnection</returns>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private ISAPConnection FindSAPConnection(string destinationName) {
      ISAPConnection sapConnection = null;
      bool isSAPConnectionAlive = false;

      // The cache is never null after construction, so this returns the same dictionary.
      sapConnections = GetSAPConnectionCache();
      if (sapConnections.TryGetValue(destinationName, out sapConnection)) {
        try {
          // A cached connection is reused only after a successful ping; any failure evicts it and
          // a new destination is built.
          sapConnection.SAPDestination.Ping();
          isSAPConnectionAlive = true;
        } catch (Exception) {
          isSAPConnectionAlive = false;
          RemoveSAPConnection(destinationName);
        }
      }
      if (!isSAPConnectionAlive) {
        RfcConfigParameters sapConfigInfo = ReadConfigurationFromSettings(destinationName);
        //Add/Modify the destination with configuration parameters
        lock (sapConnectionInfoLock) {
          sapConnectionInfo.AddModifyDestinations(destinationName, sapConfigInfo);
        }
        //Retrieve the nw destination with the configuration info 
        RfcDestination sapDestination = GetDestination(destinationName);
        if (sapDestination != null) {
          sapConnection = new SAPConnection(sapDestination);
          // The dictionary Add throws on a duplicate key, which cannot happen here because a
          // failed ping has already removed the entry.
          AddSAPConnection(sapConnection);
        }
      }
      return sapConnection;
    }

    /// <summary>
    /// Gets the destination.
    /// </summary>
    /// <returns>The destination.</returns>
    /// <param name="destinationName">Destination name.</param>
    private RfcDestination GetDestination(string destinationName) {
      RfcDestination rfcDestination = (RfcDestination)RfcDestinationManager.GetDestination(destinationName);
      //Check connection to the destination
      rfcDestination.Ping();
      return rfcDestination;
    }

    /// <summary>
    /// Adds the SAP connection to dictionary
    /// </summary>
    /// <param name="sapConnection">SAPConnection object to be added to dictionary.</param>
    private void AddSAPConnection(ISAPConnection sapConnection) {
      sapConnections = GetSAPConnectionCache();
      sapConnections.Add(sapConnection.DestinationName, sapConnection);
    }

    /// <summary>
    /// Removes the SAP connection from dictionary.
    /// </summary>
    /// <param name="destinationName">Destination name.</param>
    private void RemoveSAPConnection(string destinationName) {
      sapConnections = GetSAPConnectionCache();
      sapConnections.Remove(destinationName);
    }

    /// <summary>
    /// Gets the SAP connection cache
    /// </summary>
    /// <returns>Return the dictionary of SAPConnection</returns>
    private Dictionary<string, ISAPConnection> GetSAPConnectionCache() {
      if (sapConnections == null) {
        // Only the constructor assigns the result to the field.
        return new Dictionary<string, ISAPConnection>();
      }
      return sapConnections;
    }

    /// <summary>
    /// Clear all the cached SAP connections, will be used for settings from web.config changes on the fly.
    /// </summary>
    public void ClearSAPConnections() {
      // Clears only live connections; the registered parameters stay and are refreshed on the next
      // rebuild.
      sapConnections.Clear();
    }

    /// <summary>
    /// Registers the SAP configuration for new connections
    /// </summary>
    public static void RegisterSAPConfiguration() {
      if (sapConnectionInfo != null) {
        RfcDestinationManager.RegisterDestinationConfiguration(sapConnectionInfo);
      }
    }

    /// <summary>
    /// UnRegisters the SAP configuration to stop new connections to SAP.
    /// </summary>
    public static void UnregisterSAPConfiguration() {
      if (sapConnectionInfo != null) {
        RfcDestinationManager.UnregisterDestinationConfiguration(sapConnectionInfo);
      }
    }

  }
}
