/*
 * Drives a fiscal printer through one COM driver object kept in FConst.fr_atol. init creates that
 * object, and init2 turns the caller's port name, baud rate and device code into driver properties
 * and then enables the device. Every operation from start onward first calls check_conn, which
 * only tests that the object exists, and returns a fixed no-link message if it does not. The
 * shift, sale, cancel and report methods set Password and Mode and call SetMode before their
 * action. Each method returns the driver's ResultDescription text, sometimes with a step name in
 * front, instead of throwing.
 */
using System;
using System.Globalization;
using FprnM1C;
using System.Runtime.InteropServices;
using Atol.Drivers10.Fptr;

namespace KKT
{
    public static class Atol
    {
        /// <summary>
        /// Returns true as soon as init has stored a driver object. The device itself is not
        /// queried, so a printer that is switched off still counts as connected.
        /// </summary>
        public static bool check_conn(FprnM8 comport)
        {
            FConst.log("entered subroutine check_conn");
            bool is_comport_alive = false;
            try
            {
                if (FConst.fr_atol != null)
                    is_comport_alive = true;
            }
            catch (Exception)
            {
                is_comport_alive = false;
            }
            FConst.log("is_comport_alive=" + is_comport_alive);
            return is_comport_alive;
        }




        /// <summary>
        /// Creates the COM object by CLSID so the driver is bound at run time, then configures and
        /// enables it. Calling again disables the previous instance first, so it lets the port go.
        /// </summary>
        public static void init(string comport,int baud, string device,int timeout)
        {
            if (FConst.fr_atol != null) FConst.fr_atol.DeviceEnabled = false;
            Type mType = Type.GetTypeFromCLSID(new Guid("D2E5F71A-3DC8-4657-A093-D535A8021090"));
            // If the CLSID is not registered, GetTypeFromCLSID still returns a type and
            // CreateInstance throws a COMException. A registered object that does not implement
            // FprnM8 fails the cast instead.
            FConst.fr_atol = (FprnM8)Activator.CreateInstance(mType);
            init2(comport, baud, device, timeout);
        }

        /// <summary>
        /// Needs FConst.fr_atol to be set already, which is why init calls it right after creating
        /// the object. It returns the ResultDescription left by enabling the device.
        /// </summary>
        public static string init2(string comport, int baud, string device, int timeout)
        {
            FConst.log("entered subroutine init");
            // AddDevice runs on every call, before any model, port or speed property is written.
            FConst.fr_atol.AddDevice();

            
            // приводим входящую модель ККТ в понятный драйверу вид
            if (device == "5")
                FConst.atol_model = 51;
            else if (device == "6")
                FConst.atol_model = 52;
            else if (device == "7")
                FConst.atol_model = 61;
            else if (device == "10")
                FConst.atol_model = 62;
            else if (device == "8")
                FConst.atol_model = 67;
            else if (device == "9")
                FConst.atol_model = 63;
            // указываем порт и битрейт
            string tmp_str_port_num = "1";
            // The text after the first three characters becomes the port digits. "COM3" gives "3"
            // and PortNumber 1003, "COM12" gives "12" and 1012, and a name of three characters or
            // fewer falls back to "1", giving 1001.
            if (comport.Length > 3) tmp_str_port_num = comport.Substring(3, comport.Length - 3);
            // int.Parse throws a FormatException if the suffix is not a plain number, for example
            // "COM3:", and the exception is not caught here.
            if (int.Parse(tmp_str_port_num) < 10)
                FConst.fr_atol.PortNumber = int.Parse("100" + tmp_str_port_num); // USB - первая переменная
            else
                FConst.fr_atol.PortNumber = int.Parse("10" + tmp_str_port_num); // USB - первая переменная
            FConst.log("port number used " + FConst.fr_atol.PortNumber);

            // Only the nine listed speeds are mapped. Any other baud value writes nothing, so the
            // driver keeps whatever BaudRate it already had.
            if (baud == 1200) FConst.fr_atol.BaudRate = 3;
            else if (baud == 2400) FConst.fr_atol.BaudRate = 4;
            else if (baud == 4800) FConst.fr_atol.BaudRate = 5;
            else if (baud == 9600) FConst.fr_atol.BaudRate = 7;
            else if (baud == 14400) FConst.fr_atol.BaudRate = 9;
            else if (baud == 19200) FConst.fr_atol.BaudRate = 10;
            else if (baud == 38400) FConst.fr_atol.BaudRate = 12;
            else if (baud == 57600) FConst.fr_atol.BaudRate = 14;
            else if (baud == 115200) FConst.fr_atol.BaudRate = 18;

            FConst.log("baud rate used " + FConst.fr_atol.BaudRate.ToString());

            // If the device code matched no branch above, atol_model keeps its previous value,
            // which is 51 on first use.
            FConst.fr_atol.Model = FConst.atol_model;
            // Clearing DeviceEnabled first means the final assignment always switches the device
            // on from off, even when it was already enabled.
            if (FConst.fr_atol.DeviceEnabled)
                FConst.fr_atol.DeviceEnabled = false;
            FConst.fr_atol.DeviceEnabled = true;
            FConst.log("init finishing... " + FConst.fr_atol.ResultDescription);

            return FConst.fr_atol.ResultDescription;
        }

