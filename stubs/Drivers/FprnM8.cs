// Stand-in for the older Атол register driver FprnM1C.FprnM8 (Atol.cs, see README): the
// properties carry each command's values, each command acts on the stand-in register in
// Register.cs and answers through its return value, ResultCode and ResultDescription.
using System.Collections.Generic;
using Stubs;

namespace FprnM1C
{
    public class FprnM8
    {
        Register register = new Register();
        List<KeyValuePair<int, string>> attributes = new List<KeyValuePair<int, string>>();
        bool enabled;
        int mode;
        decimal paid;

        public string Password { get; set; }
        public int Mode { get; set; }
        public bool TestMode { get; set; }
        public string Caption { get; set; }
        public int TaxTypeNumber { get; set; }
        public int CheckType { get; set; }
        public int AttrNumber { get; set; }
        public string AttrValue { get; set; }
        public int ItemType { get; set; }
        public int PaymentMode { get; set; }
        public string Name { get; set; }
        public double Price { get; set; }
        public double Quantity { get; set; }
        public int Department { get; set; }
        public double Summ { get; set; }
        public int TypeClose { get; set; }
        public int TextWrap { get; set; }
        public int Alignment { get; set; }
        public string Barcode { get; set; }
        public bool AutoSize { get; set; }
        public int Scale { get; set; }
        public bool BarcodeControlCode { get; set; }
        public int PrintPurpose { get; set; }
        public int PrintBarcodeText { get; set; }
        public int BarcodeType { get; set; }
        public int ReportType { get; set; }
        public int PortNumber { get; set; }
        public int BaudRate { get; set; }
        public int Model { get; set; }
        public int ResultCode { get; private set; }
        public string ResultDescription { get; private set; }

        public bool DeviceEnabled
        {
            get { return enabled; }
            set { enabled = value; Done(null); }
        }

        int Done(string error)
        {
            ResultCode = error == null ? 0 : -1;
            ResultDescription = error ?? Register.NoErrors;
            return ResultCode;
        }

        public int AddDevice() => Done(null);
        public int SetMode() { mode = Mode; return Done(null); }
        public int ResetMode() { mode = 0; return Done(null); }

        /// <summary>
        /// Mode reads back the mode last entered: 0 selection, 1 registration, 2 X and 3 Z reports.
        /// </summary>
        public int GetStatus() { Mode = mode; return Done(null); }

        public int OpenSession() => Done(register.OpenShift());
        public int NewDocument() { attributes.Clear(); paid = 0; return Done(null); }

        /// <summary>
        /// Attributes written before OpenCheck are printed in the check it opens.
        /// </summary>
        public int WriteAttribute()
        {
            attributes.Add(new KeyValuePair<int, string>(AttrNumber, AttrValue));
            return Done(null);
        }

        /// <summary>
        /// A check opens only in registration mode (1); CheckType 2 is a return.
        /// </summary>
        public int OpenCheck()
        {
            string error = mode == 1 ? register.OpenDocument(CheckType == 2 ? 3 : 2) : "Неверный режим " + mode;
            if (error == null) foreach (KeyValuePair<int, string> attribute in attributes) register.Tag(attribute.Key, attribute.Value);
            attributes.Clear();
            return Done(error);
        }

        public int Registration() => Done(register.Item(Name, (decimal)Price, (decimal)Quantity));

        public int Payment()
        {
            if (register.Document) paid += (decimal)Summ;
            return Done(register.Document ? null : "Документ не открыт");
        }

        public int CloseCheck() => Done(register.Close(paid));
        public int CancelCheck() => Done(register.Cancel());
        public int PrintString() { register.Print(Caption); return Done(null); }
        public int PrintBarcode() { register.Barcode(Barcode); return Done(null); }
        public int FullCut() { register.Cut(); return Done(null); }

        /// <summary>
        /// ReportType 1 is the Z report and needs mode 3; ReportType 2 is the X report and needs
        /// mode 2.
        /// </summary>
        public int Report()
        {
            int needed = ReportType == 1 ? 3 : 2;
            return Done(mode == needed ? register.Report(ReportType == 1) : "Неверный режим " + mode);
        }
    }
}
