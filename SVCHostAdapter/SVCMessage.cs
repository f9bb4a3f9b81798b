/*
 * Models one XML request/response message with XmlSerializer, turns raw XML text into an
 * SVCMessage and back, and builds replies from a request. Deserialize parses with DTDs prohibited
 * and then sets Reversal to "Y" or "N" when it came through blank. ConvertToSuccessResponse and
 * ConvertToErrorResponse start from ConvertToBaseResponse, which copies a fixed set of request
 * properties by reflection and stamps the shared static _SVC_HostVersion, then add a response code
 * and display text. Serialize writes the result back out without namespace declarations and with a
 * utf-8 XML declaration.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace SVCHostAdapter
{
    /// <summary>
    /// Overriding Encoding makes XmlSerializer write encoding="utf-8" in the XML declaration
    /// instead of the utf-16 a plain StringWriter reports; the built string itself is still a .NET
    /// UTF-16 string.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public Utf8StringWriter(StringBuilder sb) : base(sb) { }
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    public class SVCMessage
    {
        public SVCMessage()
        {

        }

        /// <summary>
        /// Copies twelve named properties from this request. HostVersion comes from the static
        /// field rather than the request, and every other property (Amount, Reversal, balances,
        /// print lines) stays at its default, so null strings are left out of the serialized reply
        /// and doubles are written as 0.
        /// </summary>
        private SVCMessage ConvertToBaseResponse()
        {
            SVCMessage baseResponse = new SVCMessage();
            baseResponse.HostVersion = _SVC_HostVersion;
            CopyValueIfExists("HostName", this, ref baseResponse);
            CopyValueIfExists("Version", this, ref baseResponse);
            CopyValueIfExists("Sequence", this, ref baseResponse);
            CopyValueIfExists("Language", this, ref baseResponse);
            CopyValueIfExists("Currency", this, ref baseResponse);
            CopyValueIfExists("Timeout", this, ref baseResponse);
            CopyValueIfExists("Retransmit", this, ref baseResponse);
            CopyValueIfExists("SVAN", this, ref baseResponse);
            CopyValueIfExists("RequestCode", this, ref baseResponse);
            CopyValueIfExists("TraceID", this, ref baseResponse);
            CopyValueIfExists("Track2", this, ref baseResponse);
            CopyValueIfExists("AuthorizationCode", this, ref baseResponse);
            return baseResponse;
        }

        public SVCMessage ConvertToSuccessResponse()
        {
            SVCMessage successResponse = ConvertToBaseResponse();
            // The one-argument SVCResponseCode carries only "A"; the error path below also passes
            // a host code.
            successResponse.ResponseCode = new SVCResponseCode("A");
            return successResponse;
        }

        public SVCMessage ConvertToSuccessResponse(string msg)
        {
            SVCMessage successResponse = ConvertToSuccessResponse();
            successResponse.DisplayMessage = msg;
            return successResponse;
        }

        public SVCMessage ConvertToErrorResponse(FailureType ft, string hc, string msg)
        {
            SVCMessage errorResponse = ConvertToBaseResponse();
            // The FailureType is reduced to a single letter by FailureTypeToResponseCode, and hc
            // is passed through unchanged.
            errorResponse.ResponseCode = new SVCResponseCode(FailureTypeToResponseCode(ft), hc);
            errorResponse.DisplayMessage = msg;
            return errorResponse;
        }       

        /// <summary>
        /// If both fields are empty the result is "". Example: SVAN "111" and Track2
        /// "1234567890123456=2512" give "1234567890123456", logged as "************3456".
        /// </summary>
        public string CardNum(log4net.ILog logger)
        {
            //Card number comes from SVAN; Track2 (part before '=') takes precedence when present
            String cardNum = "";
            try
            {
                if (SVAN != null && SVAN.Length > 0)
                {
                    cardNum = SVAN;
                }
                if (Track2 != null && Track2.Length > 0)
                {
                    String[] x = Track2.Split('=');
                    cardNum = x[0];
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            logger.Info("Card Number:" + MaskCardNum(cardNum));
            return cardNum;
        }

        private static string MaskCardNum(string cardNum)
        {
            // Values of four characters or fewer are returned as they are; longer ones keep only
            // the last four. Example: length 16 gives 12 asterisks plus the last four characters.
            if (cardNum == null || cardNum.Length <= 4)
                return cardNum;
            return new string('*', cardNum.Length - 4) + cardNum.Substring(cardNum.Length - 4);
        }

        /// <summary>
        /// An unknown property name makes GetProperty return null, and the resulting exception is
        /// swallowed, so a misspelled name in ConvertToBaseResponse silently copies nothing. The
        /// value is assigned as is, so reference-typed values end up shared between source and
        /// dest.
        /// </summary>
        void CopyValueIfExists(string propName, SVCMessage source, ref SVCMessage dest)
        {
            try
            {
                Type sourceType = typeof(SVCMessage);
                System.Reflection.PropertyInfo pi = sourceType.GetProperty(propName);
                Object val = pi.GetValue(source, null);
                pi.SetValue(dest, val, null);
            }
            catch
            { }
        }


        /// <summary>
        /// Both handlers are empty, so elements and attributes the class does not map are dropped
        /// without error.
        /// </summary>
        protected static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }

        protected static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }

        /// <summary>
        /// The root element must be SVCMessage with no namespace. Malformed XML, or text that can't
        /// be read as the int Timeout or a double field, makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static SVCMessage Deserialize(String msg)
        {
            XmlSerializer serializer = new
              XmlSerializer(typeof(SVCMessage));

            // A Reversal element with a value keeps it; one with no value marks a reversal, and
            // without the element the message is none. A null msg throws here.
            bool isReversal = msg.IndexOf("<Reversal") > 0;

            serializer.UnknownNode
                += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute
                += new XmlAttributeEventHandler(serializer_UnknownAttribute);

            StringReader reader = new StringReader(msg);
            XmlReaderSettings settings = new XmlReaderSettings();
            // Any DOCTYPE makes the reader throw, and with a null resolver no external resources
            // are fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            SVCMessage message;
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
            {
                message = (SVCMessage)
                    serializer.Deserialize(xmlReader);
            }

            // A value that is only whitespace is replaced as well, not just a missing or empty
            // one.
            if (string.IsNullOrWhiteSpace(message.Reversal))
                message.Reversal = isReversal == true ? "Y" : "N";

            return message;
        }
        public static string Serialize(SVCMessage svcmsg)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SVCMessage));
            // Adding the empty prefix and namespace keeps the xmlns:xsi and xmlns:xsd declarations
            // off the root element.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            StringBuilder sb = new StringBuilder();
            TextWriter writer = new Utf8StringWriter(sb);
            serializer.Serialize(writer, svcmsg, ns);
            return sb.ToString();
        }


        /// <summary>
        /// These eight properties become lowercase attributes on the root; the properties below
        /// become child elements named after the property.
        /// </summary>
        [XmlAttribute(AttributeName = "hostName")]
        public string HostName { get; set; }
        [XmlAttribute(AttributeName = "hostVersion")]
        public string HostVersion { get; set; }
        [XmlAttribute(AttributeName = "sequence")]
        public string Sequence { get; set; }
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }  
        [XmlAttribute(AttributeName = "language")]
        public string Language { get; set; }          
        [XmlAttribute(AttributeName = "currency")]
        public string Currency { get; set; }          
        /// <summary>
        /// Timeout and the double fields are value types, so they are always written, as 0 when
        /// never set.
        /// </summary>
        [XmlAttribute(AttributeName = "timeout")]
        public int Timeout { get; set; }
        [XmlAttribute(AttributeName = "retransmit")]
        public string Retransmit { get; set; }

        [XmlElement]
        public string RequestCode { get; set; }
        [XmlElement]
        public string Reversal { get; set; }
        [XmlElement]
        public string TraceID { get; set; }
        [XmlElement]
        public string ItemType { get; set; }
        [XmlElement]
        public string ItemNumber { get; set; }
        [XmlElement]
        public string TerminalID { get; set; }
        [XmlElement]
        public string TerminalType { get; set; }
        [XmlElement]  
        public string TipAmount { get; set; }
        [XmlElement]  
        public string PosPlatform { get; set; }
        [XmlElement]  
        public double Amount { get; set; }          
        [XmlElement]  
        public string LocalDate { get; set; }
        [XmlElement]  
        public string LocalTime { get; set; }
        [XmlElement]  
        public string BusinessDate { get; set; }
        [XmlElement]  
        public string TransactionEmployee { get; set; }
        [XmlElement]  
        public string RevenueCenter { get; set; }
        [XmlElement]  
        public string CheckNumber { get; set; }
        [XmlElement]  
        public string CheckSequence { get; set; }
        [XmlElement]  
        public string Site { get; set; }
        [XmlElement]  
        public string SVAN { get; set; }
        [XmlElement]
        public string Track1 { get; set; }
        [XmlElement]  
        public string Track2 { get; set; }          
        [XmlElement]  
        public string OldSVAN { get; set; }
        [XmlElement]  
        public string OldTrack1 { get; set; }
        [XmlElement]  
        public string OldTrack2 { get; set; }          
        [XmlElement]  
        public string AuthorizationCode { get; set; }
        [XmlElement]  
        public string AccountCurrency { get; set; }
        [XmlElement]  
        public double LocalBalance { get; set; }          
        [XmlElement]  
        public double AccountBalance { get; set; }
        [XmlElement]  
        public double ExchangeRate { get; set; }          
        [XmlElement]  
        public string ProgramCode { get; set; }
        [XmlElement]  
        public SVCResponseCode ResponseCode { get; set; }
        [XmlElement]  
        public string DisplayMessage { get; set; }
        /// <summary>
        /// Written as a PrintLines wrapper holding one PrintLine element per item; a null array
        /// omits the wrapper.
        /// </summary>
        [XmlArray(ElementName = "PrintLines"),XmlArrayItem("PrintLine")]
        public SVCPrintLine[] PrintLines { get; set; }
        [XmlElement(ElementName = "CheckSummary")]  
        public SVCCheckSummary CheckSummary { get; set; }          
        [XmlElement]  
        public string RedeemHasAuth { get; set; }
        [XmlElement]  
        public string CouponCode { get; set; }
        [XmlElement]  
        public string Configuration { get; set; }  

        /// <summary>
        /// Shared by all instances. ConvertToBaseResponse copies it into every reply, so until it
        /// is assigned each reply serializes hostVersion="" rather than leaving the attribute out.
        /// </summary>
        public static string _SVC_HostVersion = string.Empty;

        /// <summary>
        /// Unlike ConvertToErrorResponse, this builds a message from scratch with no request fields
        /// and a null HostVersion, so only the response code and display message are serialized
        /// besides the defaulted value-type fields.
        /// </summary>
        public static SVCMessage GetErrorMessage(FailureType ft, string hc, string msg)
        {
            SVCMessage errMsg = new SVCMessage();
            errMsg.ResponseCode = new SVCResponseCode(FailureTypeToResponseCode(ft), hc);
            errMsg.DisplayMessage = msg;
            return errMsg;
        }

        private static string FailureTypeToResponseCode(FailureType ft)
        {
            // FailureType values other than these three, including ones added later, all map to
            // "P".
            switch (ft)
            {
                case FailureType.DataCenter:
                    return "D";
                case FailureType.HostAdapter:
                    return "E";
                case FailureType.ExternalHost:
                    return "X";
                default:
                    return "P";
            }
        }
    }
}