        public static string start(FprnM8 ffr)
        {
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            // The empty password, mode 1 and the SetMode call are made without checking the
            // result. Only the outcome of OpenSession reaches the caller.
            FConst.fr_atol.Password = "";
            FConst.fr_atol.Mode = 1; // 1 - регистрация
            FConst.fr_atol.SetMode();
            FConst.fr_atol.TestMode = false;
            FConst.fr_atol.Caption = "Открытие смены";
            FConst.fr_atol.OpenSession();
            return FConst.fr_atol.ResultDescription;
        }

        /// <summary>
        /// Prints a cash-only sale. isreturn is never used, so every receipt here is CheckType 1.
        /// The e-mail attribute is written before SetMode, the cashier attributes after it and
        /// before OpenCheck.
        /// </summary>
        public static string sale(FprnM8 ffr, String ssum, string egais_url, string egais_hash, string inn = "", string kpp = "", string kassa = "", string check_number = "", string products_list = "", string cashier = "", string email = "", string isreturn = "", string cashier_inn = "", string shift_number = "")
        {
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            string s_result = "";

            // NewDocument comes before every property used for this receipt is set.
            FConst.fr_atol.NewDocument();

            FConst.fr_atol.Password = "30"; // 30 - пароль кассира
            FConst.fr_atol.Mode = 1; // 1 - регистрация
            FConst.fr_atol.TaxTypeNumber = 4; // 4 - ОСНО

            FConst.fr_atol.CheckType = 1; // тип чека - на приход

            // запись email в документ
            if (email != "")
            {
                FConst.fr_atol.AttrNumber = 1008;
                FConst.fr_atol.AttrValue = email;
                FConst.fr_atol.WriteAttribute();
            }

            // A SetMode failure returns before any check is opened, so nothing needs cancelling.
            if (FConst.fr_atol.SetMode() != 0)
            {
                return "SetMode: " + FConst.fr_atol.ResultDescription;
            }
            else
            {
                // The cashier name and cashier INN attributes are written even when they are empty
                // strings.
                FConst.fr_atol.AttrNumber = 1021;
                FConst.fr_atol.AttrValue = cashier;
                FConst.fr_atol.WriteAttribute();

                FConst.fr_atol.AttrNumber = 1203;
                FConst.fr_atol.AttrValue = cashier_inn;
                FConst.fr_atol.WriteAttribute();

                FConst.fr_atol.AttrNumber = 1055; // система налогообложения
                FConst.fr_atol.AttrValue = "8";
                FConst.fr_atol.WriteAttribute();

                // OpenCheck must succeed before any item is registered. A failure returns with the
                // driver message prefixed by the step name.
                if (FConst.fr_atol.OpenCheck() != 0)
                {
                    return "OpenCheck: " + FConst.fr_atol.ResultDescription;
                }
                else
                {
                    String tmp_sum = ssum;
                    // Strips ".0000" or ".00" then turns the remaining point into the culture's
                    // decimal separator, e.g. "150.50" becomes "150,50" under a comma-decimal
                    // locale, which Double.Parse reads in that culture.
                    if (tmp_sum.Contains(".0000")) tmp_sum = tmp_sum.Replace(".0000", "");
                    // For example, "150.00" becomes "150", while "150.50" has no ".00" and goes on
                    // to the separator swap.
                    if (tmp_sum.Contains(".00")) tmp_sum = tmp_sum.Replace(".00", "");
                    if (tmp_sum.Contains(".")) tmp_sum = tmp_sum.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    // Holds the raw quantity of the last item read, before any conversion. It is
                    // only used to extend a CloseCheck error message.
                    string last_quantity = "";

                    // заполняем список продуктов
                    if (products_list != "")
                    {
                        // The list format is items separated by "||", with each item split into
                        // name, price and quantity by "::".
                        string[] lines = products_list.Split(new string[] { "||" }, StringSplitOptions.None);
                        foreach (string line in lines)
                        {
                            // An item with fewer than three fields throws an
                            // IndexOutOfRangeException when words[2] is read. Fields after the
                            // third are ignored.
                            string[] words = line.Split(new string[] { "::" }, StringSplitOptions.None);
                            string product_name = words[0];
                            string product_q = words[2];
                            string product_price = words[1];

                            last_quantity = product_q;
                            // Prices get the same treatment as the sum: "99.00" becomes "99", and
                            // "99.90" becomes "99,90" under a comma-decimal locale.
                            if (product_price.Contains(".0000")) product_price = product_price.Replace(".0000", "");
                            if (product_price.Contains(".00")) product_price = product_price.Replace(".00", "");
                            if (product_price.Contains(".")) product_price = product_price.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                            // Trailing zero decimals are stripped: "1.0000" and "1.000" are 1, "0.500" is 0.5.
                            if (product_q.Contains(".0000")) product_q = product_q.Replace(".0000", "");
                            if (product_q.Contains(".")) product_q = product_q.TrimEnd('0').TrimEnd('.');
                            if (product_q.Contains(".")) product_q = product_q.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                            FConst.fr_atol.ItemType = 1; // тип позиции - "товар"
                            FConst.fr_atol.PaymentMode = 4; // 4 - полный расчет
                            FConst.fr_atol.TaxTypeNumber = 4; // 4 - ОСНО, АТОЛ 1-6 - основной
                            FConst.fr_atol.Name = product_name;
                            // Double.Parse uses the current culture, so the separator swap above
                            // is what makes "99.90" readable. Text that still does not parse
                            // throws a FormatException.
                            FConst.fr_atol.Price = Double.Parse(product_price);
                            FConst.fr_atol.Quantity = Double.Parse(product_q);
                            FConst.fr_atol.Department = 4; // отдел (0-16)

                            // A failed item returns at once with the name, price and quantity as
                            // converted. The check opened above is left open, and continuePrint or
                            // cancel act on the device afterward.
                            if (FConst.fr_atol.Registration() != 0)
                            {
                                return "Registration: " + FConst.fr_atol.ResultDescription + ": " + product_name + "; " + product_price + "; " + product_q;
                            }
                        }
                    }
                    else
                    {
                        // This return happens after OpenCheck has already succeeded.
                        return "Product list is empty";
                    }

                    // оплата
                    FConst.fr_atol.Summ = Double.Parse(tmp_sum); // сумма по позиции. Значение не должно выходить за установленные границы 0 - 90000000.00.
                    FConst.fr_atol.TypeClose = 0; // тип оплаты. 0 - наличными. 1 — Карта, 2 — Карта, 3 — Карта, 4 — Сертификат, 5 — Наличные, 6 — Иное, 7 — Сумма вносимая клиентом безналичными, 8 — Сумма вносимая клиентом наличными, 9 — Сумма сдачи, 10 — Вносимая сумма, 11 — Сумма долга.
                    FConst.fr_atol.Payment();

                    // закрытие чека
                    if (FConst.fr_atol.CloseCheck() != 0)
                    {
                        // The CloseCheck error message has the last item's raw quantity added
                        // after a comma.
                        return "CloseCheck: " + FConst.fr_atol.ResultDescription + ", " + last_quantity;
                    }
                    else
                    {
                        // The receipt result is saved here because the printing calls below
                        // overwrite ResultDescription.
                        s_result = FConst.fr_atol.ResultDescription;
                        String s_err_post_print = "";
                        // печать шапки документа
                        if (egais_url != "" && egais_url != "http://")
                        {
                            FConst.fr_atol.TextWrap = 1;
                            FConst.fr_atol.Alignment = 0;

                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();

                            // Each half is padded to a fixed width, for example "ИНН " plus the
                            // INN left-aligned in 16 characters and "КПП: " plus the KPP
                            // right-aligned in 16. Longer values are not cut, so the line then
                            // grows past 32 characters.
                            FConst.fr_atol.Caption = FConst.padd_right("ИНН " + inn, 16) + FConst.padd_left("КПП: " + kpp, 16);
                            FConst.fr_atol.PrintString();

                            FConst.fr_atol.Caption = FConst.padd_right("КАССА: " + kassa, 16) + FConst.padd_left("СМЕНА: " + shift_number, 10);
                            FConst.fr_atol.PrintString();

                            // The date and time come from the local clock at printing time, not
                            // from the fiscal document.
                            FConst.fr_atol.Caption = FConst.padd_right("ЧЕК: " + check_number, 10) + FConst.padd_left("ДАТА: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"), 22);
                            FConst.fr_atol.PrintString();

                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();

                            // печать бар-кода
                            FConst.fr_atol.Barcode = egais_url;
                            // Centre alignment applies to the barcode. It is set back to 0 after
                            // the blank line that follows.
                            FConst.fr_atol.Alignment = 1; // выравнивание по центру
                            FConst.fr_atol.AutoSize = false;
                            FConst.fr_atol.Scale = 700;
                            FConst.fr_atol.BarcodeControlCode = true;
                            FConst.fr_atol.PrintPurpose = 1;
                            FConst.fr_atol.PrintBarcodeText = 0;
                            FConst.fr_atol.BarcodeType = 84;
                            FConst.fr_atol.PrintBarcode();

                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Alignment = 0;


                            // The URL and then the hash are printed as plain text under the
                            // barcode.
                            FConst.fr_atol.Caption = egais_url;
                            FConst.fr_atol.PrintString();

                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();

                            FConst.fr_atol.Caption = egais_hash;
                            FConst.fr_atol.PrintString();

                            // Eight blank lines are fed before the paper is cut.
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();

                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();
                            FConst.fr_atol.Caption = " ";
                            FConst.fr_atol.PrintString();

                            // This is read after the last PrintString and before FullCut and
                            // ResetMode, so the result of the cut and of the mode reset is not
                            // reported.
                            s_err_post_print = FConst.fr_atol.ResultDescription;
                            FConst.fr_atol.FullCut(); 

                            // ResetMode is called only in this branch. A sale without a URL
                            // returns with the device still in mode 1.
                            FConst.fr_atol.ResetMode();
                        }

                        // Without the URL block, s_err_post_print is empty and the result ends
                        // with a single trailing space.
                        return s_result + " " + s_err_post_print;
                    }


                }
            }
        }

