/*
 * Drives the sign-in page through the web host shared by the "web" test collection. Each test GETs
 * the page, posts form fields back with a button name, and then checks the returned HTML, a data
 * file the server wrote, or the tenant's audit store. SignIn and Press post back a page that was
 * returned earlier, so tests chain responses to carry the form state forward. NewVisit sets the
 * host's Cookie for one request only, so other requests on the shared host send no remember-me
 * cookie.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>004 JALSATOR_SolutionAccessControl on web/SignInExample.aspx, served by the web host; users in install/DemoTenant/Store/AccessControl.xml.</summary>
    [Collection("web")]
    public class SolutionAccessControlTests
    {
        private const string Page = "SignInExample.aspx";
        /// <summary>
        /// Injected by xunit as the collection fixture, so every test in this class talks to the
        /// same host instance.
        /// </summary>
        private readonly WebHost m_Host;
        public SolutionAccessControlTests(WebHost objHost) { m_Host = objHost; }

        /// <summary>
        /// str_Query is appended to the page name unchanged, so it must be empty or start with '?'.
        /// The same query is used for both the GET and the postback, so options such as remember=Y
        /// apply to the sign-in post.
        /// </summary>
        private string SignIn(string str_Query, string str_Login, string str_Password)
        {
            return m_Host.PostBack(Page + str_Query, m_Host.Get(Page + str_Query), new Dictionary<string, string>
            {
                { "Access$LoginUC$txtUserName", str_Login }, { "Access$LoginUC$txtPassword", str_Password }, { "Access$LoginUC$btnSignIn", "Sign in" }
            });
        }

        /// <summary>
        /// Always posts to the bare page without a query, carrying only the button and up to two
        /// fields. A field is added only when its name is non-null, and a second field with the
        /// same name overwrites the first in the dictionary.
        /// </summary>
        private string Press(string str_Page, string str_Button, string str_Field = null, string str_Value = null, string str_Field2 = null, string str_Value2 = null)
        {
            Dictionary<string, string> dctFields = new Dictionary<string, string> { { str_Button, "x" } };
            if (str_Field != null) dctFields[str_Field] = str_Value;
            if (str_Field2 != null) dctFields[str_Field2] = str_Value2;
            return m_Host.PostBack(Page, str_Page, dctFields);
        }

        private static string SessionIDOf(string str_Page)
        {
            // Returns the digits after "SessionID=" in the signed-in banner. When the page shows
            // no banner, the unmatched group's Value is an empty string.
            return System.Text.RegularExpressions.Regex.Match(str_Page, "Signed in: SessionID=([0-9]+)").Groups[1].Value;
        }

        /// <summary>A new visit holding only the remember-me cookie of the session, signing in.</summary>
        private string NewVisit(string str_SessionID)
        {
            // The cookie name is the remember-me prefix followed by the tenant name. Only the
            // session ID is sent, with no login fields posted, so any sign-in must come from the
            // cookie.
            m_Host.Cookie = "WELBEZA_REMEMBER_ME_DemoTenant=" + str_SessionID;
            // The finally block clears the cookie even when the request throws, so the cookie
            // cannot leak into later requests on the shared host.
            try { return m_Host.PostBack(Page + "?remember=Y", m_Host.Get(Page + "?remember=Y"), new Dictionary<string, string> { { "Access$LoginUC$btnSignIn", "Sign in" } }); }
            finally { m_Host.Cookie = null; }
        }

        [Fact]
        public void SignInWritesTheUserDataAndTheSessionValidates()
        {
            // Expects user 4101 and a positive session ID. It then checks the user's XML file
            // under the tenant's Data/4101 folder and confirms the language list preselects en-US.
            string str_Page = SignIn("", "jsmith", "Secret#1");
            Assert.Matches("Signed in: SessionID=[1-9][0-9]* UserID=4101", str_Page);
            Assert.Contains("<LOGINNAME>jsmith</LOGINNAME>", File.ReadAllText(Path.Combine(WebHost.RepoRoot, "install/DemoTenant/Data/4101/4101.xml")));
            Assert.Contains("<option selected=\"selected\" value=\"en-US\">English</option>", str_Page);
            Assert.Contains("<option value=\"de-DE\">German</option>", str_Page);
            Assert.Contains("Session valid: True", Press(str_Page, "btnValidate"));
        }

        [Fact]
        public void WrongPasswordIsRefusedAndThirdFailureLocksTheAccount()
        {
            // The first two wrong passwords are refused. The third reports a lock, with the
            // apostrophes HTML-encoded as &#39;, and after that even the correct password is
            // refused.
            Assert.Contains("Invalid login name or password.", SignIn("", "tlock", "wrong"));
            SignIn("", "tlock", "wrong");
            Assert.Contains("The account of &#39;tlock&#39; is locked.", SignIn("", "tlock", "wrong"));
            Assert.Contains("is locked.", SignIn("", "tlock", "Secret#5"));
        }

        [Fact]
        public void FailedSignInOfANameWithAmpersandIsAudited()
        {
            Assert.Contains("Invalid login name or password.", SignIn("", "smith&jones", "wrong"));
            // The audit text must start with the raw name, so the ampersand is stored unencoded in
            // the LOGDESCRIPTION element.
            Assert.Contains(Welbeza.AppServer.EntityStore.ForTenant("DemoTenant").GetEntities("AUDITLOG"),
                a => a["LOGDESCRIPTION"] != null && a["LOGDESCRIPTION"].InnerText.StartsWith("User login failure for user 'smith&jones'."));
        }

        [Fact]
        public void EmailModeAdmitsOnlyListedUsersOrGroupMembers()
        {
            // The first two calls refuse the same valid user, once for a users filter and once for
            // a groups filter. The third call shows that the same groups filter admits a different
            // user (4102).
            Assert.Contains("User jsmith is not allowed to sign in here.", SignIn("?mode=EMAIL&users=0106nobody", "jsmith", "Secret#1"));
            Assert.Contains("User jsmith is not allowed to sign in here.", SignIn("?mode=EMAIL&groups=01044201", "jsmith", "Secret#1"));
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4102", SignIn("?mode=EMAIL&groups=01044201", "mjones", "Secret#2"));
        }

        [Fact]
        public void ImpersonationSignsInTheNamedUserWithoutPassword()
        {
            // A plain GET with the impersonation flag signs in user 4106; no form fields are
            // posted.
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4106", m_Host.Get(Page + "?mode=EMAIL&Imp=Y&user=rimp"));
        }

        [Fact]
        public void RememberedSessionSignInChecksPasswordExpiry()
        {
            string str_SessionID = SessionIDOf(SignIn("?remember=Y", "pold", "Secret#7"));
            Assert.Contains("Signed in", Press(SignIn("", "pold", "Secret#7"), "Access$LoginUC$btnTerminate", "Access$LoginUC$txtPassword", "Secret#7"));
            string str_Expired = NewVisit(str_SessionID);
            Assert.Contains("The password has expired.", str_Expired);
            Assert.DoesNotContain("btnTerminate", str_Expired);
        }

        [Fact]
        public void ChangePasswordChecksTheOldOneAndThePolicy()
        {
            string str_Page = SignIn("", "lpark", "Secret#4");
            Assert.Contains("The old password is not correct.", Press(str_Page, "Access$LoginUC$btnSave", "Access$LoginUC$txtOldPassword", "bad", "Access$LoginUC$txtNewPassword", "Newer#44"));
            Assert.Contains("at least 6 characters", Press(str_Page, "Access$LoginUC$btnSave", "Access$LoginUC$txtOldPassword", "Secret#4", "Access$LoginUC$txtNewPassword", "abc"));
            Assert.Contains("Password changed", Press(str_Page, "Access$LoginUC$btnSave", "Access$LoginUC$txtOldPassword", "Secret#4", "Access$LoginUC$txtNewPassword", "Newer#44"));
            Assert.Contains("The old password is not correct.", Press(str_Page, "Access$LoginUC$btnSave", "Access$LoginUC$txtOldPassword", "Secret#4", "Access$LoginUC$txtNewPassword", "Other#55"));
            // Another program (a second host) reads the same store: the old password is refused there too.
            using (WebHost objOther = new WebHost())
                Assert.Contains("Invalid login name or password.", objOther.PostBack(Page, objOther.Get(Page), new Dictionary<string, string>
                {
                    { "Access$LoginUC$txtUserName", "lpark" }, { "Access$LoginUC$txtPassword", "Secret#4" }, { "Access$LoginUC$btnSignIn", "Sign in" }
                }));
        }

        [Fact]
        public void RememberedUserSignsInOnANewVisitAlsoAfterItsSessionWasTerminated()
        {
            // The cookie visit must resume the same session ID for user 4103. A fresh sign-in by
            // the same user is then refused as already active, and retyping the password with
            // terminate signs in again.
            string str_SessionID = SessionIDOf(SignIn("?remember=Y", "kdoe", "Secret#3"));
            Assert.Contains("Signed in: SessionID=" + str_SessionID + " UserID=4103", NewVisit(str_SessionID));
            string str_Refused = SignIn("", "kdoe", "Secret#3");
            Assert.Contains("already has an active session", str_Refused);
            string str_Retried = Press(str_Refused, "Access$LoginUC$btnTerminate", "Access$LoginUC$txtPassword", "Secret#3");
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4103", str_Retried);
            string str_Later = Press(str_Retried, "btnValidate");
            // Validation after the retry must no longer offer the terminate button.
            Assert.DoesNotContain("btnTerminate", str_Later);
            // None of the three pages may echo the password back.
            Assert.DoesNotContain("Secret#3", str_Refused + str_Retried + str_Later);
            // Even after the terminate, the old remembered cookie must still sign user 4103 in.
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4103", NewVisit(str_SessionID));
        }

        [Fact]
        public void AnotherUserSignsInOnARememberedVisitAndEndsTheRememberedSession()
        {
            // Sets the cookie of a remembered session belonging to a different user (4104) before
            // user 4103 signs in, and clears it in finally.
            m_Host.Cookie = "WELBEZA_REMEMBER_ME_DemoTenant=" + SessionIDOf(SignIn("?remember=Y", "lpark", "Secret#4"));
            string str_Page = SignIn("?remember=Y", "kdoe", "Secret#3");
            // Posts the returned page back with the password again plus the sign-in button; the
            // login name field is not resent.
            try { str_Page = m_Host.PostBack(Page + "?remember=Y", str_Page, new Dictionary<string, string> { { "Access$LoginUC$txtPassword", "Secret#3" }, { "Access$LoginUC$btnSignIn", "Sign in" } }); }
            finally { m_Host.Cookie = null; }
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4103", str_Page);
            // User 4104 must now be able to sign in fresh, without an active-session refusal.
            Assert.Matches("Signed in: SessionID=[0-9]+ UserID=4104", SignIn("", "lpark", "Secret#4"));
        }

        [Fact]
        public void EmailModeShowsNoLanguageList()
        {
            // Checks that the language dropdown's control id is absent from the EMAIL-mode page.
            Assert.DoesNotContain("ddlLanguage", m_Host.Get(Page + "?mode=EMAIL"));
        }
    }
}
