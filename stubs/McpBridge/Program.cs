// Stand-in for the MCP bridge's HTTP service that the server window's MCP tab chats with. It listens
// on 127.0.0.1 at the BridgeHttpPort of its mcp-bridge.json (default 7077), refuses a request whose
// X-Mcp-Secret header differs from that file's BridgeHttpSecret, and answers POST /chat with a reply
// built from the message it got. It has no model behind it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace McpBridge
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mcp-bridge.json");
            string config = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            Match portMatch = Regex.Match(config, "\"BridgeHttpPort\"\\s*:\\s*(\\d+)");
            int port = portMatch.Success ? int.Parse(portMatch.Groups[1].Value) : 7077;
            string secret = Regex.Match(config, "\"BridgeHttpSecret\"\\s*:\\s*\"([^\"]*)\"").Groups[1].Value;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("MCP bridge listening on 127.0.0.1:" + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                string reply;
                if (context.Request.Headers["X-Mcp-Secret"] != secret)
                {
                    status = 401;
                    reply = "Wrong or missing X-Mcp-Secret.";
                }
                else if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/chat")
                {
                    status = 404;
                    reply = "Only POST /chat is served.";
                }
                else
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    Match message = Regex.Match(body, "\"message\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                    string text = Regex.Unescape(message.Groups[1].Value);
                    int words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
                    reply = "MCPBridge: I read \"" + text + "\" (" + words + " word" + (words == 1 ? "" : "s") + ").";
                }
                Console.WriteLine(status + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + ": " + reply);
                byte[] data = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
