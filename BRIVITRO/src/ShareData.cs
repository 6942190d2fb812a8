/*
 * Holds the subject, message, picture path and link of one share, the type that
 * ShareInterface.Send takes, with each property marked for XML serialization. The setters store a
 * value only when it differs and raise no change notification. The fields start null, so an unset
 * property reads null and XmlSerializer leaves its element out.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Windows;

namespace BRIVITRO
{
    public class ShareData
    {
        [XmlElement]
        public string Subject
        {
            get
            {
                return m_sSubject;
            }
            set
            {
                if (value != m_sSubject)
                {
                    m_sSubject = value;
                }
            }
        }

        [XmlElement]
        public string Message
        {
            get
            {
                return m_sMessage;
            }
            set
            {
                if (value != m_sMessage)
                {
                    m_sMessage = value;
                }
            }
        }

        [XmlElement]
        public string PicPath
        {
            get
            {
                return m_sPicPath;
            }
            set
            {
                if (value != m_sPicPath)
                {
                    m_sPicPath = value;
                }
            }
        }

        [XmlElement]
        public string Url
        {
            get
            {
                return m_sUrl;
            }
            set
            {
                if (value != m_sUrl)
                {
                    m_sUrl = value;
                }
            }
        }

        string m_sMessage;
        string m_sPicPath;
        string m_sUrl;
        string m_sSubject;
    }
}
