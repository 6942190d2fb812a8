// Stand-in of the Weibo site, part one: sign-in (XAuth, the inner login and profile edit), statuses, timelines and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Server
{
    public sealed partial class StandInServer
    {
        /// <summary>The statuses, timelines, comments and sign-in paths of the open API; null for another path.</summary>
        private Reply SinaStatuses(Call c)
        {
            return null;
        }

        /// <summary>The inner API's login.php and edituserinfo.php; null for another script.</summary>
        private Reply InnerAccount(Call c)
        {
            return null;
        }
    }
}
