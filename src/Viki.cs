/*
 * Drives a cash register over a serial port with frames of STX (0x02), "PIRI", a NUM byte, a
 * two-character command code, fields ended by 0x1C, ETX (0x03) and two hex digits of the XOR of
 * every byte after STX through ETX. Each method writes its frames, then blocks reading each reply
 * one character at a time until ETX and two more characters arrive, or until 101 characters have
 * been read. init opens the port that the other methods take, and most of them return a fixed
 * message when check_conn finds it closed. Reply codes at index 4 and 5 become user messages, and
 * status decodes bit fields instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace KKT
{
    /// <summary>
    /// Keeps no state of its own. The shared state it touches is FConst.fr_viki,
    /// FConst.check_conn_before_print and FConst.log.
    /// </summary>
    public static class Viki
    {
        /// <summary>
        /// Reports whether the port object is open. Any exception from IsOpen turns into false
        /// instead of propagating, and that includes the NullReferenceException when comport is
        /// null. An open port says nothing about whether the device at its end answers.
        /// </summary>
        public static bool check_conn(SerialPort comport)
        {
            bool is_open = false;
            try
            {
                if (comport.IsOpen) is_open = true;
            }
            catch (Exception)
            {
                is_open = false;
            }
            return is_open;
        }

        /// <summary>
        /// Opens comport at baud with 8 data bits, no parity and one stop bit. It then sends a
        /// frame with the current date and time, reads one reply and returns the open port. It
        /// closes and clears FConst.fr_viki first, but it does not store the new port there itself.
        /// </summary>
        public static SerialPort init(string comport, int baud)
        {
            // Releases whatever port FConst.fr_viki still holds before Open runs, so an earlier
            // connection, possibly to the same COM name, no longer owns it.
            if (FConst.fr_viki != null)
            {
                FConst.fr_viki.Close();
                FConst.fr_viki = null;
            }

            SerialPort serialPort1 = new SerialPort(comport, baud, Parity.None, 8, StopBits.One);
            // Both timeouts are 30 000 ms. A silent device makes a Read below wait that long and
            // then throw TimeoutException, which the catch turns into a closed port and a rethrow.
            serialPort1.ReadTimeout = 30000;
            serialPort1.WriteTimeout = 30000;
            serialPort1.Open();
            // 25 characters: STX, "PIRI", NUM '!', command "10", six date digits at 8–13, FS at
            // 14, six time digits at 15–20, FS at 21, ETX at 22, and the checksum at 23 and 24.
            char[] w = new char[25];
            w[0] = (char)0x02;
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '!';
            w[6] = '1';
            w[7] = '0';

            // Both formats always give exactly six digits (day, month and two-digit year; 24-hour
            // hours, minutes and seconds), which the fixed indexes below rely on.
            string ds = DateTime.Now.ToString("ddMMyy");
            string ts = DateTime.Now.ToString("HHmmss");

            w[8] = ds[0];
            w[9] = ds[1];
            w[10] = ds[2];
            w[11] = ds[3];
            w[12] = ds[4];
            w[13] = ds[5];
            w[14] = (char)0x1C;
            w[15] = ts[0];
            w[16] = ts[1];
            w[17] = ts[2];
            w[18] = ts[3];
            w[19] = ts[4];
            w[20] = ts[5];
            w[21] = (char)0x1C;
            w[22] = (char)0x03;

            // The loop stops at Length-2, so it XORs indexes 1 through 22, ETX included, and
            // leaves out STX and the two checksum slots. "X2" writes the byte as two uppercase hex
            // digits, so 0x0A becomes "0A".
            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[23] = hex[0];
            w[24] = hex[1];
            // A printer that doesn't answer, or answers too short, throws below: the port is
            // closed first, so the next init can open the same COM name again.
            try
            {
                serialPort1.Write(w, 0, w.Length);
                char[] rchar = new char[1];
                int cnt_chars2 = 0;
                string s = "";
                // Reads one character per call. On ETX it appends ETX and the two checksum
                // characters that follow and stops. Without ETX it stops after the 101st
                // character, and s then has no checksum. Every Read waits up to ReadTimeout.
                while (true)
                {
                    // With a count of one, Read returns as soon as a single character is
                    // available, decoded through the port's Encoding.
                    serialPort1.Read(rchar, 0, 1);
                    if (rchar[0] == Convert.ToChar(0x03))
                    {
                        s += rchar[0].ToString(); serialPort1.Read(rchar, 0, 1); s += rchar[0].ToString(); serialPort1.Read(rchar, 0, 1); s += rchar[0].ToString();
                        break;
                    }
                    s += rchar[0].ToString();
                    cnt_chars2++;
                    if (cnt_chars2 > 100)
                    {
                        break;
                    }
                }
                // The raw reply, control characters included, goes to FConst.log.
                FConst.log(s);

                // Whatever code the reply carries, init goes on to return the open port. Only an
                // exception from the reads or from Substring stops it.
                string err_conn = "";
                if (s.Substring(4, 2) == "00") err_conn = "Ошибок нет";
                else if (s.Substring(4, 2) == "01") err_conn = "Функция невыполнима в данном режиме";
                else if (s.Substring(4, 2) == "02") err_conn = "Неверный номер функции";
                else if (s.Substring(4, 2) == "03") err_conn = "Некорректный формат команды";
                else if (s.Substring(4, 2) == "05") err_conn = "Таймаут при передаче информации";
                else if (s.Substring(4, 2) == "07") err_conn = "Ошибка контрольной суммы, сообщите разработчику";
                else if (s.Substring(4, 2) == "09") err_conn = "Принтер не готов";
                else if (s.Substring(4, 2) == "08") err_conn = "Конец бумаги";
                else if (s.Substring(4, 2) == "0A") err_conn = "Смена больше 24 часов";
                else if (s.Substring(4, 2) == "0B") err_conn = "Разница во времени больше 8 минут";
                else err_conn = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";

                FConst.log(s);
            }
            catch (Exception)
            {
                serialPort1.Close();
                throw;
            }
            return serialPort1;
        }

        /// <summary>
        /// Sends command "23" followed directly by the text ADMIN, with no 0x1C separator. It
        /// writes the raw reply to debug.txt and returns the message for the reply code.
        /// </summary>
        public static string start(SerialPort port)
        {
            if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            // 16 characters: STX, "PIRI", '#', "23", "ADMIN" at 8–12, ETX at 13, and the checksum
            // at 14 and 15.
            char[] w = new char[16];
            w[0] = (char)0x02;
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '#';
            w[6] = '2';
            w[7] = '3';
            w[8] = 'A';
            w[9] = 'D';
            w[10] = 'M';
            w[11] = 'I';
            w[12] = 'N';
            w[13] = (char)0x03;

            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[14] = hex[0];
            w[15] = hex[1];

            port.Write(w, 0, w.Length);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            // The reply is appended, with the local timestamp and the prefix " start: ", to
            // debug.txt in the executing assembly's folder instead of going through FConst.log.
            // AppendAllText creates the file when it is missing.
            File.AppendAllText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug.txt", DateTime.Now.ToString() + " start: " + s + "\r\n");

            string err_conn = "";
            // Maps the two characters at index 4 and 5 of the reply. Codes 00, 01, 02, 03, 05, 07,
            // 08, 09, 0A and 0B have fixed texts, and any other code, for example "04", gets a
            // generic text that contains the code itself. A reply shorter than six characters
            // makes Substring throw ArgumentOutOfRangeException.
            if (s.Substring(4, 2) == "00") err_conn = "Ошибок нет";
            else if (s.Substring(4, 2) == "01") err_conn = "Функция невыполнима в данном режиме";
            else if (s.Substring(4, 2) == "02") err_conn = "Неверный номер функции";
            else if (s.Substring(4, 2) == "03") err_conn = "Некорректный формат команды";
            else if (s.Substring(4, 2) == "05") err_conn = "Таймаут при передаче информации";
            else if (s.Substring(4, 2) == "07") err_conn = "Ошибка контрольной суммы, сообщите разработчику";
            else if (s.Substring(4, 2) == "09") err_conn = "Принтер не готов";
            else if (s.Substring(4, 2) == "08") err_conn = "Конец бумаги";
            else if (s.Substring(4, 2) == "0A") err_conn = "Смена больше 24 часов";
            else if (s.Substring(4, 2) == "0B") err_conn = "Разница во времени больше 8 минут";
            else err_conn = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";

            // Reply code 02 is reported as the no-error text, so start returns success for both 00
            // and 02.
            if (err_conn == "Неверный номер функции") err_conn = "Ошибок нет";

            return err_conn;
        }

        /// <summary>
        /// Prints one receipt and returns two messages joined by a space. The first comes from the
        /// reply to the receipt's closing frame. The second comes from the last reply of the
        /// optional second document and is empty when the closing code is not 00. isreturn only
        /// counts as empty or non-empty.
        /// </summary>
        public static string sale(SerialPort port, string ssum, string egais_url, string egais_hash, string inn = "", string kpp = "", string kassa = "", string check_number = "", string products_list = "", string cashier = "", string isreturn = "", string cashier_inn = "", string shift_number = "")
        {

            // The IsOpen check runs only when FConst.check_conn_before_print is exactly "yes".
            // Otherwise a closed port fails at the first Write with an exception instead of
            // returning the message.
            if (FConst.check_conn_before_print == "yes")
            {
                if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            }

            // A single 0x0A character, written on its own outside any frame between the printed
            // parts of the second document.
            char[] line_feed = new char[1];
            line_feed[0] = (char)0x0A;

            // The opening frame is built in a zero-filled 1024-byte buffer and sent as raw bytes,
            // so the cashier name keeps its code page 866 bytes. Char writes would pass through
            // the port's Encoding.
            byte[] w = new byte[1024];

            w[0] = (byte)0x02;//STX
            Encoding.ASCII.GetBytes("PIRI").CopyTo(w, 1);
            // The opening frame uses 32 as NUM. Every frame after it takes its NUM from NumPart,
            // starting at 33.
            w[5] = (byte)32;//NUM
            Encoding.ASCII.GetBytes("30").CopyTo(w, 6);//Печать чека (тег 8) 

            // The type field is '2' when isreturn is empty and '3' for any other value, whitespace
            // included.
            if (isreturn == "") Encoding.ASCII.GetBytes("2").CopyTo(w, 8);
            else Encoding.ASCII.GetBytes("3").CopyTo(w, 8);
            w[9] = (byte)28;

            Encoding.ASCII.GetBytes("1").CopyTo(w, 10);
            w[11] = (byte)28;

            int cnt = 0;
            byte[] source;
            // The cashier name is URL-unescaped, taken as UTF-8 and converted to code page 866, so
            // each Cyrillic letter takes one byte. A name too long for the 1024-byte buffer makes
            // CopyTo throw ArgumentException.
            if (cashier != "")
            {
                source = new byte[0];
                source = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(866), Encoding.UTF8.GetBytes(Uri.UnescapeDataString(cashier)));
                source.CopyTo(w, 12);
                cnt = 12 + source.Length;
            }
            else
            {
                // Trace for "Admin": it fills 12–16 and cnt becomes 17. FS goes to 17, '1' to 18,
                // FS to 19 and ETX to 20, so len is 21. The checksum fills 21 and 22, and 23 bytes
                // are written.
                Encoding.ASCII.GetBytes("Admin").CopyTo(w, 12);
                cnt = 12 + "Admin".Length;
            }
            w[cnt] = (byte)28;
            cnt++;
            Encoding.ASCII.GetBytes("1").CopyTo(w, cnt);//Печать чека (тег 8) 
            cnt++;
            w[cnt] = (byte)28;
            cnt++;


            w[cnt] = (byte)0x03;//ETX
            int len = cnt + 1;

            // The XOR runs over the whole buffer, not just up to ETX. The bytes past ETX are still
            // zero and XOR with zero changes nothing, so the result equals the XOR of index 1
            // through ETX.
            byte xor = (byte)w[1];
            for (int i = 2; i < w.Length; i++) xor ^= w[i];
            string hex = xor.ToString("X2");
            Encoding.ASCII.GetBytes(hex).CopyTo(w, len);
            len += 2;

            // Only len bytes leave the buffer. The zeros after the checksum are not sent.
            port.Write(w, 0, len);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }

            // The reply to the opening frame is only logged. Its code is not checked, and the item
            // frames follow regardless.
            FConst.log(s);
            //2|PIRI.|30|3|28|1|28|Admin|28|1|28|3
            len = 0;
            w = new byte[0];
            cnt = 0;
            // NumPart supplies the NUM byte of every later frame in this call and rises by one
            // after each frame is built, so the frames of one receipt carry successive values 33,
            // 34 and so on.
            byte NumPart = 33;
            if (products_list != "")
            {
                // products_list holds items separated by "||". Each item is
                // "name::price::quantity", where index 1 goes to price and index 2 to quantity. An
                // item with fewer than three parts throws IndexOutOfRangeException.
                string[] items = products_list.Split(new[] { "||" }, StringSplitOptions.None);
                // item_number is the 1-based position written into each item frame. It advances
                // together with NumPart.
                int item_number = 1;
                foreach (string item in items)
                {
                    // Each item gets a fresh zero-filled 8192-byte buffer, and only len bytes of
                    // it are written.
                    w = new byte[8192];
                    w[0] = (byte)0x02;//STX
                    Encoding.ASCII.GetBytes("PIRI").CopyTo(w, 1);
                    w[5] = NumPart;//NUM
                    Encoding.ASCII.GetBytes("42").CopyTo(w, 6);//Продажа позиции

                    string[] prods = item.Split(new[] { "::" }, StringSplitOptions.None);
                    string name = prods[0];//BV "230902 COLA; НДС 20%; 2,00x65,60" 
                    string quantity = prods[2];//BV "0.020"
                    string price = prods[1];//BV "656,0"
                    // Strips trailing zero decimals. For example, "65.6000" loses ".0000" and
                    // stays "65.6", while "2.00" becomes "2". The ".0000" check must come first,
                    // or "1.0000" would turn into "100". The quantity loses every trailing zero:
                    // "1.000" is "1" and "0.500" is "0.5".
                    if (price.Contains(".0000")) price = price.Replace(".0000", "");
                    if (price.Contains(".00")) price = price.Replace(".00", "");
                    if (quantity.Contains(".0000")) quantity = quantity.Replace(".0000", "");
                    if (quantity.Contains(".")) quantity = quantity.TrimEnd('0').TrimEnd('.');

                    // The name is unescaped and converted from UTF-8 to code page 866 in the same
                    // way as the cashier. It starts right after the command code, at index 8.
                    source = new byte[0];
                    source = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(866), Encoding.UTF8.GetBytes(Uri.UnescapeDataString(name)));
                    source.CopyTo(w, 8);
                    cnt = 8 + source.Length;
                    w[cnt] = (byte)28;
                    cnt++;

                    // The second FS in a row leaves an empty field between the name and the
                    // quantity.
                    w[cnt] = (byte)28;
                    cnt++;
                    int length = quantity.Length;
                    // Writes the quantity character by character as ASCII, the decimal point of a
                    // weighed quantity included, as the price below.
                    for (int i = 0; i < length; i++)
                    {
                        w[cnt] = (byte)quantity[i];
                        cnt++;
                    }
                    w[cnt] = (byte)28;
                    cnt++;
                    // price goes through Encoding.ASCII, so any non-ASCII character in it is sent
                    // as '?'.
                    Encoding.ASCII.GetBytes(price).CopyTo(w, cnt);//Печать чека (тег 8) 
                    cnt += price.Length;
                    w[cnt] = (byte)28;
                    cnt++;
                    // Byte 51 is ASCII '3', a fixed field after the price.
                    w[cnt] = (byte)51;//Тип пли не указыватьб 
                    cnt++;
                    w[cnt] = (byte)28;
                    cnt++;

                    // Writes item_number as decimal ASCII digits, each as 48 plus the digit. For
                    // example, 12 becomes 49 ('1') and 50 ('2').
                    length = item_number.ToString().Length;
                    for (int i = 0; i < length; i++)
                    {
                        string one = Convert.ToString(item_number)[i].ToString();
                        w[cnt] = (byte)(((byte)48) + Convert.ToByte(one));
                        cnt++;
                    }
                    w[cnt] = (byte)28;
                    cnt++;


                    // Byte 49 is ASCII '1', a fixed field.
                    w[cnt] = (byte)49;//skoko posicii 1
                    cnt++;
                    w[cnt] = (byte)28;
                    cnt++;

                    // Trace for name "COLA", quantity "2", price "65.6", item 1 and NUM 33: STX
                    // PIRI ! 42 COLA FS FS 2 FS 65.6 FS 3 FS 1 FS 1 FS ETX, then the two checksum
                    // digits.
                    w[cnt] = (byte)0x03;//ETX
                    len = cnt + 1;

                    // Here the XOR stops at len, just past ETX. It covers index 1 through ETX, the
                    // same span as the whole-buffer loop of the opening frame.
                    xor = w[1];
                    for (int i = 2; i < len; i++) xor ^= w[i];
                    hex = xor.ToString("X2");
                    Encoding.ASCII.GetBytes(hex).CopyTo(w, len);
                    len += 2;
                    port.Write(w, 0, len);

                    cnt_chars2 = 0;
                    s = "";
                    while (true)
                    {
                        port.Read(rchar, 0, 1);
                        if (rchar[0] == Convert.ToChar(0x03))
                        {
                            s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                            break;
                        }
                        s += rchar[0].ToString();
                        cnt_chars2++;
                        if (cnt_chars2 > 100)
                        {
                            break;
                        }
                    }
                    // Each item reply is only logged. A rejected item stops neither this loop nor
                    // the total, payment and closing frames.
                    FConst.log(s);
                    NumPart++;
                    item_number++;
                }
            }
            else
            {
                // Without a product list, the whole sum goes out as one item with the fixed name
                // "Товары" (converted to code page 866), quantity '1' and ssum as the price.
                byte[] bw = new byte[4096];
                bw[0] = (byte)0x02;//STX
                Encoding.ASCII.GetBytes("PIRI").CopyTo(bw, 1);
                bw[5] = NumPart;//NUM
                Encoding.ASCII.GetBytes("42").CopyTo(bw, 6);//Продажа позиции
                source = new byte[0];
                source = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(866), Encoding.UTF8.GetBytes("Товары"));
                source.CopyTo(bw, 8);
                cnt = 8 + source.Length;

                // After the name the layout is FS, an empty field, FS, '1', FS, ssum, FS, '3', FS,
                // '1', FS, '1', FS and ETX, written at fixed offsets from cnt.
                bw[cnt] = (byte)28;

                bw[cnt + 1] = (byte)28;

                bw[cnt + 2] = (byte)49;
                bw[cnt + 3] = (byte)28;
                // ssum is copied verbatim as ASCII, so a non-ASCII character in it becomes '?'.
                Encoding.ASCII.GetBytes(ssum).CopyTo(bw, cnt + 4);
                cnt = cnt + 4 + (ssum.Length);
                bw[cnt] = (byte)28;
                bw[cnt + 1] = (byte)51;
                bw[cnt + 2] = (byte)28;

                // A fixed ASCII '1' in the place where list items carry item_number. The NUM byte
                // itself was set at index 5.
                bw[cnt + 3] = (byte)49;//NumPart
                bw[cnt + 4] = (byte)28;

                bw[cnt + 5] = (byte)49;//skoko posicii 1
                bw[cnt + 6] = (byte)28;

                // Trace: the six-byte name fills 8–13, so cnt is 14, and ssum "150.00" fills
                // 18–23. cnt then becomes 24, ETX lands at 31 and len is 32. With the checksum, 34
                // bytes are sent.
                bw[cnt + 7] = (byte)0x03;//ETX
                len = cnt + 8;


                xor = bw[1];
                for (int i = 2; i < len; i++) xor ^= bw[i];
                hex = xor.ToString("X2");
                Encoding.ASCII.GetBytes(hex).CopyTo(bw, len);
                len += 2;
                port.Write(bw, 0, len);

                cnt_chars2 = 0;
                s = "";
                while (true)
                {
                    port.Read(rchar, 0, 1);
                    if (rchar[0] == Convert.ToChar(0x03))
                    {
                        s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                        break;
                    }
                    s += rchar[0].ToString();
                    cnt_chars2++;
                    if (cnt_chars2 > 100)
                    {
                        break;
                    }
                }
                FConst.log(s);
                NumPart++;
            }

            // Frame "44" has no fields: STX, "PIRI", NUM, "44", ETX and the checksum. It is built
            // as a string and written as chars. The XOR loop runs before the checksum is appended,
            // so it covers index 1 through ETX.
            string s2 = "";
            s2 += "\u0002";//STX
            s2 += "PIRI";
            s2 += ((char)NumPart).ToString();
            NumPart++;
            s2 += "44";//Итог

            s2 += "\u0003";//ETX
            xor = (byte)s2[1];
            for (int i = 2; i < s2.Length; i++) xor = (byte)(xor ^ s2[i]);
            hex = xor.ToString("X2");
            s2 += hex;
            port.Write(s2.ToCharArray(), 0, s2.Length);

            cnt_chars2 = 0;
            s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            // Logged only. The code of the reply to "44" is not checked.
            FConst.log(s);



            // Frame "47" carries the field '0', then ssum verbatim, then a final empty field. With
            // ssum "150.00" the body is 47 0 FS 150.00 FS FS.
            string s3 = "";
            s3 += "\u0002";//STX
            s3 += "PIRI";
            s3 += ((char)NumPart).ToString();
            NumPart++;
            s3 += "47";//оплата
            s3 += "0";
            s3 += (char)0x1C;
            // ssum is the same string the single-item frame used. In the product-list branch,
            // nothing here ties it to the item prices already sent.
            for (int i = 0; i < ssum.Length; i++) s3 += ssum[i].ToString();
            s3 += (char)0x1C;
            s3 += (char)0x1C;
            s3 += "\u0003";//ETX
            xor = (byte)s3[1];
            for (int i = 2; i < s3.Length; i++) xor = (byte)(xor ^ s3[i]);
            hex = xor.ToString("X2");
            s3 += hex;
            port.Write(s3.ToCharArray(), 0, s3.Length);

            cnt_chars2 = 0;
            s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            // Logged only, like the reply to the total.
            FConst.log(s);

            // Frame "31" with the one field '0'. Its reply is the one whose code sets err_conn and
            // decides whether the second document runs.
            string s4 = "";
            s4 += "\u0002";//STX
            s4 += "PIRI";
            s4 += ((char)NumPart).ToString();
            NumPart++;
            s4 += "31";
            s4 += "0";
            s4 += (char)0x1C;
            s4 += "\u0003";//ETX
            xor = (byte)s4[1];
            for (int i = 2; i < s4.Length; i++) xor = (byte)(xor ^ s4[i]);
            hex = xor.ToString("X2");
            s4 += hex;
            port.Write(s4.ToCharArray(), 0, s4.Length);

            cnt_chars2 = 0;
            s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            FConst.log(s);

            // Only the reply to the "31" frame is mapped. Every earlier reply of this call was
            // logged and not examined.
            string err_conn = "";
            if (s.Substring(4, 2) == "00") err_conn = "Ошибок нет";
            else if (s.Substring(4, 2) == "01") err_conn = "Функция невыполнима в данном режиме";
            else if (s.Substring(4, 2) == "02") err_conn = "Неверный номер функции";
            else if (s.Substring(4, 2) == "03") err_conn = "Некорректный формат команды";
            else if (s.Substring(4, 2) == "05") err_conn = "Таймаут при передаче информации";
            else if (s.Substring(4, 2) == "07") err_conn = "Ошибка контрольной суммы, сообщите разработчику";
            else if (s.Substring(4, 2) == "09") err_conn = "Принтер не готов";
            else if (s.Substring(4, 2) == "08") err_conn = "Конец бумаги";
            else if (s.Substring(4, 2) == "0A") err_conn = "Смена больше 24 часов";
            else if (s.Substring(4, 2) == "0B") err_conn = "Разница во времени больше 8 минут";
            else err_conn = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";

            string err_egais = "";
            // The second document is tried only when the closing reply code is 00. With any other
            // code err_egais stays empty, and the result ends in a single space after the err_conn
            // text.
            if (s.Substring(4, 2) == "00")
            {
                // With an empty egais_url nothing more is sent, and err_egais is mapped from the
                // same closing reply. A plain successful sale therefore returns the no-error text
                // twice, separated by a space.
                if (egais_url.Length > 0)
                {
                    // Frame "30" again, with the fields '1', '1', ADMIN and '1': 23 characters
                    // with ETX at 20 and the checksum at 21 and 22. Its NUM continues from
                    // NumPart.
                    char[] w1 = new char[23];
                    w1[0] = (char)0x02;//STX
                    w1[1] = 'P';
                    w1[2] = 'I';
                    w1[3] = 'R';
                    w1[4] = 'I';
                    w1[5] = (char)NumPart; NumPart++;
                    w1[6] = '3';
                    w1[7] = '0';
                    w1[8] = '1';
                    w1[9] = (char)0x1C;
                    w1[10] = '1';
                    w1[11] = (char)0x1C;
                    w1[12] = 'A';
                    w1[13] = 'D';
                    w1[14] = 'M';
                    w1[15] = 'I';
                    w1[16] = 'N';
                    w1[17] = (char)0x1C;
                    w1[18] = '1';
                    w1[19] = (char)0x1C;
                    w1[20] = (char)0x03;//ETX

                    xor = (byte)w1[1];
                    // The bound Length-2 is 21, so indexes 1 through 20 are XORed, ETX included.
                    for (int i = 2; i < w1.Length - 2; i++) xor = (byte)(xor ^ w1[i]);
                    hex = xor.ToString("X2");
                    w1[21] = hex[0];
                    w1[22] = hex[1];
                    port.Write(w1, 0, w1.Length);

                    rchar = new char[1];
                    cnt_chars2 = 0;
                    s = "";
                    while (true)
                    {
                        port.Read(rchar, 0, 1);
                        if (rchar[0] == Convert.ToChar(0x03))
                        {
                            s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                            break;
                        }
                        s += rchar[0].ToString();
                        cnt_chars2++;
                        if (cnt_chars2 > 100)
                        {
                            break;
                        }
                    }

                    // Logged only. The second document goes on whatever this reply says.
                    FConst.log(s);

                    // Frame "41" has the fields '0', '5', '5' and '8', then egais_url, in a
                    // 500-character buffer. A URL longer than 480 characters runs past the buffer
                    // and throws IndexOutOfRangeException.
                    char[] w2 = new char[500];//длина по ящику - 72 макс
                    int t2 = 0;
                    w2[0] = (char)0x02;//STX
                    w2[1] = 'P';
                    w2[2] = 'I';
                    w2[3] = 'R';
                    w2[4] = 'I';
                    w2[5] = (char)NumPart; NumPart++;
                    w2[6] = '4';
                    w2[7] = '1';
                    w2[8] = '0';
                    w2[9] = (char)0x1C;
                    w2[10] = '5';
                    w2[11] = (char)0x1C;
                    w2[12] = '5';
                    w2[13] = (char)0x1C;
                    w2[14] = '8';
                    w2[15] = (char)0x1C;
                    for (int i = 16; i < 16 + egais_url.Length; i++)
                    {
                        w2[i] = egais_url[i - 16];
                    }
                    // t2 is the index right after the URL: FS at t2, ETX at t2+1, and the checksum
                    // at t2+2 and t2+3, so t2+4 characters are written. A 70-character URL gives
                    // t2 86 and a 90-character frame.
                    t2 = 16 + egais_url.Length;
                    w2[t2] = (char)0x1C;
                    w2[t2 + 1] = (char)0x03;

                    xor = (byte)w2[1];
                    // The bound t2+2 makes the last XORed character the ETX at t2+1.
                    for (int i = 2; i < t2 + 2; i++) xor = (byte)(xor ^ w2[i]);
                    hex = xor.ToString("X2");
                    w2[t2 + 2] = hex[0];
                    w2[t2 + 3] = hex[1];
                    port.Write(w2, 0, t2 + 4);

                    cnt_chars2 = 0;
                    s = "";
                    while (true)
                    {
                        port.Read(rchar, 0, 1);
                        if (rchar[0] == Convert.ToChar(0x03))
                        {
                            s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                            break;
                        }
                        s += rchar[0].ToString();
                        cnt_chars2++;
                        if (cnt_chars2 > 100)
                        {
                            break;
                        }
                    }

                    FConst.log(s);

                    // Two bare 0x0A characters go out between frames, outside the STX/ETX framing,
                    // and no reply is read for them.
                    port.Write(line_feed, 0, 1);
                    port.Write(line_feed, 0, 1);

                    // Frame "40" carries one text of up to 72 characters here, followed by the
                    // field '1'. The URL is spread over at most two such frames.
                    char[] w3 = new char[500];
                    string egais_url1 = "";
                    if (egais_url.Length > 0)
                    {
                        w3 = new char[500];
                        w3[0] = (char)0x02;//STX
                        w3[1] = 'P';
                        w3[2] = 'I';
                        w3[3] = 'R';
                        w3[4] = 'I';
                        w3[5] = (char)NumPart; NumPart++;
                        w3[6] = '4';
                        w3[7] = '0';
                        egais_url1 = egais_url;
                        // The first chunk is characters 0–71, or the whole URL when it has 72
                        // characters or fewer. A 100-character URL sends 0–71 here and 72–99 in
                        // the next frame.
                        if (egais_url.Length > 72) egais_url1 = egais_url.Substring(0, 72);
                        for (int i = 8; i < 8 + egais_url1.Length; i++)
                        {
                            w3[i] = egais_url1[i - 8];
                        }
                        // For a text of n characters, FS, '1', FS and ETX sit at 8+n to 8+n+3, and
                        // the checksum at 8+n+4 and 8+n+5, so 8+n+6 characters are written.
                        // Seventy-two characters give an 86-character frame.
                        t2 = 8 + egais_url1.Length;
                        w3[t2] = (char)0x1C;
                        w3[t2 + 1] = '1';
                        w3[t2 + 2] = (char)0x1C;
                        w3[t2 + 3] = (char)0x03;//ETX
                        xor = (byte)w3[1];
                        // The bound t2+4 makes the last XORed character the ETX at t2+3.
                        for (int i = 2; i < t2 + 4; i++) xor = (byte)(xor ^ w3[i]);
                        hex = xor.ToString("X2");
                        w3[t2 + 4] = hex[0];
                        w3[t2 + 5] = hex[1];
                        port.Write(w3, 0, t2 + 6);

                        cnt_chars2 = 0;
                        s = "";
                        while (true)
                        {
                            port.Read(rchar, 0, 1);
                            if (rchar[0] == Convert.ToChar(0x03))
                            {
                                s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                                break;
                            }
                            s += rchar[0].ToString();
                            cnt_chars2++;
                            if (cnt_chars2 > 100)
                            {
                                break;
                            }
                        }

                        FConst.log(s);
                    }

                    // The second chunk is everything after character 72. Only a URL of at most 480
                    // characters gets past the "41" frame, so this rest has at most 408 characters
                    // and fits the buffer.
                    if (egais_url.Length > 72)
                    {
                        w3 = new char[500];
                        w3[0] = (char)0x02;//STX
                        w3[1] = 'P';
                        w3[2] = 'I';
                        w3[3] = 'R';
                        w3[4] = 'I';
                        w3[5] = (char)NumPart; NumPart++;
                        w3[6] = '4';
                        w3[7] = '0';
                        egais_url1 = egais_url;
                        if (egais_url.Length > 72) egais_url1 = egais_url.Substring(72, egais_url.Length - 72);
                        for (int i = 8; i < 8 + egais_url1.Length; i++)
                        {
                            w3[i] = egais_url1[i - 8];
                        }
                        t2 = 8 + egais_url1.Length;
                        w3[t2] = (char)0x1C;
                        w3[t2 + 1] = '1';
                        w3[t2 + 2] = (char)0x1C;
                        w3[t2 + 3] = (char)0x03;//ETX
                        xor = (byte)w3[1];
                        for (int i = 2; i < t2 + 4; i++) xor = (byte)(xor ^ w3[i]);
                        hex = xor.ToString("X2");
                        w3[t2 + 4] = hex[0];
                        w3[t2 + 5] = hex[1];
                        port.Write(w3, 0, t2 + 6);

                        cnt_chars2 = 0;
                        s = "";
                        while (true)
                        {
                            port.Read(rchar, 0, 1);
                            if (rchar[0] == Convert.ToChar(0x03))
                            {
                                s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                                break;
                            }
                            s += rchar[0].ToString();
                            cnt_chars2++;
                            if (cnt_chars2 > 100)
                            {
                                break;
                            }
                        }

                        FConst.log(s);
                    }

                    // One bare line feed after the URL lines, again without a reply.
                    port.Write(line_feed, 0, 1);

                    string egais_hash1 = "";
                    // The hash lines are sent only when egais_hash is non-empty. The URL lines
                    // above did not depend on it.
                    if (egais_hash.Length > 0)
                    {
                        w3 = new char[500];
                        w3[0] = (char)0x02;//STX
                        w3[1] = 'P';
                        w3[2] = 'I';
                        w3[3] = 'R';
                        w3[4] = 'I';
                        w3[5] = (char)NumPart; NumPart++;
                        w3[6] = '4';
                        w3[7] = '0';
                        egais_hash1 = egais_hash;
                        // The first 72 characters of the hash, or all of it when it is shorter.
                        if (egais_hash.Length > 72) egais_hash1 = egais_hash.Substring(0, 72);
                        for (int i = 8; i < 8 + egais_hash1.Length; i++)
                        {
                            w3[i] = egais_hash1[i - 8];
                        }
                        t2 = 8 + egais_hash1.Length;
                        w3[t2] = (char)0x1C;
                        w3[t2 + 1] = '1';
                        w3[t2 + 2] = (char)0x1C;
                        w3[t2 + 3] = (char)0x03;//ETX
                        xor = (byte)w3[1];
                        for (int i = 2; i < t2 + 4; i++) xor = (byte)(xor ^ w3[i]);
                        hex = xor.ToString("X2");
                        w3[t2 + 4] = hex[0];
                        w3[t2 + 5] = hex[1];
                        port.Write(w3, 0, t2 + 6);

                        cnt_chars2 = 0;
                        s = "";
                        while (true)
                        {
                            port.Read(rchar, 0, 1);
                            if (rchar[0] == Convert.ToChar(0x03))
                            {
                                s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                                break;
                            }
                            s += rchar[0].ToString();
                            cnt_chars2++;
                            if (cnt_chars2 > 100)
                            {
                                break;
                            }
                        }

                        FConst.log(s);
                    }

                    // For a hash of exactly 128 characters, the second chunk is characters 72–127.
                    // A shorter hash sends its remainder, and a longer one only characters 72–143,
                    // so anything past 144 is not printed. A 200-character hash prints 72 plus 72
                    // and drops the last 56.
                    if (egais_hash.Length > 72)
                    {
                        w3 = new char[500];
                        w3[0] = (char)0x02;//STX
                        w3[1] = 'P';
                        w3[2] = 'I';
                        w3[3] = 'R';
                        w3[4] = 'I';
                        w3[5] = (char)NumPart; NumPart++;
                        w3[6] = '4';
                        w3[7] = '0';
                        egais_hash1 = "";
                        if (egais_hash.Length == 128) egais_hash1 = egais_hash.Substring(72, 56);
                        else if (egais_hash.Length < 128) egais_hash1 = egais_hash.Substring(72, egais_hash.Length - 72);
                        else if (egais_hash.Length > 128) egais_hash1 = egais_hash.Substring(72, 72);
                        for (int i = 8; i < 8 + egais_hash1.Length; i++)
                        {
                            w3[i] = egais_hash1[i - 8];
                        }
                        t2 = 8 + egais_hash1.Length;
                        w3[t2] = (char)0x1C;
                        w3[t2 + 1] = '1';
                        w3[t2 + 2] = (char)0x1C;
                        w3[t2 + 3] = (char)0x03;//ETX
                        xor = (byte)w3[1];
                        for (int i = 2; i < t2 + 4; i++) xor = (byte)(xor ^ w3[i]);
                        hex = xor.ToString("X2");
                        w3[t2 + 4] = hex[0];
                        w3[t2 + 5] = hex[1];
                        port.Write(w3, 0, t2 + 6);

                        cnt_chars2 = 0;
                        s = "";
                        while (true)
                        {
                            port.Read(rchar, 0, 1);
                            if (rchar[0] == Convert.ToChar(0x03))
                            {
                                s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                                break;
                            }
                            s += rchar[0].ToString();
                            cnt_chars2++;
                            if (cnt_chars2 > 100)
                            {
                                break;
                            }
                        }

                        FConst.log(s);
                    }

                    // One bare line feed after the hash lines.
                    port.Write(line_feed, 0, 1);

                    // Closes the second document with the same "31" frame and field '0' as the
                    // receipt. Its reply becomes the s that err_egais is mapped from.
                    s4 = "";
                    s4 += "\u0002";//STX
                    s4 += "PIRI";
                    s4 += ((char)NumPart).ToString();
                    NumPart++;
                    s4 += "31";
                    s4 += "0";
                    s4 += (char)0x1C;
                    s4 += "\u0003";//ETX
                    xor = (byte)s4[1];
                    for (int i = 2; i < s4.Length; i++) xor = (byte)(xor ^ s4[i]);
                    hex = xor.ToString("X2");
                    s4 += hex;
                    port.Write(s4.ToCharArray(), 0, s4.Length);

                    cnt_chars2 = 0;
                    s = "";
                    while (true)
                    {
                        port.Read(rchar, 0, 1);
                        if (rchar[0] == Convert.ToChar(0x03))
                        {
                            s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                            break;
                        }
                        s += rchar[0].ToString();
                        cnt_chars2++;
                        if (cnt_chars2 > 100)
                        {
                            break;
                        }
                    }
                    FConst.log(s);
                }

                // err_egais comes from the last reply read. That is this second closing frame when
                // egais_url was set, and the receipt's own closing reply otherwise.
                if (s.Substring(4, 2) == "00") err_egais = "Ошибок нет";
                else if (s.Substring(4, 2) == "01") err_egais = "Функция невыполнима в данном режиме";
                else if (s.Substring(4, 2) == "02") err_egais = "Неверный номер функции";
                else if (s.Substring(4, 2) == "03") err_egais = "Некорректный формат команды";
                else if (s.Substring(4, 2) == "05") err_egais = "Таймаут при передаче информации";
                else if (s.Substring(4, 2) == "07") err_egais = "Ошибка контрольной суммы, сообщите разработчику";
                else if (s.Substring(4, 2) == "09") err_egais = "Принтер не готов";
                else if (s.Substring(4, 2) == "08") err_egais = "Конец бумаги";
                else if (s.Substring(4, 2) == "0A") err_egais = "Смена больше 24 часов";
                else if (s.Substring(4, 2) == "0B") err_egais = "Разница во времени больше 8 минут";
                else err_egais = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";
            }

            // For example, a successful sale with a URL returns the no-error text, a space and the
            // no-error text again.
            return err_conn + " " + err_egais;
        }

        /// <summary>
        /// Sends command "20" with one empty field ended by FS and returns the message for the
        /// reply code.
        /// </summary>
        public static string xreport(SerialPort port)
        {
            if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            // 12 characters: FS at 8, ETX at 9, and the checksum at 10 and 11.
            char[] w = new char[12];
            w[0] = (char)0x02;//STX
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '#';
            w[6] = '2';
            w[7] = '0';
            w[8] = (char)0x1C;
            w[9] = (char)0x03;//ETX
            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[10] = hex[0];
            w[11] = hex[1];

            port.Write(w, 0, w.Length);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            FConst.log(s);

            string err_xreport = "";
            if (s.Substring(4, 2) == "00") err_xreport = "Ошибок нет";
            else if (s.Substring(4, 2) == "01") err_xreport = "Функция невыполнима в данном режиме";
            else if (s.Substring(4, 2) == "02") err_xreport = "Неверный номер функции";
            else if (s.Substring(4, 2) == "03") err_xreport = "Некорректный формат команды";
            else if (s.Substring(4, 2) == "05") err_xreport = "Таймаут при передаче информации";
            else if (s.Substring(4, 2) == "07") err_xreport = "Ошибка контрольной суммы, сообщите разработчику";
            else if (s.Substring(4, 2) == "09") err_xreport = "Принтер не готов";
            else if (s.Substring(4, 2) == "08") err_xreport = "Конец бумаги";
            else if (s.Substring(4, 2) == "0A") err_xreport = "Смена больше 24 часов";
            else if (s.Substring(4, 2) == "0B") err_xreport = "Разница во времени больше 8 минут";
            else err_xreport = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";

            return err_xreport;
        }

        /// <summary>
        /// Sends command "21" with the fields ADMIN and '3' and returns the message for the reply
        /// code. Its NUM is the fixed '#', as in the other single-frame commands.
        /// </summary>
        public static string zreport(SerialPort port)
        {
            if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";
            // 19 characters: ADMIN at 8–12, FS at 13, '3' at 14, FS at 15, ETX at 16, and the
            // checksum at 17 and 18.
            char[] w = new char[19];
            w[0] = (char)0x02;//STX
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '#';
            w[6] = '2';
            w[7] = '1';
            w[8] = 'A';
            w[9] = 'D';
            w[10] = 'M';
            w[11] = 'I';
            w[12] = 'N';
            w[13] = (char)0x1C;
            w[14] = '3';
            w[15] = (char)0x1C;
            w[16] = (char)0x03;//ETX

            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[17] = hex[0];
            w[18] = hex[1];

            port.Write(w, 0, w.Length);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            FConst.log(s);
            string err_zreport = "";
            if (s.Substring(4, 2) == "00") err_zreport = "Ошибок нет";
            else if (s.Substring(4, 2) == "01") err_zreport = "Функция невыполнима в данном режиме";
            else if (s.Substring(4, 2) == "02") err_zreport = "Неверный номер функции";
            else if (s.Substring(4, 2) == "03") err_zreport = "Некорректный формат команды";
            else if (s.Substring(4, 2) == "05") err_zreport = "Таймаут при передаче информации";
            else if (s.Substring(4, 2) == "07") err_zreport = "Ошибка контрольной суммы, сообщите разработчику";
            else if (s.Substring(4, 2) == "09") err_zreport = "Принтер не готов";
            else if (s.Substring(4, 2) == "08") err_zreport = "Конец бумаги";
            else if (s.Substring(4, 2) == "0A") err_zreport = "Смена больше 24 часов";
            else if (s.Substring(4, 2) == "0B") err_zreport = "Разница во времени больше 8 минут";
            else err_zreport = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";

            return err_zreport;
        }

        public static string continuePrint(SerialPort port)
        {
            return "Ошибок нет - команда не реализована";
        }

        /// <summary>
        /// Sends command "32" with no fields and maps the reply code to a message.
        /// </summary>
        public static string cancel(SerialPort port)
        {
            if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            char[] w = new char[11];
            w[0] = (char)0x02;
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '#';
            w[6] = '3';
            w[7] = '2';
            w[8] = (char)0x03;
            // Worked checksum: P 0x50 ^ I 0x49 = 0x19, ^ R 0x52 = 0x4B, ^ I 0x49 = 0x02, ^ '#'
            // 0x23 = 0x21, ^ '3' 0x33 = 0x12, ^ '2' 0x32 = 0x20, and ^ ETX 0x03 = 0x23. So '2' and
            // '3' go to indexes 9 and 10.
            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[9] = hex[0];
            w[10] = hex[1];
            port.Write(w, 0, w.Length);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            while (true)
            {
                port.Read(rchar, 0, 1);
                if (rchar[0] == Convert.ToChar(0x03))
                {
                    s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                    break;
                }
                s += rchar[0].ToString();
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;
                }
            }
            // Here the raw reply goes neither to FConst.log nor to debug.txt before its code is
            // mapped.
            string err_cancel = "";
            if (s.Substring(4, 2) == "00") err_cancel = "Ошибок нет";
            else if (s.Substring(4, 2) == "01") err_cancel = "Функция невыполнима в данном режиме";
            else if (s.Substring(4, 2) == "02") err_cancel = "Неверный номер функции";
            else if (s.Substring(4, 2) == "03") err_cancel = "Некорректный формат команды";
            else if (s.Substring(4, 2) == "05") err_cancel = "Таймаут при передаче информации";
            else if (s.Substring(4, 2) == "07") err_cancel = "Ошибка контрольной суммы, сообщите разработчику";
            else if (s.Substring(4, 2) == "09") err_cancel = "Принтер не готов";
            else if (s.Substring(4, 2) == "08") err_cancel = "Конец бумаги";
            else if (s.Substring(4, 2) == "0A") err_cancel = "Смена больше 24 часов";
            else if (s.Substring(4, 2) == "0B") err_cancel = "Разница во времени больше 8 минут";
            else err_cancel = "Ошибка " + s.Substring(4, 2) + " сообщите разработчику";


            return err_cancel;
        }

        /// <summary>
        /// Sends command "00" and reads the first three 0x1C-separated fields of the reply as
        /// decimal numbers holding flags. It returns the text for each set flag joined in bit
        /// order, or a fixed fallback text when no flag is set.
        /// </summary>
        public static string status(SerialPort port)
        {
            if (check_conn(port) == false) return "Нет связи. Перезапустите кассовый аппарат, затем переподключите ККТ в разделе Касса";

            char[] w = new char[11];
            w[0] = (char)0x02;
            w[1] = 'P';
            w[2] = 'I';
            w[3] = 'R';
            w[4] = 'I';
            w[5] = '#';
            w[6] = '0';
            w[7] = '0';
            w[8] = (char)0x03;
            byte xor = (byte)w[1];
            for (int cnt = 2; cnt < w.Length - 2; cnt++) xor = (byte)(xor ^ w[cnt]);
            string hex = xor.ToString("X2");
            w[9] = hex[0];
            w[10] = hex[1];
            port.Write(w, 0, w.Length);

            char[] rchar = new char[1];
            int cnt_chars2 = 0;
            string s = "";
            string status1 = "";
            string status2 = "";
            string status3 = "";
            // field_number starts at 1 and advances on each FS after the header, so the first
            // three fields fill status1 to status3. Any further fields are read and ignored.
            int field_number = 1;
            while (true)
            {
                port.Read(rchar, 0, 1);
                // The first six characters, indexes 0–5, are consumed but neither parsed nor added
                // to s. An ETX among them would not end the loop.
                if (cnt_chars2 >= 6)
                {
                    if (rchar[0] == Convert.ToChar(0x03))
                    {
                        s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString(); port.Read(rchar, 0, 1); s += rchar[0].ToString();
                        break;
                    }
                    else
                    {
                        if (rchar[0] == 0x1C)
                        {
                            field_number++;
                        }
                        else
                        {
                            if (field_number == 1) status1 += rchar[0].ToString();
                            if (field_number == 2) status2 += rchar[0].ToString();
                            if (field_number == 3) status3 += rchar[0].ToString();
                        }
                    }
                    // s collects a readable trace. Characters above 32 are followed by a space,
                    // and spaces and control characters appear as two hex digits in brackets, so
                    // FS shows as "[1C] " and a space as "[20] ".
                    if ((byte)rchar[0] > 32) s += rchar[0].ToString() + " "; else s += "[" + ((byte)rchar[0]).ToString("X2") + "] ";

                }
                // The 101-character cap counts the skipped header characters too.
                cnt_chars2++;
                if (cnt_chars2 > 100)
                {
                    break;


                }
            }
            // int.Parse needs each field to be a decimal number. An empty field, for example when
            // the reply has fewer than three fields, throws FormatException.
            int status_int1 = int.Parse(status1);
            string status_string1 = "";
            // One bit test per flag. A status1 of "9" (binary 1001) sets bits 1 and 8 and yields
            // their two texts in that order, each ending in a space.
            if ((status_int1 & 1) > 0) status_string1 += "неверная контрольная сумма ";
            if ((status_int1 & 2) > 0) status_string1 += "неверная контрольная сумма в конфигурации ";
            if ((status_int1 & 4) > 0) status_string1 += "ошибка интерфейса с ФП ";
            if ((status_int1 & 8) > 0) status_string1 += "неверная контрольная сумма фискальной памяти ";
            if ((status_int1 & 16) > 0) status_string1 += "ошибка записи в фискальную память ";
            if ((status_int1 & 32) > 0) status_string1 += "фискальный модуль не авторизован ";
            if ((status_int1 & 64) > 0) status_string1 += "фатальная ошибка эклз ";
            if ((status_int1 & 128) > 0) status_string1 += "расхождение данных ФП и ЭКЛЗ ";
            if ((status_int1 & 256) > 0) status_string1 += "SD карта отсутствует или неисправна ";

            int status_int2 = int.Parse(status2);
            string status_string2 = "";
            // The second field is decoded the same way. For example, "12" sets bits 4 and 8 and
            // yields the text for 4, then the text for 8.
            if ((status_int2 & 1) > 0) status_string2 += "не была вызвана функция Начало работы ";
            if ((status_int2 & 2) > 0) status_string2 += "нефискальный режим ";
            if ((status_int2 & 4) > 0) status_string2 += "смена открыта ";
            if ((status_int2 & 8) > 0) status_string2 += "смена больше 24 часов ";
            if ((status_int2 & 16) > 0) status_string2 += "архив эклз закрыт ";
            if ((status_int2 & 32) > 0) status_string2 += "эклз не активирована ";
            if ((status_int2 & 64) > 0) status_string2 += "нет памяти для закрытия смены в ФП ";
            if ((status_int2 & 128) > 0) status_string2 += "был введен неверный пароль доступа к ФП ";
            if ((status_int2 & 256) > 0) status_string2 += "не было завершено закрытие смены, повторите операцию ";

            int status_int3 = int.Parse(status3);
            string status_string3 = "";
            // Any positive third field adds one fixed text, whatever its value.
            if (status_int3 > 0) status_string3 = "документ не закрыт ";

            // Only when all three parts are empty does the fallback replace them. Otherwise the
            // result ends with the space carried by the last flag text.
            if ((status_string1 + status_string2 + status_string3).Trim() == "") status_string1 = "смена не открыта";
            return status_string1 + status_string2 + status_string3;
        }

    }

}
