/*
 * Saves a licence key typed by the user and asks the main form to recheck the licence.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Ввод_лицензии : Form
    {
        private Label label1;
        private TextBox textBoxКлюч;
        private Button buttonСохранить;

        public Ввод_лицензии()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ключ - в файл лицензии текущего месяца, который читает Kernel.GetFunctional; затем
        /// проверка заново через Главная.updatelic.
        /// </summary>
        private void buttonСохранить_Click(object sender, EventArgs e)
        {
            string папка = Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди;
            Directory.CreateDirectory(папка);
            // The month is not zero-padded, so month 3 gives a name starting "3_"; spaces around
            // the key are trimmed.
            Kernel.WriteBD(папка + "\\" + DateTime.Now.Month + "_" + DateTime.Now.Year + ".akv", textBoxКлюч.Text.Trim());
            // Owner is read before Close; closing also runs Form_FormClosed, which unlocks the
            // main form.
            Главная главная = (Главная)Owner;
            Close();
            главная.updatelic();
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            textBoxКлюч = new TextBox();
            buttonСохранить = new Button();
            this.SuspendLayout();
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Text = "Ключ лицензии:";
            textBoxКлюч.Location = new Point(120, 12);
            textBoxКлюч.Size = new Size(300, 20);
            buttonСохранить.Location = new Point(430, 10);
            buttonСохранить.Size = new Size(100, 24);
            buttonСохранить.Text = "Сохранить";
            buttonСохранить.Click += buttonСохранить_Click;
            this.ClientSize = new Size(542, 48);
            this.Controls.Add(label1);
            this.Controls.Add(textBoxКлюч);
            this.Controls.Add(buttonСохранить);
            this.Name = "Ввод_лицензии";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Лицензия на программу";
            this.FormClosed += FunctionList.Form_FormClosed;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
