/*
 * Tests the second-register write-off window. Positions are chosen by alcocode and added to the
 * act with an optional quantity, a reason is picked, and the act is sent and polled to final.
 * Quantities on the УТМ server are then checked. A second act, for more than remains, must end as
 * not on rests and change nothing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Списание_2_рег_tests
    {
        /// <summary>
        /// Private controls are read by field name through reflection, and the cast fails if the
        /// field holds another type.
        /// </summary>
        private static T Поле<T>(Form окно, string имя) => (T)окно.GetType().GetField(имя, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно);

        private static void Нажать(Form окно, string обработчик) =>
            окно.GetType().GetMethod(обработчик, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });

        /// <summary>Выбирает позицию по алкокоду, количество (null - остаток по умолчанию), добавляет в акт.</summary>
        private static void Добавить(Form окно, string алкокод, string количество)
        {
            ComboBox позиции = Поле<ComboBox>(окно, "comboBox1");
            // FindIndex gives -1 when no item starts with the alcocode, which clears the
            // selection.
            позиции.SelectedIndex = позиции.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith(алкокод));
            if (количество != null)
                Поле<TextBox>(окно, "textBox1").Text = количество;
            Нажать(окно, "button1_Click");
        }

        [Fact]
        public void Акт_проводится_и_уменьшает_остатки_сверх_остатка_не_проводится()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            Списание_2_рег окно = null;
            Среда.UI(() => { окно = new Списание_2_рег(); окно.Show(Среда.Главная); });
            Среда.UI(() =>
            {
                // Rests offer exactly two shop-register positions in this window.
                Assert.Equal(2, Поле<ComboBox>(окно, "comboBox1").Items.Count);
                Добавить(окно, "0300000000012345001", "2");
                Добавить(окно, "0300000000012345008", null);
                Поле<ComboBox>(окно, "comboBox2").SelectedItem = "Порча";
                Нажать(окно, "button2_Click");
            });
            Среда.Опрос_до_финала("ActWriteOff_reg2");
            Assert.Equal("[ФИНАЛ] Проведен", Среда.Строки("SELECT Статус FROM ActWriteOff_reg2")[0][0]);
            // Writing off 2 of alcocode 0300000000012345001 leaves 3. Alcocode 0300000000012345008
            // was added with no quantity, so its whole rest went, leaving 0.
            Assert.Equal(3, Среда.Утм.Количество2("0300000000012345001"));
            Assert.Equal(0, Среда.Утм.Количество2("0300000000012345008"));

            Среда.UI(() =>
            {
                // Asking for 4 when 3 remain must be refused, and the rest stays at 3.
                Добавить(окно, "0300000000012345001", "4");
                Нажать(окно, "button2_Click");
            });
            Среда.Опрос_до_финала("ActWriteOff_reg2");
            Assert.Equal("[ФИНАЛ] Нет на остатках (необеспеченный расход)", Среда.Строки("SELECT Статус FROM ActWriteOff_reg2")[0][0]);
            Assert.Equal(3, Среда.Утм.Количество2("0300000000012345001"));
        }
    }
}
