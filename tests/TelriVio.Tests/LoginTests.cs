/*
 * Exercises sign-in against the shared static server interface: connecting by password and by
 * SAML, changing a password, and the client-side password rules. Every test is in the "Server"
 * collection, so xUnit runs them one at a time rather than in parallel with other classes that use
 * the same static state. The constructor drops the loaded server data before each test. Dispose
 * disconnects and clears the SAML claim, so a password changed or a claim set in one test does not
 * reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BoardClientLibrary;
using BoardSAMLUtils;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using BoardUtilities;
using Xunit;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Log-in, change of password and the exit confirmation, as BoardLogin, ChangePasswordDialog and ExitConfirmationDialog call the server and the settings.</summary>
    [Collection("Server")]
    public class LoginTests : IDisposable
    {
        public LoginTests()
        {
            Server.Data = null; // each test starts from the data file
        }

        /// <summary>
        /// Claim is cleared as well as the connection, so the claim set by the SAML test is not
        /// carried into a later Connect.
        /// </summary>
        public void Dispose()
        {
            Server.Disconnect();
            Server.Claim = null;
        }

        /// <summary>
        /// Builds a host on localhost and stores the password through SetPassword; a later test
        /// reads it back with GetPassword after a clone and a settings-file round trip.
        /// </summary>
        private static HostDescription Host(string user, string password)
        {
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = user };
            host.SetPassword(password);
            return host;
        }

        [Fact]
        public void RightPasswordConnectsAndWrongPasswordIsRefused()
        {
            // The wrong password is tried as "Admin" and the right one as "admin". The test
            // expects the second to connect, so the lower-case name is accepted, and a refused
            // connect leaves IsConnected false.
            var error = Assert.Throws<BoardClientException>(() => Server.Connect(false, Host("Admin", "wrong")));
            Assert.Equal("Invalid user name or password.", error.Message);
            Assert.False(Server.IsConnected);

            var response = Server.Connect(false, Host("admin", "admin123"));
            Assert.True(Server.IsConnected);
            // The connect response carries the database list in this order and an OperationTimeout
            // of 30.
            Assert.Equal(new[] { "Sales", "Finance" }, response.AvailableDatabases);
            Assert.Equal(30, response.OperationTimeout);
        }

        [Fact]
        public void HostKeepsItsPasswordThroughCloneAndSettingsFile()
        {
            var folder = BoardSettings.BasePath;
            // Points the settings folder at a new temporary folder so Save and Load work on a
            // fresh file; the finally block restores the old folder even when an assertion fails.
            BoardSettings.BasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                var settings = new ClientSettings { Hosts = new[] { Host("Analyst", "analyst123") } };
                settings.Save(false);
                var loaded = ClientSettings.Load();
                // The password must survive both the file round trip and Cloner.Clone of the hosts
                // array, and the cloned host must still connect as Analyst.
                var host = Cloner.Clone(loaded.Hosts)[0];
                Assert.Equal("analyst123", host.GetPassword());
                Assert.True(Server.Connect(false, host).UserName == "Analyst");
            }
            finally
            {
                BoardSettings.BasePath = folder;
            }
        }

        [Fact]
        public void ChangePasswordNeedsTheOldOneAndReplacesIt()
        {
            Server.Connect(false, Host("Analyst", "analyst123"));
            // Both hashes are computed on the client with ComputePasswordHash, and ChangePassword
            // is given the old and the new hash, never the plain text.
            string newHash = BoardAuthenticationObject.ComputePasswordHash("analyst456");
            // A wrong old hash must be refused. The right one then replaces the password, and the
            // new hash appears in the connection's LastPasswords.
            Assert.Throws<BoardClientException>(() => Server.ChangePassword(BoardAuthenticationObject.ComputePasswordHash("nope"), newHash));
            Server.ChangePassword(BoardAuthenticationObject.ComputePasswordHash("analyst123"), newHash);
            Assert.Contains(newHash, Server.Connection.LastPasswords);
            Server.Disconnect();

            // After reconnecting, the old password is refused and the new one is accepted; the
            // constructor's data reset keeps this change out of the other tests.
            Assert.Throws<BoardClientException>(() => Server.Connect(false, Host("Analyst", "analyst123")));
            Server.Connect(false, Host("Analyst", "analyst456"));
        }

        [Fact]
        public void SamlResponseNamingAUserSignsHimIn()
        {
            // The request for a SAML host comes back as a string starting with the SAMLRequest=
            // parameter name.
            var request = Server.GetSAMLAuthRequest(new HostDescription { Host = "localhost", UseSAML = true });
            Assert.StartsWith("SAMLRequest=", request.SAMLRequest);

            // Builds a minimal base64 SAML 2.0 Response whose only content is the NameID, so the
            // user name alone decides whether validation passes.
            string Response(string user) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                "<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\"><saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"><saml:Subject><saml:NameID>" + user + "</saml:NameID></saml:Subject></saml:Assertion></samlp:Response>"));
            Assert.Throws<BoardClientException>(() => Server.ValidateSAMLResponse(Response("Nobody")));

            var host = new HostDescription { Title = "sso", Host = "localhost", UseSAML = true };
            // A SAML host with no Claim set cannot connect. The token validated for Analyst must
            // be stored in Server.Claim before Connect, which then signs in as Analyst.
            Assert.Throws<BoardClientException>(() => Server.Connect(false, host));
            Server.Claim = new SAMLEncryptedUserNameClaim { Token = Server.ValidateSAMLResponse(Response("Analyst")) };
            Assert.Equal("Analyst", Server.Connect(false, host).UserName);
        }

        /// <summary>
        /// Subclass that records each error text in Shown instead of displaying it, so the test can
        /// count the messages.
        /// </summary>
        private class RecordingSecurityService : SecurityService
        {
            public readonly List<string> Shown = new List<string>();

            protected override void ShowError(string text)
            {
                Shown.Add(text);
            }
        }

        [Fact]
        public void NewPasswordNeedsLettersDigitsEightCharactersAndNoRecentUse()
        {
            Server.Connect(false, Host("Analyst", "analyst123"));
            var security = new RecordingSecurityService();
            // Worked cases: abc12 has five characters, fewer than eight; abcdefgh has eight
            // letters but no digit; abcdefg1 meets both rules. Each failure records one error.
            Assert.False(security.CheckPasswordComplexityAndShowErrorMessage("abc12"));
            Assert.False(security.CheckPasswordComplexityAndShowErrorMessage("abcdefgh"));
            Assert.True(security.CheckPasswordComplexityAndShowErrorMessage("abcdefg1"));
            // analyst123 is Analyst's current password, so its hash counts as recently used and
            // records the third error. analyst789 was never used and records nothing, which gives
            // the count of 3.
            Assert.True(security.IsPasswordInsideLastUsedAndShowErrorMessage(BoardAuthenticationObject.ComputePasswordHash("analyst123")));
            Assert.False(security.IsPasswordInsideLastUsedAndShowErrorMessage(BoardAuthenticationObject.ComputePasswordHash("analyst789")));
            Assert.Equal(3, security.Shown.Count);
        }
    }
}
