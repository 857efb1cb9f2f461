/*
 * Settings window for the УТМ connection: it shows the stored address and what the last connection
 * attempt found. The button writes the typed address to the settings file, stops the main form's
 * timer and reconnects through Program.Подключение_к_УТМ. It then re-runs the main form's Shown
 * handler and refreshes this window's text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Настройки : Form
    {
        private Label label1;
        private TextBox textBoxАдрес;
        private Button button4;
        private RichTextBox richTextBoxРезультат;

        public Настройки()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Адрес УТМ из настроек и то, что нашло последнее подключение.
        /// </summary>
        public void Настройки_Shown(object sender, EventArgs e)
        {
            textBoxАдрес.Text = Data.Путь_до_утм;
            // An FSRAR ID of "0" is taken to mean УТМ did not answer, and a line with the address
            // is put first.
            richTextBoxРезультат.Text = (Data.ФСРАР_айди == "0" ? "УТМ не отвечает: " + Data.Путь_до_утм + "\r\n\r\n" : "") +
                "FSRAR ID:" + Data.ФСРАР_айди + "\r\nОрганизация:" + Организация_Информация.Имя + "\r\nИНН:" + Организация_Информация.ИНН +
                "\r\nКПП:" + Организация_Информация.КПП + "\r\nВерсия УТМ:" + Data.Версия_УТМ + "\r\nЛицензия:" + Data.Лицензия;
        }

        /// <summary>
        /// Подключиться: адрес в файл настроек, подключение как при запуске, меню главной по итогу.
        /// </summary>
        public void button4_Click_1(object sender, EventArgs e)
        {
            Kernel.WriteBD(Program.Файл_настроек, textBoxАдрес.Text.Trim());
            // The owner must be the main form; any other owner makes this cast throw.
            Главная главная = (Главная)Owner;
            главная.timer1.Stop();
            Program.Подключение_к_УТМ(главная);
            // Re-running the main form's Shown handler rebuilds its menu from the new connection
            // result.
            главная.Главная_Shown(null, null);
            Настройки_Shown(null, null);
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textBoxАдрес = new TextBox();
            button4 = new Button();
            richTextBoxРезультат = new RichTextBox();
            this.SuspendLayout();
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Text = "Адрес УТМ:";
            textBoxАдрес.Location = new Point(100, 12);
            textBoxАдрес.Size = new Size(300, 20);
            button4.Location = new Point(410, 10);
            button4.Size = new Size(130, 24);
            button4.Text = "Подключиться";
            button4.Click += button4_Click_1;
            richTextBoxРезультат.Location = new Point(12, 45);
            richTextBoxРезультат.Size = new Size(528, 180);
            richTextBoxРезультат.ReadOnly = true;
            this.ClientSize = new Size(552, 237);
            this.Controls.Add(label1);
            this.Controls.Add(textBoxАдрес);
            this.Controls.Add(button4);
            this.Controls.Add(richTextBoxРезультат);
            this.Name = "Настройки";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Настройки связи с УТМ";
            this.Shown += Настройки_Shown;
            this.FormClosed += FunctionList.Form_FormClosed;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
