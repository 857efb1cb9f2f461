/*
 * Tests moving справки from the first to the second register, one by one and as a group. Its
 * helpers are reused by other test classes. Открыть shows a window and waits for its load to
 * finish. Нажать calls a click handler by name. Новые_остатки replaces the stored rests with a
 * fresh reply. Остаток2 reads one shop-register quantity from that reply.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Egais_Master.Tests
{
    public class Перенос_на_2й_регистр_tests
    {
        /// <summary>
        /// Окно, открытое как из меню, после Shown, и нажатие его кнопки (обработчик по имени).
        /// </summary>
        internal static T Открыть<T>() where T : Form, new()
        {
            // Readiness is judged by the private field positions becoming non-null. The field is
            // read on the window thread.
            T окно = Среда.UI(() => { T x = new T(); x.Show(Среда.Главная); return x; });
            Среда.Ждать(() => Среда.UI(() => typeof(T).GetField("positions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно) != null));
            return окно;
        }

        internal static void Нажать(Form окно, string обработчик)
        {
            // The handler is found by name through reflection and called with a null sender. A
            // wrong name makes GetMethod return null, and the call then throws.
            Среда.UI(() => окно.GetType().GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty }));
        }

        /// <summary>
        /// Остатки заново: прежние документы удаляются, новые приходят от УТМ.
        /// </summary>
        internal static void Новые_остатки()
        {
            // Old replies are deleted first, so the wait inside Запросить_остатки can only finish
            // on new answers.
            Среда.Строки("DELETE FROM Documents");
            Среда.Запросить_остатки();
        }

        internal static double Остаток2(string алкокод)
        {
            // Single throws unless exactly one ShopPosition has this AlcCode. Elements names are
            // matched by local name, so any namespace prefix is ignored.
            XElement позиция = XDocument.Parse(Kernel.Прочитать_документ("ReplyRestsShop")).Descendants().Single(x => x.Name.LocalName == "ShopPosition" && x.Descendants().Any(y => y.Name.LocalName == "AlcCode" && y.Value == алкокод));
            // The invariant culture parses a "." decimal point whatever the machine locale is.
            return double.Parse(позиция.Elements().Single(x => x.Name.LocalName == "Quantity").Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void Перенос_в_лоб_определяет_тип_справки()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            // Справка известного типа не переносится.
            Среда.Строки("INSERT INTO SpravkaB (Справка, Поштучная, ОбъемноСортовая) VALUES ('FB-000000100006', '1', '0')");
            ПереносВЛоб окно = Открыть<ПереносВЛоб>();
            Нажать(окно, "button1_Click");
            // The five справки FB-000000100001 to FB-000000100005 are queued for transfer, and
            // FB-000000100006 is left out.
            Assert.Equal(new[] { "FB-000000100001", "FB-000000100002", "FB-000000100003", "FB-000000100004", "FB-000000100005" },
                Среда.Строки("SELECT Справка2 FROM PerenosReg2_Table ORDER BY Справка2").Select(x => x[0]));
            // Ответ о заблокированной справке показывается (под Mono открыть его нечем), опрос идет дальше.
            Среда.Опрос_до_финала("PerenosReg2_Table");
            Assert.Equal("[ФИНАЛ][ПОКАЗ ОТВЕТА] Позиция заблокирована!", Среда.Строки("SELECT Статус FROM PerenosReg2_Table WHERE Справка2 = 'FB-000000100004'").Single()[0]);
            // The blocked answer also records the справка's alcocode in Ban.
            Assert.Equal("0300000000012345004", Среда.Строки("SELECT алкокод FROM Ban WHERE справка2 = 'FB-000000100004'").Single()[0]);

            Assert.Equal("[ФИНАЛ] Проведен", Среда.Строки("SELECT Статус FROM PerenosReg2_Table WHERE Справка2 = 'FB-000000100003'").Single()[0]);
            // After the transfer, the УТМ server holds nothing on the first register for
            // FB-000000100003.
            Assert.Equal(0, Среда.Утм.Количество1("FB-000000100003"));
            // FB-000000100001 gets a final per-piece status. Its type is saved to SpravkaB as
            // Поштучная '1', ОбъемноСортовая '0'.
            Assert.Equal(new[] { "[ФИНАЛ] Поштучный порядок", "Да" }, Среда.Строки("SELECT Статус, Поштучная FROM PerenosReg2_Table WHERE Справка2 = 'FB-000000100001'").Single());
            Assert.Equal(new[] { "1", "0" }, Среда.Строки("SELECT Поштучная, ОбъемноСортовая FROM SpravkaB WHERE Справка = 'FB-000000100001'").Single());
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Групповой_перенос_гасит_отрицательный_остаток()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Гашение_отрицательных_2го_регистра окно = Открыть<Гашение_отрицательных_2го_регистра>();
            Нажать(окно, "button1_Click");
            Среда.Опрос_до_финала("PerenosReg2Mass_Table");

            Assert.Equal("[ФИНАЛ] Проведен", Среда.Строки("SELECT Статус FROM PerenosReg2Mass_Table").Single()[0]);
            Новые_остатки();
            // Fresh rests must show alcocode 0300000000012345003 at zero on the shop register once
            // the group transfer has passed.
            Assert.Equal(0, Остаток2("0300000000012345003"));
            Среда.UI(() => окно.Close());
        }
    }
}
