using System;
using System.IO;
using System.Net.Sockets;

namespace KKT
{
    /// <summary>
    /// Serves one accepted connection: reads the request line and the headers, hands the request
    /// to the server's handler, then flushes the answer and closes the connection.
    /// </summary>
    public class HttpProcessor
    {
        TcpClient socket;
        HttpServer srv;

        /// <summary>
        /// The request target exactly as sent, percent escapes included; the handler unescapes the
        /// fields itself.
        /// </summary>
        public string http_url;
        public StreamWriter outputStream;

        public HttpProcessor(TcpClient s, HttpServer srv)
        {
            this.socket = s;
            this.srv = srv;
        }

        public void process()
        {
            try
            {
                NetworkStream stream = socket.GetStream();
                StreamReader inputStream = new StreamReader(stream);
                outputStream = new StreamWriter(stream);
                outputStream.NewLine = "\r\n";

                // "GET /kkt/status HTTP/1.1"
                string[] tokens = inputStream.ReadLine().Split(' ');
                if (tokens.Length != 3) throw new Exception("invalid http request line");
                string method = tokens[0].ToUpper();
                http_url = tokens[1];

                // The headers are read up to the blank line; none of them is used.
                string line;
                while ((line = inputStream.ReadLine()) != null && line != "") { }

                if (method == "GET") srv.handleGETRequest(this);
                else if (method == "POST") srv.handlePOSTRequest(this, inputStream);
                outputStream.Flush();
            }
            catch (Exception ex)
            {
                FConst.log("http request error: " + ex.Message);
            }
            socket.Close();
        }

        public void writeSuccess(string content_type)
        {
            outputStream.WriteLine("HTTP/1.0 200 OK");
            outputStream.WriteLine("Content-Type: " + content_type);
            outputStream.WriteLine("");
        }
    }
}
