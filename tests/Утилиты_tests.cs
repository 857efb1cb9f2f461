/*
 * Tests for the utilities window. Each test resets the environment and opens the window from the
 * main menu. It picks a request kind by comboBox1 index, types lines into textBox1 and presses
 * send. It then polls to a final status and checks the Get_org_fsrar_id, Get_org_inn,
 * Get_History_Form_2 and Out tables. Other tests check how the outgoing queue window takes over
 * and returns the shared context menu and link list, and the HTML letters built from the Ban and
 * Reg3_error tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Утилиты_tests
    {
        /// <summary>
        /// Открывает окно пунктом меню "Утилиты и отчеты" и ждет его Shown.
        /// </summary>
        private static Утилиты Открыть()
        {
            // Last is used instead of Single, so a window left open from an earlier press does not
            // make the lookup throw.
            Утилиты окно = Среда.UI(() =>
            {
                typeof(Главная).GetMethod("labelУтилиты_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Среда.Главная, new object[] { null, EventArgs.Empty });
                return Среда.Главная.OwnedForms.OfType<Утилиты>().Last();
            });
            // Each check is marshalled to the UI thread separately. A combo index of 0 marks the
            // window as loaded.
            Среда.Ждать(() => Среда.UI(() => Поле<ComboBox>(окно, "comboBox1").SelectedIndex == 0));
            return окно;
        }

        /// <summary>
        /// The field value is cast to T, so a wrong control type throws InvalidCastException.
        /// </summary>
        private static T Поле<T>(object окно, string имя) => (T)окно.GetType().GetField(имя, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);

        private static void Нажать(object окно, string обработчик) =>
            Среда.UI(() => окно.GetType().GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty }));

        /// <summary>
        /// Выбирает запрос, вводит значения и нажимает "Отправить".
        /// </summary>
        private static void Отправить(Утилиты окно, int вид, string текст)
        {
            Среда.UI(() =>
            {
                // The kinds used here are 0 for lookup by FSRAR ID, 1 for lookup by INN and 2 for
                // form 2 history.
                Поле<ComboBox>(окно, "comboBox1").SelectedIndex = вид;
                Поле<TextBox>(окно, "textBox1").Text = текст;
            });
            Нажать(окно, "button4_Click");
        }

        [Fact]
        public void Организация_по_ФСРАР_ID_новая_пачка_заменяет_прежнюю_пустое_поле_не_шлет()
        {
            Среда.Старт();
            Утилиты окно = Открыть();
            Отправить(окно, 0, "020000000201\r\n010000000101");
            // The second batch is sent only after both rows of the first batch have a request
            // identifier.
            Среда.Ждать(() => Среда.Строки("SELECT id FROM Get_org_fsrar_id WHERE ИдентификаторЗапроса <> ''").Count == 2);
            // Blank lines are skipped, and the new batch replaces the earlier two rows. Only
            // 010000000101 remains, with НомерСтроки 0.
            Отправить(окно, 0, "\r\n010000000101\r\n");
            Среда.Опрос_до_финала("Get_org_fsrar_id");
            var строки = Среда.Строки("SELECT НомерСтроки, ФСРАР_ID, Статус, ИНН, НаименованиеКороткое FROM Get_org_fsrar_id");
            Assert.Equal(new[] { "0", "010000000101", "[ФИНАЛ] Организация получена", "7703000003", "ЛВЗ Пример" }, Assert.Single(строки));

            // Whitespace-only input sends nothing. The table keeps its single row and Out gets no
            // Get_org_fsrar_id entry.
            Отправить(окно, 0, " \r\n");
            Assert.Single(Среда.Строки("SELECT id FROM Get_org_fsrar_id"));
            Assert.Empty(Среда.Строки("SELECT id FROM Out WHERE registrator = 'Get_org_fsrar_id'"));
        }

        [Fact]
        public void Организации_по_ИНН_строка_на_каждую_и_в_списке_окна()
        {
            Среда.Старт();
            Утилиты окно = Открыть();
            Отправить(окно, 1, "7704000004");
            Среда.Опрос_до_финала("Get_org_inn");
            var строки = Среда.Строки("SELECT НомерСтроки, ИНН, Статус, ФСРАР_ID FROM Get_org_inn ORDER BY id");
            // The first row stands for the request and has no ФСРАР_ID. Each following row is one
            // organization found, sorted here because their order is not fixed.
            Assert.Equal(new[] { "0", "7704000004", "[ФИНАЛ] Организация получена см. строки ниже", null }, строки[0]);
            Assert.Equal(new[] { "020000000201", "020000000202" }, строки.Skip(1).Select(x => x[3]).OrderBy(x => x));
            Assert.All(строки.Skip(1), x => Assert.Equal("[ФИНАЛ] Расшифровка", x[2]));

            Нажать(окно, "button5_Click");
            // Three list rows: the request row plus two organizations.
            Среда.UI(() => Assert.Equal(3, Поле<ListView>(окно, "listView1").VirtualListSize));
        }

        [Fact]
        public void История_справки_2_получена()
        {
            Среда.Старт();
            Утилиты окно = Открыть();
            Отправить(окно, 2, "FB-000000100001");
            Среда.Опрос_до_финала("Get_History_Form_2");
            var строка = Assert.Single(Среда.Строки("SELECT Справка2, Статус, История_движения FROM Get_History_Form_2"));
            Assert.Equal("FB-000000100001", строка[0]);
            Assert.Equal("[ФИНАЛ] История получена", строка[1]);
            Assert.Contains("WOF-0000000101", строка[2]);
            Нажать(окно, "button5_Click");
            // The fourth column of the first row shows the movement history as entries joined by
            // "; ".
            Assert.Equal("2024-01-15T10:00:00 Приход по ТТН 5 WayBill_v4 TTN-0123450901; 2024-02-01T12:30:00 Списание 2 ActWriteOff_v3 WOF-0000000101",
                Среда.UI(() => Поле<ListView>(окно, "listView1").Items[0].SubItems[3].Text));
        }

        [Fact]
        public void Очередь_исходящих_отдает_список_утилитам_а_меню_только_при_закрытии_утилит()
        {
            Среда.Старт();
            Утилиты окно = Открыть();
            Отправить(окно, 2, "FB-000000100001");
            // The request must already be queued in Out before the queue window is opened.
            Среда.Ждать(() => Среда.Строки("SELECT id FROM Out WHERE registrator = 'Get_History_Form_2'").Count == 1);
            Нажать(окно, "button1_Click");
            ОчередьИсходящих очередь = Среда.UI(() => окно.OwnedForms.OfType<ОчередьИсходящих>().Single());
            // Opening the queue moves the shared FunctionList context menu and link list to the
            // queue window, with one link for the one queued request.
            Среда.Ждать(() => Среда.UI(() => FunctionList.contextMenuStrip.Name == "ОчередьИсходящих" && FunctionList.link_positions.Count == 1));
            Среда.UI(() =>
            {
                // Utilities stays disabled while the queue is open. Closing the queue gives back
                // its menu and history links. The main panel is re-enabled only when Utilities
                // itself closes.
                Assert.False(окно.Enabled);
                очередь.Close();
                Assert.True(окно.Enabled);
                Assert.Equal("Утилиты", FunctionList.contextMenuStrip.Name);
                Assert.Equal("positia_история", FunctionList.link_positions.Single().GetType().Name);
                Assert.False(Среда.Главная.panelFree.Enabled);
                окно.Close();
                Assert.True(Среда.Главная.panelFree.Enabled);
            });
        }

        [Fact]
        public void Письмо_заблокированные_перечисляет_позицию_из_Ban()
        {
            Среда.Старт();
            // The letter lists positions from received stock, so stock is requested first.
            Среда.Запросить_остатки();
            Среда.Строки("INSERT INTO Ban (алкокод, справка2, комментарий, xml, операция) VALUES ('0300000000012345006', 'FB-000000100006', 'Продукция ограничена', '<xml/>', 'Перенос на 2й регистр')");
            string файл = Path.Combine(Application.StartupPath, "xml_zapros", "Письмо_заблокированные.html");
            // The file is deleted so that reading it proves this button press wrote it.
            File.Delete(файл);
            Утилиты окно = Открыть();
            // Old messages are cleared so only those from this press are checked.
            Среда.Сообщения.Clear();
            Нажать(окно, "button2_Click");
            // Под Mono письмо открыть нечем: сообщение называет его файл.
            Assert.All(Среда.Сообщения, x => Assert.EndsWith("Письмо_заблокированные.html", x));
            string письмо = File.ReadAllText(файл);
            Assert.Contains("<td>FB-000000100006</td>", письмо);
            Assert.Contains("<td>Продукция ограничена</td>", письмо);
            // A stock position with no Ban row must not appear in the letter.
            Assert.DoesNotContain("FB-000000100001", письмо);
        }

        [Fact]
        public void Письмо_расхождения_перечисляет_позицию_из_Reg3_error()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Среда.Строки("INSERT INTO Reg3_error (алкокод, справка2, xml, операция) VALUES ('0300000000012345001', 'FB-000000100001', '<xml/>', 'Запрос марок')");
            string файл = Path.Combine(Application.StartupPath, "xml_zapros", "Письмо_расхождение1го3.html");
            // The file is deleted so that reading it proves this button press wrote it.
            File.Delete(файл);
            Утилиты окно = Открыть();
            Нажать(окно, "button3_Click");
            string письмо = File.ReadAllText(файл);
            Assert.Contains("<td>FB-000000100001</td>", письмо);
            // A position without a Reg3_error row is left out of the discrepancy letter.
            Assert.DoesNotContain("FB-000000100006", письмо);
        }
    }
}
