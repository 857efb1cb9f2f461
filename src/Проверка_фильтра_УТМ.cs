/*
 * Fills and shows the Check_mark_Table journal. button1_Click reads marks from Marki that are not
 * written off and groups them by справка 2. It then replaces the journal with one row per group
 * and sends one QueryFilter per row, with НомерСтроки equal to the request's index. analiz reads
 * the journal back into positions, and every change to positions is followed by Обновление_Списка,
 * which hands a copy to the shared FunctionList virtual list handlers.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Проверка марок в фильтре УТМ: журнал Check_mark_Table, один QueryFilter на справку 2 с ее
    /// марками; Mass_OUT_UTM проверяет их сразу и помечает списанными марки, которых в УТМ нет.
    /// </summary>
    public class Проверка_фильтра_УТМ : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Label label2;

        public Проверка_фильтра_УТМ()
        {
            InitializeComponent();
        }

        #region Вспомогательные функции

        /// <summary>
        /// Журнал проверки марок из базы в список.
        /// </summary>
        public void analiz()
        {
            // A new list is built each time; if the table was never created it stays empty and the
            // count shows zero.
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                if (FunctionList.Check_Exist_Table("Check_mark_Table"))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        // Rows come in id order. A stored value "A\r\nB\r\n" becomes "A; B; " and
                        // is trimmed to "A; B".
                        using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Справка2, Статус, Марки FROM Check_mark_Table ORDER BY id" }.ExecuteReader())
                        {
                            // Марки хранятся по строке на марку; в ячейке списка - через "; ".
                            while (sqlR.Read())
                                positions.Add(new positia(sqlR["id"].ToString(), sqlR["Справка2"].ToString(), sqlR["Статус"].ToString(), sqlR["Марки"].ToString().Replace("\r\n", "; ").TrimEnd(';', ' ')));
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
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            // One journal row exists per справка 2, so this counts references, not marks.
            label2.Text = @"Справок: " + positions.Count;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                // Without the existence check, DELETE on a table not yet created by a first check
                // would throw.
                if (FunctionList.Check_Exist_Table("Check_mark_Table"))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Check_mark_Table" }.ExecuteNonQuery();
                    }
                }
            }
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Check_mark_Table WHERE id=@id" };
                    // The database row is found by the id kept in positia, so the list index and
                    // the id need not agree.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            // The list row is removed after the database delete, so a failing delete leaves both
            // unchanged.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        /// <summary>
        /// QueryFilter: по элементу bc на марку.
        /// </summary>
        private static string Запрос_фильтра(IEnumerable<string> марки)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace qf = "http://fsrar.ru/WEGAIS/QueryFilter";
            // QueryFilter itself stays in the ns namespace under the ns prefix. The default
            // namespace declared on it lets each bc child, which is in qf, print without a prefix.
            // There is one bc per mark in the given order.
            XElement документ = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + "QueryFilter", new XAttribute("xmlns", qf),
                    марки.Select(x => new XElement(qf + "bc", x)))));
            // The declaration is added by hand because converting an XElement to a string emits
            // none.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + документ;
        }

        #endregion

        private List<positia> positions;

        /// <summary>
        /// Display row for one справка 2. All fields are text as read from the journal, and Марки
        /// holds the joined display form rather than the stored one.
        /// </summary>
        private class positia
        {
            public positia(string id, string справка2, string статус, string марки)
            {
                Id = id;
                Справка2 = справка2;
                Статус = статус;
                Марки = марки;
            }

            public string Id = "";
            public string Справка2 = "";
            public string Статус = "";
            public string Марки = "";
        }

        private void Проверка_фильтра_УТМ_Shown(object sender, EventArgs e)
        {
            // Starts with an empty list so the virtual list handlers have data to read before
            // analiz runs.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // The size handler is called once directly so the columns fit the list's current
            // width.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            analiz();
        }

        /// <summary>
        /// Проверить марки: не списанные марки из Marki, строка журнала и QueryFilter на справку 2.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Marks are read under one lock and the journal is written under a second, so the
            // message below is never shown while the lock is held.
            List<KeyValuePair<string, string>> марки = new List<KeyValuePair<string, string>>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT справка2, марка FROM Marki WHERE списано='0' ORDER BY id" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                            марки.Add(new KeyValuePair<string, string>(sqlR["справка2"].ToString(), sqlR["марка"].ToString()));
                    }
                }
            }
            if (марки.Count == 0)
            {
                MessageBox.Show("Нет марок для проверки! Сначала запросите марки 1го регистра.");
                return;
            }

            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn };
                    // The table is created if needed and then emptied, so each check replaces the
                    // previous journal.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Check_mark_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, Марки TEXT)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DELETE FROM Check_mark_Table";
                    cmd.ExecuteNonQuery();
                    // The statement text is set once and reused; parameters are cleared on each
                    // pass so new values do not stack onto old ones.
                    cmd.CommandText = "INSERT INTO Check_mark_Table (НомерСтроки, ИдентификаторЗапроса, Статус, Справка2, Марки) VALUES (@НомерСтроки, '', '[ОТПРАВКА]', @Справка2, @Марки)";
                    // GroupBy keeps the order in which справка 2 values first appear, and marks
                    // keep Marki id order. For example, (A,1),(B,2),(A,3) give row A with "1\r\n3"
                    // and row B with "2".
                    foreach (IGrouping<string, string> справка in марки.GroupBy(x => x.Key, x => x.Value))
                    {
                        cmd.Parameters.Clear();
                        // НомерСтроки is taken before the request is added, so row n matches
                        // запросы[n].
                        cmd.Parameters.AddWithValue("@НомерСтроки", запросы.Count);
                        cmd.Parameters.AddWithValue("@Справка2", справка.Key);
                        cmd.Parameters.AddWithValue("@Марки", string.Join("\r\n", справка));
                        cmd.ExecuteNonQuery();
                        запросы.Add(Запрос_фильтра(справка));
                    }
                }
            }
            // Sent after the lock is released; analiz then reloads the journal so the list shows
            // the rows just written.
            Kernel.Mass_OUT_UTM("Check_mark_Table", запросы, Лимиты.ПроверкаМарок);
            analiz();
        }

        private void button2_Click(object sender, EventArgs e)
        {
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
        /// Builds the layout: a panel with two buttons and the reference count above a virtual-mode
        /// list view whose five columns show the row number, id, справка 2, status and marks.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader8 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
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
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader8, columnHeader1, columnHeader2, columnHeader3 });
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
            columnHeader2.Tag = "5";
            columnHeader2.Text = "Статус";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "6";
            columnHeader3.Text = "Марки";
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
            button1.Text = "Проверить марки";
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
            label2.Text = "Справок: -";
            // 
            // Проверка_фильтра_УТМ
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(1000, 550);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Проверка_фильтра_УТМ";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Проверка марок в фильтре УТМ";
            this.Shown += Проверка_фильтра_УТМ_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
