/*
 * Serializable data contract for one country's price set: continent, country and currency strings,
 * plus three decimal prices. Each value is exposed as a [DataMember] property over a private
 * backing field, and the properties do no checking or conversion.
 */
using System.Runtime.Serialization;


namespace wcfProductPrice
{
    [DataContract]
    public class Params
    {
        /// <summary>
        /// When an instance is created with new, these initialisers keep the strings non-null and
        /// the prices at zero (new decimal() is 0m) until a setter runs.
        /// </summary>
        private string _Continet = string.Empty;
        private string _Country = string.Empty;
        private string _Currency = string.Empty;
        private decimal _PSP_ActualPrice = new decimal();
        private decimal _PSP_SalePrice = new decimal();
        private decimal _PSP_FreeProductPrice = new decimal();

        /// <summary>
        /// The serialized member name comes from the property name, so it stays Continet as
        /// spelled, and renaming the property changes the contract that callers see.
        /// </summary>
        [DataMember]
        public string Continet
        {
            get { return _Continet; }
            set { _Continet = value; }
        }

        [DataMember]
        public string Country
        {
            get { return _Country; }
            set { _Country = value; }
        }

        [DataMember]
        public string Currency
        {
            get { return _Currency; }
            set { _Currency = value; }
        }

        [DataMember]
        public decimal PSP_ActualPrice
        {
            get { return _PSP_ActualPrice; }
            set { _PSP_ActualPrice = value; }
        }

        [DataMember]
        public decimal PSP_SalePrice
        {
            get { return _PSP_SalePrice; }
            set { _PSP_SalePrice = value; }
        }

        [DataMember]
        public decimal PSP_FreeProductPrice
        {
            get { return _PSP_FreeProductPrice; }
            set { _PSP_FreeProductPrice = value; }
        }
    }
}
