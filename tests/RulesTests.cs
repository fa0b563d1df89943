using Atol.Drivers10.Fptr;
using Xunit;

namespace KKT.Tests
{
    public class RulesTests
    {
        [Fact]
        public void Padding_keeps_long_text_and_hex_marks_non_ascii()
        {
            Assert.Equal("   ab", FConst.padd_left("ab", 5));
            Assert.Equal("ab   ", FConst.padd_right("ab", 5));
            Assert.Equal(" ab  ", FConst.padd_all("ab", 5));
            Assert.Equal("abcdef", FConst.padd_left("abcdef", 5));
            Assert.Equal("41423F", FConst.convert_to_16("ABЯ"));
        }

        [Fact]
        public void Registers_not_connected_answer_no_link()
        {
            FConst.fr_shtrihfr = null;
            FConst.fr_atol = null;
            FConst.fr_atol10 = new Fptr();
            Assert.Equal(Kkt.NoLink, ShtrihFR.status());
            Assert.Equal(Kkt.NoLink, Atol.xreport(null));
            Assert.Equal(Kkt.NoLink, Atol10.start("Иванов"));
            Assert.Equal(Kkt.NoLink, Viki.status(null));
        }

        [Fact]
        public void Shtrih_sells_the_whole_sum_when_no_products_are_listed()
        {
            ShtrihFR.init("COM5", 9600, 3000);
            Kkt.StartTape();
            Assert.Equal("Ошибок нет ", ShtrihFR.sale("99.90", "", ""));
            Assert.Contains("Товары\n1 x 99.90 = 99.90", Kkt.Tape);
        }
    }
}
