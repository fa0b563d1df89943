/*
 * Runs a whole shift on the Штрих register through the HTTP commands, including a payment short of
 * the total, and checks what reaches the tape.
 */
using Xunit;

namespace KKT.Tests
{
    public class ShtrihTests
    {
        [Fact]
        public void Jobs_over_http()
        {
            Kkt.Use("4");
            Kkt.StartTape();
            Assert.Equal("Ошибок нет", Kkt.Get("/kkt/init"));
            Assert.Equal("Закрытая смена", Kkt.Get("/kkt/status"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));
            Assert.Equal("Смена уже открыта" + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));
            // With the shift open, status answers "Ошибок нет" rather than a mode name.
            Assert.Equal("Ошибок нет", Kkt.Get("/kkt/status"));

            // A payment short of the total leaves the check open until it is cancelled.
            Assert.StartsWith("Сумма оплаты 100.00 меньше итога чека 150.50", Kkt.Get(Kkt.Print("100.00", Kkt.Products)));
            Assert.Equal("Открытый документ", Kkt.Get("/kkt/status"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));

            Assert.Equal("Ошибок нет Ошибок нет" + Kkt.Tail, Kkt.Get(Kkt.Print("150.50", Kkt.Products)));
            string tape = Kkt.Tape;
            Kkt.AssertReceipt(tape);
            Assert.Contains("КАССИР: Иванов", tape);
            Assert.Contains("ИНН: 7701234567   КПП: 770101001", tape);
            // Only a 32-character part of the URL and of the hash is looked for on the tape.
            Assert.Contains(Kkt.Url.Substring(32, 32), tape);
            Assert.Contains(Kkt.Hash.Substring(96, 32), tape);
            // A cut mark must appear on the tape after the receipt.
            Assert.Contains("отрез", tape);

            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/xreport;1"));
            Assert.Contains("ПРОДАЖИ ЗА СМЕНУ 150.50", Kkt.Tape);
            // The sale closed its check, so cancel finds no document.
            Assert.Equal("Документ не открыт" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/continue;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
            Assert.Equal("Закрытая смена", Kkt.Get("/kkt/status"));
            // The Z report closed the shift, so the second is refused.
            Assert.Equal("Смена закрыта" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
        }
    }
}
