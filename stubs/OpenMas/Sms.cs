// Stand-in for the OpenMas client library (OpenMas.dll) that the OpenMAS plug-in calls: it posts
// each message as form fields (numbers, text, corpId, account, password) to the OpenMAS gateway
// at the given URL (here stubs/gateway/sms_gateway.py) and returns the gateway's answer
// ("1" accepted, otherwise the gateway's error code).
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace OpenMas
{
    public class Sms
    {
        private readonly string url;

        public Sms(string url)
        {
            this.url = url;
        }

        public string SendMessage(string[] numbers, string text, string corpId, string account, string password)
        {
            NameValueCollection form = new NameValueCollection();
            form["numbers"] = string.Join(",", numbers);
            form["text"] = text;
            form["corpId"] = corpId;
            form["account"] = account;
            form["password"] = password;
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(url, form));
            }
        }
    }
}
