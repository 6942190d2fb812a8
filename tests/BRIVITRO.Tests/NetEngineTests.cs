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
                NetEngine.ifOAuth2 = true;
                NetEngine engine = new NetEngine();
                object result = null;
                bool ok = false;
                ManualResetEvent done = new ManualResetEvent(false);
                engine.insideCallBack = (type, success, parsed, state) => { ok = success; result = parsed; done.Set(); };

                UploadMessage cmd = new UploadMessage() { _status = "晚间新闻真好看", acessToken = server.IssueToken("sina", "viewer") };
                Assert.True(engine.NetRequest(ServiceType.UPLOAD_MESSAGE, cmd, DataType.XML));

                Assert.True(done.WaitOne(10000));
                Assert.True(ok);
                Status status = Assert.IsType<Status>(result);
                Assert.Equal("晚间新闻真好看", status.Text);
                Assert.Contains(server.Posts, p => p.Service == "sina" && p.Text == "晚间新闻真好看");
            }
        }
    }
}
