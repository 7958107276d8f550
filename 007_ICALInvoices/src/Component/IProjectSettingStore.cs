using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Manages project-wide settings, i.e. those settings that are valid throughout the entire project, as opposed
    /// to client-dependent settings (which are down in <see cref="ClientData"/>, then loaded with
    /// <see cref="LoadSettings(ICAL.ComponentAccess.IWorkdoc)"/>).
    ///
    /// =====USAGE OF SETTINGS OBJECTS IN SCRIPT MODULES=====
    /// => 1) Include 'ICAL.Invoices.Configuration' in your import clause
    /// => 2) Create members that hold casted instances of settings
    ///
    ///  using ICAL.Invoices.Data;
    ///
    ///  public class ...
    ///  {
    ///     private ISettings settings;
    ///     private ISettingsStoreColl ...;
    ///     private TextSettingsStore ...;
    /// 
    ///     OnInitialize()
    ///     {
    ///         Settings = SettingsStore.GetInstance(projectContext);
    ///         
    ///         // Typical: cast to type, although 'as' wouldn't throw error if it's not the right class
    ///         allSettings = (ISettingsStoreColl) Settings;
    ///         translations = Settings as TextSettingsStore;
    ///     }
    /// 
    ///     void ...
    ///     {
    ///         // get to know the emails' folders
    ///         string emailsPath = allSettings.GetValue("LocalPaths", "EmailsPath");
    /// 
    ///         // text from another section
    ///         string contactAddress = translations.GetValue("Email", "Error", "ContactAddress");
    /// 
    ///         // use types
    ///         MyComponent.AttachGarbagedEmail(contactAddress, path + FileName);
    ///     }
    /// </summary>
    /// <remarks>
    /// =====USAGE OF SETTINGS OBJECTS IN USEREXITS===== 
    /// => 1) In the UserEXit Script package, import Invoices.Component
    /// => 2) Create members that hold casted instances of settings
    /// 
    ///     IProjectSettingStore ProjectSettingStore;
    /// 
    ///     OpenReady()
    ///     {
    ///         ProjectSettingStore = ICAL.Invoices.Component.ProjectSettingStore.GetInstance(ProjectContext);
    ///     }
    /// 
    ///     UserExit SetReferenceForEntrySheet(...)
    ///     {
    ///         string text = ProjectSettingStore.GetText("Section", "ClientVatNumber");
    ///     }
    /// </remarks>
    /// <example>
    /// The first approach is to work with sections and their fields, e.g. the section
    ///
    /// [Email]
    /// ContactAddress=...
    ///
    /// i.e. the field "ContactAddress" in section "Email" is accessed via
    ///  
    /// <code>
    /// string value = SettingsStore.GetValue("Email", "ContactAddress");
    /// </code>
    ///
    /// This method is implemented in <see cref="ISettingStore.GetValue(string, string)"/>.
    /// </example>
    public interface IProjectSettingStore : ISettingStore
    {
        /// <summary>
        /// Gets client data object, if it has been loaded.
        /// </summary>
        ClientData ClientData { get; }

        /// <summary>
        /// Determines where to read the client ID from when the workdoc is passed.
        /// Defaults to true, i.e. contents from the <see cref="WorkdocStorageProcessor"/> are preferred.
        /// Set to false for LinkQueue and similar modules.
        /// </summary>
        bool ReadClientIDFromStorageField { get; set; }

        /// <summary>
        /// Forces the <see cref="WorkdocStorageProcessor"/> to reload <see cref="BaseSettings"/>
        /// in front of any download attempt.
        /// </summary>
        /// <see cref="BasicSettingsTimestamp"/>
        bool ReloadBasicSettingsPeriodically { get; set; }

        /// <summary>
        /// Timestamp of <see cref="BaseSettings"/> last load from DB.
        /// </summary>
        DateTime BasicSettingsTimestamp { get; }

        /// <summary>
        /// Loads settings for the client.
        /// </summary>
        /// <param name="clientId">Client's ID as declared in the portal.</param>
        /// <remarks>The client settings are loaded immediately and can be accessed without further work.</remarks>
        void LoadSettings(int clientId);

        /// <summary>
        /// Loads settings for the client, optionally setting <see cref="ReadClientIDFromStorageField"/> member.
        /// </summary>
        void LoadSettings(IWorkdoc workdoc = null);

        /// <summary>
        /// Returns the settings for the client.
        /// </summary>
        ClientData GetClientData(IWorkdoc workdoc);

        /// <summary>
        /// Stores the active store (type cast of the bass store) into the Storage table.
        /// </summary>
        void WriteStoreToStorageTable(IWorkdoc theWorkdoc);

        /// <summary>
        /// Connection string to the config database that is used.
        /// </summary>
        /// <remarks>Gets read from [Invoices]INI, usually.</remarks>
        string ConfigDBConnectionString { get; set; }

        /// <summary>
        /// Config database password in an encrypted string form.
        /// </summary>
        /// <remarks>Gets read from [Invoices]INI only if SAP is turned off, usually.</remarks>
        string ConfigDBEncryptedPassword { get; set; }

        /// <summary>
        /// Returns a collection of settings for all clients.
        /// </summary>
        /// <returns>Collection of <see cref="ClientData"/> objects.</returns>
        List<ClientData> GetClients();
    }
}
