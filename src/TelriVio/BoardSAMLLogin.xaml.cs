using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using BoardSAMLUtils;
using mshtml;

namespace TelriVio
{
    /// <summary>
    /// Class that implements the user interface to interact with a SAML login.
    /// </summary>
    public partial class BoardSAMLLogin
    {
        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>The request.</value>
        /// <dat>03.09.2013</dat>
        private SAMLAuthenticationRequest SAMLRequest { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        /// <dat>03.09.2013</dat>
        public string SAMLResponse { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSAMLLogin"/>.
        /// </summary>
        /// <param name="samlReq">SAML request passed to the user interface control.</param>
        public BoardSAMLLogin(SAMLAuthenticationRequest samlReq)
        {
            // InitializeComponent must run first so that browser and closeBtn exist before the
            // handler is attached and navigation starts.
            this.InitializeComponent();
            this.SAMLRequest = samlReq;
            // Attached before Navigate so that the first page load, which may already carry the
            // response, is not missed.
            this.browser.LoadCompleted += new LoadCompletedEventHandler(this.browser_LoadCompleted);

            // The request string is posted as the raw form body, so it must already be URL-encoded
            // as field=value pairs.
            byte[] postdata = System.Text.Encoding.UTF8.GetBytes(this.SAMLRequest.SAMLRequest);
            string header = "Content-Type: application/x-www-form-urlencoded" + Environment.NewLine;
            // Posting into "_self" keeps every redirect of the identity provider inside this
            // control, where LoadCompleted can inspect each page.
            this.browser.Navigate(this.SAMLRequest.IDP_URL, "_self", postdata, header);
        }

        /// <summary>
        /// Handles the LoadCompleted event of the Browser control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Pages that are not HTML, or loads that failed, leave Document null; they are skipped
            // and the next load is awaited.
            if (this.browser.Document == null)
            {
                return;
            }

            IHTMLDocument3 objDoc = this.browser.Document as IHTMLDocument3;
            IHTMLElementCollection objCollection = objDoc.getElementsByTagName("input");

            foreach (IHTMLElement element in objCollection)
            {
                // The response is taken from the first input named SAMLResponse; the page is read,
                // never submitted, so the post it was aimed at is not sent.
                if (element.getAttribute("name", 0) == "SAMLResponse")
                {
                    this.SAMLResponse = element.getAttribute("value", 0);
                    // Unhooked before closing so that later loads cannot overwrite the captured
                    // response or raise the close click again.
                    this.browser.LoadCompleted -= this.browser_LoadCompleted;
                    // The collapsed button is clicked in code so that whoever listens to its Click
                    // learns that SAMLResponse is now set.
                    this.closeBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    this.browser.IsEnabled = false;
                }
            }
        }
    }
}
