/*
 * Checks the main window: its HTTP server and log list on start, settings stored as soon as a
 * field changes, the exit confirmation and the version button. Each test picks a device with
 * Kkt.Use before the Window is built.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using KKT.Properties;
using Xunit;

namespace KKT.Tests
{
    public class FormTests
    {
        [Fact]
        public void Start_serves_http_and_shows_the_log()
        {
            Kkt.Use("4");
            // A unique mark logged before the window opens must appear among the lines the list
            // shows.
            string mark = "start " + Guid.NewGuid();
            FConst.log(mark);
            using (Window window = new Window())
            {
                // The request goes to the window's own server port, and device "4" answers with
                // its shift state.
                Assert.Equal("Закрытая смена", Kkt.Body(Kkt.Send(window.Port, "GET /kkt/status HTTP/1.1\r\n\r\n")));
                ListBox list = window.Get<ListBox>("listBox1");
                Assert.Equal("Показаны последние 20 строк. Полный журнал смотрите в файле debug.txt", list.Items[0]);
                Assert.Contains(mark, window.Last);
                Assert.True(window.Get<NotifyIcon>("notify").Visible);
                Assert.Equal("Открыть Переподключиться к кассе Выход", string.Join(" ",
                    new[] { "toolStripMenuItem1", "toolStripMenuItem2", "toolStripMenuItem3" }.Select(item => window.Get<ToolStripItem>(item).Text)));
            }
        }

        [Fact]
        public void Settings_are_saved_at_once_and_used_by_the_next_call()
        {
            // Device "1" on a port path that cannot exist makes the connection fail, as the
            // failed-connection exit test shows.
            Kkt.Use("1", "/nonexistent/COM1");
            using (Window window = new Window())
            {
                window.Get<TextBox>("txtPort").Text = "COM7";
                window.Get<TextBox>("txtBaud").Text = "19200";
                window.Get<ComboBox>("devices").SelectedIndex = 3;
                // A fresh Settings reads only saved values, so each edit must already be stored:
                // selection index 3 is kept as device "4", while http_port and dto10 keep what
                // they had.
                Settings next = new Settings();
                Assert.Equal("COM7 19200 4", next.com_port + " " + next.baud + " " + next.device);
                Assert.Equal(Settings.Default.http_port + " true", next.http_port + " " + next.dto10);

                // btnInit uses the new settings at once: "COM7" reaches the driver as port 7, and
                // 19200 baud reaches it as the value 3.
                Assert.Equal("Ошибок нет", window.Click("btnInit"));
                Assert.Equal(7, FConst.fr_shtrihfr.ComNumber);
                Assert.Equal(3, FConst.fr_shtrihfr.BaudRate);
            }
        }

        [Fact]
        public void Exit_asks_first_and_stops_the_server()
        {
            Kkt.Use("4");
            Window window = new Window();
            // Answering the confirmation with Cancel keeps the window open; Close returns true
            // because the question was asked.
            Assert.True(window.Close(DialogResult.Cancel));
            Assert.True(window.Form.Visible);

            HttpServer server = window.Get<HttpServer>("httpServer");
            // With OK the form is disposed, the HTTP server stops and the tray icon is hidden.
            Assert.True(window.Close(DialogResult.OK));
            Assert.True(window.Form.IsDisposed);
            Assert.False(server.is_active);
            Assert.False(window.Get<NotifyIcon>("notify").Visible);
        }

        [Fact]
        public void Exit_after_a_failed_connection_does_not_ask()
        {
            Kkt.Use("1", "/nonexistent/COM1");
            Window window = new Window();
            Assert.Equal("Ошибка инициализации. Подробнее смотрите в журнале.", window.Get<NotifyIcon>("notify").BalloonTipText);
            // After a failed connection no question is asked, so the Cancel answer goes unused and
            // the window closes.
            Assert.False(window.Close(DialogResult.Cancel));
            Assert.True(window.Form.IsDisposed);
        }

        [Fact]
        public void Version_button_logs_the_driver_version()
        {
            Kkt.Use("5");
            using (Window window = new Window())
                Assert.Equal(FConst.fr_atol10.version(), window.Click("btnVersion"));
        }
    }
}
