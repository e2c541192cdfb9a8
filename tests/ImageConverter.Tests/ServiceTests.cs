/*
 * Checks DBM.PostService and DBM.GetResponse against a local HttpListener that answers exactly one
 * request with a canned body. Serve opens the listener on a free loopback port, answers on a
 * worker thread while the call under test blocks this one, and returns the request's method,
 * content type and body. The last test also points the calls at a port with nothing listening.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ImageConverter.Tests
{
    public class ServiceTests
    {
        static string FreeUrl()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once, so nothing
            // listens on the returned URL until a caller opens it.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Answers one request on 127.0.0.1 with reply and returns what call gave back; seen holds
        /// the request's method, content type and body.
        /// </summary>
        static object Serve(string reply, Func<string, object> call, out string[] seen)
        {
            string url = FreeUrl();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string[] request = null;
            // The server must run on another thread, because call blocks until a response arrives.
            Task server = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                request = new[] { context.Request.HttpMethod, context.Request.ContentType, new StreamReader(context.Request.InputStream).ReadToEnd() };
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            object result = call(url);
            // If no request came within 10 seconds, request is still null and seen comes back
            // null.
            server.Wait(10000);
            listener.Close();
            seen = request;
            return result;
        }

        [Fact]
        public void PostService_posts_the_form_body_as_UTF8_and_returns_the_parsed_reply()
        {
            // The non-ASCII letters check that the body is sent as UTF-8 and read back unchanged.
            object reply = Serve("{\"id\": 42}", url => DBM.PostService("name=Grüße&x=1", url), out string[] seen);

            Assert.Equal(new[] { "POST", "application/x-www-form-urlencoded", "name=Grüße&x=1" }, seen);
            Assert.Equal(42, (int)((JObject)reply)["id"]);
        }

        [Fact]
        public void GetResponse_gets_the_URL_and_returns_the_parsed_reply()
        {
            object reply = Serve("[1, 2]", DBM.GetResponse, out string[] seen);

            Assert.Equal("GET", seen[0]);
            Assert.Equal(new[] { 1, 2 }, ((JArray)reply).ToObject<int[]>());
        }

        [Fact]
        public void A_reply_that_is_not_JSON_or_no_answer_gives_null_from_PostService_and_an_empty_string_from_GetResponse()
        {
            // An HTML reply cannot be parsed as JSON, so PostService returns null.
            Assert.Null(Serve("<html>", url => DBM.PostService("x=1", url), out _));
            // Nothing listens on a fresh FreeUrl, so the connection fails.
            Assert.Null(DBM.PostService("x=1", FreeUrl()));
            Assert.Equal("", DBM.GetResponse(FreeUrl()));
        }
    }
}
