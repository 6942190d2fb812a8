/*
 * Calls NetEngine directly with a callback that records the success flag and parsed result, then
 * signals a ManualResetEvent. Each test waits up to 10 seconds for that signal. One test posts a
 * status and checks the parsed reply and the server's record of it. The other stops a large upload
 * from its progress handler and checks that nothing is left behind.
 */
using System.Threading;
using NetDefine;
using Server;
using TalbeVo;
using Xunit;

namespace BRIVITRO.Tests
{
    public class NetEngineTests
    {
        [Fact]
        public void PostedStatusComesBackParsed()
        {
            TestPhone.Ensure();
            StandInServer server = PhoneHost.Phone.Server;
            {
                // ifOAuth2 is static, so the value set here carries into later tests in the same
                // process.
                NetEngine.ifOAuth2 = true;
                NetEngine engine = new NetEngine();
                object result = null;
                bool ok = false;
                ManualResetEvent done = new ManualResetEvent(false);
                // The callback can run on another thread; ok and result are assigned before
                // done.Set, so they are ready once WaitOne returns.
                engine.insideCallBack = (type, success, parsed, state) => { ok = success; result = parsed; done.Set(); };

                UploadMessage cmd = new UploadMessage() { _status = "晚间新闻真好看", acessToken = server.IssueToken("sina", "viewer") };
                // A true return only means the request was started; its outcome arrives through
                // insideCallBack.
                Assert.True(engine.NetRequest(ServiceType.UPLOAD_MESSAGE, cmd, DataType.XML));

                Assert.True(done.WaitOne(10000));
                Assert.True(ok);
                Status status = Assert.IsType<Status>(result);
                Assert.Equal("晚间新闻真好看", status.Text);
                // The server must hold the post under the "sina" service with the same text.
                Assert.Contains(server.Posts, p => p.Service == "sina" && p.Text == "晚间新闻真好看");
            }
        }

        [Fact]
        public void UploadStoppedInFlightFailsAndKeepsNoFile()
        {
            TestPhone.Ensure();
            bool oauth2 = NetEngine.ifOAuth2;
            NetEngine.ifOAuth2 = false;
            try
            {
                string token = PhoneHost.Phone.Server.IssueToken("sina", "Grey Heron");
                NetEngine engine = new NetEngine();
                object result = null;
                bool ok = true;
                ManualResetEvent done = new ManualResetEvent(false);
                engine.insideCallBack = (type, success, parsed, state) => { ok = success; result = parsed; done.Set(); };
                // Stops the engine on the first progress report, so the upload is cut off
                // part-way.
                engine.FileProgress = (sender, e) => engine.NetStopRequest();
                Assert.True(engine.NetRequest(ServiceType.UPLOAD_WHOLE, new WeiPanUpload
                {
                    _fileName = "soundings.bin", _stream = new System.IO.MemoryStream(new byte[2 << 20]), acessToken = token, accessTokenSecret = "s"
                }, DataType.JSON));

                Assert.True(done.WaitOne(10000));
                Assert.False(ok);
                // A stopped request reports failure with an ErrorRes whose ErrCode is "005".
                Assert.Equal("005", Assert.IsType<ErrorRes>(result).ErrCode);
                // Kept files are renamed on a repeated name: the next upload keeps its own name only when the stopped one left nothing.
                bool kept;
                object again = TestPhone.Request(ServiceType.UPLOAD_WHOLE, new WeiPanUpload
                {
                    _fileName = "soundings.bin", _stream = new System.IO.MemoryStream(new byte[16]), acessToken = token, accessTokenSecret = "s"
                }, out kept, DataType.JSON);
                Assert.True(kept);
                Assert.Equal("soundings.bin", Assert.IsType<TalbeVo.Model.JObjectDefine.UploadInitRes>(again).Data.Name);
            }
            finally
            {
                // Puts back the flag value saved before the test.
                NetEngine.ifOAuth2 = oauth2;
            }
        }
}
}
