/*
 * Shows either an account control for the account logged in on the current session or, when there
 * is none, a plain image. On each request IndexB records the session and swaps the content when
 * that session's account differs from the one shown. The control also listens to the manager's GUI
 * login and logout events and to the shown account's OnLogout, and reacts only for the session it
 * last served. _currentSession and _currentAccount are shared between the request path and these
 * handlers.
 */
using System;

namespace Ozeki{
    internal class OzGPC_OzekiAccountControl : OzGPC_Container{
        
        private OzOzekiAccount _currentAccount;
        private OzHttpSession _currentSession;

        public OzGPC_OzekiAccountControl(){
            subscibeSessionLoginEvents();
        }

        /// <summary>
        /// This runs before base.IndexB, so the base control works on content that already matches
        /// this request's session.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r){
            displayAccountForSession(r.Session);
            base.IndexB(r);
        }

        private void displayAccountForSession(OzHttpSession session){
            _currentSession = session;
            
            var sessionsAccount = OzOzekiAccountManager.Instance.FindAccount(session);

            // With no account, the old account subscription is dropped and the content becomes the
            // image; this happens on every such request, rebuilding the image each time.
            if (sessionsAccount == null){
                if (_currentAccount != null){
                    unsubscribeAccountEvents();
                    _currentAccount = null;
                }

                Content?.Dispose();
                Content = createOzekiImage();
                Refresh();
                return;
            }

            
            // Reference comparison: the same account object already shown needs no rebuild.
            if (sessionsAccount == _currentAccount){
                return;
            }

            // Unsubscribing before _currentAccount is reassigned is what detaches the old account;
            // after the assignment it can no longer be reached.
            if (_currentAccount != null){
                unsubscribeAccountEvents();
            }

            _currentAccount = sessionsAccount;
            subscribeAccountEvents();

            if (Content != null){
                Content.Dispose();
                Content = null;
            }

            Content = createAccountControl();
            Refresh();
        }

        private OzGPC createOzekiImage(){
            OzGPC image = new OzGPC_Image("OZEKI_App_image.svg");
            image.CSS.Box.MarginTop = "5px";
            image.CSSUpdate();
            return image;
        }

        private OzGPC createAccountControl(){
            return new OzGPC_AccountControl(_currentAccount);
        }

        private void subscribeAccountEvents(){
            if (_currentAccount == null){
                return;
            }
            
            _currentAccount.OnLogout += _currentAccount_OnLogout;
        }

        private void unsubscribeAccountEvents(){
            if (_currentAccount == null){
                return;
            }
            
            _currentAccount.OnLogout -= _currentAccount_OnLogout;
        }

        private void _currentAccount_OnLogout(object sender, EventArgs e){
            // Without a recorded session there is nothing to pass to CallOnGuiLogout.
            if (_currentSession == null || _currentAccount == null){
                return;
            }

            // The manager is told of the logout for this session before the content switches to
            // the image.
            OzOzekiAccountManager.Instance.CallOnGuiLogout(_currentAccount, _currentSession);
            Content?.Dispose();
            Content = createOzekiImage();
            _currentAccount = null;
            Refresh();
        }

        private void subscibeSessionLoginEvents(){
            OzOzekiAccountManager.Instance.OnGuiLogin += Instance_OnGuiLogin;
            OzOzekiAccountManager.Instance.OnGuiLogout += Instance_OnGuiLogout;
        }

        private void unSubscibeSessionLoginEvents(){
            OzOzekiAccountManager.Instance.OnGuiLogin -= Instance_OnGuiLogin;
            OzOzekiAccountManager.Instance.OnGuiLogout -= Instance_OnGuiLogout;
        }

        private void Instance_OnGuiLogout(object sender, OzEventArgs<OzOzekiAccount, OzHttpSession> e){
            if (_currentSession == null){
                return;
            }

            if (e.Item2 == null){
                return;
            }

            // Events for other sessions are ignored; the reference comparison ties this control to
            // the session of its latest request.
            if (_currentSession != e.Item2){
                return;
            }

            // The session is looked up again through FindAccount rather than taking the account
            // from e.Item1.
            displayAccountForSession(e.Item2);
        }

        private void Instance_OnGuiLogin(object sender, OzEventArgs<OzOzekiAccount, OzHttpSession> e){
            if (_currentSession == null){
                return;
            }

            if (e.Item2 == null){
                return;
            }

            if (_currentSession != e.Item2){
                return;
            }

            displayAccountForSession(e.Item2);
        }

        /// <summary>
        /// Detaches from the manager singleton, whose event lists would otherwise keep this control
        /// reachable.
        /// </summary>
        public override void Dispose(){
            unSubscibeSessionLoginEvents();
            unsubscribeAccountEvents();
            base.Dispose();
        }
    }
}
