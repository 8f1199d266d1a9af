// Stands in for the game's servers: serves a folder over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Arguments: FOLDER PORT. GET answers the file with an ETag (304 when If-None-Match matches, 404 when
/// missing); POST stores the body under the posted path and answers {"status":200}.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: Server FOLDER PORT");
			return 2;
		}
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
		Send(response, body);
	}

	static void Send(HttpListenerResponse response, byte[] body)
	{
		response.StatusCode = 200;
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
	}
}
