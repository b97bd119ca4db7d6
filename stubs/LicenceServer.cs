// Stand-in for the game's licence and receipt server, which can't be had here: it refuses every receipt and every restore.
using System.Net;
using System.Text;
using System.Threading;

public static class LicenceServer
{
	public static void Start(string prefix)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		Thread thread = new Thread(() =>
		{
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer = context.Request.Url.AbsolutePath.EndsWith("/SQLCheckDirect.php") ? "Error. No licence for this device." : "Invalid";
				byte[] body = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		});
		thread.IsBackground = true;
		thread.Start();
	}
}
