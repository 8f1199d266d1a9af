// Stands in for the game's servers: serves a folder over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Arguments: FOLDER PORT [RATE]. GET answers the file with an ETag (304 when If-None-Match matches, 404 when
/// missing), at RATE bytes a second when given, as over a slow network; POST stores the body under the posted path
/// and answers {"status":200}.
/// </summary>
public static class Program
{
	/// <summary>Bytes a second for GET bodies (the third argument), as over a slow network; 0 sends them at once.</summary>
	public static int Rate;

	public static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: Server FOLDER PORT [RATE]");
			return 2;
		}
		Rate = args.Length > 2 ? int.Parse(args[2]) : 0;
		Start(args[0], int.Parse(args[1])).Join();
		return 0;
	}

	/// <summary>Serves root on 127.0.0.1:port from a background thread; tests start it in-process.</summary>
	public static System.Threading.Thread Start(string folder, int port)
	{
		var root = Path.GetFullPath(folder);
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("serving " + root + " on http://127.0.0.1:" + port + "/");
		var thread = new System.Threading.Thread(() =>
		{
			while (true)
			{
				var context = listener.GetContext();
				// Each request on a thread of its own, so a slow body holds up no other request (and no pool thread).
				new System.Threading.Thread(() =>
				{
					try
					{
						Handle(root, context);
					}
					catch (Exception e)
					{
						Console.WriteLine("error: " + e.Message);
					}
					Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Response.StatusCode);
					context.Response.Close();
				}) { IsBackground = true }.Start();
			}
		}) { IsBackground = true };
		thread.Start();
		return thread;
	}

	static void Handle(string root, HttpListenerContext context)
	{
		var request = context.Request;
		var response = context.Response;
		var rel = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
		var path = Path.GetFullPath(Path.Combine(root, rel));
		if (rel.Contains("..") || !path.StartsWith(root))
		{
			response.StatusCode = 403;
			return;
		}
		if (request.HttpMethod == "POST")
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var file = File.Create(path))
			{
				request.InputStream.CopyTo(file);
			}
			Send(response, Encoding.UTF8.GetBytes("{\"status\":200}"));
			return;
		}
		if (rel.Length == 0 || rel.EndsWith("/") || !File.Exists(path))
		{
			response.StatusCode = 404;
			return;
		}
		var body = File.ReadAllBytes(path);
		var etag = "\"" + Convert.ToHexString(SHA1.HashData(body)).ToLowerInvariant() + "\"";
		response.AddHeader("ETag", etag);
		if (request.Headers["If-None-Match"] == etag)
		{
			response.StatusCode = 304;
			return;
		}
		Send(response, body, Rate);
	}

	/// <summary>With a rate, the body goes out in tenths of it, a tenth of a second apart.</summary>
	static void Send(HttpListenerResponse response, byte[] body, int rate = 0)
	{
		response.StatusCode = 200;
		response.ContentLength64 = body.Length;
		var chunk = rate > 0 ? Math.Max(1, rate / 10) : body.Length;
		for (var at = 0; at < body.Length; at += chunk)
		{
			if (at > 0)
			{
				System.Threading.Thread.Sleep(100);
			}
			response.OutputStream.Write(body, at, Math.Min(chunk, body.Length - at));
		}
	}
}
