/*
 * Takes pasted excise marks, normalises them and looks up the справка2 of each mark in Marki that
 * is not written off. It then rewrites the ActUnFixBarCode journal table with one row for each
 * справка2, plus one row for marks that were not found. One act XML is built for each справка2,
 * and the list of acts is passed to Kernel.Mass_OUT_UTM. A journal row's НомерСтроки equals the
 * index of its entry in that list, and the not-found row gets an empty string in that list. analiz
 * re-reads the journal into a virtual list, where context-menu callbacks delete single rows or all
 * rows.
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
    public class Отвязка_марок : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        public Panel panel1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private Label label1;
        private Label label2;

        public Отвязка_марок()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the journal rows in НомерСтроки order. An index here equals the list view row
        /// index used by Удаление_Записи.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// The fields follow the column order after "#": id, Справка 2, Марки, Идентификатор
        /// запроса, Статус.
        /// </summary>
        private class positia
        {
            public positia(string id, string справка2, string марка, string идентификатор, string статус)
            {
                Id = id;
                Справка2 = справка2;
                Марка = марка;
                ИдентификаторЗапроса = идентификатор;
                Статус = статус;
            }

            public string Id = "";
            public string Справка2 = "";
            public string Марка = "";
            public string ИдентификаторЗапроса = "";
            public string Статус = "";
        }

        /// <summary>
        /// Акт отвязки марок одной справки 2
        /// </summary>
        private static string Акт_отвязки(string справка2, List<string> марки)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace ainp = "http://fsrar.ru/WEGAIS/ActUnFixBarCode";
            XNamespace ce = "http://fsrar.ru/WEGAIS/CommonV3";
            XDocument документ = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                    new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "ainp", ainp), new XAttribute(XNamespace.Xmlns + "ce", ce),
                    new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                    new XElement(ns + "Document", new XElement(ns + "ActUnFixBarCode",
                        new XElement(ainp + "Header",
                            new XElement(ainp + "Number", DateTime.Now.ToString("yyMMddHHmmss")),
                            new XElement(ainp + "ActDate", DateTime.Now.ToString("yyyy-MM-dd"))),
                        new XElement(ainp + "Content",
                            new XElement(ainp + "Position",
                                new XElement(ainp + "Identity", "1"),
                                new XElement(ainp + "Inform2RegId", справка2),
                                new XElement(ainp + "MarkInfo", марки.Select(x => new XElement(ce + "amc", x)))))))));
            // XDocument.ToString leaves out the declaration, so it is added in front by hand.
            return документ.Declaration + Environment.NewLine + документ.ToString();
        }

        /// <summary>
        /// Марки по строкам: найденные в Marki группируются по справке 2 - одна строка журнала и
        /// один акт на справку; не найденные - одна строка журнала без отправки.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Lines are trimmed, blank ones are dropped and marks typed in the Russian layout are
            // converted. Distinct runs after conversion, so a mark entered in both layouts counts
            // once.
            List<string> марки = textBox1.Lines.Select(x => x.Trim()).Where(x => x != "")
                .Select(x => Справочники.Марка.Проверка_марки_на_русский_язык(x) ? Справочники.Марка.Преобразовать_марку_в_английский(x) : x)
                .Distinct().ToList();
            if (марки.Count == 0)
            {
                MessageBox.Show("Введите марки - по одной в строке");
                return;
            }

            Dictionary<string, List<string>> по_справкам = new Dictionary<string, List<string>>();
            List<string> не_найдены = new List<string>();
            List<string> запросы = new List<string>();

            // The shared lock serialises this work with other code that holds Data.БДЛокер.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // Only marks not written off are matched. When no row is found ExecuteScalar
                    // returns null, and Convert.ToString turns that into "".
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "SELECT справка2 FROM Marki WHERE марка = @марка AND списано = '0'" };
                    foreach (string марка in марки)
                    {
                        // One command is reused for every mark, so the previous parameter is
                        // cleared first.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@марка", марка);
                        string справка2 = Convert.ToString(cmd.ExecuteScalar());
                        if (справка2 == "")
                        {
                            не_найдены.Add(марка);
                            continue;
                        }
                        if (!по_справкам.ContainsKey(справка2))
                            по_справкам[справка2] = new List<string>();
                        по_справкам[справка2].Add(марка);
                    }

                    cmd.Parameters.Clear();
                    // The table is created on first use and then emptied, so the journal holds
                    // only the latest submission.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS ActUnFixBarCode (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Марка TEXT, Справка2 TEXT)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DELETE FROM ActUnFixBarCode";
                    cmd.ExecuteNonQuery();

                    // ИдентификаторЗапроса starts empty for every row inserted here.
                    cmd.CommandText = "INSERT INTO ActUnFixBarCode (НомерСтроки, ИдентификаторЗапроса, Статус, Марка, Справка2) VALUES (@номер, '', @статус, @марка, @справка2)";
                    foreach (KeyValuePair<string, List<string>> справка in по_справкам)
                    {
                        cmd.Parameters.Clear();
                        // The number is read before the act is added, so each row's number is its
                        // act's index. For example, two справки give rows 0 and 1, and the
                        // not-found row gets 2, paired with an empty string at запросы[2].
                        cmd.Parameters.AddWithValue("@номер", запросы.Count);
                        cmd.Parameters.AddWithValue("@статус", "[ОТПРАВКА]");
                        // The marks of one справка are stored in one cell, separated by newlines.
                        cmd.Parameters.AddWithValue("@марка", string.Join("\n", справка.Value));
                        cmd.Parameters.AddWithValue("@справка2", справка.Key);
                        cmd.ExecuteNonQuery();
                        запросы.Add(Акт_отвязки(справка.Key, справка.Value));
                    }
                    // Marks that were not found get a final status and an empty entry in запросы,
                    // which keeps the row numbers aligned with the list indexes.
                    if (не_найдены.Count > 0)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@номер", запросы.Count);
                        cmd.Parameters.AddWithValue("@статус", "[ФИНАЛ] Марка не найдена в базе марок - не отправлена");
                        cmd.Parameters.AddWithValue("@марка", string.Join("\n", не_найдены));
                        cmd.Parameters.AddWithValue("@справка2", "");
                        cmd.ExecuteNonQuery();
                        запросы.Add("");
                    }
                }
            }

            // The acts are handed over after the lock is released and the connection is closed,
            // together with the unbinding limit.
            Kernel.Mass_OUT_UTM("ActUnFixBarCode", запросы, Лимиты.ОтвязкаМарок);
            textBox1.Text = "";
            analiz();
        }

        /// <summary>
        /// Журнал ActUnFixBarCode
        /// </summary>
        public void analiz()
        {
            positions = new List<positia>();
            // Before the first submission the table may not exist, in which case the journal stays
            // empty.
            if (FunctionList.Check_Exist_Table("ActUnFixBarCode"))
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        // ORDER BY НомерСтроки puts the rows in the same order as the acts list
                        // built in button1_Click.
                        SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Справка2, Марка, ИдентификаторЗапроса, Статус FROM ActUnFixBarCode ORDER BY НомерСтроки" }.ExecuteReader();
                        while (sqlR.Read())
                            positions.Add(new positia(sqlR.GetInt32(0).ToString(), sqlR.GetString(1), sqlR.GetString(2).Replace("\n", " "), sqlR.GetString(3), sqlR.GetString(4)));
                        sqlR.Close();
                    }
                }
            }
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            // FunctionList receives a new list rather than positions itself, so every change to
            // positions must be followed by a call to this method.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = @"Строк журнала: " + positions.Count;
            // The context menu is bound again to this form's name and its two delete callbacks on
            // every refresh.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            // With no rows there is nothing to delete, and the database is not opened.
            if (positions.Count == 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // All journal rows are deleted, not just the ones shown.
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActUnFixBarCode" }.ExecuteNonQuery();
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
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActUnFixBarCode WHERE id=@id" };
                    // The index comes from the list view row and points at the same entry in
                    // positions, whose Id is the row's key.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            // The row is removed from memory as well, so the list is refreshed without reading the
            // table again.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            analiz();
        }

        /// <summary>
        /// An empty list is published before the handlers are attached, so early virtual item
        /// requests see no rows. MouseClick is attached here only, and it backs the context menu.
        /// </summary>
        private void Отвязка_марок_Shown(object sender, EventArgs e)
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
        }

        /// <summary>
        /// Disposes the designer container, if there is one, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each column's Tag is set next to its Text, in the same way Остатки1гоРегистра sets it
        /// from Столбцы.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
            columnHeader6 = new ColumnHeader();
            panel1 = new Panel();
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            label1 = new Label();
            label2 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader1, columnHeader2, columnHeader3, columnHeader5, columnHeader6 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 222);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(876, 316);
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
            columnHeader1.Tag = "1";
            columnHeader1.Text = "id";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "3";
            columnHeader2.Text = "Справка 2";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "6";
            columnHeader3.Text = "Марки";
            // 
            // columnHeader5
            // 
            columnHeader5.Tag = "3";
            columnHeader5.Text = "Идентификатор запроса";
            // 
            // columnHeader6
            // 
            columnHeader6.Tag = "5";
            columnHeader6.Text = "Статус";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(label1);
            panel1.Controls.Add(textBox1);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(876, 204);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 8);
            label1.Name = "label1";
            label1.Text = "Марки для отвязки от справки 2 (по одной в строке):";
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Location = new Point(12, 28);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = ScrollBars.Vertical;
            textBox1.Size = new Size(850, 120);
            textBox1.TabIndex = 1;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 156);
            button1.Name = "button1";
            button1.Size = new Size(240, 35);
            button1.TabIndex = 2;
            button1.Text = "Отвязать марки";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(264, 156);
            button2.Name = "button2";
            button2.Size = new Size(240, 35);
            button2.TabIndex = 3;
            button2.Text = "Обновить журнал";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(520, 164);
            label2.Name = "label2";
            label2.TabIndex = 59;
            label2.Text = "Строк журнала: -";
            // 
            // Отвязка_марок
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(900, 550);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Отвязка_марок";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Отвязка марок";
            this.Shown += Отвязка_марок_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
