/*
 * Runs a shift on the Меркурий register through the HTTP commands, then checks the status text
 * when the device id no longer matches the opened one.
 */
using MercuryCom;
using Xunit;

namespace KKT.Tests
{
    public class MercuryTests
    {
        /// <summary>
        /// Mercury.init creates its driver through COM, which Mono lacks: the stand-in is opened
        /// and handed in as init does.
        /// </summary>
        static void Connect()
        {
            // Port 5 makes Open hand back the id "COM5", which is stored in Mercury.idDevice for
            // later calls to pass.
            OfdFPDriver driver = new OfdFPDriver();
            driver.SetParameter("Port", 5);
            driver.Open(out Mercury.idDevice);
            FConst.fr_mercury = driver;
        }

        [Fact]
        public void Jobs_over_http()
        {
            Kkt.Use("2");
            Connect();
            Kkt.StartTape();
            Assert.Equal("Смена закрыта", Kkt.Get("/kkt/status"));
            // Unlike the other registers, a successful start here answers with a space before
            // Kkt.Tail.
            Assert.Equal("Ошибок нет " + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));
            Assert.Equal("Смена открыта", Kkt.Get("/kkt/status"));
            Assert.Equal("Смена уже открыта" + Kkt.Tail, Kkt.Get("/kkt/start;1;Иванов"));

            Assert.Equal("Ошибок нет Ошибок нет" + Kkt.Tail, Kkt.Get(Kkt.Print("150.50", Kkt.Products)));
            string tape = Kkt.Tape;
            Assert.Contains("КАССИР: Иванов", tape);
            Kkt.AssertItems(tape);
            Assert.Contains("ИНН: 7701234567          КПП: 770101001", tape);
            Assert.Contains("Касса: 2     Смена: 1", tape);
            Assert.Contains("[QR] " + Kkt.Url, tape);
            Assert.Contains(Kkt.Hash, tape);

            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/xreport;1"));
            Assert.Contains("ПРОДАЖИ ЗА СМЕНУ 150.50", Kkt.Tape);
            // Cancel answers with no error even with no receipt open, where the Атол and Штрих
            // tests get "Документ не открыт".
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/cancel;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/continue;1"));
            Assert.Equal("Ошибок нет" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
            Assert.Equal("Смена закрыта", Kkt.Get("/kkt/status"));
            Assert.Equal("Смена закрыта" + Kkt.Tail, Kkt.Get("/kkt/zreport;1"));
        }

        [Fact]
        public void Status_of_a_device_not_opened_is_its_raw_state()
        {
            Connect();
            // A different id fails the device check in every driver call, so GetCurrentStatus
            // returns state 0, which status reports as it stands.
            Mercury.idDevice = "COM9";
            Assert.Equal("Неверное состояние: 0", Mercury.status(FConst.fr_mercury));
        }
    }
}
