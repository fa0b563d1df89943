/*
 * Drives a fiscal register through one DrvFRLib.DrvFR driver object kept in the shared static
 * field FConst.fr_shtrihfr. init must run first: it disconnects and replaces any earlier instance,
 * sets port, speed and timeout, and connects. The other methods use that same instance, and most
 * of them first call check_conn and return a fixed no-connection message if it fails. Each
 * operation sets Password, calls one driver command and returns the driver's ResultCodeDescription
 * text. sale is the long path: it opens a check, sends customer and cashier data, registers items,
 * closes with a cash sum and, if that succeeded, prints an extra block with a barcode and cuts the
 * paper.
 */
using System;
using System.Text;
using System.Configuration;
using System.Globalization;

namespace KKT
{
    public static class ShtrihFR
    {
        /// <summary>
        /// Reports whether the shared driver exists and says it is connected; returns false for a
        /// null driver and also when reading Connected throws.
        /// </summary>
        public static bool check_conn()
        {
            bool connected = false;
            if (FConst.fr_shtrihfr != null)
            {
                try
                {
                    // Reading Connected can throw, so the catch turns any failure into a plain
                    // "not connected" answer.
                    if (FConst.fr_shtrihfr.Connected) connected = true;
                }
                catch (Exception)
                {
                    connected = false;                    
                }
                return connected;
            }
            else return false;
        }