        /// <summary>
        /// Enters mode 1 with the cashier password and cancels the open check. The SetMode result
        /// is ignored, so only CancelCheck's outcome is returned.
        /// </summary>
        public static string cancel(FprnM8 ffr)
        {
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol.Password = "30"; // 30 - пароль кассира
            FConst.fr_atol.Mode = 1; // 1 - регистрация
            FConst.fr_atol.SetMode();

            FConst.fr_atol.CancelCheck();

            return FConst.fr_atol.ResultDescription;
        }

        /// <summary>
        /// Calls CloseCheck without setting a password or mode, which relies on the device still
        /// being in the state that sale left it in.
        /// </summary>
        public static string continuePrint(FprnM8 ffr)
        {
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol.CloseCheck();

            return FConst.fr_atol.ResultDescription;
        }


        /// <summary>
        /// Mode 2 and ReportType 2 print a report without closing the shift. The SetMode result is
        /// not checked before Report runs.
        /// </summary>
        public static string xreport(FprnM8 ffr)
        {
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol.Password = "30"; // 30 - пароль кассира
            FConst.fr_atol.Mode = 2; // 2 - отчет без гашения. В этом режиме возможно только выполнение X-отчетов.
            FConst.fr_atol.SetMode();

            FConst.fr_atol.ReportType = 2; // 2 - отчет без гашения. В этом режиме возможно только выполнение X-отчетов.
            FConst.fr_atol.Report();

            return FConst.fr_atol.ResultDescription;
        }

