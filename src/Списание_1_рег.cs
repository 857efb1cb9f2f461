/*
 * Writes off marks from register 1 in two steps. First, a selection takes marks typed by the user
 * or read from inventory_strong_mark and looks each up among the not-yet-written-off rows in
 * Marki. Marks are grouped by their certificate 2, and the groups are shown as a preview. Sending
 * then builds one ActWriteOff_v4 per group, replaces the contents of the ActWriteOff_reg1 journal,
 * passes the XML list to Kernel.Mass_OUT_UTM, and switches the view back to the journal. The
 * журнал flag records which view is shown; it decides whether deletions touch the database and
 * whether there is anything to send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Списание марок с 1го регистра: отбор марок (по инвентаризации или введенных), по акту
    /// ActWriteOff_v4 на справку 2, журнал ActWriteOff_reg1.
    /// </summary>
    public class Списание_1_рег : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        public Panel panel1;
        private Label label1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private Label label2;
        private ComboBox comboBox1;
        private Button button3;
        private Button button4;
        private Label label3;

        /// <summary>
        /// Used both before reading and before writing, so neither step depends on the table
        /// already existing.
        /// </summary>
        private const string Создание_журнала = "CREATE TABLE IF NOT EXISTS ActWriteOff_reg1 (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, Марки TEXT NOT NULL, XML TEXT NOT NULL)";

        /// <summary>
        /// Either journal rows or selection groups, depending on журнал. Shared with the virtual
        /// ListView through Обновление_Списка.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// Список показывает журнал (true) или отбор к списанию (false).
        /// </summary>
        private bool журнал;

        private class positia
        {
            public positia(string справка2, string марки, string статус)
            {
                Справка2 = справка2;
                Марки = марки;
                Статус = статус;
            }

            internal long Id;
            /// <summary>
            /// Filled only during selection, so journal rows and not-found marks have an empty list
            /// and are never sent.
            /// </summary>
            internal List<string> Список_марок = new List<string>();
            public string Справка2 = "";
            public string Марки = "";
            public string Статус = "";
        }

        public Списание_1_рег()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Журнал актов списания
        /// </summary>
        public void analiz()
        {
            // Марки is stored one mark per line and shown comma-separated. Id is kept so a single
            // row can be deleted by its primary key.
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Справка2, Марки, Статус FROM ActWriteOff_reg1 ORDER BY НомерСтроки" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                            positions.Add(new positia(sqlR.GetString(1), sqlR.GetString(2).Replace("\r\n", ", "), sqlR.GetString(3)) { Id = sqlR.GetInt64(0) });
                    }
                }
            }
            журнал = true;
            Обновление_Списка();
            label3.Text = "Актов в журнале: " + positions.Count;
        }

        /// <summary>
        /// Отбор марок: каждая ищется среди несписанных в Marki, марки одной справки 2 - один акт.
        /// </summary>
        public void Отбор(IEnumerable<string> строки)
        {
            positions = new List<positia>();
            // Holds marks after layout conversion, so the same mark typed in either keyboard
            // layout is counted once. Add returning false skips the repeat.
            HashSet<string> учтенные = new HashSet<string>();
            int не_найдено = 0;
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "SELECT справка2 FROM Marki WHERE марка = @марка AND списано = '0' LIMIT 1" };
                    foreach (string строка in строки)
                    {
                        string марка = строка.Trim();
                        if (Справочники.Марка.Проверка_марки_на_русский_язык(марка))
                            марка = Справочники.Марка.Преобразовать_марку_в_английский(марка);
                        // Empty lines are dropped here, after trimming and conversion.
                        if (марка == "" || !учтенные.Add(марка))
                            continue;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@марка", марка);
                        // ExecuteScalar gives null when no unwritten-off row has this mark, and
                        // Convert.ToString turns that into an empty string. That is the not-found
                        // case below.
                        string справка2 = Convert.ToString(cmd.ExecuteScalar());
                        if (справка2 == "")
                        {
                            // A not-found mark gets its own row with an empty mark list, so it is
                            // displayed but excluded from the counts and from sending.
                            positions.Add(new positia("-", марка, "Не найдена среди марок 1го регистра - не списывается"));
                            не_найдено++;
                            continue;
                        }
                        // Groups by certificate 2 with a linear search. The displayed Марки text
                        // is rebuilt after each added mark.
                        positia акт = positions.FirstOrDefault(x => x.Справка2 == справка2);
                        if (акт == null)
                        {
                            акт = new positia(справка2, "", "К списанию");
                            positions.Add(акт);
                        }
                        акт.Список_марок.Add(марка);
                        акт.Марки = string.Join(", ", акт.Список_марок);
                    }
                }
            }
            журнал = false;
            Обновление_Списка();
            // Example: marks A and B on one certificate 2 and mark C unknown give "К списанию: 2
            // марок, актов: 1, не найдено: 1". The not-found row is not counted as an act.
            label3.Text = "К списанию: " + positions.Sum(x => x.Список_марок.Count) + " марок, актов: " + positions.Count(x => x.Список_марок.Count > 0) + ", не найдено: " + не_найдено;
        }

        /// <summary>
        /// Акт списания с 1го регистра по одной справке 2 с ее марками.
        /// </summary>
        private static string Акт_списания(string номер, string причина, string справка2, List<string> марки)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace awr = "http://fsrar.ru/WEGAIS/ActWriteOff_v4";
            XNamespace pref = "http://fsrar.ru/WEGAIS/ProductRef_v2";
            XNamespace ce = "http://fsrar.ru/WEGAIS/CommonV3";
            XElement документы = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "awr", awr),
                new XAttribute(XNamespace.Xmlns + "pref", pref), new XAttribute(XNamespace.Xmlns + "ce", ce),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + "ActWriteOff_v4",
                    new XElement(awr + "Header",
                        new XElement(awr + "ActNumber", номер),
                        new XElement(awr + "ActDate", DateTime.Now.ToString("yyyy-MM-dd")),
                        new XElement(awr + "TypeWriteOff", причина),
                        new XElement(awr + "Note", "Списание марок с 1 регистра")),
                    new XElement(awr + "Content", new XElement(awr + "Position",
                        new XElement(awr + "Identity", "1"),
                        new XElement(awr + "Quantity", марки.Count),
                        new XElement(awr + "InformF1F2", new XElement(awr + "InformF2", new XElement(pref + "F2RegId", справка2))),
                        new XElement(awr + "MarkCodeInfo", марки.Select(x => new XElement(ce + "amc", x))))))));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + документы.ToString(SaveOptions.DisableFormatting);
        }

        public void Обновление_Списка()
        {
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            // In selection view only the in-memory list is cleared and the journal table is
            // untouched.
            if (журнал)
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActWriteOff_reg1" }.ExecuteNonQuery();
                    }
                }
            }
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;

            // Selection rows have no database record, so only the list entry is removed; this lets
            // a group or a not-found mark be dropped before sending.
            if (журнал)
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActWriteOff_reg1 WHERE id=@id" };
                        cmd.Parameters.AddWithValue("@id", positions[index].Id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        private void Списание_1_рег_Shown(object sender, EventArgs e)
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
        /// Отбор по введенным маркам
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Lines go to Отбор untrimmed, since Отбор does the trimming, conversion and duplicate
            // skipping itself.
            Отбор(textBox1.Lines);
        }

        /// <summary>
        /// Отбор по инвентаризации (крепкий штучный): марки из inventory_strong_mark
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (!FunctionList.Check_Exist_Table("inventory_strong_mark"))
            {
                MessageBox.Show("Нет марок инвентаризации: сформируйте их в окне результата инвентаризации крепкого штучного");
                return;
            }
            List<string> марки = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT Марка FROM inventory_strong_mark" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                            марки.Add(Convert.ToString(sqlR.GetValue(0)));
                    }
                }
            }
            Отбор(марки);
        }

        /// <summary>
        /// Акты по отбору в журнал и на УТМ
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // While the journal is shown there is nothing to send, so the empty-selection message
            // appears. Groups with no marks, the not-found rows, are filtered out.
            List<positia> акты = журнал ? new List<positia>() : positions.Where(x => x.Список_марок.Count > 0).ToList();
            if (акты.Count == 0)
            {
                MessageBox.Show("Нет марок к списанию: выполните отбор");
                return;
            }
            // The selected reason text is written as TypeWriteOff as it stands.
            if (comboBox1.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите причину списания");
                return;
            }
            // A shared timestamp prefix with a 1-based suffix numbers the acts of one send, as
            // <timestamp>-1, <timestamp>-2 and so on.
            string номер = DateTime.Now.ToString("yyMMddHHmmss");
            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = Создание_журнала };
                    cmd.ExecuteNonQuery();
                    // The journal holds only the latest send: old rows are deleted first.
                    cmd.CommandText = "DELETE FROM ActWriteOff_reg1";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "INSERT INTO ActWriteOff_reg1 (НомерСтроки, ИдентификаторЗапроса, Статус, Справка2, Марки, XML) VALUES (@НомерСтроки, '', '[ОТПРАВКА]', @Справка2, @Марки, @XML)";
                    for (int i = 0; i < акты.Count; i++)
                    {
                        string xml = Акт_списания(номер + "-" + (i + 1), comboBox1.Text, акты[i].Справка2, акты[i].Список_марок);
                        запросы.Add(xml);
                        cmd.Parameters.Clear();
                        // Row number i matches the act's index in запросы, the list passed to
                        // Mass_OUT_UTM.
                        cmd.Parameters.AddWithValue("@НомерСтроки", i);
                        cmd.Parameters.AddWithValue("@Справка2", акты[i].Справка2);
                        // Marks are stored one per line; analiz turns the line breaks back into
                        // commas for display.
                        cmd.Parameters.AddWithValue("@Марки", string.Join("\r\n", акты[i].Список_марок));
                        cmd.Parameters.AddWithValue("@XML", xml);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            Kernel.Mass_OUT_UTM("ActWriteOff_reg1", запросы, Лимиты.Списание1регистра);
            // Switches the view to the journal, so the selection shown before sending is replaced
            // by the saved rows.
            analiz();
        }

        /// <summary>
        /// Обновить журнал
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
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

        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader8 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            panel1 = new Panel();
            label1 = new Label();
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            label2 = new Label();
            comboBox1 = new ComboBox();
            button3 = new Button();
            button4 = new Button();
            label3 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader8, columnHeader1, columnHeader2 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 262);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 276);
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
            columnHeader8.Tag = "3";
            columnHeader8.Text = "Справка 2";
            // 
            // columnHeader1
            // 
            columnHeader1.Tag = "8";
            columnHeader1.Text = "Марки";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "5";
            columnHeader2.Text = "Статус";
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
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button4);
            panel1.Controls.Add(label3);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(776, 244);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(7, 6);
            label1.Name = "label1";
            label1.Size = new Size(330, 20);
            label1.TabIndex = 59;
            label1.Text = "Марки для списания (по одной в строке):";
            // 
            // textBox1
            // 
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(12, 30);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = ScrollBars.Vertical;
            textBox1.Size = new Size(750, 80);
            textBox1.TabIndex = 1;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 116);
            button1.Name = "button1";
            button1.Size = new Size(326, 35);
            button1.TabIndex = 2;
            button1.Text = "Отбор по введенным маркам";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(350, 116);
            button2.Name = "button2";
            button2.Size = new Size(412, 35);
            button2.TabIndex = 3;
            button2.Text = "Отбор по Инвентаризации (крепкий штучный)";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(7, 163);
            label2.Name = "label2";
            label2.Size = new Size(150, 20);
            label2.TabIndex = 60;
            label2.Text = "Причина списания:";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox1.Items.AddRange(new object[] { "Пересортица", "Недостача", "Уценка", "Порча", "Потери", "Проверки", "Арест", "Иные цели", "Реализация", "Производственные потери" });
            comboBox1.Location = new Point(170, 160);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(250, 28);
            comboBox1.TabIndex = 4;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(12, 198);
            button3.Name = "button3";
            button3.Size = new Size(326, 35);
            button3.TabIndex = 5;
            button3.Text = "Списать (отправить акты)";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // button4
            // 
            button4.FlatStyle = FlatStyle.Flat;
            button4.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button4.Location = new Point(350, 198);
            button4.Name = "button4";
            button4.Size = new Size(230, 35);
            button4.TabIndex = 6;
            button4.Text = "Обновить журнал";
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label3.Location = new Point(432, 163);
            label3.Name = "label3";
            label3.Size = new Size(150, 20);
            label3.TabIndex = 61;
            label3.Text = "Актов в журнале: -";
            // 
            // Списание_1_рег
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 550);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Списание_1_рег";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Списание 1 регистра";
            this.Shown += Списание_1_рег_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
