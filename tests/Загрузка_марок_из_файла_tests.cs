/*
 * Drives the window that loads marks from a text file whose lines hold a mark, an alcocode and a
 * справка 2 separated by semicolons. The test presses the window's private handlers through
 * reflection on the UI thread and checks the status messages. It then checks the rows added to
 * Marki with source 1С. Finally it rebuilds the first-register leftovers to see the loaded marks
 * attached to the position of that справка 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Загрузка_марок_из_файла_tests
    {
        /// <summary>
        /// Calls a private click handler by name with a null sender, as a button press would; the
        /// name must match an instance method of the form or GetMethod returns null.
        /// </summary>
        private static void Нажать(Form окно, string обработчик) =>
            окно.GetType().GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });

        [Fact]
        public void Марки_из_файла_в_Marki_и_к_своей_справке()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            string латинская = "22N00000A1X4HEKVYY6QWERTYUIOPASDFGHJKLZXCVBNM00000000000000000000001";
            string русская = "22Т00000Ф1Ч4РУЛМНН6ЙЦУКЕНГШЩЗФЫВАПРОЛДЯЧСМИТЬ00000000000000000000002";
            string файл = Path.Combine(Path.GetTempPath(), "марки_1с.txt");
            // The middle line has only two fields and is expected to be skipped; the other two
            // carry the same alcocode and справка 2, one typed in Latin and one in Cyrillic
            // letters.
            File.WriteAllLines(файл, new[] { латинская + ";0300000000012345006;FB-000000100006", "плохая строка;0300000000012345006", русская + ";0300000000012345006;FB-000000100006" });
            Среда.Сообщения.Clear();
            Среда.UI(() =>
            {
                Загрузка_марок_из_файла окно = new Загрузка_марок_из_файла();
                окно.Show(Среда.Главная);
                TextBox путь = (TextBox)окно.GetType().GetField("textBox1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);
                // The load button is pressed first with an empty path, then with a path that does
                // not exist, then with the written file.
                Нажать(окно, "button2_Click");
                путь.Text = файл + ".нет";
                Нажать(окно, "button2_Click");
                путь.Text = файл;
                Нажать(окно, "button2_Click");
                Нажать(окно, "button3_Click");
                Нажать(окно, "button3_Click");
                окно.Close();
            });
            // Waits for exactly four messages: two not-found reports, a load that adds two marks
            // and skips the malformed line, and a repeat load that adds none and skips all three.
            Среда.Ждать(() => Среда.Сообщения.Count == 4);
            Assert.Equal(new[] { "Файл не найден: ", "Файл не найден: " + файл + ".нет", "Добавлено марок: 2, пропущено: 1", "Добавлено марок: 0, пропущено: 3" }, Среда.Сообщения);
            Assert.Equal(2, Среда.Строки("SELECT марка FROM Marki WHERE списано = '0' AND Источник = '1С'").Count);

            Остатки1го остатки = new Остатки1го();
            остатки.Загрузить_из_БД();
            остатки.Произвести_определение_марок();
            Позиция1гоРегистра позиция = остатки.позиции_1го_рег.Single(x => x.Справка2 == "FB-000000100006");
            // The Cyrillic-typed mark is expected back in Latin letters, so it differs from the
            // first mark only in its final character.
            Assert.Equal(new[] { латинская, латинская.Substring(0, 67) + "2" }, позиция.Марки.Select(x => x.Значение_марки));
        }
    }
}
