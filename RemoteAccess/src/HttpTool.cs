using System;
using System.IO;
using System.Net;
using System.Text;

namespace ElleRix.Helpers
{
	/// <summary>
	/// Plain HTTP calls to the platform. Never throws: a failure comes back as a string that
	/// starts with HTTPERROR and holds the HTTP status code when there was a reply.
	/// </summary>
	public static class HttpTool
	{
		public const string HTTPERROR = "HTTPERROR";

		public static string get(string url)
		{
			return Send(url, "GET", null);
		}

		public static string post(string url, string jsonBody)
		{
			return Send(url, "POST", jsonBody);
		}

		private static string Send(string url, string method, string body)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = method;
				request.Timeout = 15000;
				if (body != null)
				{
					byte[] data = Encoding.UTF8.GetBytes(body);
					request.ContentType = "application/json;charset=UTF-8";
					request.ContentLength = data.Length;
					using (Stream s = request.GetRequestStream())
					{
						s.Write(data, 0, data.Length);
					}
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if (response != null)
				{
					return HTTPERROR + ": " + (int)response.StatusCode + " " + response.StatusDescription;
				}
				return HTTPERROR + ": " + ex.Message;
			}
			catch (Exception ex)
			{
				return HTTPERROR + ": " + ex.Message;
			}
		}
	}
}
