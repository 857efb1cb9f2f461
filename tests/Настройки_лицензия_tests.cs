/*
 * Tests the settings window's UTM connection and the licence key window. Both are shown over
 * Главная with its interface locked and driven by calling their handlers directly on the UI
 * thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Egais_Master.Tests
{
    public class Настройки_лицензия_tests
    {
        private static void Ввести(Form окно, string поле, string текст)
        {
            ((TextBox)окно.GetType().GetField(поле, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(окно)).Text = текст;
        }

        /// <summary>
        /// First throws if panelPay1 is missing from the function panel.
        /// </summary>
        private static bool Платное_открыто()
        {
            return Среда.Главная.panelFUNC.Controls.Cast<Control>().First(x => x.Name == "panelPay1").Enabled;
        }

        [Fact]
        public void Подключение_к_УТМ_и_к_неотвечающему_адресу()
        {
            Среда.Старт(с_утм: false);
            // The stub UTM is started only after a start-up without one, so the connection can
            // come only from the settings window.
            Среда.Утм = new UtmStub.Utm();
            Среда.Утм.Start(0);
            Среда.UI(() =>
            {
                Настройки окно = new Настройки();
                окно.Show(Среда.Главная);
                Среда.Главная.lock_interface();
                Ввести(окно, "textBoxАдрес", Среда.Утм.Url);
                окно.button4_Click_1(null, null);
                Assert.Equal("030000123456", Data.ФСРАР_айди);
                Assert.True(Среда.Главная.panelFUNC.Enabled);
                Assert.Contains("030000123456", Среда.Главная.richTextBoxИнформация.Text);
                // A working address is saved to the settings file.
                Assert.Equal(Среда.Утм.Url, Kernel.ReadBD(Program.Файл_настроек));

                // An address with nothing listening resets the id to "0" and disables the function
                // panel again.
                Ввести(окно, "textBoxАдрес", "http://localhost:1/");
                окно.button4_Click_1(null, null);
                Assert.Equal("0", Data.ФСРАР_айди);
                Assert.False(Среда.Главная.panelFUNC.Enabled);
                окно.Close();
                // Closing the settings window re-enables the free panel locked above.
                Assert.True(Среда.Главная.panelFree.Enabled);
            });
        }

        [Fact]
        public void Неверный_ключ_оставляет_бесплатную_лицензию()
        {
            Среда.Старт();
            Среда.UI(() =>
            {
                Ввод_лицензии окно = new Ввод_лицензии();
                окно.Show(Среда.Главная);
                Среда.Главная.lock_interface();
                // A 32-character key that is not accepted keeps the free licence: the paid panel
                // stays closed and the function panel stays enabled.
                Ввести(окно, "textBoxКлюч", "0123456789ABCDEF0123456789ABCDEF");
                typeof(Ввод_лицензии).GetMethod("buttonСохранить_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(окно, new object[] { null, EventArgs.Empty });
                Assert.Equal("Бесплатная", Data.Лицензия);
                Assert.False(Платное_открыто());
                Assert.True(Среда.Главная.panelFUNC.Enabled);
            });
        }
    }
}
