/*
 * Holds the persisted call recording settings. OzFeatureP2PCallRecording loads them under the name
 * "Call recording" and saves them back after changes. Both properties are data members, so both
 * are serialized. The form attributes place them on the Recording tab, with the checkbox ordered
 * before the key text area.
 */
using System;

namespace Ozeki
{
  [OzA_NiceTypeName("Call recording")]
  [OzA_Description(@"To setup call recording, you need to setup the RSA public key.")]
  [OzA_FormHeader(DescriptionLabel = @"Call recording configuration used for recording voice calls, video calls, and chat dialogs.")]
  [System.Runtime.Serialization.DataContract(Name = "OzConf_CallRecording", Namespace = "Ozeki")]
  public class OzConf_CallRecording : OzConf
  {
    /// <summary>
    /// The base name given here matches the name that loadConfig passes to OzConfigManager.Select.
    /// </summary>
    public OzConf_CallRecording()
      : base("Call recording")
    {
    }

    #region Call recording form

    [System.Runtime.Serialization.DataMember]
    [OzA_Form("RSAKeyForCallRecording", After = "Enable recording", Label = "", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox), CSSStyle = "height:70px; width:350px", GroupBox = "Enable recording", TabPage = "Recording", Order = 9000, Description = @"You may enable call and coversation recording by checking the following checkbox.")]
    public bool EnableCallRecording { get; set; }

    /// <summary>
    /// Stored as free text; this class does not check that the value is an RSA public key.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    [OzA_Form("RSAKeyForCallRecording", Label = "RSA Public Key", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea), CSSStyle = "height:70px; width:350px", GroupBox = "Coversation recording", TabPage = "Recording", Order = 10000, Below = "Leave blank if unsure", Description = @"To enable conversation recording, please provide an RSA public key to encrypt recorded calls and conversations.")]
    public string RSAKeyForCallRecording { get; set; }

    #endregion
  }
}
