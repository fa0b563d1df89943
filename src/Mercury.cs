/*
 * Drives a fiscal printer through a COM driver object created from a fixed class id. init opens
 * the device and stores its id, and every later device call passes that id, so init must run
 * first. sale builds a check XML from the total and a delimited product list, sends it with
 * ProcessCheck, and may then print a text slip with a QR code. The static session and document
 * numbers are shared and overwritten by start, sale, zreport and status. Results go back as text,
 * and steps are logged to debug.txt beside the executing assembly.
 */
using System;
using System.Linq;

namespace KKT
{
    public static class Mercury
    {
        /// <summary>
        /// Device id filled by Open in init; null until init runs.
        /// </summary>
        public static string idDevice;
        /// <summary>
        /// Shift number as last reported by OpenShift, ProcessCheck, CloseShift or
        /// GetCurrentStatus; sale prints it on the EGAIS slip.
        /// </summary>
        public static int sessionNumber;
        /// <summary>
        /// Filled by OpenShift and CloseShift; sale keeps its check number in a local instead.
        /// </summary>
        public static int documentNumber;

        /// <summary>
        /// The port number is everything after the first three characters, so "COM3" gives 3 and
        /// "COM12" gives 12; a name of three characters or fewer, or a non-numeric tail, throws.
        /// The driver is returned even when Open fails.
        /// </summary>
        public static MercuryCom.OfdFPDriver init(string comport, int baud)
        {
            int comportnumber = int.Parse(comport.Substring(3, comport.Length - 3));

            Type comType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("9B01A5D6-8388-4B6A-BCF0-64A633FC3545"));
            MercuryCom.OfdFPDriver fr = (MercuryCom.OfdFPDriver)Activator.CreateInstance(comType);

            fr.SetParameter("Protocol", 1);
            fr.SetParameter("Port", comportnumber);
            fr.SetParameter("Speed",  baud);

            bool open = fr.Open(out idDevice);
            System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury open=" + open + "\r\n");

            string strError = "";
            // The last error is fetched every time but logged only when Open failed.
            fr.GetLastError(out strError);
            if (!open)
            {
                System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury GetLastError=" + strError + "\r\n");
            }

            return fr;
        }

        /// <summary>
        /// Opens a shift under the fixed name "Кассир". On failure it returns the driver's error
        /// text, otherwise the success string with its trailing space.
        /// </summary>
        public static string start(MercuryCom.OfdFPDriver fr)
        {
            bool open = fr.OpenShift(idDevice, "Кассир", out sessionNumber, out documentNumber);
            if (!open)
            {
                string strError = "";
                fr.GetLastError(out strError);
                return strError;
            }
            else
            {
                return "Ошибок нет ";
            }
        }

