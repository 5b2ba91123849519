using System;
using System.Text;

namespace BoardSAMLUtils
{
    /// <summary>A SAML sign-in request: the identity provider's address and the form body posted to it.</summary>
    public class SAMLAuthenticationRequest
    {
        public string IDP_URL { get; set; }
        /// <summary>URL-encoded form fields, e.g. "SAMLRequest=...".</summary>
        public string SAMLRequest { get; set; }
    }

    /// <summary>The server's token for a user signed in through SAML.</summary>
    public class SAMLEncryptedUserNameClaim
    {
        public string Token { get; set; }

        public string GetUserName()
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Token));
        }
    }
}
