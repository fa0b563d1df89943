/*
 * Runs a tray-resident control window for a print server that drives fiscal cash registers. On
 * load it copies saved settings into static FConst fields, exits if another copy of the process is
 * running, starts MyHttpServer on a background thread, and initializes the driver for the saved
 * device. Each button turns the combo box index into a one-based device string and routes the call
 * to Viki, Mercury, ShtrihFR, Atol10 or Atol. It passes the returned text to FConst.log and then
 * refreshes the list from the tail of debug.txt. The FConst fields hold the port, speed, device
 * number and driver handles that these calls use.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;

namespace KKT
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Last window state other than Minimized, used when restoring from the tray; until the
        /// window is first shown it keeps the enum default, Normal.
        /// </summary>
        FormWindowState formerState;

        /// <summary>
        /// Declared as HttpServer but created as MyHttpServer in Load; its listen method runs on
        /// thread, and both are torn down in Form1_FormClosing.
        /// </summary>
        HttpServer httpServer;
        Thread thread;
        /// <summary>
        /// Set when device initialization throws; after that, closing neither shuts down the HTTP
        /// server nor cancels the close.
        /// </summary>
        bool halt_on_error = false;
        /// <summary>
        /// When true, closing skips the confirmation dialog; it is set by an initialization failure
        /// or by a Windows shutdown.
        /// </summary>
        bool dont_ask_quit = false;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text = notify.Text;
            // Creates an empty debug.txt in the executable's folder if none exists; reloadMessages
            // reads from this same path.
            if (!File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug.txt")) File.WriteAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug.txt", "");

            // Setting txtPort.Text can raise txtPort_TextChanged, which writes the same value back
            // to settings and FConst.
            FConst.fr_str_comport = txtPort.Text = KKT.Properties.Settings.Default.com_port;
            txtBaud.Text = KKT.Properties.Settings.Default.baud;
            // Uses Parse, not TryParse as txtBaud_TextChanged does, and runs outside the try
            // below, so a non-numeric saved speed throws out of Load.
            FConst.fr_baud = Int32.Parse(txtBaud.Text);
            FConst.dto10 = KKT.Properties.Settings.Default.dto10;

            String process_name = KKT.Properties.Settings.Default.process_name;
            int started_times = 0;
            // The running copy is counted too, so a count above one means another process with the
            // configured name, exact or upper-case, is already running.
            foreach (System.Diagnostics.Process pro in System.Diagnostics.Process.GetProcesses())
                if (pro.ProcessName == process_name || pro.ProcessName== process_name.ToUpper()) started_times++;
            if (started_times > 1)
            {
                notify.Visible = false;
                MessageBox.Show("Процесс уже запущен", "ККТ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Kill ends the process at once, so Form1_FormClosing never runs for this copy.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            else
            {
                notify.Visible = true;
            }

            // The saved device is a one-based string matching the combo box order; for example,
            // "7" selects index 6.
            String device = KKT.Properties.Settings.Default.device;

            // Setting SelectedIndex below raises devices_SelectedIndexChanged, which overwrites
            // FConst.fr_device; an empty setting therefore ends up as "1".
            FConst.fr_device = device;

            if (device == "")
            {
                device = "1";
                devices.SelectedIndex = 0;
            }
            else
            {
                devices.SelectedIndex = Int32.Parse(device) - 1;
            }

            int http_port = Int32.Parse(KKT.Properties.Settings.Default.http_port);
            // An empty setting is treated as "yes".
            FConst.check_conn_before_print = KKT.Properties.Settings.Default.check_conn_before_print;
            if (FConst.check_conn_before_print == "") FConst.check_conn_before_print = "yes";
            httpServer = new MyHttpServer(http_port);
            thread = new Thread(new ThreadStart(httpServer.listen));
            // A background thread does not keep the process alive once the form has closed.
            thread.IsBackground = true;
            thread.Start();

            //реконнект к ККТ

            string result = "";
            try
            {
                // Device "3" is the "---" list entry, and it is routed to ShtrihFR together with
                // "4". For the Atol devices, Atol10.init always runs and its result is logged; the
                // older Atol driver is initialized as well unless dto10 is "true".
                if (device == "1")
                {
                    FConst.fr_viki = Viki.init(FConst.fr_str_comport, FConst.fr_baud);
                }
                else if (device == "2")
                    FConst.fr_mercury = Mercury.init(FConst.fr_str_comport, FConst.fr_baud);
                else if (device == "4" || device=="3")
                    ShtrihFR.init(FConst.fr_str_comport, FConst.fr_baud, FConst.fr_timeout);
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    result = Atol10.init(FConst.fr_str_comport, FConst.fr_baud, device, FConst.fr_timeout);
                    FConst.log(result);
                    if (FConst.dto10 != "true") Atol.init(FConst.fr_str_comport, FConst.fr_baud, device, FConst.fr_timeout);
                }
            }
            catch (Exception ex)
            {
                string balloon = "Ошибка инициализации. Подробнее смотрите в журнале.";

                // Any initialization exception lands here, and both flags stay set for the rest of
                // the session, because nothing in this form clears them.
                halt_on_error = true;
                dont_ask_quit = true;
                notify.Visible = true;
                notify.BalloonTipTitle = "Ошибка";
                notify.BalloonTipText = balloon;
                notify.ShowBalloonTip(50000, "Ошибка", balloon, ToolTipIcon.Info);

                FConst.log(ex.Message);
                reloadMessages();
            }

            // Forces the form to start minimized; Form1_Resize then hides it from the taskbar,
            // leaving only the tray icon.
            WindowState = FormWindowState.Minimized;
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Remembers the restored or maximized state so that a later restore returns to it.
            if (WindowState != FormWindowState.Minimized)
            {
                formerState = WindowState;
            }

            if (WindowState == FormWindowState.Minimized)
            {
                ShowInTaskbar = false;
            }
            else
            {
                ShowInTaskbar = true;
            }
            // Runs on every resize, so the log list is current whenever the window is reopened.
            reloadMessages();
        }

        private void notify_DoubleClick(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) WindowState = formerState;
            Activate();
        }

        private void btnSale_Click(object sender, EventArgs e)
        {
            // The combo box index plus one gives the device number, so index 6 becomes "7" and
            // goes to Atol. If nothing is selected, the index is -1, giving "0", which matches no
            // branch, and an empty result is logged.
            String device = (devices.SelectedIndex + 1).ToString();

            string result = "";
            try
            {
                // Fixed test data for a one-rouble sale.
                string link = "http://www.shop.example";
                string bar = "1234567890123456789012345678901234567890123456789012345678901234567890123456789012345678901234567890";
                string goods = "Тестовый товар::1::1";
                string email = "receipts@shop.example";

                // The Viki call takes no email argument, unlike the other drivers.
                if (device == "1") result = Viki.sale(FConst.fr_viki, "1", link, bar, "", "", "", "", goods, "Кассир", "", "", "1");
                else if (device == "2") result = Mercury.sale(FConst.fr_mercury, "1", link, bar, "", "", "", "", goods, "Кассир", email, "", "", "1");
                else if (device == "4" || device=="3") result = ShtrihFR.sale("1", link, bar, "", "", "", "", goods, "Кассир", email, "", "", "1");
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device=="10") //Atol
                {
                    if (FConst.dto10 == "true") //новая библиотека для версии 10.12
                        result = Atol10.sale("1", link, bar, "", "", "", "", goods, "Кассир", email, "", "", "1");
                    else
                        result = Atol.sale(FConst.fr_atol, "1", link, bar, "", "", "", "", goods, "Кассир", email, "", "", "1");
                }

                FConst.log(result);
                reloadMessages();
            }
            catch (Exception ex)
            {
                // Logs the exception message, whereas the cancel, shift and report handlers log a
                // fixed COM-port message and drop the exception.
                FConst.log("Ошибка: " + ex.Message);
                reloadMessages();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Uses the same device dispatch as btnSale_Click; Atol goes to Atol10 when dto10 is
            // "true" and to the legacy Atol handle otherwise.
            String device = (devices.SelectedIndex + 1).ToString();
            string result = "";
            try
            {
                if (device == "1")
                    result = Viki.cancel(FConst.fr_viki);
                else if (device == "2") result = Mercury.cancel(FConst.fr_mercury);
                else if (device == "4" || device=="3") result = ShtrihFR.cancel();
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    if (FConst.dto10 == "true")
                        result = Atol10.cancel();
                    else
                        result = Atol.cancel(FConst.fr_atol);
                }
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception)
            {
                FConst.log("Ошибка обращения к COM-порту, перезапустите фискальный регистратор");
                reloadMessages();
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            String device = (devices.SelectedIndex + 1).ToString();
            string result = "";
            try
            {
                if (device == "1")
                    result = Viki.start(FConst.fr_viki);
                else if (device == "2") result = Mercury.start(FConst.fr_mercury);
                else if (device == "4" || device=="3") result = ShtrihFR.start();
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    // Atol10.start is called here with two empty strings.
                    if (FConst.dto10 == "true")
                        result = Atol10.start("", "");
                    else
                        result = Atol.start(FConst.fr_atol);
                }
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception)
            {
                FConst.log("Ошибка обращения к COM-порту, перезапустите фискальный регистратор");
                reloadMessages();
            }
        }

        /// <summary>
        /// Z-report handler, with the same dispatch and error handling as btnCancel_Click.
        /// </summary>
        private void btnZReport_Click(object sender, EventArgs e)
        {
            String device = (devices.SelectedIndex + 1).ToString();
            string result = "";
            try
            {
                if (device == "1")
                    result = Viki.zreport(FConst.fr_viki);
                else if (device == "2") result = Mercury.zreport(FConst.fr_mercury);
                else if (device == "4" || device == "3") result = ShtrihFR.zreport();
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    if (FConst.dto10 == "true")
                        result = Atol10.zreport();
                    else
                        result = Atol.zreport(FConst.fr_atol);
                }
                    
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception)
            {
                FConst.log("Ошибка обращения к COM-порту, перезапустите фискальный регистратор");
                reloadMessages();
            }
        }

        /// <summary>
        /// X-report handler, with the same dispatch and error handling as btnCancel_Click.
        /// </summary>
        private void btnXReport_Click(object sender, EventArgs e)
        {
            String device = (devices.SelectedIndex + 1).ToString();
            string result = "";
            try
            {
                if (device == "1")
                    result = Viki.xreport(FConst.fr_viki);
                else if (device == "2") result = Mercury.xreport(FConst.fr_mercury);
                else if (device == "4" || device == "3") result = ShtrihFR.xreport();
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    if (FConst.dto10 == "true")
                        result = Atol10.xreport();
                    else
                        result = Atol.xreport(FConst.fr_atol);
                }
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception)
            {
                FConst.log("Ошибка обращения к COM-порту, перезапустите фискальный регистратор");
                reloadMessages();
            }
        }
        
        private void txtPort_TextChanged(object sender, EventArgs e)
        {
            // Saves settings on every keystroke; the new port only takes effect on the next
            // initialization, either through btnInit_Click or at the next start.
            KKT.Properties.Settings.Default.com_port = txtPort.Text;
            KKT.Properties.Settings.Default.Save();
            FConst.fr_str_comport = txtPort.Text;
        }

        private void devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            String device = (devices.SelectedIndex + 1).ToString();
            // Stores index plus one, the same numbering that Form1_Load turns back into
            // SelectedIndex.
            KKT.Properties.Settings.Default.device = device;
            KKT.Properties.Settings.Default.Save();
            FConst.fr_device = device;
        }

        private void txtBaud_TextChanged(object sender, EventArgs e)
        {
            // The raw text is saved even when it is not a number; only a valid integer updates
            // FConst.fr_baud. An invalid saved value, for example "96a0", then makes Int32.Parse
            // throw in the next Form1_Load.
            KKT.Properties.Settings.Default.baud = txtBaud.Text;
            KKT.Properties.Settings.Default.Save();
            int baud;
            if (Int32.TryParse(txtBaud.Text, out baud)) FConst.fr_baud = baud;
        }
        
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A Windows shutdown must not block on a dialog, so the prompt is skipped.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                dont_ask_quit = true;
            }

            bool quit = false;
            if (dont_ask_quit)
                quit=true;
            else
            if (MessageBox.Show("Закрыть приложение ККТ?", "Внимание", MessageBoxButtons.OKCancel) == DialogResult.OK) quit=true;

            // On a normal quit, the server flag is cleared, its listener socket is closed and the
            // thread is aborted. If the user cancels the dialog, the close is stopped. If
            // halt_on_error is set, neither branch runs and the form closes without touching the
            // server.
            if (quit && !halt_on_error)
            {
                httpServer.is_active = false;
                httpServer.Listener.Server.Close();
                thread.Abort();
                httpServer = null;
                notify.Visible = false;
            }
            else
            if (!halt_on_error)
            {
                e.Cancel = true;
            }
        }

        private void btnStatus_Click(object sender, EventArgs e)
        {
            // Status query; like btnSale_Click, it logs the exception message.
            String device = (devices.SelectedIndex + 1).ToString();
            
            string result = "";
            try
            {
                if (device == "1")
                    result = Viki.status(FConst.fr_viki);
                else if (device == "2") result = Mercury.status(FConst.fr_mercury);
                else if (device == "4" || device=="3") result = ShtrihFR.status();
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device == "10") //Atol
                {
                    if (FConst.dto10 == "true")
                        result = Atol10.status();
                    else
                        result = Atol.status(FConst.fr_atol);
                }
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception ex)
            {
                FConst.log("Ошибка: "+ex.Message);
                reloadMessages();
            }
        }

        private void btnT_Click(object sender, EventArgs e)
        {
            Type type = Type.GetType("AddIn.CrystalsPiritFR01K");
            object myObject = Activator.CreateInstance(type);
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Close passes through Form1_FormClosing, so the tray Exit item still asks for
        /// confirmation unless dont_ask_quit is set.
        /// </summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Same restore logic as notify_DoubleClick.
            if (WindowState == FormWindowState.Minimized) WindowState = formerState;
            Activate();
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles both the Reconnect button and the tray menu item. It re-initializes the selected
        /// device and logs the result, which is a connection check for Viki, the init result for
        /// ShtrihFR and Atol10, and empty for Mercury.
        /// </summary>
        private void btnInit_Click(object sender, EventArgs e)
        {
            string result = "";
            try
            {
                String device = (devices.SelectedIndex + 1).ToString();
                if (device == "1")
                {
                    FConst.fr_viki = Viki.init(FConst.fr_str_comport, FConst.fr_baud);
                    if (Viki.check_conn(FConst.fr_viki))
                    {
                        result = "Ошибок нет";
                    }
                    else
                    {
                        result = "нет подключения";
                    }
                }
                else if (device == "2")
                    FConst.fr_mercury = Mercury.init(FConst.fr_str_comport, FConst.fr_baud);
                else if (device == "4" || device=="3")
                    result = ShtrihFR.init(FConst.fr_str_comport, FConst.fr_baud, FConst.fr_timeout);
                else
                if (device == "5" || device == "6" || device == "7" || device == "8" || device == "9" || device=="10") //Atol
                {
                    result = Atol10.init(FConst.fr_str_comport, FConst.fr_baud, device, FConst.fr_timeout);
                    if (FConst.dto10 != "true") Atol.init(FConst.fr_str_comport, FConst.fr_baud, device, FConst.fr_timeout);
                }
                FConst.log(result);
                reloadMessages();
            }
            catch (Exception)
            {
                // On failure it only sets the flags and shows a balloon with the port and speed;
                // nothing is written to the log, and the list is not refreshed.
                halt_on_error = true;
                dont_ask_quit = true;
                notify.Visible = true;
                notify.BalloonTipTitle = "Ошибка";
                notify.BalloonTipText = "Не удалось подключиться к порту " + txtPort.Text + " на скорости " + txtBaud.Text;
                notify.ShowBalloonTip(50000, "Ошибка", "Не удалось подключиться к порту " + txtPort.Text + " на скорости " + txtBaud.Text, ToolTipIcon.Info);
            }
        }

        private void btnVersion_Click(object sender, EventArgs e)
        {
            // Calls FConst.fr_atol10 whatever device is selected.
            FConst.log(FConst.fr_atol10.version());
            reloadMessages();
        }

        private void reloadMessages()
        {
            if (File.Exists(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt"))
            {
                String[] lines = File.ReadAllLines(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt");
                listBox1.Items.Clear();
                int lines_cnt = lines.Length;
                int line_index = 0;
                listBox1.Items.Add("Показаны последние 20 строк. Полный журнал смотрите в файле debug.txt");
                foreach (String line in lines)
                {
                    if (line_index >= (lines_cnt - 20)) listBox1.Items.Add(line);
                    line_index++;
                }
                // Selecting the last item scrolls the list to the newest entry; when the file is
                // empty, the header itself is selected.
                listBox1.SelectedIndex = listBox1.Items.Count - 1; //automatically current index = last
            }
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            
        }

        private void notify_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            
        }
    }
}
