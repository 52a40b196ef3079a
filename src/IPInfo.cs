/*
 * Declares plain data shapes for IP address lookups: IPInfo holds one IPParams record in its
 * result field, while IPDetail is a separate flat record with provider and location fields. None
 * of the types has methods or behavior.
 */
using System.Web;
using System.Runtime.Serialization;

namespace wcfProductPrice
{
    public class IPInfo
    {
        /// <summary>
        /// result is a reference field, so it stays null until something assigns or deserializes
        /// it.
        /// </summary>
        [DataMember]
        public IPParams result;
    }

    public class IPParams
    {
        [DataMember]
        public string ip { get; set; }

        [DataMember]
        public string cont { get; set; }

        [DataMember]
        public string contcd { get; set; }

        [DataMember]
        public string cnt { get; set; }

        [DataMember]
        public string cntcd { get; set; }
    }

    public class IPDetail
    {
        [DataMember]
        public string ip { get; set; }
        [DataMember]
        public string isp { get; set; }
        [DataMember]
        public string organization { get; set; }
        [DataMember]
        public string continent { get; set; }
        [DataMember]
        public string continentcd { get; set; }
        [DataMember]
        public string country { get; set; }
        [DataMember]
        public string countrycd { get; set; }
        [DataMember]
        public string city { get; set; }
        [DataMember]
        public string postal { get; set; }
        
    }
}
