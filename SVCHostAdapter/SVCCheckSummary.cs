/*
 * Holds a check summary for XML serialization. Sales itemizers form a list, menu items, discounts,
 * surcharges and payments are plain text elements, and totals are one nested element with
 * attributes.
 */
namespace SVCHostAdapter
{
    using System.Xml.Serialization;

    public class SVCCheckSummary
    {
        private SVCSalesItemizer[] m_salesItemizers;
        private string m_menuItems;
        private string m_discounts;
        private string m_surcharges;
        private string m_payments;
        private SVCTotals m_totals;

        /// <summary>
        /// Written as a SalesItemizers element with one SI child per entry. A null array or entry
        /// is written as nil instead of being dropped.
        /// </summary>
        [XmlArray(IsNullable = true, ElementName = "SalesItemizers")]
        [XmlArrayItem(typeof(SVCSalesItemizer), IsNullable = true, ElementName = "SI")]
        
        public SVCSalesItemizer[] SalesItemizers { get => m_salesItemizers; set => m_salesItemizers = value; }

        [XmlElement]
        public string MenuItems { get => m_menuItems; set => m_menuItems = value; }

        [XmlElement]
        public string Discounts { get => m_discounts; set => m_discounts = value; }

        [XmlElement]
        public string Surcharges { get => m_surcharges; set => m_surcharges = value; }

        [XmlElement]
        public string Payments { get => m_payments; set => m_payments = value; }

        [XmlElement(ElementName = "Totals")]
        public SVCTotals Totals { get => m_totals; set => m_totals = value; }
    }
}
