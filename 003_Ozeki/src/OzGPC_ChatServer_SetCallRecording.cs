namespace Ozeki
{
  /// <summary>
  /// GPC element that contains the form
  /// to setup call recordings
  /// </summary>
  public class OzGPC_ChatServer_SetCallRecording : OzGPC_Container
  {
    private OzGPC_Button _setButton;
    private OzGPC_TextArea _publicKeyTextArea;

    public OzGPC_ChatServer_SetCallRecording()
    {
      this.CSS.Box.MarginTop = "5px";
      this.CSS.Box.MarginBottom = "5px";
      this.CSSUpdate();
    }

    public override void IndexB(OzHttpRequestParams r)
    {
      // The first request shows the introduction only; the next one swaps in the config form,
      // which then stays.
      if (!(this.Content is OzGPC))
        this.Content = this.CreateIntroduction();
      else if (_publicKeyTextArea == null)
        this.Content = this.CreateConfigGPC();

      // Refreshes the text area from the stored key each time the page is rendered, discarding
      // unsaved edits.
      if (this._publicKeyTextArea != null)
        this._publicKeyTextArea.Value = OzFeatureP2PCallRecording.Config.RSAKeyForCallRecording;
      base.IndexB(r);
    }

    /// <summary>
    /// Creates a UI component for explaining settings up conversation recording
    /// </summary>
    private OzGPC CreateIntroduction()
    {
      return new OzGPC_HtmlInclude(@"<h1>Setup conversation recording</h1>
                With conversation recording you can encrypt and store chat conversations on the directory server. Later on you can decrypt and read the
                stored messages by providing the correct private key. You can generate an RSA keypair below.<br><br>
                The conversation recording configuration form will be available once the chat service is enabled in the setup page.");
    }

    /// <summary>
    /// Creates the form for configuring conversation recording
    /// </summary>
    private OzGPC CreateConfigGPC()
    {
      var list = new OzGPC_List();
      list.Add(this.CreateIntroductionForConfig());
      list.Add(this.CreateTextAreaWithOK());
      return list;
    }

    /// <summary>
    /// Creates a bit of explanation aboujt setting up
    /// conversation recording
    /// </summary>
    private OzGPC CreateIntroductionForConfig()
    {
      return new OzGPC_HtmlInclude(@"<h1>Setup conversation recording</h1>To enable conversation recording, please generate an RSA key pair, then save the public key in the configuration form. Your generated private key can be used to decrypt chat messages stored on the directory server.");
    }

    /// <summary>
    /// Text area for inputting the public key and the ok button for setting it 
    /// </summary>
    private OzGPC CreateTextAreaWithOK()
    {
      var group = new OzGPC_List();
      group.ItemDistance = "5px";

      var subgroup = new OzGPC_List();
      subgroup.Orientation = OzListItemType.Horizontal;
      subgroup.CSS.Box.Width = "100%";
      subgroup.CSSUpdate();

      var publicKeyLabel = group.Add_Label("RSA Public Key:");
      publicKeyLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
      publicKeyLabel.CSS.Text.FontSize = "16px";
      publicKeyLabel.CSSUpdate();

      // The text area is created here but placed in the group later, above the hint and button
      // row.
      this._publicKeyTextArea = new OzGPC_TextArea();

      var hintLabel = subgroup.Add_Label("Leave blank if unsure");
      hintLabel.CSS.Color.Color = OzColorTranslator.FromHtml("#404040");
      hintLabel.CSSUpdate();
      this._setButton = subgroup.Add_Button("OK");
      this._setButton.Class = "OzGreenControlButton OzControlButton";
      // An auto left margin pushes the OK button to the right edge of the row.
      this._setButton.CSS.Box.MarginLeft = "auto";
      this._setButton.CSSUpdate();
      this._setButton.JS.OnClick += SetButton_OnClick;

      group.AddItems(this._publicKeyTextArea, subgroup);
      return group;
    }

    /// <summary>
    /// When setting the new public key for conversation recordings
    /// check that it is not empty,
    /// store it in the configuration
    /// and notify the user
    /// </summary>
    private void SetButton_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      // An empty value is ignored, so the key can never be cleared from this form.
      if (this._publicKeyTextArea == null || string.IsNullOrEmpty(this._publicKeyTextArea.Value))
        return;

      // Saving an unchanged key is skipped, and no alert is shown.
      if (OzFeatureP2PCallRecording.Config.RSAKeyForCallRecording == this._publicKeyTextArea.Value)
        return;

      OzFeatureP2PCallRecording.Config.RSAKeyForCallRecording = this._publicKeyTextArea.Value;
      OzFeatureP2PCallRecording.SaveConfig();
      e.Response.ExecuteInCurrentResponse("alert('Conversation recording successfully configured', 'Message');");
    }

    /// <summary>
    /// Clean up the GUIs
    /// </summary>
    public override void Dispose()
    {
      if (IsDisposed)
        return;

      // Checked again inside the lock so concurrent Dispose calls release the controls only once.
      lock (SYNC)
      {
        if (IsDisposed)
          return;


        if (this._setButton != null)
        {
          // Detaches the click handler before disposing so the button holds no reference back to
          // this form.
          if (this._setButton.JS != null)
            this._setButton.JS.OnClick -= SetButton_OnClick;
          this._setButton.Dispose();
          this._setButton = null;
        }

        if (this._publicKeyTextArea != null)
        {
          this._publicKeyTextArea.Dispose();
          this._publicKeyTextArea = null;
        }

        base.Dispose();
      }
    }
  }
}
