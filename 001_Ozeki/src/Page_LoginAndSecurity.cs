/*
 * Account-details page with a title and an OzGPC_LoginAndSecurity form for the given account. On
 * submit, the edited copy is logged and applied in a background job. Non-empty name or phone
 * changes are copied onto the account and sent to the web client together with the previous email
 * and password. A rejected update restores the old values and shows the error next to the title.
 */
namespace Ozeki{
    [OzA_NiceTypeName("Login and Security")]
    [OzA_Description("Edit login, name and mobile number")]
    [OzA_Icon("lock-locked.svg")]
    public class Page_LoginAndSecurity : Page_AccountDetailsSnapin{
        private OzOzekiAccount _account;
        private OzGPC_LoginAndSecurity _form;
        /// <summary>
        /// Kept so that a background update can anchor its error dialog to the title.
        /// </summary>
        private OzGPC_List title;

        /// <summary>
        /// Example: name "A" submitted as "B" with the phone unchanged sets changedSomething and
        /// calls UpdateDetails; on success UpdateItem stores the account, and on failure Name
        /// returns to "A".
        /// </summary>
        private void updateAccount(OzOzekiAccount loginDetails){
            var lastEmail = _account.Email;
            var lastPassword = _account.Password;
            var lastName = _account.Name;
            var lastPhoneNumber = _account.PhoneNumber;
            var changedSomething = false;
            
            
            // Empty values are skipped, so this form cannot clear a field.
            if (!string.IsNullOrEmpty(loginDetails.Name) && loginDetails.Name != _account.Name){
                changedSomething = true;
                _account.Name = loginDetails.Name;
            }

            if (!string.IsNullOrEmpty(loginDetails.PhoneNumber) && loginDetails.PhoneNumber != _account.PhoneNumber){
                changedSomething = true;
                _account.PhoneNumber = loginDetails.PhoneNumber;
            }

            // When nothing differs there is no server call and nothing is stored.
            if (!changedSomething){
                return;
            }

            string errorMessage;
            // The local record is stored only after the server accepts it; on failure the
            // in-memory account gets its old values back.
            if (OzOzekiAccount_WebClient.Instance.UpdateDetails(_account, lastEmail, lastPassword, out errorMessage)){
                OzOzekiAccountManager.Instance.UpdateItem(_account);
                return;
            }

            _account.Name = lastName;
            _account.PhoneNumber = lastPhoneNumber;
            OzGPC_ListDialog.ShowMessage(title, OzDialogType.Error, errorMessage);
        }


        protected override OzGPC CreateGPC(OzOzekiAccount account){
            _account = account;

            var returnValue = new OzGPC_List();
            returnValue.Add(addTitle());
            returnValue.Add(addForm());

            return returnValue;
        }

        private OzGPC addTitle(){
            title = new OzGPC_List();
            title.Orientation = OzListItemType.Vertical;
            title.CSS.Box.Margin = "0 auto";
            title.CSSUpdate();
            var logo = new OzGPC_Image("Ozeki3D.svg");
            logo.CSS.Box.Width = "64px";
            logo.CSSUpdate();
            title.Add(logo);
            var titleLabel = new OzGPC_Label("Personal details");
            titleLabel.CSS.Text.FontSize = "48px";
            titleLabel.CSS.Text.FontWeight = OzFontWeight.Light;
            titleLabel.CSS.Box.Padding = "20px";
            titleLabel.CSS.Color.Color = OzColor.Gray;
            titleLabel.CSSUpdate();
            title.Add(titleLabel);
            return title;
        }

        private OzGPC addForm(){
            var container = new OzGPC_List(){CSS ={Box ={Margin = "0 auto"}}};
            container.CSSUpdate();
            _form = new OzGPC_LoginAndSecurity(_account);
            _form.OnSubmit += _form_OnSubmit;
            container.Add(_form);
            return container;
        }

        private void _form_OnSubmit(object sender, OzEventArgs<OzOzekiAccount> e){
            var loginDetails = e.Item;

            OzLogger.Log(_account.M.LogSource, LogLevel.Trace, "Updating persinal details" + loginDetails);
            // The update runs off the request thread; updateAccount then works on _account and
            // title from the background job.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("Page_CreateAccount/form_OnSubmit", () => { updateAccount(loginDetails); });
        }

        /// <summary>
        /// The form is disposed before the base page.
        /// </summary>
        public override void Dispose(){
            disposeForm();
            base.Dispose();
        }

        private void disposeForm(){
            if (_form == null){
                return;
            }

            _form.Dispose();
            _form = null;
        }
    }
}
