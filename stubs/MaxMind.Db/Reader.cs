// Stand-in for MaxMind.Db 1.x's Reader, which NuGet no longer serves: the three members the service
// calls, handed on to the served MaxMind.Db 5.x package (referenced under the extern alias "maxmind").
extern alias maxmind;

using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace MaxMind.Db
{
    public class Reader : IDisposable
    {
        #region Fields

        private readonly maxmind::MaxMind.Db.Reader oReader;

        #endregion

        #region Methods

        public Reader(string file)
        {
            oReader = new maxmind::MaxMind.Db.Reader(file);
        }

        // The record of the address as JSON, or null when the database holds none.
        public JToken Find(string ipAddress)
        {
            var oRecord = oReader.Find<Dictionary<string, object>>(IPAddress.Parse(ipAddress));
            return oRecord == null ? null : JToken.FromObject(oRecord);
        }

        public void Dispose()
        {
            oReader.Dispose();
        }

        #endregion
    }
}
