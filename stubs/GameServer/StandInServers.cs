// Stand-in for the hosting of the game server and the cloud: loopback HTTP listeners at free ports, named to the code by GAME_SERVER_URL and CLOUD_URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public abstract class StandInHttpServer
{
	private HttpListener listener;

	public string Url { get; private set; }

	public bool Unavailable { get; set; }

	public void Start()
	{
		for (int attempt = 0; ; attempt++)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			try
			{
				listener.Start();
				Url = "http://127.0.0.1:" + port;
				break;
			}
			catch (HttpListenerException)
			{
				listener.Close();
				if (attempt >= 10)
				{
					throw;
				}
			}
		}
		Thread thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		listener.Close();
	}

	private void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			int status = 200;
			string reply;
			try
			{
				if (Unavailable)
				{
					status = 503;
					reply = "{\"error\":\"Service unavailable\"}";
				}
				else
				{
					lock (this)
					{
						reply = Handle(context.Request.Url.AbsolutePath, context.Request.Url.Query, context.Request.ContentType, body, ref status);
					}
				}
			}
			catch (Exception e)
			{
				status = 500;
				reply = e.Message;
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}
	}

	protected abstract string Handle(string path, string query, string contentType, string body, ref int status);

	protected static Dictionary<string, string> ParseForm(string query, string contentType, string body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		string boundary = contentType != null && contentType.Contains("boundary=") ? contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"') : null;
		if (boundary != null)
		{
			foreach (string part in body.Split(new string[] { "--" + boundary }, StringSplitOptions.None))
			{
				int nameAt = part.IndexOf("name=\"");
				int valueAt = part.IndexOf("\r\n\r\n");
				if (nameAt >= 0 && valueAt > nameAt)
				{
					string name = part.Substring(nameAt + 6, part.IndexOf('"', nameAt + 6) - nameAt - 6);
					form[name] = part.Substring(valueAt + 4).TrimEnd('\r', '\n');
				}
			}
		}
		foreach (string pairs in new string[] { query.TrimStart('?'), boundary == null ? body : string.Empty })
		{
			foreach (string pair in pairs.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
				{
					form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
				}
			}
		}
		return form;
	}
}

public static class StandInServers
{
	public static GameServer Game;
	public static CloudServer Cloud;

	public static void StartAll()
	{
		if (Game == null)
		{
			Game = new GameServer();
			Game.Start();
		}
		if (Cloud == null)
		{
			Cloud = new CloudServer();
			Cloud.Start();
		}
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", Game.Url + "/test/SkylineSkaters/");
		Environment.SetEnvironmentVariable("CLOUD_URL", Cloud.Url);
	}

	public static void StopAll()
	{
		if (Game != null)
		{
			Game.Stop();
			Game = null;
		}
		if (Cloud != null)
		{
			Cloud.Stop();
			Cloud = null;
		}
	}
}
