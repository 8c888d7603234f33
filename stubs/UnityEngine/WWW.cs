// Stand-in for UnityEngine.WWW and WWWForm (engine API): real HTTP GET/POST through HttpClient in the background, answered by the first look at the result (the loopback network is faster than a frame); file URLs read at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();
		public Dictionary<string, string> headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0)
			{
				body.Append('&');
			}
			body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(body.ToString()); }
		}
	}

	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		volatile bool done;
		Task pending;
		string failure;
		byte[] received = new byte[0];

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
				try
				{
					received = File.ReadAllBytes(path);
				}
				catch (Exception)
				{
					failure = "Couldn't open file " + path;
				}
				done = true;
				return;
			}
			pending = Task.Run(async () =>
			{
				try
				{
					HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
					if (postData != null)
					{
						request.Content = new ByteArrayContent(postData);
						string type;
						// Only Content-Type is sent from the headers given, unlike Unity, which
						// sends them all.
						if (headers != null && headers.TryGetValue("Content-Type", out type))
						{
							request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
						}
					}
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						received = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
						{
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					failure = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
				}
				done = true;
			});
		}

		bool Finished()
		{
			if (!done && pending != null)
			{
				// These properties block until the request ends or 35 seconds pass, unlike Unity,
				// where they return at once while the download runs.
				pending.Wait(TimeSpan.FromSeconds(35));
			}
			return done;
		}

		public bool isDone
		{
			get { return Finished(); }
		}

		public string error
		{
			get { return Finished() ? failure : null; }
		}

		public byte[] bytes
		{
			get { return Finished() ? received : new byte[0]; }
		}

		public string text
		{
			get { return Finished() ? Encoding.UTF8.GetString(received) : ""; }
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			byte[] b = bytes;
			// Only a PNG's size is read and set on the texture, and other data gives 8×8; no
			// pixels are decoded, unlike Unity.
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
			{
				tex.Resize((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
			}
			else
			{
				tex.Resize(8, 8);
			}
		}
	}
}
