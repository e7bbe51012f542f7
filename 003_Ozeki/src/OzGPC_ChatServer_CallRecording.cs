using System.Collections.Generic;

namespace Ozeki
{
  /// <summary>
  /// User interface element/component for setting up the call recording
  /// to be used on the directory server GUI
  /// </summary>
  public class OzGPC_ChatServer_CallRecording : OzGPC_SplitContainer
  {
    /// <summary>
    /// Create a vertically splittable interface
    /// with the set call recording button on the top
    /// and the callrecordings on the bottom
    /// </summary>
    public OzGPC_ChatServer_CallRecording() : base(1, OzOrientation.Vertical)
    {
      this.CSS.Box.Width = "100%";
      this.CSSUpdate();

      // The form is the top pane; the key generator and recordings tabs fill the bottom pane.
      var top = new OzGPC_ChatServer_SetCallRecording();

      var bottom = this.CreateRecordingTabs();
      SetupSplitter(top, bottom);
    }

    private OzGPC CreateRecordingTabs()
    {
      var tabs = new OzGPC_TabControl();
      tabs.CSS.Box.Width = "100%";
      // Flex 1 lets the tab control take the remaining height of its pane.
      tabs.CSS.Box.Flex = "1";
      tabs.CSSUpdate();

      var keysHeader = OzGPC_Image.CreateIconWithName("Encryption_top_menu.svg", "RSA keys");
      tabs.AddTab(keysHeader, new OzGPC_RSAKeyGenerator());

      var recodingsHeader = OzGPC_Image.CreateIconWithName("MessageSettings_top_menu.svg", "Recordings");
      tabs.AddTab(recodingsHeader, OzRecordedConversationManager.Instance.Admin());

      return tabs;
    }

    private void SetupSplitter(OzGPC top, OzGPC bottom)
    {
      // gradient with 3 stops
      var startGradient = OzColorTranslator.FromHtml("#f1f3f6");
      var middleGradient = OzColorTranslator.FromHtml("#d6e1f5");

      // The first and last stops share a colour and the middle is darker, so the separator shades
      // toward its centre.
      var start = new OzGradientColor(startGradient, 0);
      var middle = new OzGradientColor(middleGradient, 50);
      var end = new OzGradientColor(startGradient, 100);

      this.SetContent(1, top);
      this.SetContent(2, bottom);
      // Separator 1 lies between content slots 1 and 2 and is 9 pixels wide.
      this.SetSeparatorSize(1, 9);
      this.SetSeparatorColor(1, new OzLinearGradient(OzGradientDirection.LeftToRight,
        new List<OzGradientColor>() { start, middle, end}));
      // The panes split 40 to 60, top to bottom.
      this.SetRanges(new int[] { 40, 60 }, true);
    }
  }
}
