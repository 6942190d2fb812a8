// Stand-in of the Weibo site, part two: direct messages, users and relations, trends, lists, emotions, short links, maps, ids and push.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class StandInServer
    {
        /// <summary>Direct messages, users and relations of the open API; null for another path.</summary>
        private Reply SinaRelations(Call c)
        {
            return null;
        }

        /// <summary>Trends, lists, emotions, short links, maps and ids of the open API; null for another path.</summary>
        private Reply SinaMore(Call c)
        {
            return null;
        }

        /// <summary>The push registration at api.weibo.com/proxy/push/wp7.</summary>
        private Reply Push(Request r)
        {
            return Reply.NotFound();
        }
    }
}
