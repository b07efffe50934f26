/*
 * Fetches the caller's country code from the public ipinfo.io service with a plain GET request and
 * returns the first line of the reply. Any failure, such as no network or an HTTP error status, is
 * swallowed and yields null, so callers must be ready for null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace seltalor.Util
{
    class APIPublic
    {
        public static string GetCountryCode()
        {


            string responseFromServer = null;
            string parameters = "";

            Stream dataStream = null;
            StreamReader reader = null;

            try
            {
                
                // parameters is always empty here, so the URL gets no query string.
                string url = "https://ipinfo.io/country" + (parameters == "" ? "" : "?") + parameters;
                // 创建请求
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);

                httpRequest.Method = "GET";
                httpRequest.ContentType = "application/json";

                // 获取回应
                var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                dataStream = httpResponse.GetResponseStream();
                reader = new StreamReader(dataStream, Encoding.GetEncoding("utf-8"));
                 // ReadLine keeps only the first line and drops its trailing newline.
                 responseFromServer = reader.ReadLine();
           
            }
            catch (Exception)
            {

            }
            finally
            {
                
                if (reader != null)
                { 
                    reader.Close();
                }
                if (dataStream != null)
                {
                    dataStream.Close();
                }
            }

            return responseFromServer;
        }
    }
}
