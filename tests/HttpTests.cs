/*
 * Checks the HTTP server's answers to fixed, unknown and malformed commands, to an unreadable
 * request and to a POST. Some go through Kkt.Get; others go to a server started on a free port in
 * a background thread.
 */
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace KKT.Tests
{
    public class HttpTests
    {
        [Fact]
        public void Testing_answers_test_ok()
        {
            Assert.Equal("test ok", Kkt.Get("/kkt/testing"));
        }

        [Fact]
        public void Unload_answers_ok()
        {
            Assert.Equal("OK", Kkt.Get("/kkt/unload"));
        }

        [Fact]
        public void Unknown_command_is_answered_html_encoded()
        {
            // The unknown command is echoed HTML-encoded, and the %20 in it is left undecoded.
            Assert.Equal("Unknown command: /kkt/&lt;b&gt;%20x", Kkt.Get("/kkt/<b>%20x"));
        }

        [Fact]
        public void Malformed_commands_answer_an_error()
        {
            // Malformed commands echo their path after "Error: ", except a print whose sum is not
            // a number, which answers "wrong sum".
            Assert.Equal("Error: /kkt/xreport", Kkt.Get("/kkt/xreport"));
            Assert.Equal("Error: /kkt/print/1;x", Kkt.Get("/kkt/print/1;x"));
            Assert.Equal("Error: wrong sum", Kkt.Get("/kkt/print/;x;y;z"));
        }

        [Fact]
        public void Unreadable_request_is_logged_and_closed()
        {
            int port = Kkt.FreePort();
            MyHttpServer server = new MyHttpServer(port);
            new Thread(server.listen) { IsBackground = true }.Start();
            // A bad request line gets an empty answer, and the error is written to the log.
            Assert.Equal("", Kkt.Send(port, "nonsense\r\n\r\n"));
            Assert.Contains("http request error: invalid http request line", Kkt.Log);
            // The server takes no password: only this machine can reach it.
            Assert.Equal(IPAddress.Loopback, ((IPEndPoint)server.Listener.LocalEndpoint).Address);
        }

        /// <summary>
        /// Overrides handlePOSTRequest to echo the URL and the first line of the body, showing that
        /// the base server hands both on.
        /// </summary>
        class PostServer : MyHttpServer
        {
            public PostServer(int port) : base(port) { }

            public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
            {
                p.writeSuccess("text/plain");
                p.outputStream.WriteLine(p.http_url + " " + inputData.ReadLine());
            }
        }

        [Fact]
        public void Post_is_handed_on_with_its_body()
        {
            int port = Kkt.FreePort();
            new Thread(new PostServer(port).listen) { IsBackground = true }.Start();
            string response = Kkt.Send(port, "POST /kkt/data HTTP/1.1\r\nContent-Length: 3\r\n\r\na=1\n");
            // The server answers HTTP/1.0 whatever version the request used, with the content type
            // given to writeSuccess.
            Assert.StartsWith("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n", response);
            Assert.Equal("/kkt/data a=1", Kkt.Body(response));
        }
    }
}