        /// <summary>
        /// Builds a fresh driver, configures it and connects, returning the driver's result text so
        /// the caller can show whether Connect succeeded.
        /// </summary>
        public static string init(string comport, int baud, int timeout)
        {
            // The port number is everything after the first three characters, e.g. "COM12" gives
            // 12; a name of three characters or fewer gives port 3, and non-numeric text makes
            // Int32.Parse throw.
            int i_comport = 3; if (comport.Length > 3) i_comport = Int32.Parse(comport.Substring(3, comport.Length - 3));

            // An existing driver is disconnected and dropped before a new one is created, so its
            // connection is closed before the new object connects.
            if (FConst.fr_shtrihfr != null)
            {
                if (FConst.fr_shtrihfr.Connected) FConst.fr_shtrihfr.Disconnect();
                FConst.fr_shtrihfr = null;
            }

            FConst.fr_shtrihfr = new DrvFRLib.DrvFR();

            FConst.fr_shtrihfr.ComNumber = i_comport;
            // Baud rates map to driver indexes 2400→0 through 115200→6; any other value leaves
            // BaudRate as the new object has it.
            if (baud == 2400) FConst.fr_shtrihfr.BaudRate = 0;
            else if (baud == 4800) FConst.fr_shtrihfr.BaudRate = 1;
            else if (baud == 9600) FConst.fr_shtrihfr.BaudRate = 2;
            else if (baud == 19200) FConst.fr_shtrihfr.BaudRate = 3;
            else if (baud == 38400) FConst.fr_shtrihfr.BaudRate = 4;
            else if (baud == 57600) FConst.fr_shtrihfr.BaudRate = 5;
            else if (baud == 115200) FConst.fr_shtrihfr.BaudRate = 6;

            FConst.fr_shtrihfr.Timeout = timeout;
            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.Connect();

            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Opens a shift on the register after the connection check and returns the driver's result
        /// text.
        /// </summary>
        public static string start()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.OpenSession();

            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Prints one check: a sale when isreturn is empty, otherwise CheckType 2. ssum is the
        /// total as text with a '.' decimal point; products_list holds items as
        /// name::price::quantity joined by "||".
        /// </summary>
        public static string sale(string ssum, string egais_url, string egais_hash, string inn = "", string kpp = "", string kassa = "", string check_number = "", string products_list = "", string cashier = "", string email = "", string isreturn = "", string cashier_inn = "", string shift_number = "")
        {
            // The connection is checked only when FConst.check_conn_before_print is exactly "yes";
            // otherwise the driver is used directly.
            if (FConst.check_conn_before_print == "yes")
            {
                if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            }

            FConst.log("OpenCheck");

            FConst.fr_shtrihfr.Password = 30;
            
            if (isreturn == "") FConst.fr_shtrihfr.CheckType = 0; else FConst.fr_shtrihfr.CheckType = 2;
            FConst.fr_shtrihfr.OpenCheck();

            // Customer email and cashier data are sent right after OpenCheck, before any item is
            // registered.
            if (email != "") {
                FConst.log("email " + email);
                FConst.fr_shtrihfr.CustomerEmail = email;
                FConst.fr_shtrihfr.FNSendCustomerEmail();
            }

            if (cashier != "")
            {
                FConst.log("cashier " + cashier);
                FConst.fr_shtrihfr.TagNumber = 1021; //кассир
                FConst.fr_shtrihfr.TagType = 7;
                FConst.fr_shtrihfr.TagValueStr = cashier;
                FConst.fr_shtrihfr.FNSendTag();
                FConst.fr_shtrihfr.StringForPrinting = "";
            }

            if (cashier_inn != "")
            {
                FConst.log("cashier_inn " + cashier_inn);
                FConst.fr_shtrihfr.TagNumber = 1203; //ИНН кассира
                FConst.fr_shtrihfr.TagType = 7;
                FConst.fr_shtrihfr.TagValueStr = cashier_inn;
                FConst.fr_shtrihfr.FNSendTag();
                FConst.fr_shtrihfr.StringForPrinting = "";
            }

            string result = "";
            string result_qr = "";

            // The total is turned into a string with the machine culture's decimal separator for
            // parsing, e.g. "150.00" becomes "150" and "150.50" becomes "150,50" under a comma.
            string subtotal = ssum;
            if (ssum.Contains(".00")) subtotal = ssum.Replace(".00", "");
            else if (ssum.Contains(".")) subtotal = ssum.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

            // A missing or empty "cutname" setting counts as 0; only the value 1 turns on
            // 35-character names, and non-numeric text makes Int32.Parse throw.
            string cutname = ConfigurationManager.AppSettings["cutname"]; if (cutname == null) cutname = "0"; if (cutname == "") cutname = "0";
            cutname = cutname.Trim();
            Int32 cut_names = Int32.Parse(cutname);

            FConst.log("ok");
            if (products_list != "")
            {
                FConst.log("trying to split product_list...");
                string[] separator = new[] { "||" };
                // Splitting keeps empty entries, so a trailing "||" yields an empty product
                // string.
                var products = products_list.Split(separator, StringSplitOptions.None);
                FConst.log("ok");
                int iproduct = 1;
                foreach (string product in products)
                {
                    FConst.log("reading item " + iproduct + "...");
                    // Fields are positional: [0] name, [1] price, [2] quantity. Each entry needs
                    // at least three fields, or indexing detail[2] throws.
                    string[] detail = product.Split(new[] { "::" }, StringSplitOptions.None);
                    string name = detail[0].Trim();
                    string quantity = detail[2].Trim();
                    string price = detail[1].Trim();
                    // Price example: "99.0000" becomes "99"; "120.50" keeps its digits and becomes
                    // "120,50" when the current culture uses a comma.
                    if (price.Contains(".0000")) price = price.Replace(".0000", "");
                    if (price.Contains(".00")) price = price.Replace(".00", "");
                    if (price.Contains(".")) price = price.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    // An empty price after stripping is replaced with 666 before parsing.
                    if (price == "") price = "666";
                    // Trailing zero decimals are stripped: "1.0000" and "1.000" are 1, "0.500" is 0.5.
                    if (quantity.Contains(".0000")) quantity = quantity.Replace(".0000", "");
                    // Quantity example: "2.500" is trimmed to "2.5", then becomes "2,5" under a
                    // comma culture; an empty quantity becomes 1.
                    if (quantity.Contains(".")) quantity = quantity.TrimEnd('0').TrimEnd('.');
                    if (quantity.Contains(".")) quantity = quantity.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    if (quantity == "") quantity = "1";

                    FConst.fr_shtrihfr.Price = Decimal.Parse(price); 
                    FConst.fr_shtrihfr.Quantity = Double.Parse(quantity); 
                    FConst.fr_shtrihfr.Department = 4; 

                    // The name is round-tripped through windows-1251, so characters that encoding
                    // cannot hold are replaced before the length limits are measured.
                    Byte[] utf8_bytes = Encoding.UTF8.GetBytes(name);
                    Byte[] cp1251_bytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("windows-1251"), utf8_bytes);
                    var printed_name = Encoding.GetEncoding("windows-1251").GetString(cp1251_bytes);

                    // With cut_names 1 the name is cut to 35 characters; otherwise only names
                    // longer than 72 are cut, to 72.
                    if (cut_names == 1 && printed_name.Length > 35)
                    {
                        FConst.fr_shtrihfr.StringForPrinting = printed_name.Substring(0, 35); 
                    }
                    else if (printed_name.Length > 72)
                    {
                        FConst.fr_shtrihfr.StringForPrinting = printed_name.Substring(0, 72);
                    }
                    else
                    {
                        FConst.fr_shtrihfr.StringForPrinting = printed_name;
                    }

                    FConst.fr_shtrihfr.Sale();
                    FConst.log("ok");

                    iproduct += 1;
                }
            }
            else
            {
                // Without an item list the whole total is registered as one line named "Товары",
                // quantity 1, at the subtotal price.
                Byte[] utf8_bytes = Encoding.UTF8.GetBytes("Товары");
                Byte[] cp1251_bytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("windows-1251"), utf8_bytes);
                var printed_name = Encoding.GetEncoding("windows-1251").GetString(cp1251_bytes);
                if (cut_names == 1)
                {
                    if (printed_name.Length > 35) printed_name = printed_name.Substring(0, 35);
                }

                FConst.fr_shtrihfr.StringForPrinting = printed_name; //Наименование товара

                FConst.fr_shtrihfr.Price = Decimal.Parse(subtotal); //Цена
                FConst.fr_shtrihfr.Quantity = 1; //Количество
                FConst.fr_shtrihfr.Department = 4; //Отдел

                FConst.fr_shtrihfr.Sale();
            }            

