/*
 * Checks regrading on the second register. One alcocode is chosen as the shortage and another as
 * the surplus, and both acts are sent. Polling runs until the placement status is final, and new
 * rests show the quantity moved from the first alcocode to the second.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Пересорт_2_регистр_tests
    {
        [Fact]
        public void Пара_списывается_и_ставится()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Пересорт_2_регистр окно = Перенос_на_2й_регистр_tests.Открыть<Пересорт_2_регистр>();
            Среда.UI(() =>
            {
                ComboBox недостача = (ComboBox)окно.Controls.Find("comboBox1", true).Single();
                ComboBox излишек = (ComboBox)окно.Controls.Find("comboBox2", true).Single();
                // Items are matched by their leading alcocode. FindIndex gives -1 on no match,
                // which leaves nothing selected.
                недостача.SelectedIndex = недостача.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("0300000000012345007"));
                излишек.SelectedIndex = излишек.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("0300000000012345001"));
            });
            Перенос_на_2й_регистр_tests.Нажать(окно, "button1_Click");
            Перенос_на_2й_регистр_tests.Нажать(окно, "button2_Click");
            // Polling watches Статус_постановка instead of the default Статус column.
            Среда.Опрос_до_финала("Peresort", "Статус_постановка");

            Assert.Equal(new[] { "[ФИНАЛ] Проведен", "[ФИНАЛ] Проведен" }, Среда.Строки("SELECT Статус_списание, Статус_постановка FROM Peresort").Single());
            Перенос_на_2й_регистр_tests.Новые_остатки();
            // Fresh rests must give 2 for the surplus alcocode and 0 for the shortage one.
            Assert.Equal(2, Перенос_на_2й_регистр_tests.Остаток2("0300000000012345001"));
            Assert.Equal(0, Перенос_на_2й_регистр_tests.Остаток2("0300000000012345007"));
            Среда.UI(() => окно.Close());
        }
    }
}
