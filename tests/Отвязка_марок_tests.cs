/*
 * Checks the unbinding act window: marks typed in are grouped by their справка from Marki, sent as
 * acts, and polled until final. A mark unknown to Marki gets a journal row but is never sent. The
 * marks that were unbound are then marked as written off in Marki.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Egais_Master.Tests.Крепкий_штучный_сканирование_tests;

namespace Egais_Master.Tests
{
    public class Отвязка_марок_tests
    {
        /// <summary>
        /// This mark is stored under FB-000000100002, but the УТМ server has no rests for it.
        /// </summary>
        private const string Марка_другой_справки = "22N00000A1X4HEKVYY2000000000000000000000000000000000000000000000000";
        /// <summary>
        /// This mark is never inserted into Marki.
        /// </summary>
        private const string Неизвестная = "22N11111A1X4HEKVYY1111111111111111111111111111111111111111111111111";

        [Fact]
        public void Марки_отвязываются_по_справкам_неизвестная_не_отправляется()
        {
            Среда.Старт();
            // Как ветка Zapros_Marok_Table: марки справки (списано '0'); на FB-...02 - марка, которой у УТМ нет.
            foreach (var м in new[] { new[] { Справка_с_марками, Марка1 }, new[] { Справка_с_марками, Марка2 }, new[] { Справка_с_марками, Марка3 }, new[] { "FB-000000100002", Марка_другой_справки } })
                Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345001', '" + м[0] + "', '" + м[1] + "', '', '0')");

            Среда.UI(() =>
            {
                Отвязка_марок окно = new Отвязка_марок();
                окно.Show(Среда.Главная);
                ((TextBox)typeof(Отвязка_марок).GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно)).Text =
                    string.Join("\r\n", Марка1, По_русски(Марка2), Марка_другой_справки, Неизвестная);
                // The click handler is invoked directly. Марка2 is entered through По_русски, and
                // the test expects it to still match its stored form.
                typeof(Отвязка_марок).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });
            });
            Среда.Опрос_до_финала("ActUnFixBarCode");

            var журнал = Среда.Строки("SELECT Справка2, Марка, Статус, ИдентификаторЗапроса FROM ActUnFixBarCode ORDER BY НомерСтроки");
            // Three rows are expected: both marks of Справка_с_марками joined by "\n" in one act,
            // the other справка's act, and the unknown mark.
            Assert.Equal(3, журнал.Count);
            Assert.Equal(new[] { Справка_с_марками, Марка1 + "\n" + Марка2, "[ФИНАЛ] Отвязана" }, журнал[0].Take(3));
            Assert.Equal(new[] { "FB-000000100002", Марка_другой_справки, "[ФИНАЛ] Нет на остатках (необеспеченный расход)" }, журнал[1].Take(3));
            // The unknown mark has an empty справка, status and request id, which shows that no
            // act was sent for it.
            Assert.Equal(new[] { "", Неизвестная, "" }, new[] { журнал[2][0], журнал[2][1], журнал[2][3] });
            // Марка3 was not entered, so it keeps списано '0'.
            Assert.Equal(new[] { "Актом отвязки марок", "Актом отвязки марок", "0" },
                new[] { Марка1, Марка2, Марка3 }.Select(м => Среда.Строки("SELECT списано FROM Marki WHERE марка = '" + м + "'")[0][0]));
        }
    }
}
