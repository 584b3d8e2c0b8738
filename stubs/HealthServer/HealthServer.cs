// Stand-in for the cloud accounting server that MainForm.SyncWithCloud (header button or F5)
// calls: an HttpListener on 127.0.0.1, on the port given as its argument, that answers
// GET /health.json with {"ok":true} and anything else with 404, logging each request on its
// console. Point the program at it by setting CloudServerUrl in the data file to
// http://127.0.0.1:PORT
using System;
using System.Net;
using System.Text;

namespace SelteTia.Stubs
{
    public static class HealthServer
    {
        public static void Main(string[] args)
        {
            Serve(Start(args[0]));
        }

        public static HttpListener Start(string port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Health server listening on http://127.0.0.1:" + port + "/");
            return listener;
        }

        public static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                bool health = ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath == "/health.json";
                ctx.Response.StatusCode = health ? 200 : 404;
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " -> " + ctx.Response.StatusCode);
                byte[] body = Encoding.UTF8.GetBytes(health ? "{\"ok\":true}" : "{\"error\":\"not found\"}");
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
