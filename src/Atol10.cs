using System;
using System.Globalization;
using Atol.Drivers10.Fptr;


namespace KKT
{
    /// <summary>
    /// Wraps the newer driver held in FConst.fr_atol10; all methods share that single instance.
    /// </summary>
    internal class Atol10
    {
        /// <summary>
        /// Requests the short status (data type 0). Returns false if the link is closed or
        /// queryData fails with a negative code.
        /// </summary>
        public static bool check_conn()
        {
            if (FConst.fr_atol10.isOpened())
            {
                FConst.fr_atol10.setParam(65587, 0);//LIBFPTR_PARAM_DATA_TYPE
                int result = FConst.fr_atol10.queryData();
                if (result < 0) { 
                    return false; 
                }
                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// Closes and drops any previous instance so only one connection to the port stays open.
        /// </summary>
        public static string init(string comport, int baud, string device, int timeout)
        {
            if (FConst.fr_atol10 != null)
            {
                if (FConst.fr_atol10.isOpened())
                {
                    FConst.fr_atol10.close();
                }
                FConst.fr_atol10 = null;
            }
            FConst.fr_atol10 = new Fptr();
            return init2(comport, baud, device, timeout);
        }
        /// <summary>
        /// Model, port type and speed are fixed; the baud, device and timeout arguments are ignored
        /// and only the COM file name is used.
        /// </summary>
        public static string init2(string comport, int baud, string device, int timeout)
        {
            FConst.fr_atol10.setSingleSetting("Model", "500"); // указываем поддерживаемую модель ККТ.
            FConst.fr_atol10.setSingleSetting("Port", "0"); // указываем способ открытия связи с ККТ.
            FConst.fr_atol10.setSingleSetting("ComFile", comport); // указываем порт подключения ККТ.
            FConst.fr_atol10.setSingleSetting("BaudRate", "115200"); // указываем скорость обмена информацией с ККТ.
            FConst.fr_atol10.applySingleSettings(); // применяем настройки соединения 
            FConst.fr_atol10.open(); // устанавливаем соединение

            // если соединения нет, то возвращаем результат выполнения функции для последующей обработки.
            string res = "";
            if (FConst.fr_atol10.isOpened()) res = "Ошибок нет"; else res = FConst.fr_atol10.errorDescription(); // получаем текст ошибки
            return res;
        }
        /// <summary>
        /// The cashier name and INN must be set before openShift, which writes them into the
        /// shift-opening document.
        /// </summary>
        public static string start(string cashier, string cashier_inn = "")
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            // открываем смену
            string result = "";
            // указываем ИНН и ФИО
            FConst.fr_atol10.setParam(1021, cashier);//LIBFPTR_PARAM_OPERATOR_NAME 
            FConst.fr_atol10.setParam(1203, cashier_inn);//LIBFPTR_PARAM_OPERATOR_VATIN 
            // выполняем регистрацию
            FConst.fr_atol10.openShift();
            // проверяем что чек закрыт, для продолжения печати ниже
            int confirmDocumentClosed = FConst.fr_atol10.checkDocumentClosed(); // проверяем результат генерации фискального документа 
            // выводим сообщение о результате выполнения и статистику
            if (confirmDocumentClosed == 0)
            {
                result = "Ошибок нет";
            }
            else
                result = FConst.fr_atol10.errorDescription(); // получаем текст ошибки

            return result;
        }
        /// <summary>
        /// Sale or refund depending on whether isreturn is empty. When check_conn_before_print is
        /// not "yes", the status query is skipped and failures only show at the first driver call.
        /// </summary>
        public static string sale(String ssum, string egais_url, string egais_hash, string inn = "", string kpp = "", string kassa = "", string check_number = "", string products_list = "", string cashier = "", string email = "", string isreturn = "", string cashier_inn = "", string shift_number = "")
        {
            // связь, исключая НТО и ресторану
            if (FConst.check_conn_before_print == "yes")
            {
                if (!check_conn())
                    return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            }

            // регистрируем пробитие
            FConst.fr_atol10.setParam(1021, cashier);
            FConst.fr_atol10.setParam(1203, cashier_inn);
            // Registers the cashier before opening the receipt; the tags 1021 and 1203 set above
            // are consumed here.
            if (FConst.fr_atol10.operatorLogin() < 0)
            { return "Ошибка operatorLogin: " + FConst.fr_atol10.errorDescription(); }
            if (isreturn == "")
            {
                FConst.fr_atol10.setParam(65545, 1); // тип документа, чек продажи
            }
            else
            {
                FConst.fr_atol10.setParam(65545, 2); // тип документа, чек возврата
            }
            // устанавливаем email
            if (email != "") FConst.fr_atol10.setParam(1008, email);
            // Any return after this point leaves the receipt open, to be handled by cancel or
            // continuePrint.
            if (FConst.fr_atol10.openReceipt() < 0) { return "Ошибка openReceipt: " + FConst.fr_atol10.errorDescription(); }
            // заполняем список продуктов
            String tmp_sum = ssum;
            // Same conversion as in the older driver: "150.50" becomes "150,50" under a
            // comma-decimal locale.
            if (tmp_sum.Contains(".0000")) tmp_sum = tmp_sum.Replace(".0000", "");
            if (tmp_sum.Contains(".00")) tmp_sum = tmp_sum.Replace(".00", "");
            if (tmp_sum.Contains(".")) tmp_sum = tmp_sum.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            if (products_list != "")
            {
                string[] lines = products_list.Split(new string[] { "||" }, StringSplitOptions.None);
                foreach (string line in lines)
                {
                    string[] words = line.Split(new string[] { "::" }, StringSplitOptions.None);
                    string product_name = words[0];
                    string product_q = words[2];
                    string product_price = words[1];

                    if (product_price.Contains(".0000")) product_price = product_price.Replace(".0000", "");
                    if (product_price.Contains(".00")) product_price = product_price.Replace(".00", "");
                    if (product_price.Contains(".")) product_price = product_price.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                    // Trailing zero decimals are stripped: "1.0000" and "1.000" are 1, "0.500" is 0.5.
                    if (product_q.Contains(".0000")) product_q = product_q.Replace(".0000", "");
                    if (product_q.Contains(".")) product_q = product_q.TrimEnd('0').TrimEnd('.');
                    if (product_q.Contains(".")) product_q = product_q.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);

                    FConst.fr_atol10.setParam(65631, product_name); // название позиции (LIBFPTR_PARAM_COMMODITY_NAME)
                    FConst.fr_atol10.setParam(65632, Double.Parse(product_price)); // цена с учетом всех скидок и наценок за единицу товара (LIBFPTR_PARAM_PRICE)
                    FConst.fr_atol10.setParam(65633, Double.Parse(product_q)); // количество, отпущенное покупателю (LIBFPTR_PARAM_QUANTITY)
                    FConst.fr_atol10.setParam(65569, 6);
                    FConst.fr_atol10.setParam(1212, 2); // признак предмета расчета (LIBFPTR_PARAM_PAYMENT_ITEM_TYPE) — 2 (Товар)
                    FConst.fr_atol10.setParam(1214, 4); // признак способа расчета (LIBFPTR_PARAM_PAYMENT_TYPE) — 4 (Полная предварительная оплата до момента передачи предмета расчета)

                    // регистрация товарной позиции
                    if (FConst.fr_atol10.registration() < 0)
                    { return "Ошибка registration: " + FConst.fr_atol10.errorDescription(); }
                }
            }
            else
            {
                return "Product list is empty";
            }

            // печать чека по списку
            // печать шапки документа
            string err_egais = "";
            // Unlike the older driver, the QR block is printed inside the open receipt, before
            // closeReceipt.
            if (egais_url != "" && egais_url != "http://")
            {
                string text = "";
                text = FConst.padd_right("ИНН " + inn, 16) + FConst.padd_left("КПП: " + kpp, 16); FConst.fr_atol10.setParam(65536, text); FConst.fr_atol10.printText();
                text = FConst.padd_right("КАССА: " + kassa, 16) + FConst.padd_left("СМЕНА: " + shift_number, 10); FConst.fr_atol10.setParam(65536, text); FConst.fr_atol10.printText();
                text = FConst.padd_right("ЧЕК: " + check_number, 10) + FConst.padd_left("ДАТА: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"), 22); FConst.fr_atol10.setParam(65536, text); FConst.fr_atol10.printText();
                FConst.fr_atol10.setParam(65576, egais_url);
                FConst.fr_atol10.setParam(65577, 11);
                FConst.fr_atol10.setParam(65538, 1); //info: выравнивание баркода по центру; 0:СЛЕВА, 1:ПО ЦЕНТРУ, 2:СПРАВА
                FConst.fr_atol10.setParam(65574, 4); //info: печать в виде графического изображения
                FConst.fr_atol10.printBarcode();
                text = egais_url;
                FConst.fr_atol10.setParam(65536, text); FConst.fr_atol10.printText();
                text = egais_hash;
                FConst.fr_atol10.setParam(65536, text); FConst.fr_atol10.printText();

                err_egais = "Ошибок нет";
                // Only reflects the last call; failures of earlier printText or printBarcode calls
                // are not reported separately.
                if (FConst.fr_atol10.errorDescription() != "") err_egais = FConst.fr_atol10.errorDescription();
            }

