// Stand-in for the game's server (not rebuilt): answers each POST with its body under "action_token".
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public class RewardServer
{
	public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
	private readonly HttpListener _listener = new HttpListener();

	public RewardServer(string url)
	{
		_listener.Prefixes.Add(url + "/");
		_listener.Start();
		Task.Run(Serve);
	}

	private async Task Serve()
	{
		while (true)
		{
			HttpListenerContext context = await _listener.GetContextAsync();
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			string request = "POST " + context.Request.Url.AbsolutePath + " " + body;
			Console.WriteLine("Server: " + request);
			context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"action_token\":" + body + "}"));
			context.Response.Close();
			Received.Add(request);
		}
	}
}
