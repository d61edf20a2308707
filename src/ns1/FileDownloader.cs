using System.IO;
using System.Net;

namespace ns1
{
	internal sealed class FileDownloader
	{
		/// <summary>
		/// Reads the text at an http(s) or file address. Failures throw WebException (with the
		/// HTTP response, where there is one).
		/// </summary>
		public string method_0(string url)
		{
			WebRequest request = WebRequest.Create(url);
			request.Timeout = 30000;
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
