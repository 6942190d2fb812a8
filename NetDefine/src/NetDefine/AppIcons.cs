/*
 * Maps an XML document whose root is rss onto classes: AppIcons holds the sid and count texts and
 * the repeated item elements, and each AppItem carries one entry's id, title, icon URL, link and
 * group fields, all as plain strings.
 */
using System.Xml.Serialization;

namespace NetDefine
{
    [XmlRootAttribute("rss")]
    public class AppIcons
    {
        [XmlElement("sid")]
        public string Sid { get; set; }

        [XmlElement("count")]
        public string Count { get; set; }

        /// <summary>
        /// Public field, not a property; XmlSerializer still fills it from every item element.
        /// Count is kept as text and is not checked against this array's length.
        /// </summary>
        [XmlElement("item")]
        public AppItem[] Items;
    }

    public class AppItem
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("icon")]
        public string IconUrl { get; set; }

        [XmlElement("link")]
        public string Link { get; set; }

        [XmlElement("platform_params")]
        public string Platform_params { get; set; }

        [XmlElement("unreadname")]
        public string UnReadName { get; set; }

        [XmlElement("download")]
        public string Download { get; set; }

        [XmlElement("groupid")]
        public string GroupId { get; set; }

        [XmlElement("grouptitle")]
        public string GroupTitle { get; set; }
    }
}
