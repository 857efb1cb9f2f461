/*
 * Shows one of two reference tables in an editable grid, chosen with comboBox1. A change of
 * selection calls Открыть<T> for the chosen record type. Открыть<T> creates the table if needed
 * and binds the three delegates Загрузить, Сохранить and Удалить to a database object for that
 * table. The buttons call only these delegates, so the same handlers work for either record type.
 * After every save or delete the grid is reloaded with the current search text. The Shown handler
 * sets the first selection; until then the delegates are null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Egais_Master.Справочники;
using Egais_Master.Универсальные_операции;

namespace Egais_Master
{
    /// <summary>
    /// Редакторы справочников (Марки, Организации): строки таблицы справочника в сетке, поиск,
    /// добавление, изменение и удаление через Универсальные_операции_БД.
    /// </summary>
    public class Справочники_интерфейс : Form
    {
        private IContainer components;
        private DataGridView dataGridView1;
        public Panel panel1;
        private ComboBox comboBox1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private Button button3;
        private Button button4;
        private Label label2;

        /// <summary>
        /// Операции открытого справочника (задаются в Открыть).
        /// </summary>
        private Action<string> Загрузить;
        private Action<object> Сохранить;
        private Action<object> Удалить;

        public Справочники_интерфейс()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Открыть справочник: таблица по классу записи, столбцы по ее свойствам с весами ширины.
        /// </summary>
        private void Открыть<T>(string имя_таблицы, string запрос_поиска, int[] коэффициенты)
        {
            // Each call makes a new database object that the three lambdas below capture.
            // Switching the table therefore replaces all three operations together.
            Универсальные_операции_БД бд = new Универсальные_операции_БД(имя_таблицы);
            бд.Создать_таблицу<T>();
            Загрузить = поиск =>
            {
                // Every load binds a new BindingList, so rows added with Добавить but not yet
                // saved are dropped by a search, a save or a delete.
                dataGridView1.DataSource = new BindingList<T>(бд.Загрузить_из_бд_список<T>(запрос_поиска, new Dictionary<string, object> { { "@searchText", поиск } }));
                PropertyInfo[] свойства = typeof(T).GetProperties();
                // Weights are matched to properties by position, so коэффициенты needs at least
                // one entry per public property of T, or indexing fails. Column names are taken to
                // equal property names.
                for (int i = 0; i < свойства.Length; i++)
                    dataGridView1.Columns[свойства[i].Name].FillWeight = коэффициенты[i];
                dataGridView1.PerformLayout();
                // Requires T to have a property named id, which the delete lambda also reads.
                dataGridView1.Columns["id"].ReadOnly = true;
                // AllowUserToAddRows is false, so no placeholder row is counted.
                label2.Text = "Записей: " + dataGridView1.Rows.Count;
            };
            // The cast succeeds only for a row of the table opened last.
            Сохранить = запись => бд.Сохранить_в_бд_запись((T)запись);
            // The id is read by reflection and parsed from its string form, so a missing or
            // non-numeric id becomes 0. For example, a new row whose id is null gives "" and then
            // 0.
            Удалить = запись => бд.Удалить_запись(int.TryParse(Convert.ToString(typeof(T).GetProperty("id").GetValue(запись)), out int id) ? id : 0);
            Загрузить(textBox1.Text);
        }

        private void Справочники_интерфейс_Shown(object sender, EventArgs e)
        {
            FormClosed += FunctionList.Form_FormClosed;
            // The initial index is -1, so this fires SelectedIndexChanged and opens the first
            // table.
            comboBox1.SelectedIndex = 0;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every index other than 0 opens Организация.
            if (comboBox1.SelectedIndex == 0)
                Открыть<Марка>(Марка.Имя_таблицы(), Марка.Запрос_поиска(), Марка.Коэффициенты_заголовков());
            else
                Открыть<Организация>(Организация.Имя_таблицы(), Организация.Запрос_поиска(), Организация.Коэффициенты_заголовков());
        }

        /// <summary>
        /// Найти
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Загрузить(textBox1.Text);
        }

        /// <summary>
        /// Добавить строку: новая пустая запись в сетке, в базу - по "Сохранить".
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            IBindingList список = (IBindingList)dataGridView1.DataSource;
            // AddNew appends a default-constructed T. Because user-added rows are off in the grid,
            // this is the only way to add a row.
            список.AddNew();
            dataGridView1.CurrentCell = dataGridView1.Rows[список.Count - 1].Cells[0];
        }

        /// <summary>
        /// Сохранить текущую строку (новую - добавить, прочитанную - изменить).
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentRow == null) return;
            dataGridView1.EndEdit();
            // EndEdit commits the cell, and EndCurrentEdit pushes the value into the bound object.
            // Without both, the value being typed would not be saved.
            BindingContext[dataGridView1.DataSource].EndCurrentEdit();
            Сохранить(dataGridView1.CurrentRow.DataBoundItem);
            // Reloading shows values assigned by the database, such as the id of a newly saved
            // row.
            Загрузить(textBox1.Text);
        }

        /// <summary>
        /// Удалить текущую строку
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentRow == null) return;
            Удалить(dataGridView1.CurrentRow.DataBoundItem);
            Загрузить(textBox1.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the comboBox1 items, Марка then Организация, must match the index test in
        /// comboBox1_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            dataGridView1 = new DataGridView();
            panel1 = new Panel();
            comboBox1 = new ComboBox();
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            button4 = new Button();
            label2 = new Label();
            ((ISupportInitialize)dataGridView1).BeginInit();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.Location = new Point(12, 112);
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.Size = new Size(976, 426);
            dataGridView1.TabIndex = 290;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(textBox1);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button4);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(976, 94);
            panel1.TabIndex = 289;
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox1.Items.AddRange(new object[] { Марка.Имя_справочника(), Организация.Имя_справочника() });
            comboBox1.Location = new Point(12, 12);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(200, 28);
            comboBox1.TabIndex = 1;
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            // 
            // textBox1
            // 
            textBox1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(226, 12);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(400, 26);
            textBox1.TabIndex = 2;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(636, 9);
            button1.Name = "button1";
            button1.Size = new Size(120, 32);
            button1.TabIndex = 3;
            button1.Text = "Найти";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(12, 50);
            button2.Name = "button2";
            button2.Size = new Size(140, 32);
            button2.TabIndex = 4;
            button2.Text = "Добавить";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(162, 50);
            button3.Name = "button3";
            button3.Size = new Size(140, 32);
            button3.TabIndex = 5;
            button3.Text = "Сохранить";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // button4
            // 
            button4.FlatStyle = FlatStyle.Flat;
            button4.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button4.Location = new Point(312, 50);
            button4.Name = "button4";
            button4.Size = new Size(140, 32);
            button4.TabIndex = 6;
            button4.Text = "Удалить";
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(470, 56);
            label2.Name = "label2";
            label2.Size = new Size(100, 20);
            label2.TabIndex = 59;
            label2.Text = "Записей: -";
            // 
            // Справочники_интерфейс
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(1000, 550);
            this.Controls.Add(dataGridView1);
            this.Controls.Add(panel1);
            this.Name = "Справочники_интерфейс";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Справочники";
            this.Shown += Справочники_интерфейс_Shown;
            ((ISupportInitialize)dataGridView1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
