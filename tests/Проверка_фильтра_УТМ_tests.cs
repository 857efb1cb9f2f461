/*
 * Tests the mark check against the УТМ filter. Marks are inserted into Marki, the check window is
 * opened and its start handler clicked, and the test waits until every row of Check_mark_Table is
 * final. Справки whose marks the УТМ knows pass. An справка with a mark the УТМ lacks has that
 * mark written off in Marki. With no marks to check, only a message appears and the table is never
 * created.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Проверка_фильтра_УТМ_tests
    {
        private static Проверка_фильтра_УТМ Проверить()
        {
            // The window is shown and clicked on the window thread, because the handler touches
            // its controls.
            return Среда.UI(() =>
            {
                Проверка_фильтра_УТМ окно = new Проверка_фильтра_УТМ();
                окно.Show(Среда.Главная);
                Нажать(окно, "button1_Click");
                return окно;
            });
        }

        private static void Нажать(Проверка_фильтра_УТМ окно, string обработчик)
        {
            // This helper does not switch threads itself, so every caller runs it inside Среда.UI.
            typeof(Проверка_фильтра_УТМ).GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });
        }

        private static void Марка(string справка2, string марка, string списано = "0")
        {
            // остаток is stored as NULL, and списано defaults to '0' for a mark not yet written
            // off.
            Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345001', '" + справка2 + "', '" + марка + "', NULL, '" + списано + "')");
        }

        [Fact]
        public void Марки_УТМ_проходят_чужая_списывается()
        {
            Среда.Старт();
            Марка("FB-000000100001", "22N61312A1X4HEKVYY141ZTNEYEJ962FNC4HR7H6T5IE0JCKMIRMCSV5N5B6MWH4VXXO");
            Марка("FB-000000100001", "22N92622A1X4HEKVYY1I8JXYDL77U39T3IT4F1T4TZ1EE85WBB6BEE3Q0SJ8KT010FYO");
            Марка("FB-000000999999", "22N00000A1X4HEKVYY1000000000000000000000000000000000000000000000000");
            // This mark is already written off, so the test expects it to be left out of the
            // check.
            Марка("FB-000000100002", "22N53262A1X4HEKVYY27ETSLOKXXBB1RQD2GJ71L90NLP01ABAEU6EL77PKWMLNXO474", "Списано актом");
            Проверка_фильтра_УТМ окно = Проверить();
            // The test waits until every Check_mark_Table row has a final status.
            Среда.Ждать(() => Среда.Строки("SELECT Статус FROM Check_mark_Table").All(x => x[0].StartsWith("[ФИНАЛ]")));

            Assert.Equal(new[] { "FB-000000100001 [ФИНАЛ] Проверка пройдена", "FB-000000999999 [ФИНАЛ] Списано 1 шт." },
                Среда.Строки("SELECT Справка2, Статус FROM Check_mark_Table ORDER BY НомерСтроки").Select(x => string.Join(" ", x)));
            // Only the first word of списано is compared, so a value starting with "Проверкой"
            // matches whatever follows it.
            Assert.Equal(new[] { "FB-000000100001 0", "FB-000000100001 0", "FB-000000999999 Проверкой" },
                Среда.Строки("SELECT справка2, списано FROM Marki WHERE справка2 <> 'FB-000000100002' ORDER BY id").Select(x => x[0] + " " + x[1].Split(' ')[0]));
            Среда.UI(() =>
            {
                Нажать(окно, "button2_Click");
                ListView список = (ListView)typeof(Проверка_фильтра_УТМ).GetField("listView1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);
                // The second list row shows the справка in subitem 2 and the status in subitem 3.
                Assert.Equal("FB-000000999999 [ФИНАЛ] Списано 1 шт.", список.Items[1].SubItems[2].Text + " " + список.Items[1].SubItems[3].Text);
                окно.Close();
            });
        }

        [Fact]
        public void Без_марок_сообщение_и_ничего_не_отправлено()
        {
            Среда.Старт();
            Среда.UI(() => Проверить().Close());
            Assert.Contains(Среда.Сообщения, x => x.StartsWith("Нет марок для проверки"));
            // The check table must not exist, since nothing was sent.
            Assert.False(FunctionList.Check_Exist_Table("Check_mark_Table"));
        }
    }
}
