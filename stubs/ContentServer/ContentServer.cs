// Stand-in for the content server the viewer talks to: HttpListener on 127.0.0.1.
// GET /3dv/ -> 200; GET /3dv/?operation=jrequest&rid=N -> data/N.json, or {"error":"..."} when there is none;
// GET /3dv/Files/NAME -> data/Files/NAME, or 404. Usable in-process (tests) or as a console program.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class ContentServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string dataDir;
	public int Port { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/3dv/"; } }

	public ContentServer(int port, string dataDir)
	{
		Port = port;
		this.dataDir = Path.GetFullPath(dataDir);
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public static void Main(string[] args)
	{
		int port = 8080;
		string data = Path.Combine(AppContext.BaseDirectory, "data");
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[++i]);
			else if (args[i] == "--data") data = args[++i];
		}
		using (var server = new ContentServer(port, data))
		{
			Console.WriteLine("content server on " + server.Url + " serving " + data);
			Thread.Sleep(Timeout.Infinite);
		}
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
		}
	}

	void Answer(HttpListenerContext ctx)
	{
		try
		{
			string path = ctx.Request.Url.AbsolutePath;
			byte[] body;
			string type = "application/json";
			if (path.StartsWith("/3dv/Files/"))
			{
				string name = Uri.UnescapeDataString(path.Substring("/3dv/Files/".Length));
				string file = Path.GetFullPath(Path.Combine(dataDir, "Files", name));
				if (name.Length == 0 || !file.StartsWith(Path.Combine(dataDir, "Files") + Path.DirectorySeparatorChar) || !File.Exists(file))
				{
					ctx.Response.StatusCode = 404;
					body = Encoding.UTF8.GetBytes("not found");
					type = "text/plain";
				}
				else { body = File.ReadAllBytes(file); type = "image/png"; }
			}
			else if (ctx.Request.QueryString["operation"] == "jrequest")
			{
				int rid;
				string file = int.TryParse(ctx.Request.QueryString["rid"], out rid) ? Path.Combine(dataDir, rid + ".json") : null;
				body = file != null && File.Exists(file) ? File.ReadAllBytes(file)
					: Encoding.UTF8.GetBytes("{\"error\":\"no such resource: " + rid + "\"}");
			}
			else { body = Encoding.UTF8.GetBytes("ok"); type = "text/plain"; }
			Console.WriteLine(ctx.Response.StatusCode + " " + ctx.Request.Url.PathAndQuery);
			ctx.Response.ContentType = type;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
		catch (Exception e) { Console.WriteLine("error: " + e.Message); }
	}

	public void Dispose() { listener.Close(); }
}
