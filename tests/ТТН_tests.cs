/*
 * Tests for the three waybill windows, all driven through reflection. Each test resets the
 * environment with Среда.Старт and opens its window by invoking a private menu click handler of
 * the main form. Buttons are pressed by invoking the window's private `_Click` handlers on the UI
 * thread. Polling through Среда.Опрос or Опрос_до_финала then moves the exchange forward. Results
 * are read from private controls or by SQL queries on the tables the windows fill.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    /// <summary>
    /// Окна ТТН: Неотработанные_ТТН, Слепая_Приемка_ТТН (с Error_format), Переотправка_ТТН.
    /// </summary>
    public class ТТН_tests
    {
        /// <summary>
        /// The menu handlers, click handlers and controls are all private instance members, so
        /// every lookup here needs these flags.
        /// </summary>
        private const BindingFlags Скрытые = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Окно из пункта меню главной, после его Shown.
        /// </summary>
        private static T Открыть<T>(string пункт) where T : Form
        {
            // The handler call and the OwnedForms lookup run together on the UI thread. Single
            // throws if zero or two windows of type T are owned, so a test must close its window
            // before opening the same kind again, as the first list test does.
            return Среда.UI(() =>
            {
                typeof(Главная).GetMethod(пункт, Скрытые).Invoke(Среда.Главная, new object[] { null, EventArgs.Empty });
                T окно = Среда.Главная.OwnedForms.OfType<T>().Single();
                // The private positions field stays null until the window has finished its Shown
                // handling, so a non-null value is the ready signal.
                Среда.Ждать(() => Поле(окно, "positions") != null);
                return окно;
            });
        }

        private static object Поле(Form окно, string имя) => окно.GetType().GetField(имя, Скрытые).GetValue(окно);

        /// <summary>
        /// The handler name is the button name plus "_Click", e.g. "button1" gives button1_Click,
        /// called with a null sender.
        /// </summary>
        private static void Нажать(Form окно, string кнопка) =>
            Среда.UI(() => окно.GetType().GetMethod(кнопка + "_Click", Скрытые).Invoke(окно, new object[] { null, EventArgs.Empty }));

        /// <summary>
        /// Every window tested here takes its input in textBox1.
        /// </summary>
        private static void Ввести(Form окно, string текст) => Среда.UI(() => ((TextBox)Поле(окно, "textBox1")).Text = текст);

        /// <summary>
        /// Список неотработанных ТТН от УТМ - через окно "Неотработанные ТТН" и опрос.
        /// </summary>
        private static Неотработанные_ТТН Получить_список()
        {
            Неотработанные_ТТН окно = Открыть<Неотработанные_ТТН>("labelНеотработанныеТТН_Click");
            Нажать(окно, "button1");
            // Each wait step runs one poll and stops once a ReplyNoAnswerTTN document has been
            // stored with non-empty text.
            Среда.Ждать(() => { Среда.Опрос(); return Kernel.Прочитать_документ("ReplyNoAnswerTTN") != ""; });
            return окно;
        }

        [Fact]
        public void Неотработанные_список_из_ответа_УТМ()
        {
            Среда.Старт();
            Неотработанные_ТТН окно = Открыть<Неотработанные_ТТН>("labelНеотработанныеТТН_Click");
            // Before any reply has been received, label2 reports that the list was not received.
            Assert.Contains("не получен", Среда.UI(() => ((Label)Поле(окно, "label2")).Text));
            Среда.UI(() => окно.Close());

            окно = Получить_список();
            Нажать(окно, "button2");
            // The list view is virtual, so rows are read by index up to VirtualListSize rather
            // than by enumerating Items.
            string[][] строки = Среда.UI(() =>
            {
                ListView список = (ListView)Поле(окно, "listView1");
                return Enumerable.Range(0, список.VirtualListSize).Select(i => список.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).ToArray()).ToArray();
            });
            // Column 1 holds the waybill number; the second row is then checked in full.
            Assert.Equal(new[] { "TTN-0123456001", "TTN-0123456002", "TTN-0123456003" }, строки.Select(x => x[1]));
            Assert.Equal(new[] { "2", "TTN-0123456002", "МО-2002", "2024-03-02", "020000000202" }, строки[1]);
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Слепая_приемка_списка_с_понижением_формата()
        {
            Среда.Старт();
            Неотработанные_ТТН список = Получить_список();
            // Only the list window is closed; the stored reply stays in place for blind
            // acceptance.
            Среда.UI(() => список.Close());
            Слепая_Приемка_ТТН окно = Открыть<Слепая_Приемка_ТТН>("labelПриемкаТТН_Click");
            Нажать(окно, "button1");
            Нажать(окно, "button2");
            Среда.Опрос_до_финала("NoAnswerTTN_Hide_Table");

            Assert.All(Среда.Строки("SELECT Статус FROM NoAnswerTTN_Hide_Table"), x => Assert.Equal("[ФИНАЛ] Принята", x[0]));
            Assert.Equal(new[] { "TTN-0123456001", "TTN-0123456002", "TTN-0123456003" }, Среда.Строки("SELECT НомерTTN FROM TTN ORDER BY НомерTTN").Select(x => x[0]));
            // У ТТН-0123456002 формат v3: акт v4 отказан, Error_format отправил v3.
            Assert.Contains("WayBillAct_v3", Среда.Строки("SELECT Акт FROM NoAnswerTTN_Hide_Table WHERE НомерTTN = 'TTN-0123456002'")[0][0]);
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Error_format_без_младшего_формата_финал()
        {
            Среда.Старт();
            Слепая_Приемка_ТТН окно = Открыть<Слепая_Приемка_ТТН>("labelПриемкаТТН_Click");
            Ввести(окно, "TTN-0123456002");
            Нажать(окно, "button2");
            // Waits until the request identifier has been written, which shows the act was sent.
            Среда.Ждать(() => Среда.Строки("SELECT ИдентификаторЗапроса FROM NoAnswerTTN_Hide_Table")[0][0] != "");
            string ид = Среда.Строки("SELECT ИдентификаторЗапроса FROM NoAnswerTTN_Hide_Table")[0][0];
            // Renaming the act drops the v4 suffix, so Error_format finds no lower format left to
            // fall back to.
            Среда.Строки("UPDATE NoAnswerTTN_Hide_Table SET Акт = replace(Акт, 'WayBillAct_v4', 'WayBillAct')");

            // Called directly with the request id, without polling, and off the UI thread.
            окно.Error_format(ид);

            Assert.StartsWith("[ФИНАЛ] ЕГАИС не принял ни один формат", Среда.Строки("SELECT Статус FROM NoAnswerTTN_Hide_Table")[0][0]);
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Переотправка_известной_и_неизвестной_ТТН()
        {
            Среда.Старт();
            Переотправка_ТТН окно = Открыть<Переотправка_ТТН>("labelПереотправкаТТН_Click");
            // With an empty text box, pressing send must not create the TTN_Reload table.
            Нажать(окно, "button2");
            Assert.False(FunctionList.Check_Exist_Table("TTN_Reload"));

            // CRLF-separated lines with a trailing newline: one known waybill and one unknown one.
            Ввести(окно, "TTN-0123456001\r\nTTN-9999999999\r\n");
            Нажать(окно, "button2");
            Среда.Опрос_до_финала("TTN_Reload");

            // Ordered by НомерСтроки, so index 0 is the first input line.
            var статусы = Среда.Строки("SELECT Статус FROM TTN_Reload ORDER BY НомерСтроки");
            Assert.Equal("[ФИНАЛ] Получена на УТМ", статусы[0][0]);
            Assert.StartsWith("[ФИНАЛ] ЕГАИС просит время", статусы[1][0]);
            Среда.UI(() => окно.Close());
        }
    }
}
