/*
 * Represents one header picture entry: an identifier, an image address, description text and a
 * HeadPicItemType value. Any property that actually changes raises PropertyChanged, and
 * XmlSerializer can fill the object through its public parameterless constructor and settable
 * properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Xml;

namespace BRIVITRO
{
    public class HeadPicItem : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when reading.
        /// </summary>
        public HeadPicItem()
        { }

        private string m_sImageURL = "";
        private string m_sDescription = "";

        private ulong m_nId;
        [XmlElement]
        public ulong Id
        {
            get { return m_nId; }
            set
            {
                if (value != m_nId)
                {
                    m_nId = value;
                    OnPropertyChanged("Id");
                }
            }
        }
        [XmlElement]
        public string ImageURL 
        {
            get { return m_sImageURL; }
            set
            {
                // Strings compare by value, so assigning equal text raises no notification.
                if (m_sImageURL != value)
                {
                    m_sImageURL = value;
                    OnPropertyChanged("ImageURL");
                }
            }
        }
        [XmlElement]
        public string Description 
        {
            get { return m_sDescription; }
            set
            {
                if (m_sDescription != value)
                {
                    m_sDescription = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// This property has no XmlElement attribute, but XmlSerializer still handles public
        /// read-write properties by default.
        /// </summary>
        HeadPicItemType m_Type;
        public HeadPicItemType Type 
        {
            get { return m_Type; }
            set
            {
                if (m_Type != value)
                {
                    m_Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// Protected and virtual so a derived class can extend notification; the null check
        /// prevents a NullReferenceException when nothing is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string changed)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(changed));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
