/*
 * Runs a small HTTP server on the loopback address and turns GET requests into commands for a
 * fiscal device driver. HttpServer.listen polls for connections and hands each accepted TcpClient,
 * along with the server itself, to an HttpProcessor on its own background thread.
 * MyHttpServer.handleGETRequest picks the command by finding a path fragment in the URL. It reads
 * positional arguments separated by ';' and picks the driver class from the "device" setting.
 * Every reply is one text line, usually the driver's result followed by the configured port and
 * baud rate.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace KKT
{
    /// <summary>
    /// Base server that owns the listener and the accept loop; subclasses supply the GET and POST
    /// handling, and listen runs on whichever thread calls it until is_active turns false or an
    /// exception ends it.
    /// </summary>
    public abstract class HttpServer
    {
        /// <summary>
        /// Set once by the constructor; listen binds to this port.
        /// </summary>
        protected int port;
        /// <summary>
        /// Stays null until listen runs, which is why the Listener getter and the finalizer can see
        /// null.
        /// </summary>
        TcpListener listener;
        /// <summary>
        /// Polled by the accept loop between connections, so setting it false stops new accepts
        /// within about half a second; client threads already started keep running.
        /// </summary>
        public bool is_active = true;
        public TcpListener Listener
        {
            get
            {
                return listener;
            }
        }
        /// <summary>
        /// Only stores the port; nothing is bound until listen is called.
        /// </summary>
        public HttpServer(int port)
        {
            this.port = port;
        }
        public abstract void handleGETRequest(HttpProcessor p);
        public abstract void handlePOSTRequest(HttpProcessor p, StreamReader inputData);
        /// <summary>
        /// Blocks the caller for the server's whole lifetime; any exception from binding or
        /// accepting is logged and ends the loop, so the server does not restart by itself.
        /// </summary>
        public void listen()
        {
            try
            {
                // Only this machine's cash application may call it: the server takes no password.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                // Checks Pending instead of blocking in AcceptTcpClient, because a blocked accept
                // would never return to see is_active change.
                while (is_active)
                {
                    if (!listener.Pending())
                    {
                        // Idle polling interval: a new connection can wait up to 500 ms before it
                        // is accepted.
                        Thread.Sleep(500);
                        continue;
                    }

                    // Pending was true, so this accept returns at once rather than blocking the
                    // loop.
                    TcpClient s = listener.AcceptTcpClient();
                    HttpProcessor processor = new HttpProcessor(s, this);
                    // One thread per connection, so a slow device command holds up only its own
                    // client.
                    Thread thread = new Thread(new ThreadStart(processor.process));
                    // Background threads do not keep the process alive on exit, even while a
                    // request is still being handled.
                    thread.IsBackground = true;
                    thread.Start();
                    Thread.Sleep(1);
                }

            }
            catch (Exception ex)
            {
                FConst.log("http server error: " + ex.Message);
            }
        }
        /// <summary>
        /// Finalizer that stops the listener if listen ever created one; every exception is
        /// swallowed, so cleanup during finalization can never throw.
        /// </summary>
        ~HttpServer()
        {
            try
            {
                if (listener != null)
                    listener.Stop();
            }
            catch (Exception)
            {

            }
        }
    }

    /// <summary>
    /// Concrete server whose GET handler drives the fiscal device; POST bodies are accepted but
    /// ignored.
    /// </summary>
    public class MyHttpServer : HttpServer
    {
        public MyHttpServer(int port) : base(port)
        {

        }

        /// <summary>
        /// Tests the URL for each command fragment with Contains, in a fixed order, and only the
        /// first match runs. Each branch writes the success header and then one result line. A
        /// device code outside 1–10 leaves res empty, so such a command replies with only the port
        /// and baud.
        /// </summary>
        public override void handleGETRequest(HttpProcessor p)
        {
            // All request values are declared before the try so the catch block can log whatever
            // had been parsed when the failure happened; fields never reached are logged as empty.
            string sum = "";
            string egais_url = "";
            string egais_hash = "";
            string cashier_name = "";
            string inn = "";
            string kpp = "";
            string kassa = "";
            string check_number = "";
            string mail_to = "";
            string products_list = "";
            string cashier_inn = "";
            string created_num = "";
            string prepay_type = "";
            string comport = "";
            string baud = "";
            string device = "";
            string timeout = "";
            string res = "";

            try
            {

                // Settings are read again on every request, so a changed device code takes effect
                // on the next call. The comport and baud read here are only echoed in replies and
                // logs, while the driver calls take their port, baud and timeout from FConst.
                device = Properties.Settings.Default.device;
                comport = Properties.Settings.Default.com_port;
                baud = Properties.Settings.Default.baud;
                timeout = Properties.Settings.Default.timeout;

                FConst.log("handle get command");
                if (p.http_url.Contains("/kkt/unload"))
                {
                    // Needs no device and no arguments; it always answers "OK".
                    p.writeSuccess("text/html");
                    p.outputStream.WriteLine("OK");
                }
                else if (p.http_url.Contains("/kkt/init"))
                {
                    FConst.log("init");
                    p.writeSuccess("text/html");
                    // The inner catch keeps an init failure from reaching the outer handler, so
                    // the reply line is still written, possibly empty, after the exception is
                    // logged.
                    try
                    {

                        if (device == "1")//Viki Print
                        {
                            // Stores the opened connection in shared FConst state; the status,
                            // start, sale, report, cancel and continue branches for this device
                            // code all reuse it.
                            FConst.fr_viki = Viki.init(FConst.fr_str_comport, FConst.fr_baud);
                            if (Viki.check_conn(FConst.fr_viki))
                                res = "Ошибок нет";
                            else
                                res = "нет подключения";
                        }
                        else if (device == "2")//Меркурий-110Ф
                            FConst.fr_mercury = Mercury.init(FConst.fr_str_comport, FConst.fr_baud);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.init(FConst.fr_str_comport, FConst.fr_baud, FConst.fr_timeout);
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.init(FConst.fr_str_comport, FConst.fr_baud, device, FConst.fr_timeout);
                            FConst.log(res);
                        }
                    }
                    catch (Exception ex)
                    {
                        FConst.log(ex.Message);
                    }
                    // res can be empty here: when the driver threw, when the device code is code
                    // 2, or when the code matches no branch.
                    p.outputStream.WriteLine(res);
                }
                else if (p.http_url.Contains("/kkt/status"))
                {
                    FConst.log("status");
                    p.writeSuccess("text/html");
                    // Unlike init, status has no local catch; a driver exception reaches the outer
                    // handler, which writes an error line after the header already sent.
                    if (device == "1")//Viki Print
                        res = Viki.status(FConst.fr_viki);
                    else if (device == "2")//Меркурий-110Ф
                        res = Mercury.status(FConst.fr_mercury);
                    else if (device == "4" || device == "3")//Штрих
                        res = ShtrihFR.status();
                    else if (device == "5" || device == "6" ||
                        device == "7" || device == "8" ||
                        device == "9" || device == "10")//Атолл
                    {
                        res = Atol10.status();
                    }
                    p.outputStream.WriteLine(res);
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/start"))
                {
                    FConst.log("start");
                    p.writeSuccess("text/html");
                    // Arguments follow the path as ';'-separated fields. For "/kkt/start;1;A%20B"
                    // the split gives three fields, cashier_name becomes "A%20B", and only the
                    // driver for codes 5–10 receives it, unescaped to "A B".
                    string[] text = p.http_url.Split(';');
                    if (text.Length > 2)
                    {
                        cashier_name = text[2];
                    }
                    // At least one ';' is required; the value of field 1 itself is never read.
                    if (text.Length > 1)
                    {
                        if (device == "1")//Viki Print
                            res = Viki.start(FConst.fr_viki);
                        else if (device == "2")//Меркурий-110Ф
                            res = Mercury.start(FConst.fr_mercury);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.start();
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.start(Uri.UnescapeDataString(cashier_name), "");
                        }
                        // Reply format shared by most commands: driver result, a space, the
                        // configured port, a space, the baud rate.
                        p.outputStream.WriteLine(res + " " + comport + " " + baud);
                    }
                    else
                    {
                        // The URL is echoed back as HTML-encoded text because the reply is sent as
                        // text/html.
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/print"))
                {
                    FConst.log("print");
                    p.writeSuccess("text/html");
                    // Turns HTML-escaped ampersands back into plain '&' before splitting, so
                    // arguments that were HTML-escaped reach the drivers with literal '&'.
                    string url = p.http_url.Replace("&amp;", "&");
                    string[] text = url.Split(';');
                    // At least four fields are needed, yet fields 3 and 4 are never read; the
                    // fields used are 0–2 and 5–14.
                    if (text.Length > 3)
                    {
                        if (text[0].Length > 11)
                        {
                            // The sum is the first field without its first 11 characters; with a
                            // first field such as "/kkt/print/150.00", the 11-character prefix
                            // "/kkt/print/" is dropped and sum becomes "150.00".
                            sum = text[0].Substring(11, text[0].Length - 11);
                            egais_url = text[1];
                            egais_hash = text[2];
                            inn = "";
                            kpp = "";
                            kassa = "";
                            check_number = "";
                            // Fields from index 5 on are optional and positional; a missing
                            // trailing field stays empty, but skipping a middle one shifts every
                            // later value.
                            if (text.Length > 5)
                                inn = text[5];
                            if (text.Length > 6)
                                kpp = text[6];
                            if (text.Length > 7)
                                kassa = text[7];
                            if (text.Length > 8)
                                check_number = text[8];
                            if (text.Length > 9)
                                products_list = text[9];
                            if (text.Length > 10)
                                cashier_name = text[10];
                            if (text.Length > 11)
                                cashier_inn = text[11];
                            if (text.Length > 12)
                                mail_to = text[12];
                            if (text.Length > 13)
                                created_num = text[13];
                            if (text.Length > 14)
                                prepay_type = text[14];

                            // Only the unescaped, trimmed product list goes to device codes 2–10;
                            // code 1 gets the raw field and the raw cashier name.
                            string products = Uri.UnescapeDataString(products_list).Trim();

                            if (device == "1")//Viki Print
                                res = Viki.sale(FConst.fr_viki, sum, egais_url, egais_hash, inn, kpp, kassa, check_number, products_list, cashier_name, "", cashier_inn);
                            else if (device == "2")//Меркурий-110Ф
                            {
                                // Only this driver receives created_num and prepay_type;
                                // cashier_inn is not passed to it.
                                res = Mercury.sale(FConst.fr_mercury, sum, egais_url, egais_hash, inn, kpp, kassa, check_number, products, Uri.UnescapeDataString(cashier_name), mail_to, created_num, prepay_type, "");
                            }
                            else if (device == "3" || device == "4")//Штрих
                            {
                                // cashier_name and cashier_inn are URL-unescaped here, while
                                // mail_to, the INN/KPP, the EGAIS fields and sum are passed
                                // exactly as split.
                                res = ShtrihFR.sale(sum, egais_url, egais_hash, inn, kpp, kassa, check_number, products, Uri.UnescapeDataString(cashier_name), mail_to, "", Uri.UnescapeDataString(cashier_inn));
                            }
                            else if (device == "5" || device == "6" || device == "7" ||
                                device == "8" || device == "9" || device == "10")//Атолл
                            {
                                res = Atol10.sale(sum, egais_url, egais_hash, inn, kpp, kassa, check_number, products, Uri.UnescapeDataString(cashier_name), mail_to, "", Uri.UnescapeDataString(cashier_inn));
                            }
                            p.outputStream.WriteLine(res + " " + comport + " " + baud);
                        }
                        else
                        {
                            // Reached when the first field is 11 characters or shorter, meaning no
                            // sum follows the prefix.
                            p.outputStream.WriteLine("Error: wrong sum");
                        }

                    }
                    else
                    {
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }

                    FConst.log("res = " + res);

                }
                else if (p.http_url.Contains("/kkt/xreport"))
                {
                    FConst.log("x-report");
                    p.writeSuccess("text/html");
                    // Same argument rule as start: at least one ';' must follow the path, and no
                    // field value is used.
                    string[] text = p.http_url.Split(';');
                    if (text.Length > 1)
                    {
                        if (device == "1")//Viki Print
                            res = Viki.xreport(FConst.fr_viki);
                        else if (device == "2")//Меркурий-110Ф
                            res = Mercury.xreport(FConst.fr_mercury);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.xreport();
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.xreport();
                        }
                        p.outputStream.WriteLine(res + " " + comport + " " + baud);
                    }
                    else
                    {
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/zreport"))
                {
                    FConst.log("z-report");
                    p.writeSuccess("text/html");
                    // Uses the same argument rule and dispatch pattern as the x-report branch.
                    string[] text = p.http_url.Split(';');
                    if (text.Length > 1)
                    {
                        if (device == "1")//Viki Print
                            res = Viki.zreport(FConst.fr_viki);
                        else if (device == "2")//Меркурий-110Ф
                            res = Mercury.zreport(FConst.fr_mercury);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.zreport();
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.zreport();
                        }
                        p.outputStream.WriteLine(res + " " + comport + " " + baud);
                    }
                    else
                    {
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/cancel"))
                {
                    FConst.log("cancel");
                    p.writeSuccess("text/html");
                    // Cancel follows the same rule: a trailing ';' is required and the driver call
                    // takes no arguments.
                    string[] text = p.http_url.Split(';');
                    if (text.Length > 1)
                    {
                        if (device == "1")//Viki Print
                            res = Viki.cancel(FConst.fr_viki);
                        else if (device == "2")//Меркурий-110Ф
                            res = Mercury.cancel(FConst.fr_mercury);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.cancel();
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.cancel();
                        }
                        p.outputStream.WriteLine(res + " " + comport + " " + baud);
                    }
                    else
                    {
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/continue"))
                {
                    FConst.log("continue");
                    p.writeSuccess("text/html");
                    // Continue also needs a trailing ';' and passes no arguments to the driver.
                    string[] text = p.http_url.Split(';');
                    if (text.Length > 1)
                    {
                        if (device == "1")//Viki Print
                            res = Viki.continuePrint(FConst.fr_viki);
                        else if (device == "2")//Меркурий-110Ф
                            res = Mercury.continuePrint(FConst.fr_mercury);
                        else if (device == "4" || device == "3")//Штрих
                            res = ShtrihFR.continuePrint();
                        else if (device == "5" || device == "6" ||
                            device == "7" || device == "8" ||
                            device == "9" || device == "10")//Атолл
                        {
                            res = Atol10.continuePrint();
                        }
                        p.outputStream.WriteLine(res + " " + comport + " " + baud);
                    }
                    else
                    {
                        p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(p.http_url));
                    }
                    FConst.log("res = " + res);
                }
                else if (p.http_url.Contains("/kkt/testing"))
                {
                    p.writeSuccess("text/html");
                    p.outputStream.WriteLine("test ok");
                    // Holds this connection's thread for ten seconds after writing the reply;
                    // other connections are unaffected because each runs on its own thread.
                    System.Threading.Thread.Sleep(10000);
                }
                else
                {
                    // Unrecognised paths get a normal success header and an encoded echo of the
                    // URL rather than an HTTP error status.
                    FConst.log("unknown command: " + p.http_url);
                    p.writeSuccess("text/html");
                    p.outputStream.WriteLine("Unknown command: " + WebUtility.HtmlEncode(p.http_url));
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text together with every parsed field, so the log shows
                // how far parsing got before the failure.
                FConst.log("exception: " + ex.Message + "\r\n" +
                    "\tstring: " + ex.ToString() + "\r\n" +
                    "\turl: " + p.http_url + "\r\n" +
                    "\tegais_url: " + egais_url + "\r\n" +
                    "\tegais_hash: " + egais_hash + "\r\n" +
                    "\tinn: " + inn + "\r\n" +
                    "\tkpp: " + kpp + "\r\n" +
                    "\tkassa: " + kassa + "\r\n" +
                    "\tcheck_number: " + check_number + "\r\n" +
                    "\tsum: " + sum + "\r\n" +
                    "\tcomport: " + comport + "\r\n" +
                    "\tbaud: " + baud + "\r\n" +
                    "\tdevice: " + device + "\r\n" +
                    "\tproducts_list: " + products_list);
                // If the failure came after writeSuccess, this error line follows the success
                // header already sent; otherwise it is the first output on the stream.
                p.outputStream.WriteLine("Error: " + WebUtility.HtmlEncode(ex.Message));
            }
        }

        /// <summary>
        /// Does nothing: the request body is never read and no response is written.
        /// </summary>
        public override void handlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
        }
    }
}
