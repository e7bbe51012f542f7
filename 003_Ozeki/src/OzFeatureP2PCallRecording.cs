/*
 * Provides the call recording feature as a lazily created singleton that logs to its own file,
 * excluded from syslog. Initialization loads the OzConf_CallRecording object into the static
 * Config field. Starting the feature enables or disables the recording service according to
 * EnableCallRecording. The dependencies name the MyComputer and P2P features so that they are set
 * up first.
 */
using System.IO;

namespace Ozeki
{
  [OzA_NiceTypeName("P2P call recording")]
  public class OzFeatureP2PCallRecording : OzFeature
  {
    #region Public members
    /// <summary>
    /// Null until DoInitialize runs, yet DoStart, SaveConfig and the setup form all dereference it,
    /// so they require initialization first.
    /// </summary>
    public static OzConf_CallRecording Config;

    public static OzFeatureP2PCallRecording Instance
    {
      get
      {
        if (_instance == null)
          lock (_sync)
            if (_instance == null)
              _instance = new OzFeatureP2PCallRecording();

        return _instance;
      }
    }

    #endregion

    private static OzFeatureP2PCallRecording _instance;

    private static readonly object _sync = new object();

    #region Constructor

    private OzFeatureP2PCallRecording(): base()
    {
      this.setupLogging();
    }

    #endregion

    /// <summary>
    /// Logging
    /// </summary>
    private void setupLogging()
    {
      // The log source takes its name from the type's nice name, "P2P call recording".
      this.M.LogSource = OzLogSource.Create(this.EntityDescription.NiceTypeName);

      OzLogConsumerFile.CreateLogFile(this.M.LogSource, Path.Combine("P2P", "P2P call recording"));
      OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
    }

    /// <summary>
    /// Load configuration from the database
    /// </summary>
    protected override void DoInitialize()
    {
      this.loadConfig();
    }

    #region Save configuration to the database

    public static void SaveConfig()
    {
      OzConfigManager.Instance.UpdateItem(Config);
    }

    #endregion

    #region Load configuration from the database
    private void loadConfig()
    {
      bool isNew;

      Config = OzConfigManager.Instance.Select<OzConf_CallRecording>("Call recording", out isNew);
    }

    #endregion

    /// <summary>
    /// Features that should be initialized before the actual call recording feature
    /// </summary>
    protected override OzFeature[] DoGetDependencies()
    {
      return new OzFeature[] { OzFeatureMyComputer.Instance,  OzFeatureP2P.Instance };
    }

    protected override void DoStart()
    {
      // The flag is read when the feature starts, and EnableService does nothing if the service is
      // already in the requested state.
      OzCallRecordingService.Instance.EnableService(Config.EnableCallRecording);
    }

    protected override void DoStop()
    {
    }
  }
}
