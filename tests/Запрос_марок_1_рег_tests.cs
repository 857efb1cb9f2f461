/*
 * Exercises the window that asks the UTM for the marks of first-register positions. Each request
 * writes one row per chosen position to Zapros_Marok_Table. Once every row has its transport id,
 * Среда.Опрос_до_финала polls until each row reaches a final status, and the answers land in
 * Marki. The tests check which positions get a row, the final statuses and the window's virtual
 * list. They also check that without saved leftovers no journal table is created.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Запрос_марок_1_рег_tests
    {
        /// <summary>
        /// Creates and shows the window on the UI thread, owned by Главная, and hands it back to
        /// the test thread.
        /// </summary>
        private static Запрос_марок_1_рег Открыть()
        {
            return Среда.UI(() =>
            {
                Запрос_марок_1_рег окно = new Запрос_марок_1_рег();
                окно.Show(Среда.Главная);
                return окно;
            });
        }

        private static void Запросить(Запрос_марок_1_рег окно)
        {
            // Invokes the private request handler on the UI thread, as a click on the request
            // button would.
            Среда.UI(() => typeof(Запрос_марок_1_рег).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty }));
        }

        /// <summary>
        /// The sending thread has written every row's transport id: the poller finds the rows by it.
        /// </summary>
        private static void Дождаться_отправки()
        {
            Среда.Ждать(() => Среда.Строки("SELECT ИдентификаторЗапроса FROM Zapros_Marok_Table").All(x => x[0] != ""));
        }

        private static string Статус(string справка2)
        {
            // Expects exactly one journal row for the справка; Single throws if the position was
            // requested twice or not at all.
            return Среда.Строки("SELECT Статус FROM Zapros_Marok_Table WHERE Справка2 = '" + справка2 + "'").Single()[0];
        }

        [Fact]
        public void Штучная_справка_получает_марки_объемная_нет()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Запрос_марок_1_рег окно = Открыть();
            Запросить(окно);
            Дождаться_отправки();
            // Must run after Дождаться_отправки, because polling matches rows by their transport
            // id.
            Среда.Опрос_до_финала("Zapros_Marok_Table");

            Assert.Equal("[ФИНАЛ] Марки получены", Статус("FB-000000100001"));
            // The piece position's answer is expected to put three marks for this справка and
            // alcocode into Marki, none written off.
            Assert.Equal(3, Среда.Строки("SELECT марка FROM Marki WHERE справка2 = 'FB-000000100001' AND алкокод = '0300000000012345001' AND списано = '0'").Count);
            Assert.StartsWith("[ФИНАЛ] Нет марок", Статус("FB-000000100003"));
            Среда.UI(() =>
            {
                typeof(Запрос_марок_1_рег).GetMethod("button2_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });
                ListView список = (ListView)typeof(Запрос_марок_1_рег).GetField("listView1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);
                // The list is read item by item up to VirtualListSize; sub-items 2, 4 and 5 are
                // expected to hold the справка, the status and the received marks.
                Assert.Contains(Enumerable.Range(0, список.VirtualListSize).Select(i => список.Items[i]),
                    x => x.SubItems[2].Text == "FB-000000100001" && x.SubItems[4].Text == "[ФИНАЛ] Марки получены" && x.SubItems[5].Text.Contains("22N61312"));
                окно.Close();
            });
        }

        [Fact]
        public void Без_остатков_сообщение_иначе_только_позиции_без_полных_марок()
        {
            Среда.Старт();
            Запрос_марок_1_рег окно = Открыть();
            Запросить(окно);
            // With no leftovers saved, the request only reports it and leaves the journal table
            // uncreated.
            Assert.Contains(Среда.Сообщения, x => x.StartsWith("Нет сохраненных остатков 1го регистра"));
            Assert.False(FunctionList.Check_Exist_Table("Zapros_Marok_Table"));

            Среда.Запросить_остатки();
            // Sets up exclusions: a ban on position 004, справка 003 marked volume-sorted rather
            // than piece, three marks with no remainder for 001 and a single mark for 002.
            Среда.Строки("INSERT INTO Ban (алкокод, справка2) VALUES ('0300000000012345004', 'FB-000000100004')");
            Среда.Строки("INSERT INTO SpravkaB (Справка, Поштучная, ОбъемноСортовая) VALUES ('FB-000000100003', '0', '1')");
            foreach (string марка in new[] { "M1", "M2", "M3" })
                Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345001', 'FB-000000100001', '" + марка + "', NULL, '0')");
            Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345002', 'FB-000000100002', 'M4', NULL, '0')");
            Запросить(окно);
            Дождаться_отправки();

            // Only 002, which holds one mark, and 006 remain to be asked; НомерСтроки counts the
            // sent rows from zero.
            Assert.Equal(new[] { "0 FB-000000100002 0300000000012345002", "1 FB-000000100006 0300000000012345006" },
                Среда.Строки("SELECT НомерСтроки, Справка2, Алкокод FROM Zapros_Marok_Table ORDER BY НомерСтроки").Select(x => string.Join(" ", x)));
            Среда.UI(() => окно.Close());
        }
    }
}
