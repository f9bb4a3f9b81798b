/*
 * Defines small XML element types for response codes, sales itemizer entries and print lines,
 * where each type's main value is written as element text and any identifying field as an
 * attribute.
 */
using log4net;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SVCHostAdapter
{
    public class SVCResponseCode
    {
        private string hostCode;
        private string code;

        [XmlAttribute(AttributeName = "hostCode")]
        public string HostCode { get => hostCode; set => hostCode = value; }
        [XmlText]
        public string Code { get => code; set => code = value; }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances when
        /// deserializing.
        /// </summary>
        public SVCResponseCode() { }
        /// <summary>
        /// Leaves the host code null, so XmlSerializer writes no hostCode attribute.
        /// </summary>
        public SVCResponseCode(string cd) : this(cd, null) { }
        public SVCResponseCode(string cd, string hc)
        {
            Code = cd;
            HostCode = hc;
        }
    }
    public class SVCSalesItemizer
    {
        private string id;
        private string itemValue;

        [XmlAttribute(AttributeName = "ID")]
        public string ID { get => id; set => id = value; }
        [XmlText]
        public string Value { get => itemValue; set => itemValue = value; }
    }

    public class SVCPrintLine
    {
        private string text;

        [XmlText]
        public string Text { get => text; set => text = value; }
        /// <summary>
        /// Kept for XmlSerializer, because declaring the one-argument constructor removes the
        /// implicit parameterless one.
        /// </summary>
        public SVCPrintLine() { }
        public SVCPrintLine(string txt)
        {
            Text = txt;
        }
    }
}
