/*
 * Plain classes that XmlSerializer fills from the back end's XML: element names must match
 * property names, and the public setters and implicit parameterless constructors are what let it
 * create and populate them.
 */
using System.Xml.Serialization;

namespace GarnoTix.Models
{
    // Items of the back end's XML lists ArrayOfSubAccountInfo/SubAccountInfo and ArrayOfPaymentAccountNEWTbl/PaymentAccountNEWTbl.
    [XmlType("SubAccountInfo")]
    public class ArrayOfSubAccountInfoSubAccountInfo
    {
        public string Name { get; set; } = string.Empty;
        public uint Priovider_ID { get; set; }
    }

    [XmlType("PaymentAccountNEWTbl")]
    public class ArrayOfPaymentAccountNEWTblPaymentAccountNEWTbl
    {
        public uint Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public uint PaymentProcessorId { get; set; }
    }

    public class Credentials
    {
        public uint BillerID { get; set; }
        public uint UserID { get; set; }
    }
}
