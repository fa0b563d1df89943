// Stand-in for the Штрих-М register and its driver DrvFRLib.DrvFR (ShtrihFR.cs, Shtrih.cs, see
// README): each command acts on the stand-in register in Register.cs and answers through
// ResultCode and ResultCodeDescription.
using System;
using System.Collections.Generic;
using System.Text;
using Stubs;

namespace DrvFRLib
{
    /// <summary>
    /// Properties set before a command act as its arguments. Each command passes them to the shared
    /// Register, and Done turns the error text it returns (or null) into ResultCode, which is 0 or
    /// -1 on any error here, and into ResultCodeDescription. The status calls copy Register state
    /// into ECRMode and ContentsOfOperationRegister. LoadBlockData keeps hex blocks by number.
    /// Print2DBarcode joins those blocks from BarcodeStartBlockNumber up to the first missing
    /// number, decodes at most BarcodeDataLength bytes and prints them as ASCII text.
    /// </summary>
    public enum TBarcodeAlignment { baCenter }

    public class DrvFR
    {
        Register register = new Register();
        Dictionary<int, string> blocks = new Dictionary<int, string>();

        public bool Connected { get; private set; }
        public int ComNumber { get; set; }
        public int BaudRate { get; set; }
        public int Timeout { get; set; }
        public int Password { get; set; }
        public int ConnectionType { get; set; }
        public int ProtocolType { get; set; }
        public int ModelIndex { get; set; }
        public int CheckType { get; set; }
        public string CustomerEmail { get; set; }
        public int TagNumber { get; set; }
        public int TagType { get; set; }
        public string TagValueStr { get; set; }
        public string StringForPrinting { get; set; }
        public decimal Price { get; set; }
        public double Quantity { get; set; }
        public int Department { get; set; }
        public decimal Summ1 { get; set; }
        public bool CutType { get; set; }
        public string BarCode { get; set; }
        public int BarcodeType { get; set; }
        public int BarWidth { get; set; }
        public int LineNumber { get; set; }
        public int RegisterNumber { get; set; }
        public int BlockType { get; set; }
        public int BlockNumber { get; set; }
        public string BlockDataHex { get; set; }
        public int BarcodeDataLength { get; set; }
        public int BarcodeStartBlockNumber { get; set; }
        public int BarcodeParameter1 { get; set; }
        public int BarcodeParameter2 { get; set; }
        public int BarcodeParameter3 { get; set; }
        public int BarcodeParameter4 { get; set; }
        public int BarcodeParameter5 { get; set; }
        public TBarcodeAlignment BarcodeAlignment { get; set; }
        public int ContentsOfOperationRegister { get; private set; }
        public int ECRMode { get; private set; }
        public int ResultCode { get; private set; }
        public string ResultCodeDescription { get; private set; }

        int Done(string error)
        {
            ResultCode = error == null ? 0 : -1;
            ResultCodeDescription = error ?? Register.NoErrors;
            return ResultCode;
        }

        public int Connect() { Connected = true; return Done(null); }
        public int Disconnect() { Connected = false; return Done(null); }
        public int OpenSession() => Done(register.OpenShift());
        public int OpenCheck() => Done(register.OpenDocument(CheckType == 2 ? 3 : 2));
        public int FNSendCustomerEmail() { register.Tag(1008, CustomerEmail); return Done(null); }
        public int FNSendTag() { register.Tag(TagNumber, TagValueStr); return Done(null); }
        public int Sale() => Done(register.Item(StringForPrinting, Price, (decimal)Quantity));
        public int CheckSubTotal() => Done(register.SubTotal());
        public int CloseCheck() => Done(register.Close(Summ1));
        public int CancelCheck() => Done(register.Cancel());
        public int PrintReportWithoutCleaning() => Done(register.Report(false));
        public int PrintReportWithCleaning() => Done(register.Report(true));
        public int WaitForPrinting() => Done(null);
        public int ContinuePrint() => Done(null);
        public int PrintString() { register.Print(StringForPrinting); return Done(null); }
        public int FeedDocument() { register.Print(""); return Done(null); }
        public int CutCheck() { register.Cut(); return Done(null); }
        public int PrintBarcodeGraph() { register.Barcode(BarCode); return Done(null); }

        /// <summary>
        /// Mode 8 while a document is open, else 2 with the shift open and 4 with it closed.
        /// </summary>
        public int GetECRStatus()
        {
            ECRMode = register.Document ? 8 : register.Shift ? 2 : 4;
            return Done(null);
        }

        /// <summary>
        /// The stand-in counts one operation register, the receipts closed.
        /// </summary>
        public int GetOperationReg()
        {
            ContentsOfOperationRegister = register.Receipts;
            return Done(null);
        }

        public int LoadBlockData()
        {
            blocks[BlockNumber] = BlockDataHex;
            return Done(null);
        }

        /// <summary>
        /// Prints BarcodeDataLength bytes of the hex blocks loaded from BarcodeStartBlockNumber on.
        /// </summary>
        public int Print2DBarcode()
        {
            string hex = "";
            for (int i = BarcodeStartBlockNumber; blocks.ContainsKey(i); i++) hex += blocks[i];
            byte[] data = new byte[Math.Min(BarcodeDataLength, hex.Length / 2)];
            for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            register.Barcode(Encoding.ASCII.GetString(data));
            return Done(null);
        }
    }
}
