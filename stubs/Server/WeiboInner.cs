// Stand-in of the Weibo site, part three: the inner API (api.weibo.cn/interface/f/ttt/v3/*.php, XML) and WeiPan file upload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class StandInServer
    {
        /// <summary>The inner API: the script's name as Op ("login", "msg", ...), the user from gsid.</summary>
        private Reply Inner(Request r)
        {
            string path = r.Url.AbsolutePath;
            const string root = "/interface/f/ttt/v3/";
            if (!path.StartsWith(root) || !path.EndsWith(".php"))
            {
                return Reply.NotFound();
            }
            var c = new Call { R = r, Json = false, Op = path.Substring(root.Length, path.Length - root.Length - 4) };
            lock (m_Gate)
            {
                c.Me = Find(m_State.Tokens, r.Param("gsid"));
                try
                {
                    return InnerAccount(c) ?? InnerApi(c) ?? Reply.NotFound();
                }
                catch (WeiboError e)
                {
                    return XmlReply(new XElement("rss", new XElement("errno", e.Status), new XElement("errmsg", e.Message)));
                }
            }
        }

        /// <summary>The inner API's other scripts; null for another script.</summary>
        private Reply InnerApi(Call c)
        {
            return null;
        }

        /// <summary>WeiPan at file.api.weibo.com (JSON).</summary>
        private Reply WeiPan(Request r)
        {
            return Reply.NotFound();
        }
    }
}
