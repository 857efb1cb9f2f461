/*
 * Reads marks from a text file into a virtual list and saves the new ones into the marks table
 * through Универсальные_операции_БД. Обзор picks a file and reads it at once, Прочитать rereads
 * the path in the text box, and Сохранить в базу writes the list. The list uses the shared
 * FunctionList handlers, so every change to positions goes through Обновление_Списка.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Egais_Master.Справочники;
using Egais_Master.Универсальные_операции;

namespace Egais_Master
{
    /// <summary>
    /// Марки из файла учетной системы (строка "марка;алкокод;справка2") в таблицу Marki.
    /// </summary>
    public class Загрузка_марок_из_файла : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        public Panel panel1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private Button button3;
        private Label label2;
        private OpenFileDialog openFileDialog1;

        public Загрузка_марок_из_файла()
        {
            InitializeComponent();
        }

        private List<positia> positions;
        /// <summary>
        /// Counts non-empty lines of the last read that did not split into exactly three parts;
        /// blank lines are not counted, and deleting rows does not change it.
        /// </summary>
        private int пропущено_строк;

        /// <summary>
        /// The three public fields become the columns after "#" through FunctionList.
        /// </summary>
        private class positia
        {
            public positia(string марка, string алкокод, string справка2)
            {
                Марка = марка;
                Алкокод = алкокод;
                Справка2 = справка2;
            }

            public string Марка = "";
            public string Алкокод = "";
            public string Справка2 = "";
        }

        /// <summary>
        /// Обновить список
        /// </summary>
        public void Обновление_Списка()
        {
            // Publishes a copy of positions and drops the row cache, so the list shows the current
            // rows.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = "Прочитано марок: " + positions.Count + ", пропущено строк: " + пропущено_строк;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;
            // index is the menu's first selected row; the file and the database are not touched.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        public void Удаление_всех_записей()
        {
            positions.Clear();
            Обновление_Списка();
        }

        private void Загрузка_марок_из_файла_Shown(object sender, EventArgs e)
        {
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            // Also binds the shared menu and sets the label, so initializationContextMenuEditor is
            // not called separately here.
            Обновление_Списка();
        }

        /// <summary>
        /// Выбрать файл и прочитать его
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) != DialogResult.OK) return;
            textBox1.Text = openFileDialog1.FileName;
            // Reads the chosen file at once through the same handler as Прочитать.
            button2_Click(sender, e);
        }

        /// <summary>
        /// Прочитать файл: строка "марка;алкокод;справка2", марка в русской раскладке переводится в
        /// латиницу, строка не из трех частей пропускается.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (!File.Exists(textBox1.Text))
            {
                MessageBox.Show("Файл не найден: " + textBox1.Text);
                return;
            }
            // Each read replaces the list and resets the skip count instead of adding to them.
            positions = new List<positia>();
            пропущено_строк = 0;
            foreach (string строка in File.ReadAllLines(textBox1.Text))
            {
                if (строка.Trim() == "") continue;
                // Extra separators also skip a line: "a;b;c;" splits into four parts.
                string[] части = строка.Split(';');
                if (части.Length != 3)
                {
                    пропущено_строк++;
                    continue;
                }
                string марка = части[0].Trim();
                // A mark in the Russian keyboard layout is converted before it is stored; other
                // marks are only trimmed.
                if (Марка.Проверка_марки_на_русский_язык(марка))
                    марка = Марка.Преобразовать_марку_в_английский(марка);
                positions.Add(new positia(марка, части[1].Trim(), части[2].Trim()));
            }
            Обновление_Списка();
        }

        /// <summary>
        /// Сохранить прочитанные марки в Marki; марка, которая там уже есть, не добавляется.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            int добавлено = 0;
            Универсальные_операции_БД бд = new Универсальные_операции_БД(Марка.Имя_таблицы());
            lock (Data.БДЛокер)
            {
                // Holds the marks already in the table; Add returns false for those and for a mark
                // repeated in the file, so each mark is saved at most once. The lock covers the
                // load and every save.
                HashSet<string> есть = new HashSet<string>(бд.Загрузить_из_бд_список<Марка>().Select(x => x.марка));
                foreach (positia pos in positions)
                {
                    if (!есть.Add(pos.Марка)) continue;
                    бд.Сохранить_в_бд_запись(new Марка("", pos.Алкокод, pos.Справка2, pos.Марка, "", "0", "1С"));
                    добавлено++;
                }
            }
            // The skipped figure is rows already present plus malformed lines: 7 rows read, 3
            // already stored and 2 bad lines give 4 added and 5 skipped.
            MessageBox.Show("Добавлено марок: " + добавлено + ", пропущено: " + (positions.Count - добавлено + пропущено_строк));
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
        /// Column Tag weights 1, 6, 3, 3 split the width in ListView_SizeChanged; the headers after
        /// "#" follow positia's field order.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            panel1 = new Panel();
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            label2 = new Label();
            openFileDialog1 = new OpenFileDialog();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader1, columnHeader2, columnHeader3 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 112);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 326);
            listView1.TabIndex = 290;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            // 
            // columnHeader4
            // 
            columnHeader4.Tag = "1";
            columnHeader4.Text = "#";
            // 
            // columnHeader1
            // 
            columnHeader1.Tag = "6";
            columnHeader1.Text = "Марка";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "3";
            columnHeader2.Text = "Алкокод";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "3";
            columnHeader3.Text = "Справка 2";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(textBox1);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(776, 94);
            panel1.TabIndex = 289;
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(12, 12);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(600, 26);
            textBox1.TabIndex = 1;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(622, 9);
            button1.Name = "button1";
            button1.Size = new Size(140, 32);
            button1.TabIndex = 2;
            button1.Text = "Обзор...";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(12, 50);
            button2.Name = "button2";
            button2.Size = new Size(160, 32);
            button2.TabIndex = 3;
            button2.Text = "Прочитать";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(182, 50);
            button3.Name = "button3";
            button3.Size = new Size(200, 32);
            button3.TabIndex = 4;
            button3.Text = "Сохранить в базу";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(396, 56);
            label2.Name = "label2";
            label2.Size = new Size(300, 20);
            label2.TabIndex = 59;
            label2.Text = "Прочитано марок: -";
            // 
            // openFileDialog1
            // 
            openFileDialog1.Filter = "Текстовые файлы (*.txt;*.csv)|*.txt;*.csv|Все файлы (*.*)|*.*";
            // 
            // Загрузка_марок_из_файла
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Загрузка_марок_из_файла";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Загрузка марок из файла";
            this.Shown += Загрузка_марок_из_файла_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
