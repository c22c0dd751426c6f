// Replaces the game's time server: answers GET /time.php with the current Unix time in seconds, as
// plain text, on 127.0.0.1 at the port given as the first argument (0 picks a free one). The
// request line may carry the absolute URL (http://timeserver.example/time.php), as it does when
// the game's request comes through http_proxy pointed here. Runs until killed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

static class Program {
	static int Main (string[] args) {
		int port;
		if (args.Length < 1 || !int.TryParse (args[0], out port) || port < 0 || port > 65535) {
			Console.Error.WriteLine ("usage: TimeServer PORT");
			return 2;
		}

		var listener = new TcpListener (IPAddress.Loopback, port);
		listener.Start ();
		// The first line tells a caller that the server is up, and on which port.
		Console.WriteLine ("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		Console.Out.Flush ();

		while (true) {
			TcpClient client = listener.AcceptTcpClient ();
			Task.Run (() => Serve (client));
		}
	}

	static void Serve (TcpClient client) {
		using (client) {
			try {
				client.ReceiveTimeout = 5000;
				client.SendTimeout = 5000;
				NetworkStream stream = client.GetStream ();
				var reader = new StreamReader (stream, Encoding.ASCII);
				string requestLine = reader.ReadLine ();
				if (requestLine == null) return;
				// The headers are read and ignored, up to the empty line.
				string header;
				while ((header = reader.ReadLine ()) != null && header.Length > 0) {}

				string[] parts = requestLine.Split (' ');
				string method = parts[0];
				string path = parts.Length > 1 ? PathOf (parts[1]) : "";

				if (path != "/time.php") {
					Answer (stream, "404 Not Found", "not found\n", method);
				}
				else if (method != "GET" && method != "HEAD") {
					Answer (stream, "405 Method Not Allowed", "method not allowed\n", method);
				}
				else {
					Answer (stream, "200 OK", DateTimeOffset.UtcNow.ToUnixTimeSeconds ().ToString (), method);
				}
			}
			catch (IOException) {
			}
			catch (SocketException) {
			}
		}
	}

	// "/time.php?x" and "http://host/time.php" both give "/time.php".
	static string PathOf (string target) {
		Uri uri;
		if (target.StartsWith ("http://", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate (target, UriKind.Absolute, out uri))
			return uri.AbsolutePath;
		int query = target.IndexOf ('?');
		return query < 0 ? target : target.Substring (0, query);
	}

	static void Answer (Stream stream, string status, string body, string method) {
		byte[] content = Encoding.ASCII.GetBytes (body);
		string head = "HTTP/1.1 " + status + "\r\n"
			+ "Content-Type: text/plain\r\n"
			+ "Content-Length: " + content.Length + "\r\n"
			+ "Connection: close\r\n\r\n";
		byte[] headBytes = Encoding.ASCII.GetBytes (head);
		stream.Write (headBytes, 0, headBytes.Length);
		if (method != "HEAD") stream.Write (content, 0, content.Length);
		stream.Flush ();
	}
}
