// Stand-in for the VIKI print 57 fiscal printer (Viki.cs, see README): reads the frames of
// Viki.cs on standard input, answers on standard output and prints its paper tape on standard
// error. socat joins it to a pseudo-terminal that the program opens as its serial port.
//
// A frame: STX, "PIRI", packet id, 2-character command, fields each ended by 0x1C, ETX, and 2 hex
// characters of the XOR of every byte from "P" through ETX. The answer: STX, the same id and
// command, a 2-character error code, data fields each ended by 0x1C, ETX, and its checksum.
// Error codes: 01 a command that doesn't fit the state, 02 an unknown command, 03 a frame it
// can't read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Stubs;

namespace VikiPrinter
{
    static class Program
    {
        static Stream input = Console.OpenStandardInput();
        static Stream output = Console.OpenStandardOutput();
        static Encoding cp866 = Encoding.GetEncoding(866);
        static Register register = new Register { Tape = Console.Error };
        static bool started;
        static decimal paid;

        static void Main()
        {
            int b;
            // Bytes outside a frame, such as the bare line feeds between frames, are skipped.
            while ((b = input.ReadByte()) >= 0)
                if (b == 0x02) Frame();
        }

        static void Frame()
        {
            List<byte> frame = new List<byte>();
            int b;
            while ((b = input.ReadByte()) >= 0 && b != 0x03) frame.Add((byte)b);
            if (b < 0) return;
            frame.Add(0x03);
            string checksum = "" + (char)input.ReadByte() + (char)input.ReadByte();
            byte xor = 0;
            foreach (byte x in frame) xor ^= x;

            char id = frame.Count > 5 ? (char)frame[4] : '?';
            string command = frame.Count > 7 ? Encoding.ASCII.GetString(frame.ToArray(), 5, 2) : "??";
            string error = "03";
            List<string> data = new List<string>();
            if (frame.Count > 7 && Encoding.ASCII.GetString(frame.ToArray(), 0, 4) == "PIRI" && checksum == xor.ToString("X2"))
            {
                // Fields are split on the bytes: code page 866 reads 0x1C as a graphic character.
                // The last field may end at ETX without its 0x1C.
                List<string> fields = new List<string>();
                int start = 7;
                for (int i = 7; i < frame.Count; i++)
                    if (frame[i] == 0x1C || i == frame.Count - 1)
                    {
                        fields.Add(cp866.GetString(frame.ToArray(), start, i - start));
                        start = i + 1;
                    }
                try
                {
                    error = Command(command, fields, data);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentOutOfRangeException)
                {
                    error = "03";
                }
            }
            Reply(id, command, error, error == "00" ? data : new List<string>());
        }

        static void Reply(char id, string command, string error, List<string> data)
        {
            string body = id + command + error;
            foreach (string field in data) body += field + '\u001C';
            body += '\u0003';
            byte xor = 0;
            foreach (char c in body) xor ^= (byte)c;
            byte[] bytes = Encoding.ASCII.GetBytes('\u0002' + body + xor.ToString("X2"));
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        static decimal Number(string text)
        {
            return decimal.Parse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs one command on the printer's state and returns its error code; the status command
        /// fills data.
        /// </summary>
        static string Command(string command, List<string> fields, List<string> data)
        {
            if (command == "00")
            {
                // Fatal flags, then the state flags (1: start of work not done, 4: shift open),
                // then the type of the open document (0: none).
                data.Add("0");
                data.Add(((started ? 0 : 1) | (register.Shift ? 4 : 0)).ToString());
                data.Add((register.Document ? register.DocumentType : 0).ToString());
                return "00";
            }
            if (command == "10")
            {
                started = true;
                register.Print("НАЧАЛО РАБОТЫ " + fields[0] + " " + fields[1]);
                return "00";
            }
            if (!started) return "01";
            string error;
            if (command == "23") error = register.OpenShift();
            else if (command == "21") error = register.Report(true);
            else if (command == "20") error = register.Report(false);
            else if (command == "30")
            {
                // The document type, then the cashier in the third field.
                paid = 0;
                error = register.OpenDocument(int.Parse(fields[0]));
                if (error == null) register.Tag(1021, fields[2]);
            }
            // An item: name, an empty field, quantity, price.
            else if (command == "42") error = register.Item(fields[0], Number(fields[3]), Number(fields[2]));
            else if (command == "44") error = register.SubTotal();
            else if (command == "47")
            {
                error = register.Document ? null : "Документ не открыт";
                if (error == null) paid += Number(fields[1]);
            }
            else if (command == "40" || command == "41")
            {
                error = register.Document ? null : "Документ не открыт";
                // Text in the first field; a barcode's data in the fifth.
                if (error == null && command == "40") register.Print(fields[0]);
                if (error == null && command == "41") register.Barcode(fields[4]);
            }
            else if (command == "31") error = register.Close(paid);
            else if (command == "32") error = register.Cancel();
            else return "02";
            if (error != null) register.Print("ОШИБКА: " + error);
            return error == null ? "00" : "01";
        }
    }
}
