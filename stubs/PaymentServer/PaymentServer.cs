// Stand-in for the payment server, which cannot be had here: it keeps each POST's body under its
// path and query and answers a GET of them with it. Not the real server.
using System.Collections.Concurrent;
using System.Net;
using System.Text;

public static class PaymentServer
{
    private static readonly ConcurrentDictionary<string, string> Bodies = new();

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://localhost:5080/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts answering requests on the given prefix in the background.
    /// </summary>
    public static void Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine($"payment server stand-in listening on {prefix}");
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                string url = request.RawUrl!;
                string? key = request.Headers["X-API-Key"];
                string? body = null;
                Console.WriteLine($"{request.HttpMethod} {url} key: {key}");

                if (key == null)
                    context.Response.StatusCode = 401;
                else if (request.HttpMethod == "POST")
                    Bodies[url] = body = await new StreamReader(request.InputStream).ReadToEndAsync();
                else if (!Bodies.TryGetValue(url, out body))
                    context.Response.StatusCode = 404;

                if (body != null)
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }
}
