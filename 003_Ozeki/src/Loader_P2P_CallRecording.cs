namespace Ozeki
{
  /// <summary>
  /// Enables the feature providing data recording for ChatServer
  /// </summary>
  public class Loader_P2P_CallRecording : OzLoader
  {
    public override void CreateTypes(object context)
    {
    }

    /// <summary>
    /// Create the call recording feature, that enables functionality for
    /// encrypting chat messages according to configured
    /// public key and RSA keypair
    /// </summary>
    public override void CreateFeatures(object context)
    {
      // Registers the singleton; this loader creates no types or apps.
      OzFeatureManager.Instance.Add(OzFeatureP2PCallRecording.Instance);
    }

    public override void CreateApps(object context)
    {
    }
  }
}
