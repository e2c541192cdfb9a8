/*
 * Holds process-wide static state that is filled from the licence record, plus helpers for HTTP
 * calls and message boxes. PostService sends a form-encoded POST and GetResponse sends a GET. Both
 * read the whole reply as text and parse it as JSON with Newtonsoft, so a caller gets either a
 * parsed object or a fallback value when any exception occurs. The crm_ fields keep their defaults
 * until DBMLIC.verify_lic overwrites them, so anything read before that call sees the defaults.
 * The Box_ helpers show modal dialogs and return the name of the pressed button.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ImageConverter
{
    class DBM
    {
        /// <summary>
        /// The 1 January 1900 default stays until verify_lic replaces it with the parsed support
        /// column.
        /// </summary>
        public static DateTime crm_Service_dt                           = new DateTime(1900, 1, 1);
        public static string crm_Product                                = "";
        public static string crm_waid                                   = "";
        public static string crm_Head, crm_DealerName;
        public static string version                                    = "(Ver 6.0)";
        public static string crm_DealerSales;
        public static string crm_SupportDetail;
        public static string crm_cmpid;

        /// <summary>
        /// Posts postData as a UTF-8 form body to uri and parses the reply as JSON.
        /// Any failure, including a timeout or a body that isn't JSON, returns null.
        /// </summary>
        public static object PostService(string postData, string uri)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "POST";
                req.Credentials = CredentialCache.DefaultCredentials;
                // TimeSpan of 60 seconds gives 60000 milliseconds, which HttpWebRequest applies to
                // both GetRequestStream and GetResponse.
                req.Timeout = (int)new TimeSpan(0, 0, 60).TotalMilliseconds;
                req.UserAgent = "Mozilla/3.0 (compatible; My Browser/1.0)";
                // ContentLength is set again once the body is encoded, and that later assignment
                // is the one sent.
                req.ContentLength = 0;
                req.KeepAlive = false;
                req.Accept = "*/*";
                req.UseDefaultCredentials = true;
                req.Proxy.Credentials = CredentialCache.DefaultCredentials;

                // The length comes from the UTF-8 bytes and not from the string, so a non-ASCII
                // character such as "é" counts as 2 bytes.
                byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postBytes.Length;
                Stream requestStream = req.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();
                WebResponse rs = req.GetResponse();
                Stream responseStream = rs.GetResponseStream();
                StreamReader sr = new StreamReader(responseStream);
                string responseString = sr.ReadToEnd();
                sr.Close();
                responseStream.Close();
                rs.Close();
                // Deserializing to object gives a Newtonsoft token instead of a typed model, e.g.
                // a JSON object comes back as a JObject, so callers must cast or index it.
                return JsonConvert.DeserializeObject<object>(responseString);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a GET, the default method, and parses the body as JSON. Unlike PostService, any
        /// failure here returns an empty string instead of null, so callers need to handle both
        /// kinds of result.
        /// </summary>
        public static object GetResponse(string uri)
        {
            try
            {
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(uri);
                wReq.Timeout = (int)new TimeSpan(0, 0, 60).TotalMilliseconds;
                wReq.UserAgent = "Mozilla/3.0 (compatible; My Browser/1.0)";
                wReq.ContentLength = 0;
                wReq.KeepAlive = false;

                using (HttpWebResponse r = (HttpWebResponse)wReq.GetResponse())
                {
                    using (Stream rs = r.GetResponseStream())
                    {
                        using (StreamReader rdr = new StreamReader(rs))
                        {
                            string responseString = rdr.ReadToEnd();
                            object response = JsonConvert.DeserializeObject<object>(responseString);
                            rdr.Close();
                            return response;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Only an OK button is shown, so this returns "OK".
        /// </summary>
        public static string Box_error(string message)
        {
            return MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error).ToString();
        }

        /// <summary>
        /// Returns "Yes" or "No", so a caller compares the result with those strings.
        /// </summary>
        public static string Box_confirm(string message)
        {
            return MessageBox.Show(message, "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question).ToString();
        }

        public static string Box_display(string message)
        {
            return MessageBox.Show(message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information).ToString();
        }


    }
}
