/*
 * A bindable programme-listing entry whose setters raise PropertyChanged only when the value
 * actually changes. The write-only StartTime takes time text, reads it as UTC+8 and fills the UTC
 * and local start fields, from which the display strings are formatted. IsLive and IsLivePrompt
 * also drive PicUrl, and IsLivePrompt also drives IsLPEnabled.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BRIVITRO
{
    public class ProgramItem : INotifyPropertyChanged
    {
        private ulong m_nId = 0;
        private DateTime m_StartLocalTime;
        private DateTime m_StartUtcTime;
        private string m_sStartTime;
        private string m_sChannel;
        private string m_sProgramMsg;
        private bool m_bIsLiveing;
        private bool m_bIsLivePrompt;
        private bool m_bIsLPEnabled;

        [XmlElement]    
        public ulong Id
        {
            get { return m_nId;}
            set
            {
                if (value != m_nId)
                {
                    m_nId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// The text is stored even when it doesn't parse; in that case the dates and notifications
        /// stay untouched.
        /// </summary>
        public string StartTime 
        {
            set
            {
                if (value != m_sStartTime)
                {
                    m_sStartTime = value;
                    // Appending the offset fixes the zone whatever the device zone is. "20:00"
                    // becomes 20:00 at +08:00, which is 12:00 UTC and shows as 13:00 on a UTC+1
                    // device.
                    string compStr = m_sStartTime + " +08:00";
                    DateTime dt;
                    if(DateTime.TryParse(compStr, out dt))
                    {
                        // The parsed value is converted separately into the universal and the
                        // local field; the change is announced for them and the texts formatted
                        // from them.
                        m_StartUtcTime = dt;
                        // TryParse with an offset yields a local-kind value, so ToUniversalTime
                        // gives the UTC instant and the later ToLocalTime leaves the value
                        // unchanged.
                        m_StartUtcTime = m_StartUtcTime.ToUniversalTime();
                        string strut = m_StartUtcTime.ToString("yyyy-MM-dd HH:mm:ss");

                        m_StartLocalTime = dt;
               
                        m_StartLocalTime = m_StartLocalTime.ToLocalTime();
                        string strLoc = m_StartLocalTime.ToString("yyyy-MM-dd HH:mm:ss"); 
                        NotifyPropertyChanged("StartUTCDateTime");
                        NotifyPropertyChanged("StartLDateTime");
                        NotifyPropertyChanged("StartLDateTimeStr");
                        NotifyPropertyChanged("StartLTime");
                    }
                }
            }
        }
        /// <summary>
        /// Setting this directly announces only StartLDateTime. StartLDateTimeStr and StartLTime
        /// read the same field but get no notice here.
        /// </summary>
        [XmlElement]    
        public DateTime StartLDateTime
        {
            get { return m_StartLocalTime;}
            set
            {
                if (value != m_StartLocalTime)
                {
                    m_StartLocalTime = value;
                    NotifyPropertyChanged("StartLDateTime");
                }
            }
        }

        /// <summary>
        /// Both text properties format m_StartLocalTime on every read, so they follow StartTime,
        /// which announces them.
        /// </summary>
        public string StartLDateTimeStr 
        {
	        get { return m_StartLocalTime.ToString("yyyy-MM-dd HH:mm");}
        }
        public string StartLTime 
        {
	        get { return m_StartLocalTime.ToString("HH:mm");}
        }
        [XmlElement]    
        public DateTime StartUTCDateTime
        {
            get { return m_StartUtcTime;}
            set
            {
                if (value != m_StartUtcTime)
                {
                    m_StartUtcTime = value;
                    NotifyPropertyChanged("StartUTCDateTime");
                }
            }
        }
        [XmlElement]    
        public string Channel
        {
            get { return m_sChannel;}
            set
            {
                if (value != m_sChannel)
                {
                    m_sChannel = value;
                    NotifyPropertyChanged("Channel");
                }
            }
        }
        [XmlElement]
        public string ProgramMsg
        {
            get { return m_sProgramMsg;}
            set
            {
                if (value != m_sProgramMsg)
                {
                    m_sProgramMsg = value;
                    NotifyPropertyChanged("ProgramMsg");
                }
            }
        }

	    /// <summary>
	    /// Turning this on shows the current-play icon and turning it off clears PicUrl. PicUrl is
	    /// shared with IsLivePrompt, so it holds whichever of the two changed last.
	    /// </summary>
	    public bool IsLive 
        {
            get { return m_bIsLiveing;}
            set
            {
                if (value != m_bIsLiveing)
                {
                    m_bIsLiveing = value;
                    NotifyPropertyChanged("IsLive");
                    if (m_bIsLiveing)
                    {
                        PicUrl = "/images/icons/curplay.png";
                    }
                    else
                    {
                        PicUrl = "";
                    }
                }
            }
        }

        /// <summary>
        /// Also sets IsLPEnabled to the same value, so switching the prompt off disables it too. It
        /// writes either the prompt icon or an empty PicUrl.
        /// </summary>
        public bool IsLivePrompt
        {
            get { return m_bIsLivePrompt;}
            set
            {
                if (value != m_bIsLivePrompt)
                {
                    m_bIsLivePrompt = value;
                    NotifyPropertyChanged("IsLivePrompt");
                    if (m_bIsLivePrompt)
                    {
                        IsLPEnabled = true;
                        PicUrl = "/images/icons/lprompt.png";
                    }
                    else
                    {
                        IsLPEnabled = false;
                        PicUrl = "";
                    }
                }
            }
        }
   
        public bool IsLPEnabled 
        {
            get { return m_bIsLPEnabled;}
            set
            {
                if (value != m_bIsLPEnabled)
                {
                    m_bIsLPEnabled = value;
                    NotifyPropertyChanged("IsLPEnabled");
                }
            }
        }
        /// <summary>
        /// Starts as the same empty text the flags write when switched off, so clearing a flag on a
        /// new item raises no change.
        /// </summary>
        private string m_sPicUrl = "";
        public string PicUrl 
        {
            get { return m_sPicUrl;}
            set
            {
                if (value != m_sPicUrl)
                {
                    m_sPicUrl = value;
                    NotifyPropertyChanged("PicUrl");
                }
            }
        }
        /// <summary>
        /// Defaults to true, so a new item counts as expired until a caller sets it to false.
        /// </summary>
        private bool m_bIsExpired = true;
        public bool IsExpired 
        {
            get { return m_bIsExpired;}
            set
            {
                if (value != m_bIsExpired)
                {
                    m_bIsExpired = value;
                    NotifyPropertyChanged("IsExpired");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        protected void NotifyPropertyChanged(String propertyName)
        {
            // Handlers are checked for null because raising an event with no subscribers would
            // throw.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
