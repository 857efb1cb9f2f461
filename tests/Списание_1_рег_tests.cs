/*
 * Tests the first-register write-off window. Marks of one справка are fetched and two of three are
 * scanned, and the comparison result adds the missing ones to the write-off. The window is opened
 * through the main form's menu label, the act is built and sent, and polling runs until it is
 * final. A second test checks how typed marks are matched against marks not yet written off.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Egais_Master.Tests.Крепкий_штучный_сканирование_tests;

namespace Egais_Master.Tests
{
    public class Списание_1_рег_tests
    {
        // A mark of справка 2 FB-000000100002 that the stand-in doesn't hold (it came on a waybill).
        private const string Справка2 = "FB-000000100002";
        private const string Марка_не_на_остатках = "22N24942A1X4HEKVYY266ZTDGQBMYL9V8DF864BSU8JTLGWB0G0V4IZ9UUKUBHUSTKCD";

        private static Списание_1_рег Открыть()
        {
            Списание_1_рег окно = Среда.UI(() =>
            {
                // The window is opened as the user opens it, through the main form's label
                // handler. Single then requires exactly one open Списание_1_рег.
                Вызвать(Среда.Главная, "labelСписаниеРег1_Click", null, EventArgs.Empty);
                return Application.OpenForms.OfType<Списание_1_рег>().Single();
            });
            // The test treats the window as ready once FunctionList.contextMenuStrip carries the
            // window's name.
            Среда.Ждать(() => Среда.UI(() => FunctionList.contextMenuStrip.Name == окно.Name));
            return окно;
        }

        [Fact]
        public void Несканированные_марки_инвентаризации_списываются()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            // Fills Marki with Марка1 to Марка3 of Справка_с_марками, using the helper imported
            // from Крепкий_штучный_сканирование_tests.
            Запросить_марки(Справка_с_марками, "0300000000012345001");
            Выполнить("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345002', @справка2, @марка, NULL, '0')",
                ("@справка2", Справка2), ("@марка", Марка_не_на_остатках));
            // Only Марка1 and Марка2 are scanned, so Марка3 is the missing mark.
            Крепкий_штучный_сканирование сканирование = Отсканировать(Марка1, Марка2);
            Крепкий_штучный_результат результат = Сверить(сканирование);
            Среда.UI(() =>
            {
                // button4_Click on the result window is pressed before the windows are closed. The
                // write-off that follows expects Марка3 and the inserted mark.
                Вызвать(результат, "button4_Click", null, EventArgs.Empty);
                результат.Close();
                сканирование.Close();
            });

            Списание_1_рег окно = Открыть();
            Среда.UI(() =>
            {
                Вызвать(окно, "button2_Click", null, EventArgs.Empty);
                ((ComboBox)окно.Controls.Find("comboBox1", true)[0]).SelectedItem = "Недостача";
                Вызвать(окно, "button3_Click", null, EventArgs.Empty);
            });
            // Every row must first get a request id, so the final-status wait that follows covers
            // sent acts.
            Среда.Ждать(() => Среда.Строки("SELECT ИдентификаторЗапроса FROM ActWriteOff_reg1").All(x => x[0] != ""));
            Среда.Опрос_до_финала("ActWriteOff_reg1");

            // The scanned-but-missing Марка3 passes. The mark inserted under FB-000000100002 is
            // refused as not on rests.
            Assert.Equal(new[] { Справка_с_марками + " " + Марка3 + " [ФИНАЛ] Проведен", Справка2 + " " + Марка_не_на_остатках + " [ФИНАЛ] Нет на остатках (необеспеченный расход)" },
                Среда.Строки("SELECT Справка2, Марки, Статус FROM ActWriteOff_reg1 ORDER BY Справка2").Select(x => string.Join(" ", x)));
            Assert.Equal("Актом списания с 1 регистра", Среда.Строки("SELECT списано FROM Marki WHERE марка = '" + Марка3 + "'")[0][0]);
            Assert.Single(Среда.Строки("SELECT id FROM Protocol_ActWriteOff"));
            // The УТМ server keeps 2 on the first register for Справка_с_марками after Марка3
            // goes.
            Assert.Equal(2, Среда.Утм.Количество1(Справка_с_марками));
            Среда.UI(() => окно.Close());
        }

        [Fact]
        public void Введенные_марки_ищутся_среди_несписанных()
        {
            Среда.Старт();
            Выполнить("INSERT INTO Marki (алкокод, справка2, марка, остаток, списано) VALUES ('0300000000012345001', @справка2, @марка1, NULL, '0'), ('0300000000012345001', @справка2, @марка2, NULL, 'Актом списания с 1 регистра')",
                ("@справка2", Справка_с_марками), ("@марка1", Марка1), ("@марка2", Марка2));
            Списание_1_рег окно = Открыть();
            Среда.UI(() =>
            {
                // Input: Марка1 through По_русски, a blank line, Марка2, and Марка1 again. Two
                // rows are expected: one row for Марка1, and one for Марка2, which is already
                // written off and is shown with "-" as its справка.
                окно.Controls.Find("textBox1", true)[0].Text = По_русски(Марка1) + "\r\n\r\n" + Марка2 + "\r\n" + Марка1;
                Вызвать(окно, "button1_Click", null, EventArgs.Empty);
            });
            Assert.Equal(new[] { Справка_с_марками + " " + Марка1 + " К списанию", "- " + Марка2 + " Не найдена среди марок 1го регистра - не списывается" },
                Список("Справка2", "Марки", "Статус").Select(x => string.Join(" ", x)));
            Среда.UI(() => окно.Close());
        }
    }
}