        /// <summary>
        /// Mode 3 and ReportType 1 close the shift.
        /// </summary>
        public static string zreport(FprnM8 ffr)
        {
            FConst.log("entered subroutine zreport");
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol.Password = "30"; // 30 - пароль кассира
            FConst.fr_atol.Mode = 3; // 3 - отчет с гашением. В этом режиме возможно выполнение только Z-отчетов.
            FConst.fr_atol.SetMode();

            FConst.fr_atol.ReportType = 1; // 1 - отчет с гашением. В этом режиме возможно только выполнение Z-отчетов.
            FConst.fr_atol.Report();

            return FConst.fr_atol.ResultDescription;
        }

        /// <summary>
        /// Reads the device state with GetStatus and turns the Mode property into text. The result
        /// of GetStatus is not checked, so a failed query reports whatever Mode already holds.
        /// </summary>
        public static string status(FprnM8 fr)
        {
            FConst.log("entered subroutine status");
            if (!check_conn(FConst.fr_atol))
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";


            FConst.fr_atol.Password = "30"; // 30 - пароль кассира
            FConst.fr_atol.GetStatus();

            // перевод режима кассы в человекочитаемый формат
            String tmp_atol_mode = FConst.fr_atol.Mode.ToString();
            // Modes 0 to 3 get their own text. Any other value returns the same generic string,
            // without the number.
            if (tmp_atol_mode == "0")
                return "Режим выбора";
            else if (tmp_atol_mode == "1")
                return "Режим регистрации продаж";
            else if (tmp_atol_mode == "2")
                return "Режим X-отчетов";
            else if (tmp_atol_mode == "3")
                return "Режим Z-отчетов";
            else
                return "Другой режим";
        }

    }

}