            FConst.log("trying to close check...");
            // An empty total is replaced with 666 before it is used as the cash sum.
            if (subtotal == "") subtotal = "666";
            // Closing order: subtotal, clear the print text, set the cash sum to the full total,
            // then CloseCheck.
            FConst.fr_shtrihfr.CheckSubTotal();
            FConst.fr_shtrihfr.StringForPrinting = "";
            FConst.fr_shtrihfr.Summ1 = Decimal.Parse(subtotal); //Сумма наличными
            FConst.fr_shtrihfr.CloseCheck();
            FConst.log("ok");

            result = FConst.fr_shtrihfr.ResultCodeDescription;
            // The extra printing and the paper cut run only when the close result text contains
            // the driver's "no errors" phrase.
            if (result.Contains("Ошибок нет"))
            {
                FConst.fr_shtrihfr.WaitForPrinting();

                if (egais_url != "" && egais_url != "http://")
                {
                    FConst.fr_shtrihfr.StringForPrinting = " ";
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();
                    
                    // Both halves are passed to padd_right and padd_left with width 16 each.
                    FConst.fr_shtrihfr.StringForPrinting = FConst.padd_right("ИНН: " + inn, 16) + FConst.padd_left("КПП: " + kpp, 16);
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();
                
                    FConst.fr_shtrihfr.StringForPrinting = FConst.padd_right("Касса: " + kassa, 16) + FConst.padd_left("Смена: " + shift_number, 10);
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();
                
                    // The date part reads like "05.03.24 14:07", from dd.MM.yy and HH:mm.
                    FConst.fr_shtrihfr.StringForPrinting = FConst.padd_right("Чек: " + check_number, 12) + FConst.padd_left("Дата: " + DateTime.Now.ToString("dd.MM.yy") + " " + DateTime.Now.ToString("HH:mm"), 0);
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();

                    FConst.fr_shtrihfr.StringForPrinting = " ";
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();

                    // The barcode is printed graphically from egais_url with width 2 and
                    // LineNumber 260; its own result text is kept separately for the return value.
                    FConst.fr_shtrihfr.BarCode = egais_url;
                    FConst.fr_shtrihfr.BarcodeType = 3;
                    FConst.fr_shtrihfr.BarWidth = 2;
                    FConst.fr_shtrihfr.LineNumber = 260;
                    FConst.fr_shtrihfr.PrintBarcodeGraph();
                    result_qr = FConst.fr_shtrihfr.ResultCodeDescription;

                    FConst.fr_shtrihfr.StringForPrinting = " ";
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();

                    string piece = "";
                    // The URL is also printed as text in 32-character lines: a 70-character URL
                    // gives (70+31)/32 = 3 lines of 32, 32 and 6 characters.
                    int nlines = (egais_url.Length + 32 - 1) / 32;
                    for (int i = 0; i < nlines; i++)
                    {
                        if ((egais_url.Length - (i * 32)) > 32) piece = egais_url.Substring(i * 32, 32);
                        else piece = egais_url.Substring(i * 32, egais_url.Length - (i * 32));

                        FConst.fr_shtrihfr.StringForPrinting = piece;
                        FConst.fr_shtrihfr.PrintString();
                        FConst.fr_shtrihfr.WaitForPrinting();
                    }

                    FConst.fr_shtrihfr.StringForPrinting = " ";
                    FConst.fr_shtrihfr.PrintString();
                    FConst.fr_shtrihfr.WaitForPrinting();

                    // The hash is printed in 32-character lines in the same way, and only when it
                    // is present does the document feed run.
                    if (egais_hash != "")
                    {
                        piece = "";
                        nlines = (egais_hash.Length + 32 - 1) / 32;
                        for (int i = 0; i < nlines; i++)
                        {
                            if ((egais_hash.Length - (i * 32)) > 32) piece = egais_hash.Substring(i * 32, 32);
                            else piece = egais_hash.Substring(i * 32, egais_hash.Length - (i * 32));

                            FConst.fr_shtrihfr.StringForPrinting = piece;
                            FConst.fr_shtrihfr.PrintString();
                            FConst.fr_shtrihfr.WaitForPrinting();
                        }

                        FConst.fr_shtrihfr.FeedDocument();
                    }
                    
                }

                // The paper is cut only inside the success branch, so a failed close leaves the
                // check uncut.
                FConst.fr_shtrihfr.CutType = false; //Полный рез
                FConst.fr_shtrihfr.CutCheck(); //Отрезка чека
            }            

