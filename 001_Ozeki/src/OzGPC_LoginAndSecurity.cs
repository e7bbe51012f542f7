/*
 * Renders an account's email, full name and phone number as rows. Each row has a read-only value
 * label, a hidden input box and a hidden warning icon; editable rows also get Edit and Cancel
 * buttons that call script functions with the row's label. Client actions arrive in
 * OnClientActionReceived, and one with ca=OnSubmit copies the input values onto a fork of the
 * account and raises OnSubmit. The control saves nothing itself; the subscriber decides what to
 * store. Element IDs are built from the field labels, so every label must be unique.
 */
using System;
using System.Collections.Generic;

namespace Ozeki{
    
    public class OzGPC_LoginAndSecurity : OzGPC_List{
        private OzGPC_Button _submitButton;
        private OzOzekiAccount _account;
        /// <summary>
        /// Input boxes keyed by field label; Dictionary.Add throws on a repeated label, and
        /// handleClientActionSubmit reads the full name and phone entries by these keys.
        /// </summary>
        private Dictionary<string, OzGPC_Input<string>> _inputFields;
        private const string labelEmail = "Email";
        private const string labelFullName = "Full name";
        private const string labelPhoneNumber = "Phone number";
        /// <summary>
        /// The constructor creates no field with this label, so _inputFields has no Password entry.
        /// </summary>
        private const string labelPassword = "Password";


        /// <summary>
        /// Every client action goes to the submit handler, which ignores any that is not
        /// ca=OnSubmit.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request){
            handleClientActionSubmit(request);
        }

        private void initSubmitButton(){
            _submitButton = new OzGPC_Button("Submit");
            _submitButton.AddClass("OzBlueControlButton");
            _submitButton.AddClass("OzControlButton");
            _submitButton.AddClass("submitButton");
            // The script type is set up before the function is assigned; ID is quoted into the
            // call, so the client function receives this control's element ID.
            _submitButton.JS.Script.InitScript(OzScriptType.OnClickAndReturnFalse);
            _submitButton.JS.Script.OnClick.Function = new OzJSFunction("collectData('" + ID + "')");
        }

        private void handleClientActionSubmit(OzHttpRequestParams request){
            // A missing ca parameter, or any value other than OnSubmit, leaves everything
            // unchanged.
            if (!request.RequestParamList.TryGetValue("ca", out var value)){
                return;
            }

            if (value != "OnSubmit"){
                return;
            }
            
            // Values are written to the object from _account.M.Fork() rather than to _account;
            // Page_LoginAndSecurity compares the fork with the account before changing it.
            var forkedAccount = _account.M.Fork() as OzOzekiAccount;

            // Name and phone come from the input boxes' current Value, looked up by label.
            forkedAccount.Name = _inputFields[labelFullName].Value;
            // Email is read-only: it keeps the account's value, whatever the client posts for it.
            forkedAccount.Email = _account.Email;
            forkedAccount.PhoneNumber = _inputFields[labelPhoneNumber].Value;
            
            CallOnSubmit(forkedAccount);
        }

        public event EventHandler<OzEventArgs<OzOzekiAccount>> OnSubmit;

        private void CallOnSubmit(OzOzekiAccount personalDetailsWithPassword){
            OnSubmit.Raise(this, new OzEventArgs<OzOzekiAccount>(personalDetailsWithPassword));
        }

        protected override List<OzHtmlHead> HeadElements(){
            var returnValue = base.HeadElements();
            returnValue.Add(new OzHtmlHead_CSS("LoginAndSecurity.css"));
            returnValue.Add(new OzHtmlHead_Script("LoginAndSecurity.js"));
            return returnValue;
        }

        public OzGPC_LoginAndSecurity(OzOzekiAccount account){
            _account = account;
            _inputFields = new Dictionary<string, OzGPC_Input<string>>();

            // isEditable false gives the Email row no Edit or Cancel button, but its text box is
            // still created and registered in _inputFields.
            Add(createField(labelEmail, account.Email,isEditable:false));
            Add(createField(labelFullName, account.Name));
            Add(createField(labelPhoneNumber, account.PhoneNumber));

            initSubmitButton();
            Add(_submitButton);

            ItemDistance = "5px";
            AddClass("loginDetailsContainer");
        }

