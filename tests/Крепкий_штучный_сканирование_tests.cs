/*
 * Tests the strong piece inventory. Marks for a справка 2 are first brought into Marki through a
 * request and polling round. The scanning window is opened from the main menu and fed lines as a
 * scanner would type them, and the result window compares the scans with the register. The helpers
 * are internal so other tests can share them; they reach private handlers and fields by reflection
 * and run UI work through Среда.UI. The two windows take turns over FunctionList.link_positions
 * and FunctionList.contextMenuStrip, so the helpers wait on those rather than on the forms alone.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Крепкий_штучный_сканирование_tests
    {
        // Справка 2 FB-000000100001 of the stand-in holds Марка1..3; Чужая is a mark of another
        // alcocode (…007) that no register holds.
        internal const string Справка_с_марками = "FB-000000100001";
        internal const string Марка1 = "22N61312A1X4HEKVYY141ZTNEYEJ962FNC4HR7H6T5IE0JCKMIRMCSV5N5B6MWH4VXXO";
        internal const string Марка2 = "22N92622A1X4HEKVYY1I8JXYDL77U39T3IT4F1T4TZ1EE85WBB6BEE3Q0SJ8KT010FYO";
        internal const string Марка3 = "22N42282A1X4HEKVYY11YIA7ELWK3CVG7TQZPDNN3JSDXA0IVD4UCWYPYDBK5E8C065X";
        internal const string Чужая = "22N99402A1X4HEKVYY7RUUUMBPI9G9TF7ADBUK3IGDFC7IZUZDBMHV7A63SEXBAQAVKA";

        [Fact]
        public void Сканы_сохраняются_и_сверяются_в_окне_результата()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Запросить_марки(Справка_с_марками, "0300000000012345001");

            // The Russian-layout copy of Марка1, a repeat of Марка1 and an empty line are expected
            // to leave a single Марка1 row, so only three rows are stored, all of type PDF-417.
            Крепкий_штучный_сканирование окно = Отсканировать(По_русски(Марка1), Марка1, "", Марка2, Чужая);
            Assert.Equal(new[] { Марка1 + " PDF-417", Марка2 + " PDF-417", Чужая + " PDF-417" },
                Среда.Строки("SELECT Марка, Тип FROM inventory_strong ORDER BY id").Select(x => x[0] + " " + x[1]));

            Крепкий_штучный_результат результат = Сверить(окно);
            // Rows with an empty Марка are dropped before the mark-to-status map is built, since
            // ToDictionary would throw on a repeated key.
            Dictionary<string, string> статусы = Список("Марка", "Статус").Where(x => x[0] != "").ToDictionary(x => x[0], x => x[1]);
            Assert.Equal("В_наличии", статусы[Марка1]);
            Assert.Equal("В_наличии", статусы[Марка2]);
            Assert.Equal("Не_отсканирована", статусы[Марка3]);
            Assert.Equal("Нет_на_остатках", статусы[Чужая]);
            // button4 is expected to write only the unscanned Марка3 to inventory_strong_mark.
            Среда.UI(() => Вызвать(результат, "button4_Click", null, EventArgs.Empty));
            Assert.Equal(new[] { Марка3 }, Среда.Строки("SELECT Марка FROM inventory_strong_mark WHERE Марка <> ''").Select(x => x[0]));

            // Closing the result gives the scanning window back its list and context menu; the menu
            // of Главная stays locked until the scanning window closes.
            Среда.UI(() => результат.Close());
            Среда.UI(() =>
            {
                Assert.True(окно.Enabled);
                // The three positions back in link_positions are the scanning window's own rows.
                Assert.Equal(3, FunctionList.link_positions.Count);
                Assert.Equal(окно.Name, FunctionList.contextMenuStrip.Name);
                Assert.False(Среда.Главная.panelFree.Enabled);
                окно.Close();
                Assert.True(Среда.Главная.panelFree.Enabled);
            });
        }

        /// <summary>
        /// Марки справки 2 в Marki так, как их получает программа: строка журнала Zapros_Marok_Table
        /// и запрос QueryRestBCode, ответ разбирает опрос.
        /// </summary>
        internal static void Запросить_марки(string справка2, string алкокод)
        {
            // The request body carries the current FSRAR id and the справка 2 as the ФОРМА2
            // parameter.
            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryRestBCode.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns:Documents Version=\"1.0\" xmlns:ns=\"http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01\" xmlns:qp=\"http://fsrar.ru/WEGAIS/QueryParameters\"><ns:Owner><ns:FSRAR_ID>" + Data.ФСРАР_айди +
                "</ns:FSRAR_ID></ns:Owner><ns:Document><ns:QueryRestBCode><qp:Parameters><qp:Parameter><qp:Name>ФОРМА2</qp:Name><qp:Value>" + справка2 + "</qp:Value></qp:Parameter></qp:Parameters></ns:QueryRestBCode></ns:Document></ns:Documents>");
            // The returned id locates the Out row whose key becomes the journal row's transport
            // id, which is how polling finds the answer.
            string id = Kernel.OUT_UTM_BD("xml_zapros/QueryRestBCode.xml", "opt/in/QueryRestBCode", "Zapros_Marok_Table");
            string ключ = Среда.Строки("SELECT key FROM Out WHERE id = " + id)[0][0];
            // Creates the journal table in case the window has not; the insert that follows makes
            // the row look already sent.
            Выполнить("CREATE TABLE IF NOT EXISTS Zapros_Marok_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, Алкокод TEXT NOT NULL, Марки TEXT)");
            Выполнить("INSERT INTO Zapros_Marok_Table (НомерСтроки, ИдентификаторЗапроса, Статус, Справка2, Алкокод, Марки) VALUES (0, @ключ, '[ОТПРАВКА]', @справка2, @алкокод, '')",
                ("@ключ", ключ), ("@справка2", справка2), ("@алкокод", алкокод));
            Среда.Опрос_до_финала("Zapros_Marok_Table");
        }

        /// <summary>
        /// Окно сканирования из меню, строки вводятся как сканер: текст и Enter.
        /// </summary>
        internal static Крепкий_штучный_сканирование Отсканировать(params string[] строки)
        {
            Крепкий_штучный_сканирование окно = Среда.UI(() =>
            {
                Вызвать(Среда.Главная, "labelИнвентКрепШТ_Click", null, EventArgs.Empty);
                return Application.OpenForms.OfType<Крепкий_штучный_сканирование>().Single();
            });
            // The shared context menu taking the window's name is the sign that the window has
            // finished setting itself up.
            Среда.Ждать(() => Среда.UI(() => FunctionList.contextMenuStrip.Name == окно.Name));
            foreach (string строка in строки)
            {
                Среда.UI(() =>
                {
                    TextBox поле = (TextBox)окно.GetType().GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);
                    поле.Text = строка;
                    // Each line goes into textBox1 and is followed by a KeyDown with Enter, on the
                    // UI thread, one line at a time.
                    Вызвать(окно, "textBox1_KeyDown", поле, new KeyEventArgs(Keys.Enter));
                });
            }
            return окно;
        }

        /// <summary>
        /// Кнопка сверки окна сканирования; ждет, пока окно результата заполнит список.
        /// </summary>
        internal static Крепкий_штучный_результат Сверить(Крепкий_штучный_сканирование окно)
        {
            Среда.UI(() => Вызвать(окно, "button1_Click", null, EventArgs.Empty));
            // The result window is taken as filled once link_positions holds items of a type
            // nested in Крепкий_штучный_результат.
            Среда.Ждать(() => Среда.UI(() => FunctionList.link_positions.Any(x => x.GetType().DeclaringType == typeof(Крепкий_штучный_результат))));
            return Среда.UI(() => Application.OpenForms.OfType<Крепкий_штучный_результат>().Single());
        }

        /// <summary>
        /// Марка, набранная сканером в русской раскладке.
        /// </summary>
        internal static string По_русски(string марка)
        {
            const string en = "QWERTYUIOPASDFGHJKLZXCVBNM", ru = "ЙЦУКЕНГШЩЗФЫВАПРОЛДЯЧСМИТЬ";
            // Each letter is swapped for the one at the same index in the other string, and all
            // other characters stay as they are, so "22N6" becomes "22Т6"; lowercase letters are
            // left alone.
            return new string(марка.Select(c => en.IndexOf(c) >= 0 ? ru[en.IndexOf(c)] : c).ToArray());
        }

        /// <summary>
        /// Строки виртуального списка (FunctionList.link_positions): значения названных полей.
        /// </summary>
        internal static List<string[]> Список(params string[] поля)
        {
            // Reads public fields by name from each list item; a null field becomes an empty
            // string through Convert.ToString.
            return Среда.UI(() => FunctionList.link_positions.Select(x => поля.Select(п => Convert.ToString(x.GetType().GetField(п).GetValue(x))).ToArray()).ToList());
        }

        internal static object Вызвать(object окно, string метод, params object[] аргументы)
        {
            // Finds public and non-public instance methods alike, so it serves private form
            // handlers as well as public ones.
            return окно.GetType().GetMethod(метод, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(окно, аргументы);
        }

        internal static void Выполнить(string sql, params (string имя, object значение)[] параметры)
        {
            // Holds Data.БДЛокер around the write, so it is serialised with any other code that
            // takes that lock.
            lock (Data.БДЛокер)
            {
                // Opens a fresh connection for each call and disposes it once the statement has
                // run; values go in as named parameters.
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                    foreach (var п in параметры)
                        cmd.Parameters.AddWithValue(п.имя, п.значение);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
