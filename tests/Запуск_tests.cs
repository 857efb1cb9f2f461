/*
 * Checks start-up with and without a running UTM stub. It covers the FSRAR id, the licence, the
 * per-organisation database file, the alcohol code lists and which menu panels are enabled. It
 * also covers the ticket XML helpers and the table-existence check.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Запуск_tests
    {
        [Fact]
        public void Без_УТМ_ФСРАР_0_и_меню_закрыто()
        {
            // Without the UTM the id falls back to "0" and only the UTM connection settings item
            // stays usable.
            Среда.Старт(с_утм: false);
            Assert.Equal("0", Data.ФСРАР_айди);
            Среда.UI(() =>
            {
                Assert.False(Среда.Главная.panelFUNC.Enabled);
                Assert.Contains(Среда.Главная.panelFree.Controls.Cast<Control>(), x => x.Name == "labelОстатки1го_регистра" && !x.Enabled);
                Assert.Contains(Среда.Главная.panelFree.Controls.Cast<Control>(), x => x.Name == "labelНастройкаСвязиСУТМ" && x.Enabled);
            });
        }

        [Fact]
        public void С_УТМ_организация_база_и_бесплатное_меню()
        {
            Среда.Старт();
            Assert.Equal("030000123456", Data.ФСРАР_айди);
            Assert.Equal("Бесплатная", Data.Лицензия);
            // The database file under bd is named after the FSRAR id the stub reports.
            Assert.True(File.Exists(Path.Combine(Application.StartupPath, "bd", "030000123456.db")));
            Assert.Contains("<200>", Data.МаркированныйАлкогольКоды);
            Assert.Contains("<500>", Data.НЕМаркированныйАлкогольКоды);
            Среда.UI(() =>
            {
                Assert.True(Среда.Главная.panelFUNC.Enabled);
                Assert.All(Среда.Главная.panelFree.Controls.Cast<Control>(), x => Assert.True(x.Enabled));
                // Under the free licence the paid panel panelPay1 stays disabled while the
                // function panel itself is enabled.
                Assert.Contains(Среда.Главная.panelFUNC.Controls.Cast<Control>(), x => x.Name == "panelPay1" && !x.Enabled);
            });
        }

        [Fact]
        public void Тикет_читается_только_из_квитанции()
        {
            // A ticket with a RegID, a Result comment and an OperationResult comment; the text
            // helper is expected to join both comments with a space.
            string тикет = "<ns:Documents xmlns:ns=\"http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01\" xmlns:tc=\"http://fsrar.ru/WEGAIS/Ticket\"><ns:Document><ns:Ticket>" +
                "<tc:RegID>TTN-1</tc:RegID><tc:Result><tc:Comments>Первый</tc:Comments></tc:Result>" +
                "<tc:OperationResult><tc:OperationComment>Второй</tc:OperationComment></tc:OperationResult></ns:Ticket></ns:Document></ns:Documents>";
            Assert.True(Тикет.XML_является_тикетом(тикет));
            Assert.Equal("TTN-1", Тикет.Получить_RegID_тикета(тикет));
            Assert.Equal("Первый Второй", Тикет.Получить_текст_тикета(тикет));
            // XML without a Ticket is not a ticket, and input that is not XML gives false or an
            // empty text rather than an exception.
            Assert.False(Тикет.XML_является_тикетом("<A><url>1</url></A>"));
            Assert.False(Тикет.XML_является_тикетом("не XML"));
            Assert.Equal("", Тикет.Получить_текст_тикета("не XML"));
        }

        [Fact]
        public void Проверка_наличия_таблицы()
        {
            Среда.Старт();
            Assert.True(FunctionList.Check_Exist_Table("Marki"));
            Assert.False(FunctionList.Check_Exist_Table("Нет_такой"));
        }
    }
}