        /// <summary>
        /// products_list holds entries separated by "||", each with "::"-separated fields in the
        /// order name, price, quantity. An entry with fewer than three fields throws
        /// IndexOutOfRangeException, and extra fields are ignored. The whole total is always paid
        /// in cash. The result is the check's success or error text followed by the slip's error
        /// text, or "-" when no slip was printed.
        /// </summary>
        public static string sale(MercuryCom.OfdFPDriver fr, string ssum, 
                        string egais_url, string egais_hash, string inn = "", string kpp = "",
                        string kassa="", string check_number = "", string products_list = "",
                        string cashier = "", string email = "", string isreturn = "", 
                        string cashier_inn = "", string shift_number = "")
        {
            System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Cashier=" + cashier + "\r\n");


            // A whole total such as "150.00" is cut to "150" and gets ".00" again, giving
            // "150.00"; one with kopecks such as "150.50" keeps its point, as the XML takes it.
            string sum = ssum;
            if (ssum.Contains(".00"))
            {
                sum = ssum.Replace(".00", "");
            }
            if (!sum.Contains("."))
            {
                sum = sum + ".00";
            }

            string xml = "";
            string products = "";

            // With an empty list the check is sent with no positions, only the payment.
            if (products_list != "")
            {
                string[] arrproducts = products_list.Split(new String[] { "||" }, StringSplitOptions.None);

                foreach (string each in arrproducts)
                {
                    string[] eacharr = each.Split(new String[] { "::" }, StringSplitOptions.None);

                    string name = eacharr[0];

                    // Trailing zero decimals are stripped: "2.0000" and "2.000" are 2, "0.500" is
                    // 0.5, a weighed quantity that the XML takes with its point.
                    string squantity = eacharr[2];
                    if (squantity.Contains(".0000"))
                        squantity = squantity.Replace(".0000", "");
                    if (squantity.Contains("."))
                        squantity = squantity.TrimEnd('0').TrimEnd('.');
                    // If the quantity isn't a number, the position keeps quantity 1. The failure
                    // is only logged.
                    decimal quantity = 1;
                    try
                    {
                        quantity = decimal.Parse(squantity, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury exception on decimal.Parse: " + squantity + "\r\n");
                    }

                    // The price gets the same ordered suffix stripping as the total; a whole price
                    // gets ".00" again and one with kopecks keeps its point.
                    string sprice = eacharr[1];
                    if (sprice.Contains(".0000"))
                        sprice = sprice.Replace(".0000", "");
                    if (sprice.Contains(".00"))
                        sprice = sprice.Replace(".00", "");
                    if (!sprice.Contains("."))
                        sprice = sprice + ".00";

                    // The name is cut to 48 characters before escaping, so the escaped text can be
                    // longer. Double quotes become spaces because the value sits in a
                    // double-quoted attribute. "&" is escaped first so that the "&" in the later
                    // "&lt;" and "&gt;" is not escaped again.
                    string text = name;
                    if (name.Length > 48)
                        text = name.Substring(0, 48);
                    text = text.Replace('"', ' ');
                    text = text.Replace("&", "&amp;");
                    text = text.Replace("<", "&lt;");
                    text = text.Replace(">", "&gt;");


                    // Every position is sent with Tax "none".
                    products = products + "<FiscalString Name=\"" + text + "\" Quantity=\"" + quantity.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\" Price=\"" + sprice + "\" Tax=\"none\" />";
                }
            }

            xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<CheckPackage>" + 
            "  <Parameters PaymentType=\"1\" TaxVariant=\"3\" />" +
            "  <Positions>" + 
                "    " + products + 
                "  </Positions>" + 
                "  <Payments Cash=\"" + sum + "\" CashLessType1=\"0\" />" + 
                "</CheckPackage>";

            System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury Xml=" + xml + "\r\n");
            int numberDocument = 0;
            string strLastCheckSum = "";
            string strLastMac = "";
            // ProcessCheck overwrites the static sessionNumber and returns the check number in
            // numberDocument; both are printed on the slip below.
            bool processed = fr.ProcessCheck(idDevice, cashier, false, xml, out numberDocument, out sessionNumber, out strLastCheckSum, out strLastMac);
            System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury ProcessCheck=" + processed+"\r\n");
            string strError = "";
            // strError is read whatever the outcome and becomes the returned text when processing
            // failed.
            fr.GetLastError(out strError);
            if (!processed)
            {
                System.IO.File.AppendAllText(
                        System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                        DateTime.Now.ToString() + " Mercury GetLastError=" + strError + "\r\n");
            }

            //Печать акцизной марки или штрихкода
            string err_egais = "-";
            if (egais_url != "" && egais_url != "http://")
            {
                // Printed together as "ddMMyyyy HHmm", 24-hour clock, with no separators inside
                // either part.
                string dd = DateTime.Now.ToString("ddMMyyyy");
                string hh = DateTime.Now.ToString("HHmm");

                // The &-escaped URL is used both as the QR data and as a printed line.
                string qrcode = egais_url.Replace("&", "&amp;");

                xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document>  <Positions>"
+ "    <TextString Text=\"ИНН: " + inn + "          КПП: " + kpp + "\" />"
+ "    <TextString Text=\"Касса: " + kassa + "     Смена: " + sessionNumber + "\" />"
+ "    <TextString Text=\"Чек: " + numberDocument + "       Дата: " + dd + " " + hh +"\" />"
+ "    <Barcode BarcodeType=\"QR\" Barcode=\"" + qrcode + "\" />"
+ "    <TextString Text=\"" + qrcode + "\" />"
+ "    <TextString Text=\"" + egais_hash+ "\" />"
+ "  </Positions></Document>";

                System.IO.File.AppendAllText(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\debug.txt",
                                                DateTime.Now.ToString() + " Mercury Xml=" + xml + "\r\n");

                fr.PrintTextDocument(idDevice, xml);
                // err_egais takes the driver's last error after printing, replacing the "-"
                // default.
                fr.GetLastError(out err_egais);

            }

            // The slip text is appended directly with no separator, so a processed check without a
            // slip returns the success text ending in "-".
            if (processed) return "Ошибок нет "+err_egais;
            else return strError + err_egais;
        }

        /// <summary>
        /// Prints an X report. On success it returns the success string without the trailing space
        /// that start and sale add.
        /// </summary>
        public static string xreport(MercuryCom.OfdFPDriver fr)
        {
            bool printed = fr.PrintXReport(idDevice);
            if (!printed)
            {
                string strError = "";
                fr.GetLastError(out strError);
                return strError;
            }
            else
            {
                return "Ошибок нет";
            }
            
        }

        /// <summary>
        /// Closes the shift under the same fixed name as start and refreshes both static numbers.
        /// </summary>
        public static string zreport(MercuryCom.OfdFPDriver fr)
        {
            bool closed = fr.CloseShift(idDevice, "Кассир", out sessionNumber, out documentNumber);
            if (!closed)
            {
                string strError = "";
                fr.GetLastError(out strError);
                return strError;
            }
            else
            {
                return "Ошибок нет";
            }
        }

        public static string cancel(MercuryCom.OfdFPDriver fr)
        {
           return "Ошибок нет";
        }

        public static string continuePrint(MercuryCom.OfdFPDriver fr)
        {
            return "Ошибок нет";
        }

        /// <summary>
        /// receiptStatus 2 gives the shift-open text and 1 the shift-closed text. Any other value
        /// gives the invalid-state text with the number appended. sessionNumber is refreshed as a
        /// side effect.
        /// </summary>
        public static string status(MercuryCom.OfdFPDriver fr)
        {
            int receiptStatus = 0;
            int operation = 0;
            string stateResult = "";
            fr.GetCurrentStatus(idDevice, out operation, out sessionNumber, out receiptStatus, out stateResult);
            if (receiptStatus == 2)
            {
                return "Смена открыта";
            }
            else if (receiptStatus == 1)
            {
                return "Смена закрыта";
            }
            else
            {
                return "Неверное состояние: "+receiptStatus;
            }
        }
    }
}
