/*
 * Collects scanned excise marks into the inventory_strong table as the first step of a
 * strong-alcohol inventory. analiz creates the table if needed and loads its rows in id order into
 * positions. Each Enter in the text box passes the scanned line to Добавить_марку, which
 * normalizes it, skips empty and repeated marks, inserts it and appends it with the row id the
 * database assigned. Обновление_Списка hands the list to the shared FunctionList state behind the
 * virtual ListView and re-binds the context-menu delete actions. button1 opens the result window
 * and keeps this form disabled until that window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Egais_Master
{
    /// <summary>
    /// Инвентаризация крепкого штучного, шаг 1: марки со сканера в таблицу inventory_strong,
    /// затем сверка в Крепкий_штучный_результат.
    /// </summary>
    public class Крепкий_штучный_сканирование : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader1;
        public Panel panel1;
        private Label label1;
        private TextBox textBox1;
        private Button button1;
        private Label label2;

        /// <summary>
        /// Mirrors inventory_strong in id order; the duplicate check in Добавить_марку reads only
        /// this list, so analiz must have loaded it first.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// One scanned mark; Id is the database row id used to delete that row.
        /// </summary>
        private class positia
        {
            public positia(long id, string марка, string тип)
            {
                Id = id;
                Марка = марка;
                Тип = тип;
            }

            internal long Id;
            public string Марка = "";
            public string Тип = "";
        }

        public Крепкий_штучный_сканирование()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Вид марки по длине: 68 символов - PDF-417 (из нее читается алкокод), 150 - DataMatrix.
        /// </summary>
        private static string Тип_марки(string марка)
        {
            // A 68-character string is typed "PDF-417", 150 characters "DataMatrix"; any other
            // length, such as 149, gets "Неизвестный" but is still stored.
            if (марка.Length == 68) return "PDF-417";
            if (марка.Length == 150) return "DataMatrix";
            return "Неизвестный";
        }

        /// <summary>
        /// Загрузка уже отсканированных марок
        /// </summary>
        public void analiz()
        {
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // The table is created here, so the later inserts and deletes always find it.
                    new SQLiteCommand { Connection = conn, CommandText = "CREATE TABLE IF NOT EXISTS inventory_strong (id INTEGER PRIMARY KEY AUTOINCREMENT, Марка TEXT NOT NULL, Тип TEXT NOT NULL)" }.ExecuteNonQuery();
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Марка, Тип FROM inventory_strong ORDER BY id" }.ExecuteReader())
                    {
                        // GetInt64 and GetString read by column position; the NOT NULL columns
                        // mean no null checks are needed.
                        while (sqlR.Read())
                            positions.Add(new positia(sqlR.GetInt64(0), sqlR.GetString(1), sqlR.GetString(2)));
                    }
                }
            }
            Обновление_Списка();
        }

        /// <summary>
        /// Строка со сканера: русская раскладка переводится, пустая и повторная не добавляются.
        /// </summary>
        public void Добавить_марку(string строка)
        {
            // Trim removes spaces or line breaks the scanner may add around the mark.
            string марка = строка.Trim();
            if (Справочники.Марка.Проверка_марки_на_русский_язык(марка))
                марка = Справочники.Марка.Преобразовать_марку_в_английский(марка);
            // The check runs after the layout conversion, so one mark scanned in either keyboard
            // layout is stored only once.
            if (марка == "" || positions.Any(x => x.Марка == марка))
                return;
            string тип = Тип_марки(марка);
            long id;
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "INSERT INTO inventory_strong (Марка, Тип) VALUES (@Марка, @Тип)" };
                    cmd.Parameters.AddWithValue("@Марка", марка);
                    cmd.Parameters.AddWithValue("@Тип", тип);
                    cmd.ExecuteNonQuery();
                    // Read on the same connection right after the insert and before it closes, so
                    // it is the id of this row.
                    id = conn.LastInsertRowId;
                }
            }
            // Appended at the end, matching the id order analiz loads, so a later reload gives the
            // same sequence.
            positions.Add(new positia(id, марка, тип));
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = "Отсканировано марок: " + positions.Count;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM inventory_strong" }.ExecuteNonQuery();
                }
            }
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            // An empty list has no row to delete, so the call does nothing.
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM inventory_strong WHERE id=@id" };
                    // The stored row id identifies the database row, so removal does not depend on
                    // the mark text.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            // Removed from memory only after the database delete, so index still pointed at the
            // same row when its id was read.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        private void Крепкий_штучный_сканирование_Shown(object sender, EventArgs e)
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
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            analiz();
            // Focus goes to the text box so scanner input lands there without a click.
            textBox1.Focus();
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys other than Enter pass through and fill the text box.
            if (e.KeyCode != Keys.Enter) return;
            // Keeps the Enter from reaching the text box itself.
            e.SuppressKeyPress = true;
            Добавить_марку(textBox1.Text);
            // Cleared so the next scan starts with an empty box.
            textBox1.Clear();
        }

        /// <summary>
        /// Сверка: окно результата пользуется тем же FunctionList, поэтому после его закрытия
        /// список и меню этого окна возвращаются.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Крепкий_штучный_результат FormResult = new Крепкий_штучный_результат();
            FormResult.FormClosed += (s, a) =>
            {
                Enabled = true;
                Обновление_Списка();
                textBox1.Focus();
            };
            // Disabled before the result window opens, so no marks are scanned or deleted while
            // the comparison is shown.
            Enabled = false;
            // Shown non-modally with this form as owner.
            FormResult.Show(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader8 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            panel1 = new Panel();
            label1 = new Label();
            textBox1 = new TextBox();
            button1 = new Button();
            label2 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader8, columnHeader1 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 132);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 306);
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
            // columnHeader8
            // 
            columnHeader8.Tag = "12";
            columnHeader8.Text = "Марка";
            // 
            // columnHeader1
            // 
            columnHeader1.Tag = "2";
            columnHeader1.Text = "Тип";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(label1);
            panel1.Controls.Add(textBox1);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(776, 114);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(7, 10);
            label1.Name = "label1";
            label1.Size = new Size(450, 25);
            label1.TabIndex = 59;
            label1.Text = "Сканируйте марки (сканер вводит марку и Enter):";
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(12, 40);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(750, 29);
            textBox1.TabIndex = 1;
            textBox1.KeyDown += textBox1_KeyDown;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 73);
            button1.Name = "button1";
            button1.Size = new Size(326, 35);
            button1.TabIndex = 2;
            button1.Text = "Сверить с остатками";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(366, 77);
            label2.Name = "label2";
            label2.Size = new Size(260, 25);
            label2.TabIndex = 60;
            label2.Text = "Отсканировано марок: -";
            // 
            // Крепкий_штучный_сканирование
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Крепкий_штучный_сканирование";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Инвентаризация крепкого штучного ШАГ №1";
            this.Shown += Крепкий_штучный_сканирование_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
