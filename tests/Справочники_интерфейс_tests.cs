/*
 * Tests the directory editor. A mark is found by text and moved to another справка, and two
 * organisations are added to the second directory. The test then checks that the loader assigns
 * the edited mark to the new справка's position. The editor runs on the window thread, and its
 * waits there pump messages, because Ждать calls Application.DoEvents when no Invoke is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Справочники_интерфейс_tests
    {
        private static T Поле<T>(Form окно, string имя) =>
            (T)окно.GetType().GetField(имя, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);

        private static void Нажать(Form окно, string обработчик) =>
            окно.GetType().GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });

        [Fact]
        public void Редакторы_марок_и_организаций()
        {
            Среда.Старт();
            Kernel.GetVersiaUTM_CreateDB(); // второй запуск на той же базе: миграции не повторяются
            Среда.Запросить_остатки();
            Среда.Строки("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345006', 'FB-000000100002', '22N00000A1X4HEKVYY6ИЗРЕДАКТОРА', NULL, '0')");
            List<string[]> организации = null;
            Среда.UI(() =>
            {
                Справочники_интерфейс окно = new Справочники_интерфейс();
                окно.Show(Среда.Главная);
                // Ждать runs on the window thread here, so Application.DoEvents lets the window
                // finish loading its first directory.
                Среда.Ждать(() => Поле<ComboBox>(окно, "comboBox1").SelectedIndex == 0);
                DataGridView сетка = Поле<DataGridView>(окно, "dataGridView1");
                Поле<TextBox>(окно, "textBox1").Text = "ИЗРЕДАКТОРА";
                // The search text must match exactly one row: the mark inserted above.
                Нажать(окно, "button1_Click");
                Assert.Equal(1, сетка.Rows.Count);
                сетка.Rows[0].Cells["справка2"].Value = "FB-000000100006";
                // The changed справка2 cell is saved, which moves the mark from FB-000000100002 to
                // FB-000000100006.
                Нажать(окно, "button3_Click");

                Поле<TextBox>(окно, "textBox1").Text = "";
                Поле<ComboBox>(окно, "comboBox1").SelectedIndex = 1;
                foreach (string фсрар in new[] { "010000000101", "020000000201" })
                {
                    // For each organisation, a new row is added, its FSRAR_ID is set in the
                    // current row, and the row is saved. The rows then get ids 1 and 2 in that
                    // order.
                    Нажать(окно, "button2_Click");
                    сетка.CurrentRow.Cells["FSRAR_ID"].Value = фсрар;
                    Нажать(окно, "button3_Click");
                }
                организации = сетка.Rows.Cast<DataGridViewRow>().Select(x => new[] { Convert.ToString(x.Cells["id"].Value), Convert.ToString(x.Cells["FSRAR_ID"].Value) }).ToList();
                окно.Close();
            });
            Assert.Equal(new[] { new[] { "1", "010000000101" }, new[] { "2", "020000000201" } }, организации);

            Остатки1го остатки = new Остатки1го();
            остатки.Загрузить_из_БД();
            // After reloading rests and matching marks, the FB-000000100006 position must hold
            // only the edited mark.
            остатки.Произвести_определение_марок();
            Позиция1гоРегистра позиция = остатки.позиции_1го_рег.Single(x => x.Справка2 == "FB-000000100006");
            Assert.Equal(new[] { "22N00000A1X4HEKVYY6ИЗРЕДАКТОРА" }, позиция.Марки.Select(x => x.Значение_марки));
        }
    }
}
