/*
 * Keeps one shared, bindable store for the values the user enters across the activation and reset
 * steps. The step pages read from it and write to it through Instance. For example, step 02 reads
 * EmailOrPhoneNumber and stores the verified VerificationCode for the next page.
 */
using System;
using Prism.Mvvm;

namespace Fentadex.ViewModels.ActivationFlow
{
    public class ActivationFlowData : BindableBase
    {
        /// <summary>
        /// The field is volatile so that the lock-free first check in Instance sees a fully
        /// constructed object.
        /// </summary>
        private static volatile ActivationFlowData instance;
        private static readonly object sync = new Object();
        Boolean openedFromUrl;
        String emailOrPhoneNumber;
        String verificationCode;
        String password;
        String confirmPassword;

        private ActivationFlowData() { }
        public static ActivationFlowData Instance
        {
            get
            {
                // The check is done outside the lock so most reads skip locking, and repeated
                // inside it so two racing threads create only one object.
                if (instance == null)
                {
                    lock (sync)
                    {
                        if (instance == null)
                        {
                            instance = new ActivationFlowData();
                        }
                    }
                }

                return instance;
            }

        }

        public bool OpenedFromUrl
        {
            get { return openedFromUrl; }
            set { SetProperty(ref openedFromUrl, value); }
        }

        public String EmailOrPhoneNumber
        {
            get { return emailOrPhoneNumber; }
            set { SetProperty(ref emailOrPhoneNumber, value); }
        }

        public String VerificationCode
        {
            get { return verificationCode; }
            set { SetProperty(ref verificationCode, value); }
        }

        public String Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public String ConfirmPassword
        {
            get { return confirmPassword; }
            set { SetProperty(ref confirmPassword, value); }
        }

        /// <summary>
        /// Reset swaps in a new object and leaves this one as it is. Code that kept the old
        /// reference, or a binding to it, still sees the old values, so callers must read Instance
        /// again after a reset.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                instance = new ActivationFlowData();
            }
        }

    }
}
