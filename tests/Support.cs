using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using KKT.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KKT.Tests
{
    /// <summary>
    /// Settings, the log, the stand-ins' paper tape and HTTP requests, as the tests use them.
    /// </summary>
    static class Kkt
    {
        public const string NoLink = "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
        public const string Url = "http://check.example/?id=0123456789abcdef0123456789abcdef&dt=1412261200&cn=000000000000000001234";
        public static readonly string Hash = string.Concat(Enumerable.Repeat("0123456789ABCDEF", 8));
        public static readonly string Products = Uri.EscapeDataString("Молоко") + "::25.25::2.0000||Bread::50.00::1.000||"
            + Uri.EscapeDataString("Сыр") + "::100.00::0.500";

        static StringWriter tape = new StringWriter();
        static int port;

        /// <summary>
        /// Chooses the device and the port as the window does.
        /// </summary>
        public static void Use(string device, string comport = "COM5")
        {
            Settings.Default.device = device;
            Settings.Default.com_port = comport;
            Settings.Default.baud = "9600";
            Settings.Default.Save();
            FConst.fr_str_comport = comport;
            FConst.fr_baud = 9600;
            FConst.dto10 = "true";
        }

        /// <summary>
        /// What the handler appends to a register's answer.
        /// </summary>
        public static string Tail => " " + Settings.Default.com_port + " 9600";

        public static string Log => File.ReadAllText(Path.GetDirectoryName(typeof(FConst).Assembly.Location) + "/debug.txt");

        /// <summary>
        /// The lines the driver stand-ins print from now on.
        /// </summary>
        public static void StartTape()
        {
            tape = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(tape));
        }

        public static string Tape => tape.ToString();

        public static string Print(string sum, string products)
        {
            return "/kkt/print/" + sum + ";" + Url + ";" + Hash + ";;;7701234567;770101001;2;15;" + products + ";"
                + Uri.EscapeDataString("Иванов") + ";500100732259;buyer@mail.example;;";
        }

        /// <summary>
        /// The receipt of Print("150.50", Products) on the tape: a sale, the e-mail as the
        /// customer's, the INN as the cashier's, the quantities "2.0000" as 2, "1.000" as 1 and
        /// "0.500" as 0.5, and the QR slip.
        /// </summary>
        public static void AssertReceipt(string tape)
        {
            Assert.Contains("КАССОВЫЙ ЧЕК. ПРИХОД", tape);
            Assert.DoesNotContain("ВОЗВРАТ", tape);
            Assert.Contains("ЭЛ. АДР. ПОКУПАТЕЛЯ: buyer@mail.example", tape);
            Assert.Contains("ИНН КАССИРА: 500100732259", tape);
            AssertItems(tape);
            Assert.Contains("[QR] " + Url, tape);
        }

        /// <summary>
        /// The items of Products on the tape, each quantity read as it is meant, and their total.
        /// </summary>
        public static void AssertItems(string tape)
        {
            Assert.Contains("Молоко", tape);
            Assert.Contains("2 x 25.25 = 50.50", tape);
            Assert.Contains("1 x 50.00 = 50.00", tape);
            Assert.Contains("0.5 x 100.00 = 50.00", tape);
            Assert.Contains("ИТОГ 150.50", tape);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// The answer's body from the print server, started once as Form1 starts it.
        /// </summary>
        public static string Get(string url)
        {
            if (port == 0)
            {
                port = FreePort();
                Thread thread = new Thread(new ThreadStart(new MyHttpServer(port).listen));
                thread.IsBackground = true;
                thread.Start();
            }
            return Body(Send(port, "GET " + url + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
        }

        public static string Body(string response)
        {
            int headers = response.IndexOf("\r\n\r\n");
            return (headers < 0 ? response : response.Substring(headers + 4)).TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Sends a raw request and reads the answer until the server closes the connection.
        /// </summary>
        public static string Send(int to, string request)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", to))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(request);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                        return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
                    }
                }
                catch (SocketException) when (attempt < 20)
                {
                    Thread.Sleep(250);
                }
            }
        }
    }

    /// <summary>
    /// Form1 shown as the program shows it, its HTTP server on a port of its own.
    /// </summary>
    sealed class Window : IDisposable
    {
        public readonly Form1 Form = new Form1();
        public readonly int Port = Kkt.FreePort();

        public Window()
        {
            Settings.Default.http_port = Port.ToString();
            Settings.Default.Save();
            Form.Show();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>
        /// Clicks a button or menu item and returns the last line of the log list, without its
        /// time.
        /// </summary>
        public string Click(string name)
        {
            object control = Get<object>(name);
            if (control is Button) ((Button)control).PerformClick();
            else ((ToolStripItem)control).PerformClick();
            return Last;
        }

        public string Last
        {
            get
            {
                ListBox list = Get<ListBox>("listBox1");
                string line = (string)list.Items[list.Items.Count - 1];
                return line.Substring(line.IndexOf(' ', line.IndexOf(' ') + 1) + 1);
            }
        }

        /// <summary>
        /// Closes the window, giving the answer to a "Внимание" question if one is asked; returns
        /// whether it was.
        /// </summary>
        public bool Close(DialogResult answer)
        {
            bool asked = false;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Внимание").ToList())
                    {
                        asked = true;
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                Form.Close();
            }
            return asked;
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    /// <summary>
    /// A serial line to a peer, as the start command makes it: socat links a pseudo-terminal to
    /// the VIKI print stand-in, or to another command, and keeps what it prints on standard error.
    /// </summary>
    sealed class Line : IDisposable
    {
        public readonly string Port = Path.Combine(Path.GetTempPath(), "kkt-com-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        readonly Process socat;
        readonly StringBuilder tape = new StringBuilder();

        public Line(string peer = null)
        {
            peer = peer ?? "EXEC:mono " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VikiPrinter.exe");
            ProcessStartInfo start = new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " \"" + peer + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            socat = Process.Start(start);
            socat.ErrorDataReceived += (sender, e) => { lock (tape) tape.AppendLine(e.Data); };
            socat.BeginErrorReadLine();
            for (int i = 0; i < 100 && !File.Exists(Port); i++) Thread.Sleep(50);
        }

        /// <summary>
        /// The printer's tape, once it shows the expected text or after a few seconds.
        /// </summary>
        public string Tape(string expected)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (tape) if (tape.ToString().Contains(expected)) break;
                Thread.Sleep(100);
            }
            lock (tape) return tape.ToString();
        }

        public void Dispose()
        {
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit();
        }
    }
}
