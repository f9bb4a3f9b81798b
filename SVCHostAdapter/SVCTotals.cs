/*
 * Holds check totals as strings written as attributes of one XML element, so each value keeps
 * whatever text the caller sets. A null property is left out of the output.
 */
namespace SVCHostAdapter
{
    using System.Xml.Serialization;

    public class SVCTotals
    {
        string m_tax;
        string m_discount;
        string m_serviceCharges;
        string m_payments;
        string m_due;

        [XmlAttribute(AttributeName = "ttlTax")]
        public string Tax { get => m_tax; set => m_tax = value; }

        [XmlAttribute(AttributeName = "ttlDsc")]
        public string Discount { get => m_discount; set => m_discount = value; }

        /// <summary>
        /// The XML name is ttSvc, and readers must match that exact name.
        /// </summary>
        [XmlAttribute(AttributeName = "ttSvc")]
        public string ServiceCharges { get => m_serviceCharges; set => m_serviceCharges = value; }

        [XmlAttribute(AttributeName = "ttlPay")]
        public string Payments { get => m_payments; set => m_payments = value; }

        [XmlAttribute(AttributeName = "ttlDue")]
        public string Due { get => m_due; set => m_due = value; }
    }
}
