/*
 * These tests drive the cash register code against a simulated printer line, either through
 * HTTP-style command paths, a window's buttons, or direct calls on an open serial port. Each test
 * owns a fresh Line and disposes it at the end. The scripted-peer tests write a canned reply to a
 * temporary file. The peer discards a fixed number of request bytes, sends that reply, and then
 * stays open. Replies are checked as exact strings, and Kkt.Tail is appended wherever a command
 * result carries one.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using Xunit;

namespace KKT.Tests
{
    public class VikiTests
    {
        /// <summary>
        /// The device's refusal text, shared by every command that is issued in the wrong mode.
        /// </summary>
        const string NotInThisMode = "Функция невыполнима в данном режиме";

        [Fact]
        public void Jobs_over_http()
        {
            using (Line printer = new Line())
            {
                Kkt.Use("1", printer.Port);
                Assert.Equal("Ошибок нет", Kkt.Get("/kkt/init"));
                Assert.Equal("смена не открыта", Kkt.Get("/kkt/status"));
                Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));
                Assert.Equal("смена открыта ", Kkt.Get("/kkt/status"));

                // A payment short of the total leaves the receipt open until it is cancelled.
                Assert.Equal(NotInThisMode + " " + Kkt.Tail, Kkt.Get(Kkt.Print("100.00", Kkt.Products)));
                Assert.Equal("смена открыта документ не закрыт ", Kkt.Get("/kkt/status"));
                Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));

                // A full payment gives two success messages, one for each document printed.
                Assert.Equal("Ошибок нет Ошибок нет" + Kkt.Tail, Kkt.Get(Kkt.Print("150.50", Kkt.Products)));
                string tape = printer.Tape(Kkt.Hash.Substring(72));
                Assert.Contains("КАССОВЫЙ ЧЕК. ПРИХОД", tape);
                Assert.Contains("КАССИР: Иванов", tape);
                Kkt.AssertItems(tape);
                Assert.Contains("СЕРВИСНЫЙ ДОКУМЕНТ", tape);
                Assert.Contains("[QR] " + Kkt.Url, tape);
                // Long values are wrapped at 72 characters: the first 72 on one line, the rest on
                // the next.
                Assert.Contains(Kkt.Url.Substring(0, 72) + "\n" + Kkt.Url.Substring(72) + "\n", tape);
                Assert.Contains(Kkt.Hash.Substring(0, 72) + "\n" + Kkt.Hash.Substring(72) + "\n", tape);

                Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/xreport;1"));
                Assert.Contains("ПРОДАЖИ ЗА СМЕНУ 150.50", printer.Tape("ПРОДАЖИ"));
                // Once the receipt has closed there is nothing left to cancel, so cancel is
                // refused.
                Assert.Equal(NotInThisMode + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));
                Assert.Equal("Ошибок нет - команда не реализована" + Kkt.Tail, Kkt.Get("/kkt/continue;1"));
                Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
                Assert.Equal("смена не открыта", Kkt.Get("/kkt/status"));
                // After the Z report the shift is closed, so a second Z report is refused.
                Assert.Equal(NotInThisMode + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
            }
        }

        [Fact]
        public void Window_reconnects_and_sells()
        {
            using (Line printer = new Line())
            {
                Kkt.Use("1", printer.Port);
                using (Window window = new Window())
                {
                    // The menu item must succeed before start of work and sale can run.
                    Assert.Equal("Ошибок нет", window.Click("toolStripMenuItem2"));
                    Assert.Equal("Ошибок нет", window.Click("btnStart"));
                    Assert.Equal("Ошибок нет Ошибок нет", window.Click("btnSale"));
                    string tape = printer.Tape("http://www.shop.example\n");
                    Assert.Contains("Тестовый товар", tape);
                    Assert.Contains("ИТОГ 1.00", tape);
                    Assert.Contains("[QR] http://www.shop.example", tape);
                }
            }
        }

        [Fact]
        public void Commands_before_the_start_of_work_are_refused()
        {
            using (Line printer = new Line())
            using (SerialPort port = new SerialPort(printer.Port))
            {
                // A peer that stays silent makes reads fail after 10 seconds instead of blocking.
                port.ReadTimeout = 10000;
                port.Open();
                Assert.Equal("не была вызвана функция Начало работы ", Viki.status(port));
                Assert.Equal(NotInThisMode, Viki.xreport(port));
            }
        }

        /// <summary>
        /// A printer that answers the start of work too short: init fails and lets the port go.
        /// </summary>
        [Fact]
        public void Init_that_fails_closes_the_port()
        {
            string reply = Path.GetTempFileName();
            File.WriteAllText(reply, "\u0002\u000300");
            // The peer swallows the 25-byte request, replies with the short frame, then sleeps so
            // the line stays open during the check.
            using (Line peer = new Line("SYSTEM:head -c 25 >/dev/null; cat " + reply + "; sleep 30"))
            {
                Assert.Throws<System.ArgumentOutOfRangeException>(() => Viki.init(peer.Port, 9600));
                // This lists this process's descriptors in /proc that point at the resolved port
                // device. Empty output means init left none open.
                Process find = Process.Start(new ProcessStartInfo("sh", "-c 'find /proc/" + Process.GetCurrentProcess().Id
                    + "/fd -lname $(readlink -f " + peer.Port + ")'") { UseShellExecute = false, RedirectStandardOutput = true });
                Assert.Equal("", find.StandardOutput.ReadToEnd());
            }
            File.Delete(reply);
        }

        /// <summary>
        /// A peer that answers the status request with fields 9, 5 and 2.
        /// </summary>
        [Fact]
        public void Status_decodes_its_three_fields()
        {
            string reply = Path.GetTempFileName();
            // The three status fields are separated by the 0x1C character inside the reply frame.
            File.WriteAllText(reply, "\u0002#0000" + "9\u001C5\u001C2\u001C" + "\u000300");
            using (Line peer = new Line("SYSTEM:head -c 11 >/dev/null; cat " + reply + "; sleep 30"))
            using (SerialPort port = new SerialPort(peer.Port))
            {
                port.ReadTimeout = 10000;
                port.Open();
                // The fields decode into these five phrases in this order, each followed by a
                // space.
                Assert.Equal("неверная контрольная сумма неверная контрольная сумма фискальной памяти "
                    + "не была вызвана функция Начало работы смена открыта документ не закрыт ", Viki.status(port));
            }
            File.Delete(reply);
        }
    }
}
