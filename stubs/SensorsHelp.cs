// Stand-in for the analytics client that the host program hands in: each call writes one line to Trace.
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace DalviTra
{
    public class SensorsHelp
    {
        public void Login(string userId)
        {
            Trace.WriteLine("sensors login " + userId);
        }

        public void SendUserInfo(Dictionary<string, object> properties)
        {
            Trace.WriteLine("sensors user " + JsonConvert.SerializeObject(properties));
        }

        public void SendEvent(Dictionary<string, object> properties)
        {
            Trace.WriteLine("sensors event " + JsonConvert.SerializeObject(properties));
        }
    }
}
