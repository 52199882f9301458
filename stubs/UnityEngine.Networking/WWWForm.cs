// Stand-in for Unity's UnityEngine.WWWForm: fields sent as an application/x-www-form-urlencoded body.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        // The url-encoded body: name=value pairs joined by '&'.
        internal byte[] data
        {
            get
            {
                var body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in fields)
                {
                    if (body.Length > 0)
                        body.Append('&');
                    body.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
