/*
 * Exercises direct messages, following, hourly trends and emotions end to end through
 * TestPhone.Request against the server held by PhoneHost.Phone. Each test issues tokens for named
 * users with server.IssueToken and passes them as acessToken. It sends requests through Send,
 * which fails the test unless the reply succeeded, then checks the parsed model. The constructor
 * forces OAuth2 mode on the process-wide NetEngine.ifOAuth2 flag and Dispose restores the earlier
 * value, so tests that switch it off do not pass that setting on.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    /// <summary>The Weibo layer's second half through NetEngine: messages, relations, trends and emotions.</summary>
    public class WeiboRelationsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this holds the flag as it was before each
        /// test, for Dispose to put back.
        /// </summary>
        readonly bool oauth2 = NetEngine.ifOAuth2;
        readonly StandInServer server;

        public WeiboRelationsTests()
        {
            // Ensure is called before PhoneHost.Phone is read, the same order every helper in
            // these tests keeps.
            TestPhone.Ensure();
            server = PhoneHost.Phone.Server;
            NetEngine.ifOAuth2 = true;
        }

        public void Dispose()
        {
            NetEngine.ifOAuth2 = oauth2;
        }

        /// <summary>Sends one request and waits for its parsed reply, which must be a success.</summary>
        static object Send(ServiceType type, CmdBase cmd, DataType format = DataType.XML)
        {
            bool ok;
            object result = TestPhone.Request(type, cmd, out ok, format);
            // On failure the message shows the ErrorRes code and info when the reply is an error,
            // else a plain "failed"; the result is returned only after this check passes.
            Assert.True(ok, result is ErrorRes ? ((ErrorRes)result).ErrCode + " " + ((ErrorRes)result).ErrInfo : "failed");
            return result;
        }

        [Fact]
        public void MessageSentIsInTheInboxAndTheConversation()
        {
            string a = server.IssueToken("sina", "Pen Friend"), b = server.IssueToken("sina", "Far Reader");
            Send(ServiceType.SEND_DIRECT_MESSAGE, new SendDirectMessage { _screenName = "Far Reader", _messageText = "first letter", acessToken = a });
            // Only the second reply is kept, for its SenderId and to check both screen names.
            DirectMessage sent = (DirectMessage)Send(ServiceType.SEND_DIRECT_MESSAGE, new SendDirectMessage { _screenName = "Far Reader", _messageText = "second letter", acessToken = a });
            Assert.Equal("Far Reader", sent.RecipientScreenName);
            Assert.Equal("Pen Friend", sent.SenderScreenName);

            // With _count "1" and _page "2" the page holds the second-newest of the two letters,
            // so getting "first letter" shows the inbox is newest first and paged by count.
            DirectMessages inbox = (DirectMessages)Send(ServiceType.DIRECT_MESSAGES, new NormalMessages { _count = "1", _page = "2", acessToken = b });
            Assert.Equal("first letter", Assert.Single(inbox.messages).Text);

            // Asked in JSON, the conversation comes back as a List<JDirectMessage> rather than the
            // DirectMessages of the XML path, again newest first.
            List<JDirectMessage> talk = (List<JDirectMessage>)Send(ServiceType.MESSAGES_WITH, new NormalMessages { _id = sent.SenderId, acessToken = b }, DataType.JSON);
            Assert.Equal(new[] { "second letter", "first letter" }, talk.Select(m => m.Text));
        }

        [Fact]
        public void BatchDeleteOfMoreThanTwentyMessagesGoesInBatches()
        {
            string a = server.IssueToken("sina", "Busy Writer"), b = server.IssueToken("sina", "Full Box");
            // Twenty-three messages, one more than needed to go past twenty, each reply giving the
            // ID to delete.
            string[] ids = Enumerable.Range(1, 23).Select(i => ((DirectMessage)Send(ServiceType.SEND_DIRECT_MESSAGE,
                new SendDirectMessage { _screenName = "Full Box", _messageText = "note " + i, acessToken = a })).ID).ToArray();

            // GeniusRequest sends with the signed-in user's tokens (OAuth1).
            NetEngine.ifOAuth2 = false;
            // GeniusRequest takes its tokens from the saved login user, so Busy Writer's token is
            // stored here with a secret.
            DataMgr.getInstance().SaveJsonLoginUser(new JUser { LID = "Busy Writer", accessToken = a, accessTokenSecrect = "secret" }, false);
            try
            {
                List<string> codes = new List<string>();
                ManualResetEvent done = new ManualResetEvent(false);
                NetEngine engine = new NetEngine();
                // Replies may arrive on other threads, hence the lock. Twenty-three ids in batches
                // of at most twenty make two requests, so the event is set on the second callback.
                engine.otherCallBack = (t, r) => { lock (codes) { codes.Add(r._errCode); if (codes.Count == 2) done.Set(); } };
                Assert.True(engine.GeniusRequest(ServiceType.BATCH_DELETE_DIRECT_MESSAGE, new BatchCmd { idsArray = ids }));
                // A false here means fewer than two batch replies arrived within ten seconds.
                Assert.True(done.WaitOne(10000));
                Assert.Equal(new[] { "0", "0" }, codes);
            }
            finally
            {
                // Clears the saved user and turns OAuth2 back on even after a failure, because the
                // final check sends b's token as acessToken.
                DataMgr.getInstance().ClearTempData();
                DataMgr.getInstance().ClearTempUsers();
                NetEngine.ifOAuth2 = true;
            }
            // A count of 50 is above the 23 sent, so an empty list means every message was
            // deleted.
            List<JDirectMessage> left = (List<JDirectMessage>)Send(ServiceType.DIRECT_MESSAGES, new NormalMessages { _count = "50", acessToken = b }, DataType.JSON);
            Assert.Empty(left);
        }

        [Fact]
        public void FollowShowsInTheRelationAndTheFollowers()
        {
            string a = server.IssueToken("sina", "Keen Follower");
            server.IssueToken("sina", "Much Followed");
            User followed = (User)Send(ServiceType.FRIENDSHIP_CREATE, new FriendShip { _screenName = "Much Followed", acessToken = a });
            Assert.Equal("Much Followed", followed.ScreenName);

            RelationShip relation = (RelationShip)Send(ServiceType.FRIENDSHIP_SHOW, new FriendShip { _screenName = "Much Followed", acessToken = a });
            // The relation flags are strings, so they are compared with "true".
            Assert.Equal("true", relation.Source.Following);
            Assert.Equal("true", relation.Target.FollowedBy);

            JUserInfo fans = (JUserInfo)Send(ServiceType.GET_FANS, new NormalMessages { _screenName = "Much Followed", acessToken = a }, DataType.JSON);
            Assert.Equal("Keen Follower", Assert.Single(fans.User).ScreenName);
        }

        [Fact]
        public void TopicUsedIsInTheHourlyTrends()
        {
            string a = server.IssueToken("sina", "Topic Starter");
            // The topic is marked between # signs, and the trend name is the text between them
            // without the markers.
            Send(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = "tonight #lantern walk# by the river", acessToken = a });

            HotTrends trends = (HotTrends)Send(ServiceType.HOURLYHOT_TRENDS_OPEN, new CmdBase { acessToken = a });
            Assert.Contains(trends.Trends, t => t.name == "lantern walk");
        }

        [Fact]
        public void HourlyTrendsAreAnsweredWithoutACmd()
        {
            // Dispose restores the flag changed here; with a null cmd there is no acessToken, and
            // HotTrends is still expected.
            NetEngine.ifOAuth2 = false;
            Assert.IsType<HotTrends>(Send(ServiceType.HOURLYHOT_TRENDS_OPEN, null));
        }

        [Fact]
        public void EmotionsFetchedAreKept()
        {
            // The emotions reply comes back as raw XML text, deserialized here into Emotions.
            string xml = (string)Send(ServiceType.GET_EMOTIONS, new CmdBase { acessToken = server.IssueToken("sina", "Face Maker") });
            Emotion[] got = ((Emotions)new XmlSerializer(typeof(Emotions)).Deserialize(new StringReader(xml)))._Emotions;
            Assert.NotEmpty(got);

            // One context writes the rows and a second, fresh context reads them back, so the
            // comparison sees what was stored rather than objects still held in memory.
            using (EmotionDataContext db = new EmotionDataContext("isostore:/Emotions.sdf"))
            {
                db.CreateDatabase();
                db.Emotions.InsertAllOnSubmit(got);
                db.SubmitChanges();
            }
            using (EmotionDataContext db = new EmotionDataContext("isostore:/Emotions.sdf"))
            {
                // Phrase and Url are compared pairwise in order, so a lost, added or reordered row
                // fails.
                Assert.Equal(got.Select(e => e.Phrase + " " + e.Url), db.Emotions.ToList().Select(e => e.Phrase + " " + e.Url));
            }
        }
    }
}
