/*
 * Base class for settings objects of type TType that are saved to and loaded from XML files
 * through XmlSerializer. SaveFile and OpenFile are static and handle a whole object at once. The
 * private key/value store behind SetValue and GetValue is not serialized, and neither is HasFile.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace valmeLix
{
    public abstract class bralevoSettings<TType>
    {
        bool m_hasFile;

        [System.Xml.Serialization.XmlIgnore]
        public bool HasFile
        {
            get { return m_hasFile; }
            set {m_hasFile = value;}
        }


        /// <summary>
        /// XML attributes and elements with no matching member are collected here when a file is
        /// read and written back on save, so they survive a round trip.
        /// </summary>
        [XmlAnyAttribute()]
        public XmlAttribute[] BodyAttributes;

        [XmlAnyElement()]
        public XmlElement[] BodyContent;

        Dictionary<string, object> values = new Dictionary<string, object>();


        protected bralevoSettings()
        {

        }

        public static void SaveFile(string filePath, TType obj)
        {
            using (System.IO.FileStream sw = new System.IO.FileStream(filePath, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TType));
                serializer.Serialize(sw, obj);
            }

        }

        /// <summary>
        /// Returns false and leaves obj unchanged when the file is missing; errors while reading or
        /// deserializing propagate to the caller.
        /// </summary>
        public static bool OpenFile(string filePath, ref TType obj)
        {
            if (System.IO.File.Exists(filePath))
            {
                using (System.IO.FileStream sw = new System.IO.FileStream(filePath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TType));
                    obj = (TType)serializer.Deserialize(sw);

                }
                return true;
            }
            else
            {
                return false;
            }

        }

        protected void SetValue(string key, object value)
        {
            values[key] = value;
        }

        /// <summary>
        /// Falls back to defaultValue when the key is absent or the stored value is not a TParam,
        /// which includes a stored null.
        /// </summary>
        protected TParam GetValue<TParam>(string key, TParam defaultValue)
        {
            if (values.ContainsKey(key) && values[key] is TParam)
                return (TParam)values[key];
            else
                return defaultValue;
        }


    }
}
