// The host's side of the time server: starts stubs/TimeServer (copied next to this program) on a
// free port and points the game's requests at it with http_proxy, before the first WWW reads it.
using System;
using System.Diagnostics;
using System.IO;

public static class TimeServerHost {
	static Process server;
	static int port;

	/// Starts the server once per process and returns its port; the server ends with the process.
	public static int Start () {
		if (server != null) return port;
		var info = new ProcessStartInfo (Environment.GetEnvironmentVariable ("DOTNET_HOST_PATH") ?? "dotnet") {
			RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
		};
		info.ArgumentList.Add (Path.Combine (AppContext.BaseDirectory, "TimeServer.dll"));
		info.ArgumentList.Add ("0");
		server = Process.Start (info);
		string line = server.StandardOutput.ReadLine (); // "listening on 127.0.0.1:PORT"
		port = int.Parse (line.Substring (line.LastIndexOf (':') + 1));
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (!server.HasExited) server.Kill (); };
		Environment.SetEnvironmentVariable ("http_proxy", "http://127.0.0.1:" + port);
		return port;
	}
}
