using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Отвязка_марок_tests
    {
        private const string Справка = "FB-000000100001";
        private const string Марка1 = "22N61312A1X4HEKVYY141ZTNEYEJ962FNC4HR7H6T5IE0JCKMIRMCSV5N5B6MWH4VXXO";
        private const string Марка2 = "22N92622A1X4HEKVYY1I8JXYDL77U39T3IT4F1T4TZ1EE85WBB6BEE3Q0SJ8KT010FYO";
        private const string Марка3 = "22N42282A1X4HEKVYY11YIA7ELWK3CVG7TQZPDNN3JSDXA0IVD4UCWYPYDBK5E8C065X";
        private const string Чужая = "22N00000A1X4HEKVYY2000000000000000000000000000000000000000000000000";
        private const string Неизвестная = "22N11111A1X4HEKVYY1111111111111111111111111111111111111111111111111";

        private static string По_русски(string марка) =>
            new string(марка.Select(c => "QWERTYUIOPASDFGHJKLZXCVBNM".IndexOf(c) is int i && i >= 0 ? "ЙЦУКЕНГШЩЗФЫВАПРОЛДЯЧСМИТЬ"[i] : c).ToArray());

        [Fact]
        public void Марки_отвязываются_по_справкам_неизвестная_не_отправляется()
        {
            Среда.Старт();
            // Как ветка Zapros_Marok_Table: марки справки (списано '0'); на FB-...02 - марка, которой у УТМ нет.
            foreach (var м in new[] { new[] { Справка, Марка1 }, new[] { Справка, Марка2 }, new[] { Справка, Марка3 }, new[] { "FB-000000100002", Чужая } })
                Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345001', '" + м[0] + "', '" + м[1] + "', '', '0')");

            Среда.UI(() =>
            {
                Отвязка_марок окно = new Отвязка_марок();
                окно.Show(Среда.Главная);
                ((TextBox)typeof(Отвязка_марок).GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно)).Text =
                    string.Join("\r\n", Марка1, По_русски(Марка2), Чужая, Неизвестная);
                typeof(Отвязка_марок).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });
            });
            Среда.Опрос_до_финала("ActUnFixBarCode");

            var журнал = Среда.Строки("SELECT Справка2, Марка, Статус, ИдентификаторЗапроса FROM ActUnFixBarCode ORDER BY НомерСтроки");
            Assert.Equal(3, журнал.Count);
            Assert.Equal(new[] { Справка, Марка1 + "\n" + Марка2, "[ФИНАЛ] Отвязана" }, журнал[0].Take(3));
            Assert.Equal(new[] { "FB-000000100002", Чужая, "[ФИНАЛ] Нет на остатках (необеспеченный расход)" }, журнал[1].Take(3));
            Assert.Equal(new[] { "", Неизвестная, "" }, new[] { журнал[2][0], журнал[2][1], журнал[2][3] });
            Assert.Equal(new[] { "Актом отвязки марок", "Актом отвязки марок", "0" },
                new[] { Марка1, Марка2, Марка3 }.Select(м => Среда.Строки("SELECT списано FROM Marki WHERE марка = '" + м + "'")[0][0]));
        }
    }
}
