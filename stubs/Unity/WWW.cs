// Stands in for WWW and WWWForm (Unity engine): file and HTTP downloads on a background task, with Unity's error and header forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>http(s):// goes through HttpClient (POST when there is a body); file:// URLs and plain paths are read from disk.
	/// error is null on success, else "404 Not Found", "304 Not Modified", "Cannot connect to destination host" or "Couldn't open file ...".
	/// responseHeaders have upper-case keys.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient Client = new HttpClient();
		static int _inFlight;

		/// <summary>While a request is in flight, a frame takes its real time, so downloads arrive as simulated time runs.</summary>
		static void HostUpdateStep()
		{
			if (System.Threading.Volatile.Read(ref _inFlight) > 0)
			{
				System.Threading.Thread.Sleep((int)(Time.deltaTime * 1000));
			}
		}

		volatile bool _done;
		long _received, _total = -1;
		byte[] _bytes = new byte[0];
		string _error;
		Dictionary<string, string> _headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var copy = headers != null ? new Dictionary<string, string>(headers) : null;
			System.Threading.Interlocked.Increment(ref _inFlight);
			Task.Run(() => Load(postData, copy));
		}

		public string url { get; }
		public bool isDone => _done;
		public override bool keepWaiting => !_done;
		public float progress => _done ? 1 : _total > 0 ? (float)System.Threading.Interlocked.Read(ref _received) / _total : 0;
		public int bytesDownloaded => (int)System.Threading.Interlocked.Read(ref _received);
		public byte[] bytes => _bytes;
		public string error => _error;
		public Dictionary<string, string> responseHeaders => _headers;

		public string text
		{
			get
			{
				var b = _bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		/// <summary>A new texture each time; data that is not an image gives an 8x8 one.</summary>
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(_bytes);
				return t;
			}
		}

		/// <summary>Named after the file in the URL; its length is estimated from the MP3 header, 1 second otherwise.</summary>
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return new AudioClip(Path.GetFileNameWithoutExtension(url.Split('?')[0]), AudioLength(_bytes));
		}

		public void Dispose()
		{
		}

		async Task Load(byte[] body, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					await LoadHttp(body, headers);
				}
				else
				{
					var path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
					if (!File.Exists(path))
					{
						_error = "Couldn't open file " + path;
					}
					else
					{
						_bytes = File.ReadAllBytes(path);
						_total = _received = _bytes.Length;
					}
				}
			}
			catch (HttpRequestException)
			{
				_error = "Cannot connect to destination host";
			}
			catch (Exception e)
			{
				_error = e.Message;
			}
			_done = true;
			System.Threading.Interlocked.Decrement(ref _inFlight);
		}

		async Task LoadHttp(byte[] body, Dictionary<string, string> headers)
		{
			using (var req = new HttpRequestMessage(body != null ? HttpMethod.Post : HttpMethod.Get, url))
			{
				if (body != null)
				{
					req.Content = new ByteArrayContent(body);
				}
				if (headers != null)
				{
					foreach (var h in headers)
					{
						if (h.Value != null && !req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (var res = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
				{
					// The standard reason phrase (a fresh message knows it), whatever the server wrote.
					var status = (int)res.StatusCode + " " + (new HttpResponseMessage(res.StatusCode).ReasonPhrase ?? res.ReasonPhrase);
					var found = new Dictionary<string, string>();
					foreach (var h in res.Headers)
					{
						found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					foreach (var h in res.Content.Headers)
					{
						found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					}
					_total = res.Content.Headers.ContentLength ?? -1;
					var data = new MemoryStream();
					using (var stream = await res.Content.ReadAsStreamAsync())
					{
						var buffer = new byte[16384];
						int n;
						while ((n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
						{
							data.Write(buffer, 0, n);
							System.Threading.Interlocked.Add(ref _received, n);
						}
					}
					_bytes = data.ToArray();
					_headers = found;
					_error = res.IsSuccessStatusCode ? null : status;
				}
			}
		}

		/// <summary>MP3: skip an ID3v2 tag, then take the bit rate of the first frame (constant bit rate assumed).</summary>
		static float AudioLength(byte[] b)
		{
			int at = b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3' ? 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) : 0;
			for (; at + 3 < b.Length; at++)
			{
				if (b[at] == 0xFF && (b[at + 1] & 0xE6) == 0xE2)
				{
					int index = b[at + 2] >> 4;
					int[] rates = (b[at + 1] & 0x18) == 0x18
						? new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 }
						: new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };
					if (rates[index] > 0)
					{
						return (b.Length - at) * 8f / (rates[index] * 1000);
					}
				}
			}
			return 1;
		}
	}

	/// <summary>The callers add no fields, so the URL-encoded body is empty.</summary>
	public class WWWForm
	{
		public byte[] data => new byte[0];

		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
	}
}
