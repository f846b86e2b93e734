using System;
using System.Diagnostics.Contracts;
using LoginApi.Interfaces;

namespace LoginGui.DataStructures
{
  /// <summary>
  /// An individual data structure containing information on the application to be verified
  /// </summary>
  public class ApplicationInfo : IApplicationInfo
  {
    #region Interface IApplicationInfo
    /// <summary> The application name </summary>
    public string ApplicationName { get; private set; }

    /// <summary> The application version </summary>
    public Version ApplicationVersion { get; private set; }

    /// <summary> Determines whether we display a login page, or simply check for updates </summary>
    public bool UseLoginPage { get; set; }

    /// <summary> Whether the app minimizes to the tray </summary>
    public bool MinimizeToTray { get; set; }

    /// <summary>
    /// A convienent override of the default ToString, used for diagnostic purposes
    /// </summary>
    /// <returns>
    /// A string which represents the information stored in this structure
    /// </returns>
    public override string ToString()
    {
      // For example "App version: 1.2 - login page disabled - minimize to tray" when the login
      // page is off and tray is on; the version text is never "not specified" for an instance
      // built by this constructor.
      return string.Format("{0} version: {1}{2}{3}",
        ApplicationName,
        ApplicationVersion != null ? ApplicationVersion.ToString() : "not specified",
        UseLoginPage ? string.Empty : " - login page disabled",
        MinimizeToTray ? " - minimize to tray" : string.Empty);
    }
    #endregion
    /// <summary>
    /// Constructor
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Thrown when no application name is passed in, or we're not provided an application version
    /// </exception>
    public ApplicationInfo(string applicationName, Version applicationVersion)
    {
      // Both checks throw ArgumentException, so a caller cannot tell a missing name from a missing
      // version by the exception type.
      if (string.IsNullOrWhiteSpace(applicationName))
      {
        throw new ArgumentException("Please provide a non-null, non-empty application name.");
      }
      if (applicationVersion == null)
      {
        throw new ArgumentException("Please provide a non-null application version.");
      }
      // Name and version are set only here and cannot change afterwards.
      ApplicationName = applicationName;
      ApplicationVersion = applicationVersion;
      // Defaults: the login page is shown and minimizing to the tray is off until a caller changes
      // them.
      UseLoginPage = true;
      MinimizeToTray = false;
    }
  }
}
