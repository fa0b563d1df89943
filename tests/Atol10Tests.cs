/*
 * Runs a whole shift on the Атол register with the newer driver through the HTTP commands, from
 * init through a refused empty list, a sale and both reports, checking each answer and what
 * reaches the tape.
 */
using Xunit;

namespace KKT.Tests
{
    public class Atol10Tests
    {
        [Fact]
        public void Jobs_over_http()
        {
            Kkt.Use("7");
            Kkt.StartTape();
            Assert.Equal("Ошибок нет", Kkt.Get("/kkt/init"));
            Assert.Equal("Режим выбора", Kkt.Get("/kkt/status"));
            // The Cyrillic cashier name is percent-escaped for the URL path; the repeated start
            // below sends it unescaped.
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/start;1;" + System.Uri.EscapeDataString("Иванов")));
            Assert.Contains("КАССИР: Иванов", Kkt.Tape);
            Assert.Equal("Смена уже открыта" + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));
            Assert.Equal("Команды регистрации (0)", Kkt.Get("/kkt/status"));

            // An empty list is found with the receipt already open; it stays open until cancelled.
            Assert.Equal("Product list is empty" + Kkt.Tail, Kkt.Get(Kkt.Print("150.50", "")));
            Assert.Equal("Команды регистрации (1)", Kkt.Get("/kkt/status"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));

            // A full sale answers two results joined by a space.
            Assert.Equal("Ошибок нет Ошибок нет" + Kkt.Tail, Kkt.Get(Kkt.Print("150.50", Kkt.Products)));
            string tape = Kkt.Tape;
            Kkt.AssertReceipt(tape);
            Assert.Contains("ИНН 7701234567    КПП: 770101001", tape);
            Assert.Contains(Kkt.Hash, tape);

            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/xreport;1"));
            Assert.Contains("X-ОТЧЕТ", Kkt.Tape);
            // The sale already closed its receipt, so there is nothing left to cancel.
            Assert.Equal("Документ не открыт" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/continue;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
            Assert.Equal("Режим выбора", Kkt.Get("/kkt/status"));
            // The first Z report closed the shift, so a second one is refused.
            Assert.Equal("Смена закрыта" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
        }
    }
}
