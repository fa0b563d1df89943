// Stand-in for the Атол register and its driver 10 (Atol.Drivers10.Fptr, used by Atol10.cs and
// Form1, see README): setParam collects the values of the current command, each command acts on
// the stand-in register in Register.cs with them and then clears them; methods answer 0 or -1
// with the text in errorDescription.
using System;
using System.Collections.Generic;
using Stubs;

namespace Atol.Drivers10.Fptr
{
    public interface IFptr
    {
        void setSingleSetting(string key, string value);
        int applySingleSettings();
        int open();
        int close();
        bool isOpened();
        void setParam(int param, object value);
        uint getParamInt(int param);
        string errorDescription();
        int queryData();
        int operatorLogin();
        int openShift();
        int checkDocumentClosed();
        int openReceipt();
        int registration();
        int printText();
        int printBarcode();
        int closeReceipt();
        int cancelReceipt();
        int continuePrint();
        int report();
        string version();
    }

    public class Fptr : IFptr
    {
        Register register = new Register();
        Dictionary<string, string> settings = new Dictionary<string, string>();
        Dictionary<string, string> applied = new Dictionary<string, string>();
        Dictionary<int, object> input = new Dictionary<int, object>();
        Dictionary<int, uint> output = new Dictionary<int, uint>();
        bool opened;
        string cashier = "";
        string cashier_inn = "";
        int code;
        string description = Register.NoErrors;

        int Done(string error)
        {
            input.Clear();
            code = error == null ? 0 : -1;
            description = error ?? Register.NoErrors;
            return code;
        }

        string Str(int param)
        {
            return input.ContainsKey(param) ? Convert.ToString(input[param]) : "";
        }

        decimal Num(int param)
        {
            return input.ContainsKey(param) ? Convert.ToDecimal(input[param]) : 0;
        }

        public void setSingleSetting(string key, string value) { settings[key] = value; }
        public int applySingleSettings() { applied = new Dictionary<string, string>(settings); return Done(null); }
        public void setParam(int param, object value) { input[param] = value; }
        public uint getParamInt(int param) => output.ContainsKey(param) ? output[param] : 0;
        public bool isOpened() => opened;
        public string errorDescription() => description;
        public int checkDocumentClosed() => code;
        public string version() => GetType().Assembly.GetName().Version.ToString();

        /// <summary>
        /// Connects when a port is set in the applied settings.
        /// </summary>
        public int open()
        {
            opened = applied.ContainsKey("ComFile") && applied["ComFile"] != "";
            return Done(opened ? null : "Нет связи с ККТ: порт не задан");
        }

        public int close() { opened = false; return Done(null); }

        /// <summary>
        /// The short status (data type 0): mode 1 (registration) while a shift or a receipt is
        /// open, else 0; sub-mode 1 while a receipt is open.
        /// </summary>
        public int queryData()
        {
            output[65547] = (uint)(register.Shift || register.Document ? 1 : 0);
            output[65596] = (uint)(register.Document ? 1 : 0);
            return Done(null);
        }

        public int operatorLogin()
        {
            cashier = Str(1021);
            cashier_inn = Str(1203);
            return Done(null);
        }

        public int openShift()
        {
            string error = register.OpenShift();
            if (error == null) register.Tag(1021, Str(1021));
            if (error == null) register.Tag(1203, Str(1203));
            return Done(error);
        }

        /// <summary>
        /// Prints the cashier of the last operatorLogin and the customer's e-mail under the title.
        /// </summary>
        public int openReceipt()
        {
            string email = Str(1008);
            string error = register.OpenDocument(Num(65545) == 2 ? 3 : 2);
            if (error == null)
            {
                register.Tag(1021, cashier);
                register.Tag(1203, cashier_inn);
                register.Tag(1008, email);
            }
            return Done(error);
        }

        public int registration() => Done(register.Item(Str(65631), Num(65632), Num(65633)));
        public int printText() { register.Print(Str(65536)); return Done(null); }
        public int printBarcode() { register.Barcode(Str(65576)); return Done(null); }

        /// <summary>
        /// With no payment registered the receipt is paid in cash in full.
        /// </summary>
        public int closeReceipt() => Done(register.Close(register.Total));

        public int cancelReceipt() => Done(register.Cancel());
        public int continuePrint() => Done(null);

        /// <summary>
        /// Report type 0 is the Z report, which closes the shift; any other type prints an X report.
        /// </summary>
        public int report() => Done(register.Report(Num(65546) == 0));
    }
}
