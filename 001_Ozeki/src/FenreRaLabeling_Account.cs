/*
 * Supplies the branding, contact and description text for the account app as a lazily created
 * singleton; AppType ties it to FenreRaAccount, which passes this instance to its About page.
 */
using System;

namespace Ozeki{
    public class FenreRaLabeling_Account : FenreRaLabeling{
        private static FenreRaLabeling_Account _instance;

        public override string BrandName {
            get { return "OZEKI"; }
        }

        public override string ProductName {
            get { return "Account"; }
        }

        public override Type AppType {
            get { return typeof(FenreRaAccount); }
        }

        public override string Website {
            get { return "www.vendor.example"; }
        }

        public override string Email {
            get { return "info@vendor.example"; }
        }

        public override string ProductDescription {
            get { return "This app allows you to manage the account details of your Ozeki account."; }
        }

        private static readonly object _sync = new object();

        /// <summary>
        /// Same double-checked locking as FenreRaAccount.Instance; with the constructor private,
        /// this getter is the only way to obtain an instance.
        /// </summary>
        public static FenreRaLabeling_Account Instance{
            get{
                if (_instance == null){
                    lock (_sync){
                        if (_instance == null){
                            _instance = new FenreRaLabeling_Account();
                        }
                    }
                }

                return _instance;
            }
        }

        private FenreRaLabeling_Account(){
        }
    }
}
