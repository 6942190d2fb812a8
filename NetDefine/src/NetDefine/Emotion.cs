/*
 * Maps emotion entries both from XML (an emotions root with repeated emotion elements) and onto a
 * LINQ to SQL table. Emotions is the XML wrapper used for deserialization, and EmotionDataContext
 * exposes the same Emotion class as a Table<Emotion> over a database given by its connection
 * string.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Xml.Serialization;
namespace NetDefine
{
    [Table]
    [XmlRoot("emotion")]
    public class Emotion
    {
        public Emotion()
        {
        }

        /// <summary>
        /// Phrase is the table's primary key and is supplied by the data, not generated, so two
        /// entries with the same phrase collide on insert.
        /// </summary>
        [XmlElement("phrase")]
        [ColumnAttribute(IsPrimaryKey = true, IsDbGenerated = false, CanBeNull = false,
        AutoSync = AutoSync.Always)]
        public string Phrase { get; set; }

        [XmlElement("type")]
        [ColumnAttribute]
        public string Type { get; set; }

        [XmlElement("url")]
        [ColumnAttribute]
        public string Url { get; set; }

        /// <summary>
        /// Read as a bool, so the XML text must be a boolean literal such as true, false, 1 or 0.
        /// </summary>
        [XmlElement("is_hot", typeof(bool))]
        [ColumnAttribute]
        public bool IsHot { get; set; }

        [XmlElement("order_number")]
        [ColumnAttribute]
        public string OrderNumber { get; set; }

        [XmlElement("category")]
        [ColumnAttribute]
        public string Category { get; set; }

        /// <summary>
        /// Version column that LINQ to SQL uses for concurrency checks on update; it is not part of
        /// the XML.
        /// </summary>
        [ColumnAttribute(IsVersion = true)]
        private Binary _version;
    }

    public class EmotionDataContext : DataContext
    {
        /// <summary>
        /// DataContext fills public Table&lt;T&gt; fields when it is constructed, so this needs no
        /// explicit assignment.
        /// </summary>
        public Table<Emotion> Emotions;

        public EmotionDataContext(string connectionString)
            : base(connectionString)
        {
        }
    }

    [XmlRootAttribute("emotions")]
    public class Emotions
    {
        [XmlElement("emotion")]
        public Emotion[] _Emotions { get; set; }
    }
}
