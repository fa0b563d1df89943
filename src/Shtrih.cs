/*
 * Drives a fiscal register through a COM driver whose settings and last result live in properties:
 * each step sets properties, calls a method, and reads ResultCodeDescription. init creates and
 * connects the driver, and every other method takes the returned object. sale registers each
 * product with Sale, closes the check with the total as Summ1, and can then print a slip whose QR
 * code is built from blocks loaded into the device. zreport disconnects after the report.
 */
using DrvFRLib;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace KKT
{
    public static class Shtrih
    {
        /// <summary>
        /// A name longer than three characters gives the number after its first three, so "COM5" is
        /// 5; any other name falls back to port 3. Rates from 2400 to 115200 map to indexes 0 to 6,
        /// and any other rate leaves BaudRate unset here.
        /// </summary>
        public static DrvFRLib.DrvFR init(string comport, int baud, int timeout)
        {
            int comportnumber = 3;
            if (comport.Length > 3)
                comportnumber = int.Parse(comport.Substring(3, comport.Length - 3));

            Type drvfrType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("E187099F-8C5C-4723-8866-D8DBB6353ADE"));
            DrvFRLib.DrvFR fr = (DrvFRLib.DrvFR)Activator.CreateInstance(drvfrType);

            fr.ComNumber = comportnumber;
            if (baud == 2400) fr.BaudRate = 0;
            if (baud == 4800) fr.BaudRate = 1;
            if (baud == 9600) fr.BaudRate = 2;
            if (baud == 19200) fr.BaudRate = 3;
            if (baud == 38400) fr.BaudRate = 4;
            if (baud == 57600) fr.BaudRate = 5;
            if (baud == 115200) fr.BaudRate = 6;
            fr.Timeout = timeout;
            fr.Password = 30;
            fr.ConnectionType = 0;
            fr.ProtocolType = 0;
            fr.ModelIndex = 0;
            fr.Connect();

            return fr;
        }

        /// <summary>
        /// Returns the description of the driver's last result; right after init, that is Connect's
        /// outcome.
        /// </summary>
        public static string start(DrvFRLib.DrvFR fr)
        {
            return fr.ResultCodeDescription;
        }

        public static string sale(DrvFRLib.DrvFR fr, string ssum, 
                    string egais_url, string egais_hash, string inn = "", string kpp = "",
                string kassa = "", string check_number = "", string products_list = "",
                string cashier = "", string email = "", string isreturn = "", 
                string cashier_inn = "", string shift_number = "")
        {
            string answer = "";
            // The total drops a ".0000" or ".00" suffix, and any remaining point becomes the
            // current culture's separator because Decimal.Parse below uses that culture. So
            // "150.00" becomes "150", and "150.50" becomes "150,50" under a comma culture.
            string summ1 = ssum;
            if (summ1.Contains(".0000")) summ1 = summ1.Replace(".0000", "");
            if (summ1.Contains(".00")) summ1 = summ1.Replace(".00", "");
            if (summ1.Contains(".")) summ1 = summ1.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

            if (products_list != "")
            {
                string[] arrproducts = products_list.Split(new String[] { "||" }, StringSplitOptions.None);

                foreach (string each in arrproducts)
                {
                    string[] eacharr = each.Split(new String[] { "::" }, StringSplitOptions.None);

                    string name = eacharr[0];

                    // The price follows the same rules as the total.
                    string sprice = eacharr[1];
                    if (sprice.Contains(".0000"))
                        sprice = sprice.Replace(".0000", "");
                    if (sprice.Contains(".00"))
                        sprice = sprice.Replace(".00", "");
                    if (sprice.Contains("."))                    
                        sprice = sprice.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                    // Trailing zero decimals are stripped: "1.000" is 1, "0.500" is 0.5.
                    string scount = eacharr[2];
                    if (scount.Contains(".0000"))
                        scount = scount.Replace(".0000", "");
                    if (scount.Contains("."))
                        scount = scount.TrimEnd('0').TrimEnd('.');
                    if (scount.Contains("."))                    
                        scount = scount.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                    // Both parses use the current culture and throw on non-numeric text;
                    // Department is fixed at 4.
                    fr.Price = Decimal.Parse(sprice);
                    fr.Quantity = Double.Parse(scount);
                    fr.Department = 4;

                    // The name is round-tripped through windows-1251, so characters missing from
                    // that code page are replaced. It is then cut to 36 characters when longer
                    // than 35.
                    byte[] s = System.Text.Encoding.UTF8.GetBytes(name);
                    byte[] c = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("windows-1251"), s);
                    string text = Encoding.GetEncoding("windows-1251").GetString(c);


                    if (text.Length > 35)
                    {
                        text = text.Substring(0, 36);
                        fr.StringForPrinting = text;
                    }
                    else
                    {
                        fr.StringForPrinting = text;
                    }
                    fr.Sale();
                }
                
            }
            else
            {
                // With no product list, the whole total is sold as one position named "Товары"
                // with quantity 1.
                byte[] s = System.Text.Encoding.UTF8.GetBytes("Товары");
                byte[] c = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("windows-1251"), s);
                string text = Encoding.GetEncoding("windows-1251").GetString(c);

                if (text.Length > 35) fr.StringForPrinting = text.Substring(0, 36);
                else fr.StringForPrinting = text;
                fr.Price = Decimal.Parse(summ1);
                fr.Quantity = 1;
                fr.Department = 4;
                fr.Sale();
            }

            fr.StringForPrinting = "";
            fr.Summ1 = Decimal.Parse(summ1);

            fr.CloseCheck();
            fr.WaitForPrinting();
            // res is captured before the slip calls overwrite the driver's result, so the returned
            // text reports closing the check, not the slip.
            string res = fr.ResultCodeDescription;

            string headerText = "";
            if (fr.ResultCode == 0)
            {
                fr.Password = 1;
                fr.RegisterNumber = 148;
                fr.GetOperationReg();
                headerText = fr.ContentsOfOperationRegister.ToString();
            }

            //Печать акцизной марки или штрихкода
            if (egais_url != "" && egais_url != "http://")
            {
                // Each slip line is followed by WaitForPrinting. The header lines join two halves
                // built by FConst with width 21, between blank lines.
                fr.StringForPrinting = " ";
                fr.PrintString();
                fr.WaitForPrinting();


                fr.StringForPrinting = FConst.padd_right("ИНН: " + inn, 21) + FConst.padd_left("КПП: " + kpp, 21);
                fr.PrintString();
                fr.WaitForPrinting();

                fr.StringForPrinting = FConst.padd_right("Касса: " + kassa, 21) + FConst.padd_left("Смена: " + shift_number, 21);
                fr.PrintString();
                fr.WaitForPrinting();

                // The check and shift numbers come from the caller's check_number and
                // shift_number.
                fr.StringForPrinting = FConst.padd_right("Чек: " + check_number, 21) + FConst.padd_left("Дата: " + DateTime.Now.ToString("dd.MM.yy") + " " + DateTime.Now.ToString("HH:mm"), 21);
                fr.PrintString();
                fr.WaitForPrinting();

                fr.StringForPrinting = " ";
                fr.PrintString();
                fr.WaitForPrinting();

                // QR код
                int ege_len = (egais_url.Length + 64 - 1) / 64;
                // The URL is loaded into device blocks 0, 1, and so on, of up to 64 characters
                // each, sent as hex from FConst.convert_to_16. The count rounds up, so a
                // 150-character URL gives (150 + 63) / 64 = 3 blocks of 64, 64 and 22.
                string cut = "";
                for (int i = 0; i < ege_len; i++)
                {
                    if (egais_url.Length - i * 64 > 64)
                        cut = egais_url.Substring(i * 64, 64);
                    else
                        cut = egais_url.Substring(i * 64, egais_url.Length - i * 64);

                    fr.BlockType = 0;
                    fr.BlockNumber = i;
                    fr.BlockDataHex = FConst.convert_to_16(cut);
                    fr.LoadBlockData();
                }
                //печатаем
                fr.BarcodeType = 3;
                // The barcode data starts at block 0 and its length is the full URL length, so it
                // spans all loaded blocks.
                fr.BarcodeDataLength = egais_url.Length;
                fr.BarcodeStartBlockNumber = 0;
                fr.BarcodeParameter1 = 0;
                fr.BarcodeParameter2 = 0;
                fr.BarcodeParameter3 = 6;
                fr.BarcodeParameter4 = 0;
                fr.BarcodeParameter5 = 0;
                fr.BarcodeAlignment = DrvFRLib.TBarcodeAlignment.baCenter;
                fr.Print2DBarcode();
                answer = fr.ResultCodeDescription;
                fr.StringForPrinting = " ";
                fr.PrintString();
                fr.WaitForPrinting();

                // The URL is then printed as text in 42-character lines with the same rounding:
                // 100 characters give lines of 42, 42 and 16.
                ege_len = (egais_url.Length + 42 - 1) / 42;
                for (int i = 0; i < ege_len; i++)
                {
                    if (egais_url.Length - i * 42 > 42)
                        cut = egais_url.Substring(i * 42, 42);
                    else
                        cut = egais_url.Substring(i * 42, egais_url.Length - i * 42);
                    fr.StringForPrinting = cut;
                    fr.PrintString();
                    fr.WaitForPrinting();
                }
                fr.StringForPrinting = " ";
                fr.PrintString();
                fr.WaitForPrinting();

                // The hash is printed the same way and followed by a feed; an empty hash prints
                // nothing and skips the feed.
                if (egais_hash != "")
                {
                    ege_len = (egais_hash.Length + 42 - 1) / 42;
                    for (int i = 0; i < ege_len; i++)
                    {
                        if (egais_hash.Length - i * 42 > 42)
                            cut = egais_hash.Substring(i * 42, 42);
                        else
                            cut = egais_hash.Substring(i * 42, egais_hash.Length - i * 42);
                        fr.StringForPrinting = cut;
                        fr.PrintString();
                        fr.WaitForPrinting();
                    }
                    fr.FeedDocument();
                }
            }

            // Every path of sale ends by cutting the paper.
            fr.CutType = false;
            fr.CutCheck();
            return res;
        }

        public static string xreport(DrvFRLib.DrvFR fr)
        {
            // Password 30 is set again because sale and status can leave it at 1.
            fr.Password = 30;
            fr.PrintReportWithoutCleaning();

            return fr.ResultCodeDescription;
        }

        public static string zreport(DrvFRLib.DrvFR fr)
        {
            // The result is read before Disconnect so it describes the report. Afterwards the
            // driver needs connecting again before further commands.
            fr.Password = 30;
            fr.PrintReportWithCleaning();

            string res = fr.ResultCodeDescription;
            fr.Disconnect();
            return res;
        }

        public static string cancel(DrvFRLib.DrvFR fr)
        {

            fr.CancelCheck();
            return fr.ResultCodeDescription;
        }

        public static string continuePrint(DrvFRLib.DrvFR fr)
        {
            fr.Password = 30;
            fr.ContinuePrint();

            return fr.ResultCodeDescription;
        }

        public static string status(DrvFRLib.DrvFR fr)
        {
            // Returns the raw contents of operation register 148 as text and maps it to no shift
            // state. The password is left at 1.
            fr.Password = 1;
            fr.RegisterNumber = 148;
            fr.GetOperationReg();
            return fr.ContentsOfOperationRegister.ToString();
        }
    }
}
