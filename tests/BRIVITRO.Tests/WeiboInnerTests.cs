/*
 * Exercises the inner API, WeiPan chunked upload and drafts through NetEngine against
 * Phone.Server. xUnit builds one instance per test and disposes it, so the constructor forces
 * OAuth1 by clearing the static NetEngine.ifOAuth2 and Dispose restores the saved value. Requests
 * go through Ok, which fails with the server's error text and checks the result type. The acting
 * user is DataMgr's current login, so SignIn switches identity for every later call in the test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using NetDefine;
using PhoneHost;
using Server;
using TalbeVo;
using TalbeVo.Model.JObjectDefine;
using Xunit;

namespace BRIVITRO.Tests
{
    /// <summary>The inner API, WeiPan upload and drafts, through NetEngine as a caller uses it (OAuth1).</summary>
    public class WeiboInnerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this keeps the value from before
        /// the constructor clears it.
        /// </summary>
        readonly bool oauth2 = NetEngine.ifOAuth2;
        readonly StandInServer server;

        public WeiboInnerTests()
        {
            TestPhone.Ensure();
            server = Phone.Server;
            NetEngine.ifOAuth2 = false;
        }

        public void Dispose()
        {
            NetEngine.ifOAuth2 = oauth2;
        }

        static T Ok<T>(ServiceType type, CmdBase cmd, DataType dataType = DataType.XML)
        {
            bool ok;
            object result = TestPhone.Request(type, cmd, out ok, dataType);
            // The failure message picks the error text by result type: ErrInfo for ErrorRes,
            // ErrMsg for InnErrorRes, otherwise the result's string form.
            Assert.True(ok, type + " failed: " + (result is ErrorRes ? ((ErrorRes)result).ErrInfo : result is InnErrorRes ? ((InnErrorRes)result).ErrMsg : "" + result));
            return Assert.IsType<T>(result);
        }

        /// <summary>The user becomes DataMgr's current one with the token as gsid, as the inner login leaves it; returns the token.</summary>
        string SignIn(string name)
        {
            string token = server.IssueToken("sina", name);
            // Saved first with Uid "0" only so the user-info call carries the token as gsid, then
            // saved again with the uid the server returns.
            DataMgr.getInstance().SaveJsonLoginUser(new InnerUser { LID = name, Gsid = token, Uid = "0", Nick = name }, false);
            string uid = Ok<UserInfoInnerGet>(ServiceType.GET_USERINFO_INNER, new GetUserInfoInner()).Uid;
            DataMgr.getInstance().SaveJsonLoginUser(new InnerUser { LID = name, Gsid = token, Uid = uid, Nick = name }, false);
            return token;
        }

        static string Post(string token, string text)
        {
            // Returns the new status's id, which later lists are matched against.
            return Ok<Status>(ServiceType.UPLOAD_MESSAGE, new UploadMessage { _status = text, acessToken = token, accessTokenSecret = "s" }).Id;
        }

        [Fact]
        public void NewsSquareListsStatusesAndTheCommentedOnes()
        {
            string token = SignIn("Brook Lark");
            string first = Post(token, "Morning fog over the harbour");
            string second = Post(token, "Evening tide is low");
            Ok<Comment>(ServiceType.COMMENT_MESSAGE, new Reply_Comment { _blogID = first, _commentText = "Lovely", acessToken = token, accessTokenSecret = "s" });

            Rss free = Ok<Rss>(ServiceType.FREE_LOOK, new HotMessage { _gsid = token, _page = "1", _pagesize = "2" });
            // A page size of 2 returns both posts, newest first.
            Assert.Equal(new[] { second, first }, free.Mblog.Select(m => m.MblogId));
            Assert.Equal("Brook Lark", free.Mblog[0].Nick);

            Rss hot = Ok<Rss>(ServiceType.HOT_COMMENT, new HotMessage { _gsid = token, _pagesize = "50" });
            // Only the commented status appears in the hot list, with a comment count of "1".
            Mblog commented = Assert.Single(hot.Mblog, m => m.MblogId == first);
            Assert.Equal("1", commented.CommentNum);
            Assert.DoesNotContain(hot.Mblog, m => m.MblogId == second);
        }

        [Fact]
        public void BlogEntryWithoutNickReadsAsNone()
        {
            // An mblog element without a nick deserializes with Nick left null.
            Rss rss = (Rss)new XmlSerializer(typeof(Rss)).Deserialize(new StringReader("<rss><mblog><mblogid>5</mblogid></mblog></rss>"));
            Assert.Null(rss.Mblog[0].Nick);
        }

        [Fact]
        public void InnerApiIsReachedOverTls()
        {
            TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/");
            try
            {
                Task<TcpClient> accepted = proxy.AcceptTcpClientAsync();
                // The proxy only accepts, so the check rests on the first line the client sends.
                Assert.True(new NetEngine().NetRequest(ServiceType.GET_USERINFO_INNER, new GetUserInfoInner()));
                Assert.True(accepted.Wait(10000));
                using (TcpClient c = accepted.Result)
                {
                    // A CONNECT to port 443 shows the request was tunnelled over TLS rather than
                    // sent as plain HTTP.
                    Assert.StartsWith("CONNECT api.weibo.cn:443 ", new StreamReader(c.GetStream()).ReadLine());
                }
            }
            finally
            {
                proxy.Stop();
                server.UseAsProxy();
            }
        }

        [Fact]
        public void GroupMadeUserAddedAndTheGroupsStatuses()
        {
            // The member posts with a token of their own without becoming current; a different
            // user then signs in and finds the member's uid by nick.
            string member = server.IssueToken("sina", "Reed Warbler");
            string said = Post(member, "Reeds are tall this year");
            string token = SignIn("Moss Plover");
            string uid = Ok<UserInfoInnerGet>(ServiceType.GET_USERINFO_INNER, new GetUserInfoInner { _nick = "Reed Warbler" }).Uid;

            UserGroup made = Ok<UserGroup>(ServiceType.EDIT_GROUP, new CreateGroupCmd { name = "Marsh Friends" });
            string gid = Assert.Single(made.Items, g => g.Title == "Marsh Friends").Gid;
            // A Result of 1 means the member was added to the new group.
            Assert.Equal(1, Ok<InnerResult>(ServiceType.ADD_USER_GROUP, new GroupAct { userId = uid, groupids = new[] { gid } }).Result);

            GroupItem group = Ok<UserGroup>(ServiceType.GET_USER_GROUP, new GroupAct { userId = uid }).Items.Single(g => g.Gid == gid);
            Assert.Equal("1", group.Ingroup);
            Assert.Equal("1", group.Count);
            // Read as JSON; the group timeline holds just the member's status, under the same id
            // it was posted with.
            List<JStatus> statuses = Ok<List<JStatus>>(ServiceType.GROUP_TIMElINE, new NormalMessages { _id = gid, acessToken = token, accessTokenSecret = "s" }, DataType.JSON);
            Assert.Equal(new[] { "Reeds are tall this year" }, statuses.Select(s => s.Text));
            Assert.Equal(said, statuses[0].Id);
        }

        [Fact]
        public void PrivateMessageSentAndReadByPageAndSinceId()
        {
            // Two sign-ins collect both uids and leave the sender current for the sends below.
            SignIn("Fern Dipper");
            string to = Ok<UserInfoInnerGet>(ServiceType.GET_USERINFO_INNER, new GetUserInfoInner()).Uid;
            SignIn("Ash Wren");
            string from = Ok<UserInfoInnerGet>(ServiceType.GET_USERINFO_INNER, new GetUserInfoInner()).Uid;
            SendMsgRes sent = Ok<SendMsgRes>(ServiceType.SEND_MESSAGE, new SendMsg { _fuid = to, _content = "Boat leaves at nine" });
            Assert.Equal("Fern Dipper", sent.Msg.RecipientNick);
            Ok<SendMsgRes>(ServiceType.SEND_MESSAGE, new SendMsg { _fuid = to, _content = "Bring a coat" });

            // Switching back to the recipient reads the thread newest first; since-id returns only
            // messages after the first one sent.
            SignIn("Fern Dipper");
            InnMsgs page = Ok<InnMsgs>(ServiceType.MSG_BY_PAGE, new NormalMessages { _id = from, _page = "1", _count = "10" });
            Assert.Equal(new[] { "Bring a coat", "Boat leaves at nine" }, page.Msg.Select(m => m.Content));
            Assert.False(page.Msg[0].IsHasLocation);
            InnMsgs since = Ok<InnMsgs>(ServiceType.MSG_BY_SINCEID, new NormalMessages { _id = from, _sinceID = sent.Msg.MsgID, _count = "10" });
            Assert.Equal("Bring a coat", Assert.Single(since.Msg).Content);
        }

        [Fact]
        public void OutgoingPictureWithAnUppercaseExtensionIsShown()
        {
            // An uppercase .JPG extension still counts as a picture, and the attachment URL is the
            // local path.
            Msg msg = new Msg { MsgToSend = new MsgSend { fileName = "HARBOUR.JPG", filePath = "shots/HARBOUR.JPG" } };
            Assert.True(msg.IsHasPic);
            Assert.Equal("shots/HARBOUR.JPG", msg.AttachPicUrl);
        }

        [Fact]
        public void ChangeQueuedBeforeTheLastListenerLeftIsDropped()
        {
            MsgSend msg = new MsgSend();
            // Setting SendedSize with a listener attached queues a change notice. The listener is
            // removed before RunPending delivers it, and the test needs only that running the
            // queue then goes through without error.
            PropertyChangedEventHandler listener = (s, e) => { };
            msg.PropertyChanged += listener;
            msg.SendedSize = 512;
            msg.PropertyChanged -= listener;
            PhoneRuntime.RunPending();
        }

        [Fact]
        public void FileUploadedInChunksMergedAndServed()
        {
            string token = SignIn("Pine Siskin");
            byte[] data = Encoding.UTF8.GetBytes("Tide table for the week: low at six, high at noon.");
            // The 50-byte text splits into a 20-byte part and a 30-byte part. md5 gives the
            // lowercase hex digest of each part and of the whole.
            byte[][] parts = { data.Take(20).ToArray(), data.Skip(20).ToArray() };
            Func<byte[], string> md5 = b => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(b)).ToLowerInvariant();

            UploadInitRes init = Ok<UploadInitRes>(ServiceType.UPLOAD_INIT,
                new WeiPanUpload { _fileName = "tides.txt", _size = data.Length.ToString(), acessToken = token, accessTokenSecret = "s" }, DataType.JSON);
            // The key from init ties both chunks to one upload.
            string key = init.Data.UploadKey;
            Ok<UploadInitRes>(ServiceType.UPLOAD_CHUNK, new WeiPanUpload
            {
                _fileName = "tides.txt", _uploadKey = key, _partNum = 1, _md5 = md5(parts[0]), _stream = new MemoryStream(parts[0]), acessToken = token, accessTokenSecret = "s"
            }, DataType.JSON);
            // The last chunk sets _ifMerge, the part count "2" and the whole-file digest, so the
            // server merges the parts; its reply carries the file id.
            UploadInitRes merged = Ok<UploadInitRes>(ServiceType.UPLOAD_CHUNK, new WeiPanUpload
            {
                _fileName = "tides.txt", _uploadKey = key, _partNum = 2, _md5 = md5(parts[1]), _stream = new MemoryStream(parts[1]),
                _ifMerge = true, _parts = "2", _fileMd5 = md5(data), acessToken = token, accessTokenSecret = "s"
            }, DataType.JSON);

            // The file id resolves to the name and a download URL whose bytes must equal the
            // original data.
            GetAttanchmentInfo info = Ok<GetAttanchmentInfo>(ServiceType.GET_ATTACHMENT_URL,
                new WeiPanGetUrl { fID = merged.Data.FidId, acessToken = token, accessTokenSecret = "s" }, DataType.JSON);
            Assert.Equal("tides.txt", info.Name);
            using (WebClient web = new WebClient())
            {
                Assert.Equal(data, web.DownloadData(info.Url));
            }
        }

        [Fact]
        public void DraftKeptAndSentLater()
        {
            string token = server.IssueToken("sina", "Cedar Tern");
            UploadMessage draft = new UploadMessage { _status = "Draft about the lighthouse", acessToken = token, accessTokenSecret = "s" };
            // The draft is written to a file, read back into a new UploadMessage and sent
            // unchanged; the server records it under the token's user.
            Assert.True(draft.Serialize("draft-status.xml"));
            Assert.Equal("Draft about the lighthouse", new DraftItem { data = draft, text = draft._status }.text);

            CmdBase kept = new UploadMessage().Deserialize("draft-status.xml");
            Status status = Ok<Status>(ServiceType.UPLOAD_MESSAGE, Assert.IsType<UploadMessage>(kept));
            Assert.Equal("Draft about the lighthouse", status.Text);
            Assert.Contains(server.Posts, p => p.User == "Cedar Tern" && p.Text == "Draft about the lighthouse");
        }
    }
}