            // Joins the close result and the barcode result with a space; when no barcode was
            // printed the second part is empty and the string ends in a space.
            return result + " " + result_qr;
        }

        /// <summary>
        /// Calls PrintReportWithoutCleaning after the connection check and returns the driver's
        /// result text.
        /// </summary>
        public static string xreport()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.PrintReportWithoutCleaning();
            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Calls PrintReportWithCleaning after the connection check and returns the driver's result
        /// text.
        /// </summary>
        public static string zreport()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.PrintReportWithCleaning();
            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Calls CancelCheck on the driver after the connection check and returns its result text.
        /// </summary>
        public static string cancel()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.CancelCheck();
            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Calls ContinuePrint on the driver after the connection check and returns its result
        /// text.
        /// </summary>
        public static string continuePrint()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.ContinuePrint();
            return FConst.fr_shtrihfr.ResultCodeDescription;
        }

        /// <summary>
        /// Refreshes the register status, then translates ECRMode into a Russian description
        /// instead of returning the driver's result text.
        /// </summary>
        public static string status()
        {
            if (!check_conn()) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_shtrihfr.Password = 30;
            FConst.fr_shtrihfr.GetECRStatus();
            Int32 mode = FConst.fr_shtrihfr.ECRMode;
            // Modes 0 to 15 each have fixed text; any other mode is returned as its number, e.g.
            // 16 gives "16".
            if (mode == 0)  return "Рабочий режим";
            else if (mode == 1) return "Выдача данных";
            else if (mode == 2) return "Ошибок нет";
            else if (mode == 3) return "Открытая смена, 24 кончились";
            else if (mode == 4) return "Закрытая смена";
            else if (mode == 5) return "Блокировка по неправильному паролю налогового инспектора";
            else if (mode == 6) return "Ожидание подтверждения ввода даты";
            else if (mode == 7) return "Разрешения изменения положения десятичной точки";
            else if (mode == 8) return "Открытый документ";
            else if (mode == 9) return "Режим разрешения технологического обнуления";
            else if (mode == 10) return "Тестовый прогон";
            else if (mode == 11) return "Печать полного фискального отчета";
            else if (mode == 12) return "Печать длинного отчета ЭКЛЗ";
            else if (mode == 13) return "Работа с фискальным подкладным документом";
            else if (mode == 14) return "Печать подкладного документа";
            else if (mode == 15) return "Фискальный подкладной документ сформирован";
            else return mode.ToString();
        }
    }
}
