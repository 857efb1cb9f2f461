/*
 * Drives the rests windows of both registers and the loaders behind them. A full request fills
 * FunctionList.link_positions from the stored reply. Then a write-off is posted straight to the
 * УТМ server, a short request is sent, and the changed quantity is checked. Two further tests
 * check that short rests without full rests, and empty stored replies, change nothing and yield no
 * positions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Остатки_tests
    {
        private static void Нажать(Form окно, string кнопка)
        {
            // The field is looked up on Остатки1гоРегистра even when the window is an
            // Остатки2гоРегистра. The test creates the derived window as the base type, so the
            // private button field declared there is found.
            Среда.UI(() => ((Button)typeof(Остатки1гоРегистра).GetField(кнопка, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно)).PerformClick());
        }

        private static double Количество(string поле, string значение)
        {
            // This takes the first position whose public field поле, read as text, equals
            // значение, and reads its Количество as a double. First throws if no position matches.
            object позиция = FunctionList.link_positions.First(x => Convert.ToString(x.GetType().GetField(поле).GetValue(x)) == значение);
            return (double)позиция.GetType().GetField("Количество").GetValue(позиция);
        }

        /// <summary>
        /// Списание на заглушке в обход программы, чтобы краткие остатки отличались от полных.
        /// </summary>
        private static void Изменить_остатки_на_УТМ(string документ, string позиция)
        {
            // A write-off document with one position is written to a file and uploaded to opt/in,
            // so it bypasses the program's own acts.
            Kernel.WriteBD("xml_zapros/тест.xml", "<ns:Documents xmlns:ns=\"http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01\"><ns:Owner><ns:FSRAR_ID>030000123456</ns:FSRAR_ID></ns:Owner><ns:Document><ns:" + документ +
                "><Header><ActNumber>1</ActNumber></Header><Content><Position><Identity>1</Identity>" + позиция + "</Position></Content></ns:" + документ + "></ns:Document></ns:Documents>");
            Kernel.UploadFile("xml_zapros/тест.xml", Data.Путь_до_утм + "opt/in/" + документ);
        }

        /// <summary>
        /// Worked cases: справка FB-000000100003 has 12 in full rests and loses 2, giving 10;
        /// alcocode 0300000000012345008 has 24 in the shop register and loses 4, giving 20.
        /// </summary>
        [Theory]
        [InlineData(false, "Справка2", "FB-000000100003", 12, "ActWriteOff_v4", "<Quantity>2</Quantity><F2RegId>FB-000000100003</F2RegId>", 10)]
        [InlineData(true, "Алкокод", "0300000000012345008", 24, "ActWriteOffShop_v2", "<AlcCode>0300000000012345008</AlcCode><Quantity>4</Quantity>", 20)]
        public void Полные_и_краткие_остатки(bool второй, string поле, string значение, double было, string документ, string позиция, double стало)
        {
            Среда.Старт();
            Остатки1гоРегистра окно = Среда.UI(() =>
            {
                Остатки1гоРегистра f = второй ? new Остатки2гоРегистра() : new Остатки1гоРегистра();
                f.Show(Среда.Главная);
                return f;
            });
            string документ_остатков = второй ? "ReplyRestsShop" : "ReplyRests";
            // The list must be empty before the first request, so the quantities read later come
            // only from this window's replies.
            Assert.Empty(FunctionList.link_positions);

            Нажать(окно, "buttonПолные");
            // Polling repeats until the reply document for the chosen register is stored.
            Среда.Ждать(() => { Среда.Опрос(); return Kernel.Прочитать_документ(документ_остатков) != ""; });
            Среда.UI(() => окно.Обновление_Списка());
            Assert.Equal(было, Количество(поле, значение));

            Изменить_остатки_на_УТМ(документ, позиция);
            Нажать(окно, "buttonКраткие");
            // The test waits until the stored reply contains "модифицировано", its sign that the
            // short answer was applied to the full rests.
            Среда.Ждать(() => { Среда.Опрос(); return Kernel.Прочитать_документ(документ_остатков).Contains("модифицировано"); });
            Среда.UI(() => окно.Обновление_Списка());
            Assert.Equal(стало, Количество(поле, значение));
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Краткие_без_полных_не_меняют_остатки()
        {
            Среда.Старт();
            // A short answer loaded with no full rests on record must not create either ReplyRests
            // or ReplyRests_start.
            new Остатки1гоРегистра().load_short_XML("<rst:RestsDate>2026-01-01T00:00:00.000</rst:RestsDate>", "", "", true);
            Assert.Equal("", Kernel.Прочитать_документ("ReplyRests"));
            Assert.Equal("", Kernel.Прочитать_документ("ReplyRests_start"));
        }

        [Fact]
        public void Пустой_ответ_в_базе_не_разбирается()
        {
            Среда.Старт();
            // Saving empty replies for both registers makes Загрузить_из_БД meet an empty
            // document. It must yield no positions rather than fail to parse.
            Kernel.Сохранить_документ("ReplyRests", "", "", "");
            Kernel.Сохранить_документ("ReplyRestsShop", "", "", "");
            Остатки1го первый = new Остатки1го();
            первый.Загрузить_из_БД();
            Остатки2го второй = new Остатки2го();
            второй.Загрузить_из_БД();
            Assert.Empty(первый.позиции_1го_рег);
            Assert.Empty(второй.позиции_2го_рег);
        }
    }
}
