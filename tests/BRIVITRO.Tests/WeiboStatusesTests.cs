/*
 * Covers sign-in, posting, timelines, comments, favourites and search through TestPhone.Request,
 * and checks how a kept account is written to isolated storage. Send returns success and the
 * parsed result as a pair without asserting, so tests can check failures as well as successes.
 * Login drives XAuthLogin in OAuth1 mode after copying the server's RSA modulus and exponent into
 * ServiceData, then pumps the UI queue until its callback fires. Token issues an access token for
 * a named user. Each test sets the process-wide NetEngine.ifOAuth2 flag itself, and only
 * SignInThenVerify restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using NetDefine;
using Server;
using TalbeVo;
using TalbeVo.Model.JObjectDefine;
using Xunit;

namespace BRIVITRO.Tests
{
    /// <summary>The Weibo layer's sign-in, statuses, timelines and comments, through NetEngine as a caller uses it.</summary>
    public class WeiboStatusesTests
    {
        /// <summary>Sends one request and waits for the parsed reply: success and the result.</summary>
        static KeyValuePair<bool, object> Send(ServiceType type, CmdBase cmd, DataType dataType = DataType.XML)
        {
            bool ok;
            object result = TestPhone.Request(type, cmd, out ok, dataType);
            return new KeyValuePair<bool, object>(ok, result);
        }

        /// <summary>XAuthLogin in OAuth1 mode, as a caller signs in: success, the error code.</summary>
        static KeyValuePair<bool, string> Login(string user, string password)
        {
            TestPhone.Ensure();
            StandInServer server = PhoneHost.Phone.Server;
            // The server's key is copied into ServiceData before signing in, so the login and the
            // server work from the same modulus and exponent.
            ServiceData.RsaN = server.InnerKeyModulus;
            ServiceData.RsaE = server.InnerKeyExponent;
            bool ok = false;
            string code = "";
            ManualResetEvent done = new ManualResetEvent(false);
            // The callback records the outcome before setting done, so ok and code are final once
            // done is seen.
            new NetEngine().XAuthLogin(user, password, false, (success, errCode, message) => { ok = success; code = errCode; done.Set(); });
            // The reply's models notify through the UI queue: run it while waiting.
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            // done is polled without blocking, and the loop stops after twenty seconds even if the
            // callback never came.
            while (!done.WaitOne(0) && DateTime.UtcNow < until)
            {
                // Each pass lets queued UI work run for a bounded time before done is checked
                // again.
                System.Windows.PhoneRuntime.PumpUntilIdle(TimeSpan.FromMilliseconds(20), TimeSpan.FromMilliseconds(100));
            }
            // Fails the test if the callback never arrived, rather than returning the initial
            // false and empty code.
            Assert.True(done.WaitOne(0));
            return new KeyValuePair<bool, string>(ok, code);
        }

        static string Token(string user)
        {
            TestPhone.Ensure();
            return PhoneHost.Phone.Server.IssueToken("sina", user);
        }

        [Fact]
        public void SignInThenVerify()
        {
            TestPhone.Ensure();
            bool oauth2 = NetEngine.ifOAuth2;
            NetEngine.ifOAuth2 = false;
            try
            {
                // A random six-character suffix gives a fresh user name on every run, so this
                // sign-in is always the first for that name.
                string name = "Heron " + Guid.NewGuid().ToString("N").Substring(0, 6);
                Assert.True(Login(name, "reed-7").Key);
                // A successful sign-in leaves the name and a non-empty GSID in DataMgr.
                Assert.Equal(name, DataMgr.getInstance().CurrentUsername);
                Assert.NotEqual("", DataMgr.getInstance().CurrentGSID);

                // After sign-in in OAuth1 mode a null cmd is accepted, and the reply must name the
                // user just signed in.
                KeyValuePair<bool, object> verify = Send(ServiceType.VERIFY_CREDENTIALS, null);
                Assert.True(verify.Key);
                Assert.Equal(name, Assert.IsType<User>(verify.Value).ScreenName);

                // The same name with a different password must fail and report the error code
                // "40309".
                Assert.Equal(new KeyValuePair<bool, string>(false, "40309"), Login(name, "other"));
            }
            finally
            {
                NetEngine.ifOAuth2 = oauth2;
            }
        }

        [Fact]
        public void KeptAccountHoldsNoPlainPassword()
        {
            TestPhone.Ensure();
            // AutoSave is set so SaveJsonAccount writes this user, and LPW holds the password text
            // the file must not contain.
            JUser user = new JUser { LID = "Tern Keeper", LPW = "harbour-93", AutoSave = true, accessToken = "t", accessTokenSecrect = "s" };
            DataMgr.getInstance().SaveJsonLoginUser(user, false);
            try
            {
                DataMgr.getInstance().SaveJsonAccount();
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (StreamReader kept = new StreamReader(store.OpenFile("JsonAccount.dat", FileMode.Open)))
                {
                    // Reads the whole kept file and checks that the password does not appear as
                    // plain text.
                    Assert.DoesNotContain("harbour-93", kept.ReadToEnd());
                }
            }
            finally
            {
                // AutoSave is cleared and the users are dropped before saving again, so the
                // rewritten file no longer holds this account; saving first would keep it.
                user.AutoSave = false;
                DataMgr.getInstance().ClearTempUsers();
                DataMgr.getInstance().ClearTempData();
                DataMgr.getInstance().SaveJsonAccount();
            }
        }

        [Fact]
        public void VerifyWithoutACmdInOAuth2IsAnsweredAsAFailure()
        {
            NetEngine.ifOAuth2 = true;
            // In OAuth2 mode a null cmd carries no token, and the reply must come back as a failed
            // ErrorRes rather than throwing.
            KeyValuePair<bool, object> verify = Send(ServiceType.VERIFY_CREDENTIALS, null);
            Assert.False(verify.Key);
            Assert.IsType<ErrorRes>(verify.Value);
        }

        [Fact]
        public void StatusWithoutTextReadsAsNone()
        {
            // The XML has an id but no text element, and Text stays null rather than becoming an
            // empty string.
            Status status = (Status)new XmlSerializer(typeof(Status)).Deserialize(new StringReader("<status><id>7</id></status>"));
            Assert.Null(status.Text);
        }

        [Fact]
        public void PostedStatusIsInTheHomeTimelineInXmlAndJson()
        {
            NetEngine.ifOAuth2 = true;
            string token = Token("Finch Reader");
            Assert.True(Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "river at dusk", acessToken = token }).Key);

            KeyValuePair<bool, object> xml = Send(ServiceType.FRIENDS_TIMELINE, new NormalMessages { _count = "5", acessToken = token });
            // The message shows the server's ErrInfo when the reply is an error and is null
            // otherwise.
            Assert.True(xml.Key, (xml.Value as ErrorRes)?.ErrInfo);
            // The timeline is newest first, so index 0 is the status just posted.
            Assert.Equal("river at dusk", Assert.IsType<Statuses>(xml.Value).Status[0].Text);

            KeyValuePair<bool, object> json = Send(ServiceType.FRIENDS_TIMELINE, new NormalMessages { _count = "5", acessToken = token }, DataType.JSON);
            JStatus first = Assert.IsType<List<JStatus>>(json.Value)[0];
            Assert.Equal("river at dusk", first.Text);
            // JSON statuses carry their source string in From.
            Assert.Equal("Weibo Stand-in", first.From);
        }

        [Fact]
        public void LocatedStatusHasItsLocationInACommaDecimalCulture()
        {
            NetEngine.ifOAuth2 = true;
            string token = Token("Gull Mapper");
            // The coordinates are sent as strings with a dot as the decimal point.
            Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "pier at noon", _lat = "39.9", _long = "116.4", acessToken = token });
            JStatus first = Assert.IsType<List<JStatus>>(Send(ServiceType.USER_TIMELINE, new NormalMessages { _count = "1", acessToken = token }, DataType.JSON).Value)[0];
            CultureInfo culture = CultureInfo.CurrentCulture;
            // French formatting uses a comma as the decimal separator. Because IsHasLocation is
            // read only after the switch, it must still parse "39.9" and "116.4" under that
            // culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.True(first.IsHasLocation);
            }
            finally
            {
                // The culture is restored so later tests in the process do not run under fr-FR.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CommentIsListedWithItsStatus()
        {
            NetEngine.ifOAuth2 = true;
            string token = Token("Otter Critic");
            Status status = (Status)Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "new column tonight", acessToken = token }).Value;
            KeyValuePair<bool, object> comment = Send(ServiceType.COMMENT_MESSAGE,
                new Reply_Comment { _blogID = status.Id, _commentText = "looking forward", acessToken = Token("Kite Viewer") });
            Assert.True(comment.Key);

            KeyValuePair<bool, object> list = Send(ServiceType.COMMENTS_BYID, new NormalMessages { _id = status.Id, acessToken = token });
            Assert.True(list.Key, (list.Value as ErrorRes)?.ErrInfo);
            Comment only = Assert.Single(Assert.IsType<Comments>(list.Value).Comment);
            Assert.Equal("looking forward", only.Text);
            Assert.Equal("Kite Viewer", only.User.ScreenName);
        }

        [Fact]
        public void FavouriteIsListedUntilCancelled()
        {
            NetEngine.ifOAuth2 = true;
            string token = Token("Amber Keeper");
            // One user posts the status and another favourites it, so the favourites list belongs
            // to the second user only.
            Status status = (Status)Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "keep this one", acessToken = Token("Willow Poster") }).Value;
            Assert.True(Assert.IsType<Status>(Send(ServiceType.ADD_FAVORITE, new BlogID { _blogID = status.Id, acessToken = token }).Value).Favorited);
            Assert.Equal("keep this one", Assert.Single(Assert.IsType<Statuses>(Send(ServiceType.GET_FAVORITES, new NormalMessages { acessToken = token }).Value).Status).Text);

            // The cancel is made in JSON, and the later empty list shows the favourite was
            // removed, not only hidden in one format.
            Assert.True(Send(ServiceType.CANCLE_FAVORITE, new BlogID { _blogID = status.Id, acessToken = token }, DataType.JSON).Key);
            Assert.Empty(Assert.IsType<List<JStatus>>(Send(ServiceType.GET_FAVORITES, new NormalMessages { acessToken = token }, DataType.JSON).Value));
        }

        [Fact]
        public void SearchFindsByWordWithinTheTimeGiven()
        {
            NetEngine.ifOAuth2 = true;
            string token = Token("Slate Searcher");
            // A random suffix makes the word unique to this run, so Assert.Single is not upset by
            // statuses posted in earlier runs.
            string word = "lantern" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "a " + word + " festival", acessToken = token });

            KeyValuePair<bool, object> found = Send(ServiceType.SEARCH__MESSAGE_STATUSES, new SearchMessage { _q = word, acessToken = token });
            Assert.Equal("a " + word + " festival", Assert.Single(Assert.IsType<BlogSearchResult>(found.Value)._statuses.Status).Text);

            KeyValuePair<bool, object> before = Send(ServiceType.SEARCH__MESSAGE_STATUSES,
                new SearchMessage { _q = word, _endtime = "1000", acessToken = token }, DataType.JSON);
            Assert.Empty(Assert.IsType<List<JStatus>>(before.Value));
        }

        [Fact]
        public void UnknownTokenReachesTheCallerAsAuthError()
        {
            NetEngine.ifOAuth2 = true;
            // An unrecognised token must reach the caller as a failed reply carrying an ErrorRes,
            // with no exception thrown along the way.
            KeyValuePair<bool, object> reply = Send(ServiceType.FRIENDS_TIMELINE, new NormalMessages { acessToken = "no-such-token" });
            Assert.False(reply.Key);
            ErrorRes error = Assert.IsType<ErrorRes>(reply.Value);
            Assert.Equal("403", error.ErrCode);
            Assert.StartsWith("40302:", error.ErrInfo);
        }
    }
}
