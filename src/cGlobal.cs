/*
 * Reads the incoming message properties of the current WCF call, so it works only while an
 * operation runs and OperationContext.Current is set; the HTTP request property is checked before
 * the remote endpoint property, and null comes back if neither gives an address.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace wcfProductPrice
{
    public static class cGlobal
    {
        #region Methods

        // The visitor's address: the first one a proxy forwarded, else the caller's own.
        public static string GetClientIpAddress()
        {
            MessageProperties oProperties = OperationContext.Current.IncomingMessageProperties;
            object oProperty;
            if (oProperties.TryGetValue(HttpRequestMessageProperty.Name, out oProperty))
            {
                string sForwardedFor = ((HttpRequestMessageProperty)oProperty).Headers["X-Forwarded-For"];
                if (!string.IsNullOrEmpty(sForwardedFor))
                {
                    // A header of "a, b" yields "a"; an empty header falls through to the endpoint
                    // address.
                    return sForwardedFor.Split(',')[0].Trim();
                }
            }
            if (oProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out oProperty))
            {
                return ((RemoteEndpointMessageProperty)oProperty).Address;
            }
            return null;
        }

        #endregion
    }
}