        /// <summary>
        /// Each row is a horizontal list: a field column (title label, value line, hidden input)
        /// followed, when editable, by Edit and Cancel.
        /// </summary>
        private OzGPC createField(string label, string data, bool isPassword = false, bool isEditable = true){
            var returnValue = new OzGPC_List();
            if (isPassword){
                returnValue.Add(initPasswordField(label, data));
            }
            else{
                returnValue.Add(initDataField(label, data));
            }

            if(isEditable) returnValue.AddItems(initButtons(label));
            returnValue.Orientation = OzListItemType.Horizontal;
            returnValue.AddClass("loginDetails");

            return returnValue;
        }

        private OzGPC[] initButtons(string label){
            var editButton = new OzGPC_Button("Edit");
            // IDs come from the label: "Full name" gives "Full name_button" and "Full
            // name_cancel", matching "Full name_input", "Full name_label" and "Full
            // name_warningImage" in the same row.
            editButton.ID = label + "_button";
            editButton.AddClass("editButton");
            editButton.JS.Script.InitScript(OzScriptType.OnClickAndReturnFalse);
            // Edit and Cancel pass only the label to the client script, which can reach the row's
            // elements through these label-based IDs.
            editButton.JS.Script.OnClick.Function = new OzJSFunction("editOrSubmitData('" + label + "');");

            var cancelButton = new OzGPC_Button("Cancel");
            cancelButton.ID = label + "_cancel";
            cancelButton.AddClass("cancelButton");
            cancelButton.AddClass("OzRedControlButton");
            // Cancel starts with the hiddenField class, like the input box and the warning icon.
            cancelButton.AddClass("hiddenField");
            cancelButton.JS.Script.InitScript(OzScriptType.OnClickAndReturnFalse);
            cancelButton.JS.Script.OnClick.Function = new OzJSFunction("onCancelClick('" + label + "');");

            return new OzGPC[]{editButton, cancelButton};
        }

        /// <summary>
        /// Same layout as initDataField, but the value is shown by OzGPC_PasswordLabel and edited
        /// in an OzGPC_PasswordBox; the constructor never calls it.
        /// </summary>
        private OzGPC_List initPasswordField(string label, string data){
            var fieldLabel = new OzGPC_Label(label, "18px", true);
            var dataLabel = new OzGPC_PasswordLabel(data);
            var dataInputBox = new OzGPC_PasswordBox(label, data);
            dataLabel.ID = label + "_label";
            dataInputBox.ID = label + "_input";
            dataInputBox.AddClass("hiddenField");
            dataInputBox.AddClass("inputField");
            _inputFields.Add(label, dataInputBox);

            var returnValue = new OzGPC_List();
            returnValue.Add(fieldLabel);
            returnValue.Add(createloginDataList(label, dataLabel));
            returnValue.Add(dataInputBox);
            return returnValue;
        }

        private OzGPC_List initDataField(string label, string data){
            var fieldLabel = new OzGPC_Label(label, "18px", true);
            var dataLabel = new OzGPC_Label(data, "16px");
            var dataInputBox = new OzGPC_TextBox(label, data);
            dataLabel.ID = label + "_label";
            dataInputBox.ID = label + "_input";
            // The input box starts hidden, and the value label shows in its place.
            dataInputBox.AddClass("hiddenField");
            dataInputBox.AddClass("inputField");
            _inputFields.Add(label, dataInputBox);

            var returnValue = new OzGPC_List();
            returnValue.Add(fieldLabel);
            returnValue.Add(createloginDataList(label, dataLabel));
            returnValue.Add(dataInputBox);
            return returnValue;
        }

        private OzGPC_List createloginDataList(string label, OzGPC data){
            // Warning icon placed beside the value, hidden at first, with an ID that follows the
            // same label-based pattern.
            var dataChangedImage = new OzGPC_Image("OzIcon_Essentials/warning.svg");
            dataChangedImage.ID = label + "_warningImage";
            dataChangedImage.AddClass("dataChangedImage");
            dataChangedImage.AddClass("hiddenField");
            var list = new OzGPC_List();
            list.Add(data);
            list.Add(dataChangedImage);
            list.Orientation = OzListItemType.Horizontal;
            list.ItemDistance = "15px";
            return list;
        }
    }
}
