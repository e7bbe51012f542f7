/*
 * Registers the peer-to-peer Android chat-notification feature singleton with the feature manager
 * when features are created.
 */
using Ozeki.Platform.Ext.Android;

namespace Ozeki.Droid
{
    class Loader_P2PAndroid : OzLoader
    {
        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureP2PAndroid.Instance);
        }
    }
}
