/*
 * Builds the license list panel by taking the grid from the admin view of OzLicenseCodeManager. It
 * titles the grid, adds an add-license button and a download button, clears its filter and shows
 * it at full width. The add button only navigates to the Activation page. The download button
 * starts a background job that fetches serial and activation codes.
 */
namespace Ozeki{
    [OzA_NiceTypeName("Licenses")]
    [OzA_Description("Check your eligibility")]
    [OzA_Icon("OzIcon_tech_support/015-email-2.svg")]
    public class OzGPC_Licenses : OzGPC_List{
        private OzGPC_Button buttonAddNewLicense;
        private OzGPC_Button buttonDownloadLicenses;


        public OzGPC_Licenses(){
            CSS.Box.Width = "100%";
            CSSUpdate();

            // Admin() must return an OzGPC_GWF<OzLicenseCode>; with as, any other type gives null
            // and the next line throws a NullReferenceException.
            var container = OzLicenseCodeManager.Instance.Admin() as OzGPC_GWF<OzLicenseCode>;
            container.CSS.Box.Height = "100%";
            container.CSSUpdate();

            createButtonAddNewLicense();
            createButtonDownloadLicense();

            var grid = container.Grid;
            grid.Display.SetTitleLabel("My license codes");
            grid.ActionsButtons.Add(buttonAddNewLicense);
            grid.ActionsButtons.Add(buttonDownloadLicenses);
            // The grid starts with no filter applied.
            grid.FilterManager.Filter.Clear();

            // Only the grid is added to this list, not the container around it.
            Add(grid);
        }

        private void createButtonAddNewLicense(){
            string encodedAppName = OzHttpUtility.UrlEncode(FenreRaAccount.Instance.AppName);
            string encodedPageName = OzHttpUtility.UrlEncode(FenreRaAccount.PageName_Activation);
            // Both parts are URL-encoded because the app name contains a space; the
            // NoCacheRandomString() result is appended after the query value.
            var relative = "/" + encodedAppName + "/?a=" + encodedPageName + OzCommonStrings.NoCacheRandomString();
            buttonAddNewLicense = new OzGPC_Button_Url(relative, "Add license code");
            buttonAddNewLicense.Class = "OzGreenControlButton OzControlButton";
        }

        private void disposebuttonAddNewLicense(){
            if (buttonAddNewLicense == null){
                return;
            }

            buttonAddNewLicense.Dispose();
            buttonAddNewLicense = null;
        }

        private void createButtonDownloadLicense(){
            buttonDownloadLicenses = new OzGPC_Button("Download my licenses");
            buttonDownloadLicenses.JS.OnClick += buttonDownloadLicenses_OnClick;
            buttonDownloadLicenses.Class = "OzBlueControlButton OzControlButton";
        }

        private void buttonDownloadLicenses_OnClick(object sender, OzAjaxUpdateArgs e){
            // The download runs as a background CPU job, so the click handler returns at once; the
            // null first argument and the app's LogSource go straight to
            // DownloadSerialAndActivationCodes.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_Subscriptions/buttonDownloadLicenses_OnClick",
                () => { OzLicenseActivator.DownloadSerialAndActivationCodes(null, FenreRaAccount.Instance.LogSource); });
        }

        private void disposeButtonDownloadLicense(){
            if (buttonDownloadLicenses == null)
                return;

            // Without JS there is no handler to detach, and the method returns before disposing
            // the button.
            if (buttonDownloadLicenses.JS == null)
                return;

            buttonDownloadLicenses.JS.OnClick -= buttonDownloadLicenses_OnClick;
            buttonDownloadLicenses.Dispose();
            buttonDownloadLicenses = null;
        }

        /// <summary>
        /// The download button's handler is detached and the button disposed before the base list
        /// is disposed.
        /// </summary>
        public override void Dispose(){
            disposeButtonDownloadLicense();
            base.Dispose();
        }
    }
}
