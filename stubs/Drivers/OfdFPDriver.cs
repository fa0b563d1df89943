// Stand-in for the Меркурий register and its driver MercuryCom.OfdFPDriver (Mercury.cs, see
// README): reads the XML documents it is handed and prints them on the stand-in register in
// Register.cs; each call answers true or false, with its text in GetLastError.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Stubs;

namespace MercuryCom
{
    /// <summary>
    /// Open turns the Port parameter into a device id such as "COM5", and every later call first
    /// checks its idDevice against that id. Done stores the error text for GetLastError and returns
    /// true only when there is no error. The shift and document counters live here: OpenShift
    /// raises the shift number, and a successful OpenShift, CloseShift or ProcessCheck raises the
    /// document number. ProcessCheck parses the CheckPackage XML, prints its positions and closes
    /// with Cash plus CashLessType1. On bad XML, a bad number or a Register error, it cancels any
    /// open document and leaves the counters unchanged.
    /// </summary>
    public class OfdFPDriver
    {
        Register register = new Register();
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        string id;
        string error = Register.NoErrors;
        int session;
        int document;

        bool Done(string err)
        {
            error = err ?? Register.NoErrors;
            return err == null;
        }

        string Device(string idDevice)
        {
            return id != null && idDevice == id ? null : "Устройство не открыто";
        }

        static decimal Number(XElement element, string attribute)
        {
            decimal value;
            string text = (string)element.Attribute(attribute) ?? "0";
            if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Неверное число " + attribute + "=\"" + text + "\"");
            return value;
        }

        public void SetParameter(string name, object value) { parameters[name] = value; }
        public void GetLastError(out string text) { text = error; }

        /// <summary>
        /// The device id handed out names the port; every later call must pass it.
        /// </summary>
        public bool Open(out string idDevice)
        {
            id = parameters.ContainsKey("Port") ? "COM" + parameters["Port"] : null;
            idDevice = id;
            return Done(id == null ? "Порт не задан" : null);
        }

        public bool OpenShift(string idDevice, string cashier, out int sessionNumber, out int documentNumber)
        {
            string err = Device(idDevice) ?? register.OpenShift();
            if (err == null)
            {
                session++;
                document++;
                register.Tag(1021, cashier);
                register.Print("СМЕНА № " + session);
            }
            sessionNumber = session;
            documentNumber = document;
            return Done(err);
        }

        public bool CloseShift(string idDevice, string cashier, out int sessionNumber, out int documentNumber)
        {
            string err = Device(idDevice) ?? register.Report(true);
            if (err == null) document++;
            sessionNumber = session;
            documentNumber = document;
            return Done(err);
        }

        public bool PrintXReport(string idDevice) => Done(Device(idDevice) ?? register.Report(false));

        /// <summary>
        /// receiptStatus is 2 with the shift open and 1 with it closed.
        /// </summary>
        public bool GetCurrentStatus(string idDevice, out int operation, out int sessionNumber, out int receiptStatus, out string stateResult)
        {
            string err = Device(idDevice);
            operation = 0;
            sessionNumber = session;
            receiptStatus = err != null ? 0 : register.Shift ? 2 : 1;
            stateResult = err ?? Register.NoErrors;
            return Done(err);
        }

        /// <summary>
        /// Prints the check of a CheckPackage: its FiscalString positions, then the payments of
        /// Payments (Cash and CashLessType1), which must cover the total.
        /// </summary>
        public bool ProcessCheck(string idDevice, string cashier, bool option, string xml, out int numberDocument, out int sessionNumber, out string checkSum, out string mac)
        {
            string err = Device(idDevice);
            checkSum = "";
            mac = "";
            try
            {
                XElement package = err == null ? XDocument.Parse(xml).Root : null;
                err = err ?? register.OpenDocument(2);
                if (err == null)
                {
                    register.Tag(1021, cashier);
                    foreach (XElement position in package.Element("Positions").Elements("FiscalString"))
                        err = err ?? register.Item((string)position.Attribute("Name"), Number(position, "Price"), Number(position, "Quantity"));
                    XElement payments = package.Element("Payments");
                    err = err ?? register.Close(Number(payments, "Cash") + Number(payments, "CashLessType1"));
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException)
            {
                err = ex.Message;
            }
            if (err != null && register.Document) register.Cancel();
            if (err == null)
            {
                document++;
                checkSum = Register.Money(register.Total);
                mac = ((uint)xml.GetHashCode()).ToString();
            }
            numberDocument = document;
            sessionNumber = session;
            return Done(err);
        }

        /// <summary>
        /// Prints a Document's TextString lines and Barcode codes in their order.
        /// </summary>
        public bool PrintTextDocument(string idDevice, string xml)
        {
            string err = Device(idDevice);
            try
            {
                if (err == null)
                    foreach (XElement position in XDocument.Parse(xml).Root.Element("Positions").Elements())
                    {
                        if (position.Name == "Barcode") register.Barcode((string)position.Attribute("Barcode"));
                        else register.Print((string)position.Attribute("Text"));
                    }
            }
            catch (XmlException ex)
            {
                err = ex.Message;
            }
            return Done(err);
        }
    }
}
