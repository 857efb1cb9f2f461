/*
 * Lists and launches mark requests for first-register certificates, one journal row per position.
 * analiz reads Zapros_Marok_Table under Data.БДЛокер into positions in id order, and
 * Обновление_Списка hands that list to the shared FunctionList state that feeds the virtual
 * ListView. button1_Click narrows the saved first-register rests and rewrites the journal with
 * status '[ОТПРАВКА]'. It builds one QueryRestBCode request per row in the same order and sends
 * them in a batch through Kernel.Mass_OUT_UTM. The Shown handler wires the list events and the
 * context menu before the first analiz, and the delete methods change the table and the in-memory
 * list in step.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Egais_Master
{
    /// <summary>
    /// Запрос марок справок 1го регистра: журнал Zapros_Marok_Table, один QueryRestBCode на
    /// позицию; ответы разбирает опрос главной и кладет марки в Marki.
    /// </summary>
    public class Запрос_марок_1_рег : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader5;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Label label2;

        public Запрос_марок_1_рег()
        {
            InitializeComponent();
        }

        #region Вспомогательные функции

        /// <summary>
        /// Журнал запросов марок из базы в список.
        /// </summary>
        public void analiz()
        {
            // A fresh list on every call, so rows deleted elsewhere do not linger; if the table is
            // missing the list stays empty.
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                // The table is only created by button1_Click, so before the first request there is
                // nothing to read.
                if (FunctionList.Check_Exist_Table("Zapros_Marok_Table"))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        // ORDER BY id keeps rows in insertion order, which is the same order as
                        // НомерСтроки and the request list built in button1_Click.
                        using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Справка2, Алкокод, Статус, Марки FROM Zapros_Marok_Table ORDER BY id" }.ExecuteReader())
                        {
                            // Марки хранятся по строке на марку; в ячейке списка - через "; ".
                            while (sqlR.Read())
                                positions.Add(new positia(sqlR["id"].ToString(), sqlR["Справка2"].ToString(), sqlR["Алкокод"].ToString(), sqlR["Статус"].ToString(), sqlR["Марки"].ToString().Replace("\r\n", "; ").TrimEnd(';', ' ')));
                        }
                    }
                }
            }
            Обновление_Списка();
        }

        /// <summary>
        /// Обновить список
        /// </summary>
        public void Обновление_Списка()
        {
            // ToList makes a new list that FunctionList reads from, so every change to positions
            // must be followed by this method or the grid shows the old rows.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            // Dropping the cache and its index together makes the virtual list ask again for every
            // row instead of reusing items built from the previous list.
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            // The row count the virtual ListView will request; it must equal positions.Count or
            // RetrieveVirtualItem is asked for indexes that do not exist.
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = @"Запросов: " + positions.Count;
            // The context menu is shared, so its delete actions are bound again to this form's
            // handlers each time the list is rebuilt.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                // With no table there is nothing to delete in the database, but the in-memory list
                // is still cleared below.
                if (FunctionList.Check_Exist_Table("Zapros_Marok_Table"))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Zapros_Marok_Table" }.ExecuteNonQuery();
                    }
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
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Zapros_Marok_Table WHERE id=@id" };
                    // The journal id is kept as text from the reader and passed back as the key of
                    // the row to remove.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            // Removed from memory only after the database delete, so index still pointed at the
            // same row when its id was read.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        #endregion

        private List<positia> positions;

        /// <summary>
        /// One journal row as display text; Марки is already joined with "; " by analiz.
        /// </summary>
        private class positia
        {
            public positia(string id, string справка2, string алкокод, string статус, string марки)
            {
                Id = id;
                Справка2 = справка2;
                Алкокод = алкокод;
                Статус = статус;
                Марки = марки;
            }

            public string Id = "";
            public string Справка2 = "";
            public string Алкокод = "";
            public string Статус = "";
            public string Марки = "";
        }

        private void Запрос_марок_1_рег_Shown(object sender, EventArgs e)
        {
            // An empty list is handed to FunctionList before the list events are attached, so a
            // repaint in between has a list to read.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // Runs the size handler once now rather than waiting for the first resize.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            analiz();
        }

        /// <summary>
        /// Запросить марки: маркированные, не заблокированные, не объемно-сортовые позиции, у
        /// которых марок в базе не столько, сколько на остатке.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Rests come from the saved ReplyRests document, not from a new request to ЕГАИС.
            Остатки1го остатки1го = new Остатки1го();
            остатки1го.Загрузить_из_БД("ReplyRests");
            if (остатки1го.позиции_1го_рег.Count == 0)
            {
                MessageBox.Show("Нет сохраненных остатков 1го регистра! Запросите остатки 1го регистра.");
                return;
            }
            // The three Произвести_ steps run before the Удалить_ steps, which then drop unmarked,
            // blocked and volume-sort positions and those whose saved mark count already equals
            // the quantity.
            остатки1го.Произвести_определение_заблокированных();
            остатки1го.Произвести_определение_объемно_сортовых_и_штучных();
            остатки1го.Произвести_определение_марок();
            остатки1го.Удалить_не_маркированные();
            остатки1го.Удалить_заблокированные();
            остатки1го.Удалить_объемно_сортовые();
            остатки1го.Удалить_количество_марок_равное_количеству();

            // Request texts in row order; its Count before each Add is the row number of the
            // position being inserted.
            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn };
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Zapros_Marok_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, Алкокод TEXT, Марки TEXT)";
                    cmd.ExecuteNonQuery();
                    // Each click starts a new journal, so earlier rows and their received marks
                    // are removed before the new ones are inserted.
                    cmd.CommandText = "DELETE FROM Zapros_Marok_Table";
                    cmd.ExecuteNonQuery();
                    // Request id and Марки start empty and the status starts as '[ОТПРАВКА]'.
                    cmd.CommandText = "INSERT INTO Zapros_Marok_Table (НомерСтроки, ИдентификаторЗапроса, Статус, Справка2, Алкокод, Марки) VALUES (@НомерСтроки, '', '[ОТПРАВКА]', @Справка2, @Алкокод, '')";
                    foreach (Позиция1гоРегистра позиция in остатки1го.позиции_1го_рег)
                    {
                        // The same command is reused for every position, so parameters from the
                        // previous row are cleared first.
                        cmd.Parameters.Clear();
                        // For example, the third position gets НомерСтроки 2 and its request ends
                        // up at запросы[2].
                        cmd.Parameters.AddWithValue("@НомерСтроки", запросы.Count);
                        cmd.Parameters.AddWithValue("@Справка2", позиция.Справка2);
                        cmd.Parameters.AddWithValue("@Алкокод", позиция.Алкокод);
                        cmd.ExecuteNonQuery();
                        запросы.Add(Kernel.Запрос_ЕГАИС("QueryRestBCode", "ФОРМА2", позиция.Справка2));
                    }
                }
            }
            // Sent after the connection is closed and the lock released, with the journal table
            // name and the request limit for mark requests.
            Kernel.Mass_OUT_UTM("Zapros_Marok_Table", запросы, Лимиты.ЗапросМарок);
            // Reloads the journal so the freshly inserted rows appear.
            analiz();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Only re-reads the journal table, picking up statuses and marks written since the
            // last load.
            analiz();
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
        /// VirtualMode is on, so rows are not added here; they come from the RetrieveVirtualItem
        /// handler attached in the Shown handler.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader8 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
            panel1 = new Panel();
            button1 = new Button();
            button2 = new Button();
            label2 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader8, columnHeader1, columnHeader2, columnHeader3, columnHeader5 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 82);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(976, 456);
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
            columnHeader8.Tag = "1";
            columnHeader8.Text = "id";
            // 
            // columnHeader1
            // 
            columnHeader1.Tag = "3";
            columnHeader1.Text = "Справка 2";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "3";
            columnHeader2.Text = "Алкокод";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "5";
            columnHeader3.Text = "Статус";
            // 
            // columnHeader5
            // 
            columnHeader5.Tag = "6";
            columnHeader5.Text = "Марки";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(976, 64);
            panel1.TabIndex = 289;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 10);
            button1.Name = "button1";
            button1.Size = new Size(260, 35);
            button1.TabIndex = 280;
            button1.Text = "Запросить марки";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(284, 10);
            button2.Name = "button2";
            button2.Size = new Size(200, 35);
            button2.TabIndex = 281;
            button2.Text = "Обновить";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(506, 14);
            label2.Name = "label2";
            label2.Size = new Size(150, 25);
            label2.TabIndex = 59;
            label2.Text = "Запросов: -";
            // 
            // Запрос_марок_1_рег
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(1000, 550);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Запрос_марок_1_рег";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Запрос марок 1го регистра";
            this.Shown += Запрос_марок_1_рег_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
