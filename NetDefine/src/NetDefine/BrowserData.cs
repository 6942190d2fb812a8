/*
 * Serializable record of a navigation list plus a current position; a fresh instance has Index -1
 * and an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NetDefine
{
    [XmlRoot("BrowserData")]
    public class BrowserData
    {
        /// <summary>
        /// The element named URI holds the numeric position, not an address.
        /// </summary>
        [XmlElement("URI")]
        public int Index { get; set; }

        [XmlElement("NavigateUri")]
        public List<string> NavigateData { get; set; }

        public BrowserData()
        {
            this.Index = -1;
            this.NavigateData = new List<string>(0);

        }
    }
}