            // No payment is registered before closing; the sum parsed above is never used.
            FConst.fr_atol10.setParam(65564, 0); // чек закрывается полностью
            if (FConst.fr_atol10.closeReceipt() < 0)
            { return "Ошибка closeReceipt: " + FConst.fr_atol10.errorDescription(); }

            return "Ошибок нет " + err_egais;
        }
        /// <summary>
        /// Reports the driver's error text if any, otherwise success.
        /// </summary>
        public static string cancel()
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol10.cancelReceipt();
            if (FConst.fr_atol10.errorDescription() != "") return FConst.fr_atol10.errorDescription();
            return "Ошибок нет";
        }
        public static string continuePrint()
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            FConst.fr_atol10.continuePrint();
            if (FConst.fr_atol10.errorDescription() != "") return FConst.fr_atol10.errorDescription();
            return "Ошибок нет";
        }
        public static string xreport()
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            string result = "";

            // Report type 1 here is the X report; type 0 in zreport closes the shift.
            FConst.fr_atol10.setParam(65546, 1);
            FConst.fr_atol10.report();
            // проверяем что чек закрыт, для продолжения печати ниже 
            int confirmDocumentClosed = FConst.fr_atol10.checkDocumentClosed(); // проверяем результат генерации фискального документа 
            if (confirmDocumentClosed == 0)
            {
                result = "Ошибок нет";
            }
            else
                result = FConst.fr_atol10.errorDescription(); // получаем текст ошибки
            return result;
        }
        public static string zreport()
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            string result = "";
            FConst.fr_atol10.setParam(65546, 0);//LIBFPTR_PARAM_REPORT_TYPE 
            FConst.fr_atol10.report();

            int confirmDocumentClosed = FConst.fr_atol10.checkDocumentClosed(); // проверяем результат генерации фискального документа 
            if (confirmDocumentClosed == 0)
            {
                result = "Ошибок нет";
            }
            else
                result = FConst.fr_atol10.errorDescription(); // получаем текст ошибки
            return result;
        }
        /// <summary>
        /// Queries the short status and formats the mode with its sub-mode, e.g. "Команды
        /// регистрации (1)".
        /// </summary>
        public static string status()
        {
            if (!check_conn())
                return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";


            FConst.fr_atol10.setParam(65587, 0);
            FConst.fr_atol10.queryData(); // Запрашиваем состояние ККТ
            uint res = FConst.fr_atol10.getParamInt(65547); // возвращает LIBFPTR_PARAM_ECR_ADVANCED_MODE (0-выбор, 1-регистрация, 2-X-отчет, 3-Z-отчет)
            uint subres = FConst.fr_atol10.getParamInt(65596); // возвращает LIBFPTR_PARAM_ECR_SUB_MODE (типа ответ на регистрацию продажи, подоткрытие чека, закрытие смены)

            if (res == 0) return "Режим выбора";
            else if (res == 1) return "Команды регистрации (" + subres + ")";
            else if (res == 2) return "Режим X-отчетов (" + subres + ")";
            else if (res == 3) return "Режим Z-отчетов (" + subres + ")";
            else return "Другой режим (" + res + "." + subres + ")";
        }

    }
}
