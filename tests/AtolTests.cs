/*
 * Drives the older Атол driver, FConst.fr_atol, once through the form's buttons and once by direct
 * calls. In both tests the driver object is built and configured by Connect rather than by
 * Atol.init.
 */
using System.Windows.Forms;
using FprnM1C;
using Xunit;

namespace KKT.Tests
{
    public class AtolTests
    {
        /// <summary>
        /// Atol.init creates its driver through COM, which aborts Mono: the stand-in is handed in
        /// and configured by Atol.init2, as init does.
        /// </summary>
        static void Connect()
        {
            FConst.fr_atol = new FprnM8();
            Atol.init2("COM5", 9600, "7", 3000);
        }

        [Fact]
        public void Buttons_with_the_older_driver()
        {
            // The window is loaded with another device: Form1_Load would reach Atol.init.
            Kkt.Use("4");
            using (Window window = new Window())
            {
                Connect();
                FConst.dto10 = "false";
                // With dto10 at "false", choosing this device sends the buttons to the older
                // driver that Connect set up.
                window.Get<ComboBox>("devices").SelectedIndex = 6;
                Kkt.StartTape();
                // Status follows the register mode: selection before the shift, sale registration
                // after btnStart, then X-report and Z-report modes after each report.
                Assert.Equal("Режим выбора", window.Click("btnStatus"));
                Assert.Equal("Ошибок нет", window.Click("btnStart"));
                Assert.Equal("Режим регистрации продаж", window.Click("btnStatus"));
                // btnSale prints a fixed sample receipt: a customer e-mail, the cashier, one item
                // at 1.00 and a QR code, as the tape checks below show.
                Assert.Equal("Ошибок нет Ошибок нет", window.Click("btnSale"));
                string tape = Kkt.Tape;
                Assert.Contains("КАССОВЫЙ ЧЕК. ПРИХОД", tape);
                Assert.Contains("ЭЛ. АДР. ПОКУПАТЕЛЯ: receipts@shop.example", tape);
                Assert.Contains("КАССИР: Кассир", tape);
                Assert.Contains("Тестовый товар", tape);
                Assert.Contains("1 x 1.00 = 1.00", tape);
                Assert.Contains("[QR] http://www.shop.example", tape);
                // The sale closed its receipt, so cancel finds no document.
                Assert.Equal("Документ не открыт", window.Click("btnCancel"));
                Assert.Equal("Ошибок нет", window.Click("btnXReport"));
                Assert.Equal("Режим X-отчетов", window.Click("btnStatus"));
                Assert.Equal("Ошибок нет", window.Click("btnZReport"));
                Assert.Equal("Режим Z-отчетов", window.Click("btnStatus"));
                // The first Z report closed the shift, so the second is refused.
                Assert.Equal("Смена закрыта", window.Click("btnZReport"));
            }
        }

        [Fact]
        public void Sale_converts_price_and_quantity_and_needs_a_product_list()
        {
            Connect();
            Atol.start(FConst.fr_atol);
            Kkt.StartTape();
            // products_list entries read name::price::quantity, so "10.50" and "2.0000" become a
            // line of 2 x 10.50 and a cash payment of the 21.00 sum; the answer ends in a space.
            Assert.Equal("Ошибок нет ", Atol.sale(FConst.fr_atol, "21.00", "", "", products_list: "Товар::10.50::2.0000"));
            Assert.Contains("2 x 10.50 = 21.00", Kkt.Tape);
            Assert.Contains("НАЛИЧНЫМИ 21.00", Kkt.Tape);

            // Without products_list the sale is refused but leaves the receipt open, which is why
            // cancel then answers with no error.
            Assert.Equal("Product list is empty", Atol.sale(FConst.fr_atol, "1", "", ""));
            Assert.Equal("Ошибок нет", Atol.cancel(FConst.fr_atol));
        }
    }
}
