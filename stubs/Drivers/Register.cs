// Stand-in register shared by the stand-ins in stubs/ (see README): no device, only the state
// that the program reads back (shift, one document at a time, the sums) and a paper tape that
// prints each line on Console.Out, or on the writer in Tape.
using System;
using System.Globalization;
using System.IO;

namespace Stubs
{
    internal class Register
    {
        public const string NoErrors = "Ошибок нет";

        public TextWriter Tape;
        public bool Shift;
        public bool Document;
        public int DocumentType;
        public decimal Total;
        public decimal ShiftSales;
        public int Receipts;

        public void Print(string line)
        {
            (Tape ?? Console.Out).WriteLine(line);
        }

        public static string Money(decimal sum)
        {
            return sum.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each command below returns null when done, or the register's error text.
        /// </summary>
        public string OpenShift()
        {
            if (Shift) return "Смена уже открыта";
            Shift = true;
            ShiftSales = 0;
            Print("ОТКРЫТИЕ СМЕНЫ");
            return null;
        }

        /// <summary>
        /// Type 1 is a service document, 2 a sale and 3 a return.
        /// </summary>
        public string OpenDocument(int type)
        {
            if (Document) return "Документ уже открыт";
            Document = true;
            DocumentType = type;
            Total = 0;
            Print(type == 1 ? "СЕРВИСНЫЙ ДОКУМЕНТ" : type == 3 ? "КАССОВЫЙ ЧЕК. ВОЗВРАТ ПРИХОДА" : "КАССОВЫЙ ЧЕК. ПРИХОД");
            return null;
        }

        public string Item(string name, decimal price, decimal quantity)
        {
            if (!Document) return "Документ не открыт";
            Total += price * quantity;
            Print(name);
            Print(quantity.ToString(CultureInfo.InvariantCulture) + " x " + Money(price) + " = " + Money(price * quantity));
            return null;
        }

        public string SubTotal()
        {
            if (!Document) return "Документ не открыт";
            Print("ПОДИТОГ " + Money(Total));
            return null;
        }

        public string Close(decimal paid)
        {
            if (!Document) return "Документ не открыт";
            if (DocumentType == 1)
            {
                Document = false;
                return null;
            }
            if (paid < Total) return "Сумма оплаты " + Money(paid) + " меньше итога чека " + Money(Total);
            Print("ИТОГ " + Money(Total));
            Print("НАЛИЧНЫМИ " + Money(paid));
            if (paid > Total) Print("СДАЧА " + Money(paid - Total));
            ShiftSales += Total;
            Receipts++;
            Document = false;
            return null;
        }

        public string Cancel()
        {
            if (!Document) return "Документ не открыт";
            Document = false;
            Print("ДОКУМЕНТ АННУЛИРОВАН");
            return null;
        }

        public string Report(bool z)
        {
            if (z && !Shift) return "Смена закрыта";
            Print(z ? "Z-ОТЧЕТ" : "X-ОТЧЕТ");
            Print("ПРОДАЖИ ЗА СМЕНУ " + Money(ShiftSales));
            if (z)
            {
                Print("СМЕНА ЗАКРЫТА");
                Shift = false;
            }
            return null;
        }

        /// <summary>
        /// Prints a fiscal tag with its name, as the customer's e-mail or the cashier's INN; an
        /// empty value prints nothing.
        /// </summary>
        public void Tag(int tag, string value)
        {
            if (value == "") return;
            if (tag == 1008) Print("ЭЛ. АДР. ПОКУПАТЕЛЯ: " + value);
            else if (tag == 1021) Print("КАССИР: " + value);
            else if (tag == 1203) Print("ИНН КАССИРА: " + value);
            else Print("ТЕГ " + tag + ": " + value);
        }

        public void Barcode(string data)
        {
            Print("[QR] " + data);
        }

        public void Cut()
        {
            Print("------------ отрез ------------");
        }
    }
}
