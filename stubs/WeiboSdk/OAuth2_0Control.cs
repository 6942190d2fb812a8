// Stand-in of the Weibo SDK's OAuth2 sign-in control: no browser, it asks the token endpoint at once.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TalbeVo;

namespace WeiboSdk
{
    public class OAuth2_0Control : UserControl
    {
        public ClientOAuth2_0.LoginBack OAuthBack;
        public EventHandler OAuthBrowserNavigating;
        public EventHandler OAuthBrowserNavigated;
        public EventHandler OAuthBrowserCancelled;

        private bool started;

        public OAuth2_0Control()
        {
            // Sign-in starts on the next pass of the UI queue, after the page's own Loaded
            // handler has set OAuthBack.
            Loaded += (s, e) => Dispatcher.BeginInvoke(() => SignIn());
        }

        /// <summary>Asks the token endpoint for a token (once per control); OAuthBack gets the JSON reply on a worker thread.</summary>
        public void SignIn()
        {
            if (started)
            {
                return;
            }
            started = true;
            if (OAuthBrowserNavigating != null)
            {
                OAuthBrowserNavigating(this, EventArgs.Empty);
            }
            ClientOAuth2_0.RequestToken(new Dictionary<string, string>
            {
                { "client_id", ServiceData.AppKey },
                { "client_secret", ServiceData.AppSecret },
                { "grant_type", "authorization_code" },
                { "code", "signin" },
                { "redirect_uri", SdkData.RedirectUri }
            }, (code, json) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (OAuthBrowserNavigated != null)
                    {
                        OAuthBrowserNavigated(this, EventArgs.Empty);
                    }
                });
                if (OAuthBack != null)
                {
                    OAuthBack(code, json);
                }
            });
        }
    }
}
