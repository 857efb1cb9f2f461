/*
 * Builds and sends a write-off act for stock on the second register, and shows that act's journal
 * in a virtual list. When the form is shown, it loads positive remainders into a picker. The user
 * adds positions with quantities, picks a reason and presses the write-off button. That step turns
 * the chosen positions into one ActWriteOffShop_v2 XML act, stores it as the only journal row,
 * hands it to Kernel.Mass_OUT_UTM and reloads the journal. The list view reads its rows from
 * FunctionList.link_positions, so every change to positions is followed by Обновление_Списка.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Runtime state lives in three lists: остатки (picker choices), к_списанию (the act being
    /// built) and positions (journal rows shown).
    /// </summary>
    public class Списание_2_рег : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader5;
        public Panel panel1;
        private ComboBox comboBox1;
        private TextBox textBox1;
        private Button button1;
        private TextBox textBox2;
        private ComboBox comboBox2;
        private Button button2;
        private Button button3;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;

        public Списание_2_рег()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Позиции 2го регистра с остатком больше нуля (по индексу comboBox1)
        /// </summary>
        private List<Позиция2гоРегистра> остатки = new List<Позиция2гоРегистра>();

        /// <summary>
        /// Выбранные к списанию позиции и количества
        /// </summary>
        private List<(Позиция2гоРегистра Позиция, double Количество)> к_списанию = new List<(Позиция2гоРегистра Позиция, double Количество)>();

        /// <summary>
        /// Journal rows in the order read from the table; list view row N and positions[N] refer to
        /// the same record.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// One journal row: its table id as text, request identifier, status and a one-line summary
        /// of the act's positions.
        /// </summary>
        private class positia
        {
            public positia(string id, string идентификатор, string статус, string позиции)
            {
                Id = id;
                ИдентификаторЗапроса = идентификатор;
                Статус = статус;
                Позиции = позиции;
            }

            public string Id = "";
            public string ИдентификаторЗапроса = "";
            public string Статус = "";
            public string Позиции = "";
        }

        /// <summary>
        /// Акт списания с 2го регистра
        /// </summary>
        internal static string Акт_списания(string причина, List<(Позиция2гоРегистра Позиция, double Количество)> позиции)
        {
            // The namespaces give the awr and pref prefixes used below; the act is only
            // well-formed if Header, Content and AlcCode use the matching namespace.
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace awr = "http://fsrar.ru/WEGAIS/ActWriteOffShop_v2";
            XNamespace pref = "http://fsrar.ru/WEGAIS/ProductRef_v2";
            // ActNumber is the current local time as twelve digits, two each for year, month, day,
            // hour, minute and second. Two acts built within the same second get the same number.
            XDocument документ = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                    new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "awr", awr), new XAttribute(XNamespace.Xmlns + "pref", pref),
                    new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                    new XElement(ns + "Document", new XElement(ns + "ActWriteOffShop_v2",
                        new XElement(awr + "Header",
                            new XElement(awr + "ActNumber", DateTime.Now.ToString("yyMMddHHmmss")),
                            new XElement(awr + "ActDate", DateTime.Now.ToString("yyyy-MM-dd")),
                            new XElement(awr + "TypeWriteOff", причина)),
                        new XElement(awr + "Content", позиции.Select((x, i) =>
                            new XElement(awr + "Position",
                                new XElement(awr + "Identity", (i + 1).ToString()),
                                new XElement(awr + "Product", new XElement(pref + "AlcCode", x.Позиция.Алкокод)),
                                new XElement(awr + "Quantity", x.Количество.ToString(CultureInfo.InvariantCulture)))))))));
            // XDocument.ToString omits the declaration, so it is prepended by hand to give the
            // full "<?xml ...?>" header.
            return документ.Declaration + Environment.NewLine + документ.ToString();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Pre-fills the whole remainder as the quantity. The combo index maps straight into
            // остатки because the items were added from that list in the same order.
            if (comboBox1.SelectedIndex >= 0)
                textBox1.Text = остатки[comboBox1.SelectedIndex].Количество.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Добавить выбранную позицию с количеством в акт (повторно - заменить количество)
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (comboBox1.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите позицию");
                return;
            }
            // Both separators are accepted: "1,5" becomes "1.5" and parses to 1.5. Empty text,
            // text that does not parse, 0 and negative values are rejected.
            if (!double.TryParse(textBox1.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double количество) || количество <= 0)
            {
                MessageBox.Show("Введите количество больше нуля");
                return;
            }
            Позиция2гоРегистра позиция = остатки[comboBox1.SelectedIndex];
            // A position appears at most once in the act: adding it with 3 and then with 2 leaves
            // only (position, 2). The match is by reference to the same остатки object.
            к_списанию.RemoveAll(x => x.Позиция == позиция);
            к_списанию.Add((позиция, количество));
            // Redraws the whole act list from к_списанию, so the text box always matches what will
            // be sent.
            textBox2.Lines = к_списанию.Select(x => x.Позиция.Алкокод + "  " + x.Позиция.Имя + "  -  " + x.Количество.ToString(CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// Выбранные позиции - один акт ActWriteOffShop_v2, одна строка журнала ActWriteOff_reg2
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Both checks run before any database work, so an incomplete act changes nothing.
            if (к_списанию.Count == 0)
            {
                MessageBox.Show("Добавьте позиции в акт");
                return;
            }
            if (comboBox2.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите причину списания");
                return;
            }

            // The reason text from comboBox2 goes verbatim into TypeWriteOff.
            string акт = Акт_списания(comboBox2.Text, к_списанию);
            // Database access is serialized on Data.БДЛокер. The same lock guards every query in
            // this form.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn };
                    // Creating the table on demand lets the first write-off work on an empty
                    // database.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS ActWriteOff_reg2 (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, XML TEXT)";
                    cmd.ExecuteNonQuery();
                    // The journal is cleared before each insert, so it holds only the latest act.
                    cmd.CommandText = "DELETE FROM ActWriteOff_reg2";
                    cmd.ExecuteNonQuery();
                    // The new row starts with an empty request identifier and the status
                    // "[ОТПРАВКА]". The act text is passed as a parameter, not spliced into the
                    // SQL.
                    cmd.CommandText = "INSERT INTO ActWriteOff_reg2 (НомерСтроки, ИдентификаторЗапроса, Статус, XML) VALUES (0, '', @статус, @xml)";
                    cmd.Parameters.AddWithValue("@статус", "[ОТПРАВКА]");
                    cmd.Parameters.AddWithValue("@xml", акт);
                    cmd.ExecuteNonQuery();
                }
            }

            // Sending happens after the row is stored and outside the lock. The act is wrapped in
            // a one-item list.
            Kernel.Mass_OUT_UTM("ActWriteOff_reg2", new List<string> { акт }, Лимиты.Списание2регистра);
            к_списанию.Clear();
            textBox2.Text = "";
            // The draft is cleared only after sending, and the journal is reread so the new row
            // appears.
            analiz();
        }

        /// <summary>
        /// Журнал ActWriteOff_reg2
        /// </summary>
        public void analiz()
        {
            // A fresh list is made even when the table is missing, so the view then shows zero
            // rows.
            positions = new List<positia>();
            if (FunctionList.Check_Exist_Table("ActWriteOff_reg2"))
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        // Every row inserted by this form has НомерСтроки 0.
                        SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, ИдентификаторЗапроса, Статус, XML FROM ActWriteOff_reg2 ORDER BY НомерСтроки" }.ExecuteReader();
                        while (sqlR.Read())
                        {
                            // The act's positions, as alcocode - quantity, stand for the act in the list.
                            string позиции = string.Join("; ", XDocument.Parse(sqlR.GetString(3)).Descendants().Where(x => x.Name.LocalName == "Position")
                                .Select(x => x.Descendants().First(y => y.Name.LocalName == "AlcCode").Value + " - " + x.Elements().First(y => y.Name.LocalName == "Quantity").Value));
                            // Columns are read by position: 0 id, 1 identifier, 2 status, 3 XML.
                            positions.Add(new positia(sqlR.GetInt32(0).ToString(), sqlR.GetString(1), sqlR.GetString(2), позиции));
                        }
                        sqlR.Close();
                    }
                }
            }
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            // The view reads a separate object list built from positions, so it must be rebuilt
            // after each change. The cache and cIdx are reset with it.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            // In virtual mode the row count comes only from VirtualListSize; it must equal
            // positions.Count or row lookups run past the list.
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label4.Text = @"Строк журнала: " + positions.Count;
            // Re-registers this form's delete handlers for the shared context menu.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            // An empty list is skipped, so no connection is opened.
            if (positions.Count == 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActWriteOff_reg2" }.ExecuteNonQuery();
                }
            }
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            // Deletes by the stored id, not by index, since the index is only the row's place in
            // the view.
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM ActWriteOff_reg2 WHERE id=@id" };
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            // Removing the same index locally keeps positions in step with the table without
            // rereading it.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            analiz();
        }

        private void Списание_2_рег_Shown(object sender, EventArgs e)
        {
            // Remainders come from the stored ReplyRestsShop data, not from a fresh request.
            Остатки2го остатки2го = new Остатки2го();
            остатки2го.Загрузить_из_БД("ReplyRestsShop");
            // Only positive remainders are offered, so nothing with zero stock can be chosen.
            остатки = остатки2го.позиции_2го_рег.Where(x => x.Количество > 0).ToList();
            comboBox1.Items.AddRange(остатки.Select(x => x.Алкокод + "  " + x.Имя + "  (остаток " + x.Количество.ToString(CultureInfo.InvariantCulture) + ")").ToArray());
            label1.Text = "Позиция 2го регистра (на остатках: " + остатки.Count + "), количество:";

            // An empty list is set before the list-view handlers are attached, so any early row
            // request sees zero rows.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // Called once directly so the columns are sized before the first resize event.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            // Loading the journal last means the handlers and the context menu are ready when the
            // rows appear.
            analiz();
        }

        /// <summary>
        /// Releases the designer container's components before the base form's own disposal.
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
        /// The list view is in virtual mode, so its rows come from the RetrieveVirtualItem handler
        /// attached in the Shown handler. The comboBox2 items are the write-off reasons sent as
        /// TypeWriteOff.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
            panel1 = new Panel();
            comboBox1 = new ComboBox();
            textBox1 = new TextBox();
            button1 = new Button();
            textBox2 = new TextBox();
            comboBox2 = new ComboBox();
            button2 = new Button();
            button3 = new Button();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader1, columnHeader2, columnHeader3, columnHeader5 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 302);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(876, 236);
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
            columnHeader2.Text = "Идентификатор запроса";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "4";
            columnHeader3.Text = "Статус";
            // 
            // columnHeader5
            // 
            columnHeader5.Tag = "4";
            columnHeader5.Text = "Позиции акта";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(label1);
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(textBox1);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(textBox2);
            panel1.Controls.Add(label3);
            panel1.Controls.Add(comboBox2);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(label4);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(876, 284);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 8);
            label1.Name = "label1";
            label1.Text = "Позиция 2го регистра, количество:";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Location = new Point(12, 28);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(560, 21);
            comboBox1.TabIndex = 1;
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(584, 28);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(100, 20);
            textBox1.TabIndex = 2;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Location = new Point(696, 26);
            button1.Name = "button1";
            button1.Size = new Size(166, 25);
            button1.TabIndex = 3;
            button1.Text = "Добавить в акт";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(12, 58);
            label2.Name = "label2";
            label2.Text = "Позиции акта:";
            // 
            // textBox2
            // 
            textBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox2.Location = new Point(12, 76);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.ReadOnly = true;
            textBox2.ScrollBars = ScrollBars.Vertical;
            textBox2.Size = new Size(850, 110);
            textBox2.TabIndex = 4;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(12, 198);
            label3.Name = "label3";
            label3.Text = "Причина списания:";
            // 
            // comboBox2
            // 
            comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox2.Items.AddRange(new object[] { "Пересортица", "Недостача", "Уценка", "Порча", "Потери", "Проверки", "Арест", "Иные цели", "Реализация", "Производственные потери" });
            comboBox2.Location = new Point(130, 195);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new Size(250, 21);
            comboBox2.TabIndex = 5;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(12, 232);
            button2.Name = "button2";
            button2.Size = new Size(240, 35);
            button2.TabIndex = 6;
            button2.Text = "Списать";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(264, 232);
            button3.Name = "button3";
            button3.Size = new Size(240, 35);
            button3.TabIndex = 7;
            button3.Text = "Обновить журнал";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label4.Location = new Point(520, 240);
            label4.Name = "label4";
            label4.TabIndex = 59;
            label4.Text = "Строк журнала: -";
            // 
            // Списание_2_рег
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(900, 550);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Списание_2_рег";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Списание 2 регистра";
            this.Shown += Списание_2_рег_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
