/*
 * Checks rules shared by the drivers: the padding and hex helpers, the no-link answer when a
 * register is absent or silent, amounts read whatever the thread culture, and Штрих's single item
 * line when no products are listed.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Atol.Drivers10.Fptr;
using DrvFRLib;
using FprnM1C;
using Xunit;

namespace KKT.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// An Атол register that no longer answers while its port stays open.
        /// </summary>
        class Silent : Fptr, IFptr
        {
            public new int queryData() { return -1; }
        }

        [Fact]
        public void Padding_keeps_long_text_and_hex_marks_non_ascii()
        {
            Assert.Equal("   ab", FConst.padd_left("ab", 5));
            Assert.Equal("ab   ", FConst.padd_right("ab", 5));
            // padd_all puts the odd space on the right: width 5 around "ab" gives one space before
            // and two after.
            Assert.Equal(" ab  ", FConst.padd_all("ab", 5));
            // Text longer than the width comes back whole, not cut.
            Assert.Equal("abcdef", FConst.padd_left("abcdef", 5));
            // Each character becomes two hex digits; Я, outside ASCII, comes out as 3F, the code
            // of "?".
            Assert.Equal("41423F", FConst.convert_to_16("ABЯ"));
        }

        [Fact]
        public void Registers_not_connected_answer_no_link()
        {
            // Drivers that are null, or a fresh Fptr that was never initialised, all answer
            // Kkt.NoLink.
            FConst.fr_shtrihfr = null;
            FConst.fr_atol = null;
            FConst.fr_atol10 = new Fptr();
            Assert.Equal(Kkt.NoLink, ShtrihFR.status());
            Assert.Equal(Kkt.NoLink, Atol.xreport(null));
            Assert.Equal(Kkt.NoLink, Atol10.start("Иванов"));
            Assert.Equal(Kkt.NoLink, Viki.status(null));

            FConst.fr_atol10 = new Silent();
            // init2 configures the silent register, so the sale meets a register that no longer
            // answers and reports no link.
            Atol10.init2("COM5", 9600, "7", 3000);
            Assert.Equal(Kkt.NoLink, Atol10.sale("150.50", "", "", products_list: Kkt.Products));
        }

        [Fact]
        public void Sales_read_amounts_in_a_point_decimal_culture_too()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture uses a point as decimal separator, and the four sales must
            // still read 150.50 the same way; finally puts the old culture back for the tests that
            // follow.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Kkt.StartTape();
                Atol10.init("COM5", 9600, "7", 3000);
                Assert.Equal("Ошибок нет ", Atol10.sale("150.50", "", "", products_list: Kkt.Products));
                ShtrihFR.init("COM5", 9600, 3000);
                Assert.Equal("Ошибок нет ", ShtrihFR.sale("150.50", "", "", products_list: Kkt.Products));
                FConst.fr_atol = new FprnM8();
                Atol.init2("COM5", 9600, "7", 3000);
                Assert.Equal("Ошибок нет ", Atol.sale(FConst.fr_atol, "150.50", "", "", products_list: Kkt.Products));
                DrvFR shtrih = new DrvFR();
                shtrih.Connect();
                // Shtrih.sale works on a check that is already open, and it answers without the
                // trailing space the others add.
                shtrih.OpenCheck();
                Assert.Equal("Ошибок нет", Shtrih.sale(shtrih, "150.50", "", "", products_list: Kkt.Products));
                // Each of the four sales prints one "ИТОГ 150.50" line on the shared tape.
                Assert.Equal(4, Regex.Matches(Kkt.Tape, "^ИТОГ 150.50$", RegexOptions.Multiline).Count);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Shtrih_sells_the_whole_sum_when_no_products_are_listed()
        {
            ShtrihFR.init("COM5", 9600, 3000);
            Kkt.StartTape();
            // With no products_list, the whole 99.90 is sold as one item under "Товары".
            Assert.Equal("Ошибок нет ", ShtrihFR.sale("99.90", "", ""));
            Assert.Contains("Товары\n1 x 99.90 = 99.90", Kkt.Tape);
        }
    }
}
