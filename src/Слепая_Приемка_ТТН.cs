/*
 * Runs blind acceptance of waybills: each registration number typed into the box, or copied from
 * the saved list of unhandled waybills, gets a full-acceptance act that is logged in
 * NoAnswerTTN_Hide_Table and handed to Kernel.Mass_OUT_UTM. The act starts in the newest format.
 * When Error_format is called with a request id, it moves that row's act one format down and sends
 * it again. Once the oldest format has been refused, it marks the row final. The journal row
 * number doubles as the act's index in the list passed to Mass_OUT_UTM, so rows and acts must keep
 * that pairing. The virtual list reads the shared positions list through FunctionList, so every
 * change to positions is followed by Обновление_Списка.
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
    /// Слепая приемка: на каждую ТТН (рег. номера по одному в строке или из списка неотработанных)
    /// уходит акт подтверждения полностью; журнал - таблица NoAnswerTTN_Hide_Table.
    /// </summary>
    public class Слепая_Приемка_ТТН : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        public Panel panel1;
        private TextBox textBox1;
        private Button button1;
        private Button button2;
        private Button button3;
        private Label label1;
        private Label label2;

        public Слепая_Приемка_ТТН()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Форматы акта от нового к старому; путь отправки Mass_OUT_UTM выбирает по этому тексту.
        /// </summary>
        private static readonly string[] Форматы = { "WayBillAct_v4", "WayBillAct_v3", "WayBillAct_v2", "WayBillAct" };

        /// <summary>
        /// Builds one act accepting the whole waybill: IsAccept is Accepted and Content is left
        /// empty, so no per-line quantities are sent. ActDate is the local date. ToString on the
        /// XElement gives indented XML, and the declaration is prepended as text.
        /// </summary>
        private static string Акт_WayBillAct_v4(string рег_номер, int номер)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace wa = "http://fsrar.ru/WEGAIS/WayBillAct_v4";
            XElement документ = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "wa", wa),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + "WayBillAct_v4",
                    new XElement(wa + "Header",
                        new XElement(wa + "IsAccept", "Accepted"),
                        new XElement(wa + "ACTNUMBER", номер),
                        new XElement(wa + "ActDate", DateTime.Now.ToString("yyyy-MM-dd")),
                        new XElement(wa + "WBRegId", рег_номер),
                        new XElement(wa + "Note", "Принята полностью")),
                    new XElement(wa + "Content"))));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + документ;
        }

        /// <summary>
        /// ЕГАИС не принял формат акта (поток опроса): акт строки уходит снова форматом ниже, а без
        /// него строка получает финальный статус.
        /// </summary>
        public void Error_format(string ИдентификаторЗапроса)
        {
            // -1 means no row matched the request id; the method then returns inside the lock and
            // sends nothing.
            int номер_строки = -1;
            string акт = "";
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "SELECT НомерСтроки, Акт FROM NoAnswerTTN_Hide_Table WHERE ИдентификаторЗапроса = @id" };
                    cmd.Parameters.AddWithValue("@id", ИдентификаторЗапроса);
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            номер_строки = r.GetInt32(0);
                            акт = r.GetString(1);
                        }
                    }
                    if (номер_строки < 0)
                        return;

                    // The search order matters because "WayBillAct" is contained in every newer
                    // name. An act in v4 matches index 0 before the plain name can match, and a v2
                    // act matches index 2.
                    int формат = Array.FindIndex(Форматы, x => акт.IndexOf(x) != -1);
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@n", номер_строки);
                    // The last index is the plain format, which has nothing lower, so the row only
                    // gets the final status and nothing is resent.
                    if (формат == Форматы.Length - 1)
                    {
                        cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Статус = @status WHERE НомерСтроки = @n";
                        cmd.Parameters.AddWithValue("@status", "[ФИНАЛ] ЕГАИС не принял ни один формат акта (WayBillAct_v4 - WayBillAct)");
                        cmd.ExecuteNonQuery();
                        return;
                    }
                    // Replace swaps every occurrence, so the namespace URI and the element name
                    // move together. For example, a v3 act (index 1) becomes v2 throughout.
                    акт = акт.Replace(Форматы[формат], Форматы[формат + 1]);
                    cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Акт = @act, Статус = @status WHERE НомерСтроки = @n";
                    cmd.Parameters.AddWithValue("@act", акт);
                    cmd.Parameters.AddWithValue("@status", "[ОТПРАВКА] Повтор в формате " + Форматы[формат + 1]);
                    cmd.ExecuteNonQuery();
                }
            }
            // Pads the list with empty strings so the act sits at the index equal to its row
            // number. For row 2 the list is ["", "", act], matching how button2_Click pairs row i
            // with acts[i].
            List<string> список = Enumerable.Repeat("", номер_строки).ToList();
            список.Add(акт);
            Kernel.Mass_OUT_UTM("NoAnswerTTN_Hide_Table", список, Лимиты.ПодтвержденияТТН);
        }

        /// <summary>
        /// Reloads the journal into positions, ordered by row number so list index and row order
        /// line up. If the table does not exist yet, the list is left empty.
        /// </summary>
        public void analiz()
        {
            positions = new List<positia>();
            if (FunctionList.Check_Exist_Table("NoAnswerTTN_Hide_Table"))
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        conn.Open();
                        SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT НомерСтроки, НомерTTN, Статус FROM NoAnswerTTN_Hide_Table ORDER BY НомерСтроки" }.ExecuteReader();
                        while (sqlR.Read())
                            positions.Add(new positia(sqlR.GetInt32(0), sqlR.GetString(1), sqlR.GetString(2)));
                        sqlR.Close();
                    }
                }
            }
            Обновление_Списка();
        }

        /// <summary>
        /// Pushes positions to FunctionList, which the virtual ListView reads from. It drops
        /// FunctionList's item cache so stale rows are not shown after the count changes.
        /// </summary>
        public void Обновление_Списка()
        {
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            // The accepted count only includes rows whose status equals "[ФИНАЛ] Принята" exactly.
            // Any other status, including the final refusal text, is not counted.
            label2.Text = "В журнале: " + positions.Count + ", принято: " + positions.Count(x => x.Статус == "[ФИНАЛ] Принята");
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM NoAnswerTTN_Hide_Table" }.ExecuteNonQuery();
                }
            }
            positions.Clear();
            Обновление_Списка();
        }

        /// <summary>
        /// index is a position in positions; the database row is found by its НомерСтроки, and the
        /// in-memory entry is then removed so both stay in step.
        /// </summary>
        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM NoAnswerTTN_Hide_Table WHERE НомерСтроки = @n" };
                    cmd.Parameters.AddWithValue("@n", positions[index].номер_строки);
                    cmd.ExecuteNonQuery();
                }
            }
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        /// <summary>
        /// Rows currently shown, shared with FunctionList via Обновление_Списка; replaced wholesale
        /// by analiz.
        /// </summary>
        private List<positia> positions;

        private class positia
        {
            public positia(int номер, string номерTTN, string статус)
            {
                номер_строки = номер;
                НомерTTN = номерTTN;
                Статус = статус;
            }

            /// <summary>
            /// Journal row number, used as the delete key and equal to the act's index in the batch
            /// that was sent.
            /// </summary>
            internal int номер_строки;
            public string НомерTTN = "";
            public string Статус = "";
        }

        private void Слепая_Приемка_ТТН_Shown(object sender, EventArgs e)
        {
            // Gives the ListView handlers an empty list to read before analiz loads the journal.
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
        /// Рег. номера из сохраненного списка неотработанных ТТН - в поле.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // A null result means the list was never fetched; otherwise the first field of each
            // entry is taken as the registration number.
            List<string[]> список = Неотработанные_ТТН.Список_ТТН();
            if (список == null)
            {
                MessageBox.Show("Список неотработанных ТТН еще не получен: запросите его в окне \"Неотработанные ТТН\"");
                return;
            }
            textBox1.Text = string.Join("\r\n", список.Select(x => x[0]));
        }

        /// <summary>
        /// Подтвердить ТТН из поля: журнал заполняется до отправки, номер строки = индекс акта.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            // Lines are trimmed, blanks dropped and duplicates removed, so the same number typed
            // twice yields one act.
            List<string> номера = textBox1.Lines.Select(x => x.Trim()).Where(x => x != "").Distinct().ToList();
            if (номера.Count == 0)
                return;
            // Act numbers start at 1 while row numbers start at 0: the second waybill gets act
            // number 2 and row 1.
            List<string> акты = номера.Select((x, i) => Акт_WayBillAct_v4(x, i + 1)).ToList();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn };
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS NoAnswerTTN_Hide_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, НомерTTN TEXT, Акт TEXT)";
                    cmd.ExecuteNonQuery();
                    // The journal keeps only the latest batch: earlier rows are deleted before the
                    // new ones are inserted.
                    cmd.CommandText = "DELETE FROM NoAnswerTTN_Hide_Table";
                    cmd.ExecuteNonQuery();
                    // Every row starts with status [ОТПРАВКА] and an empty request id. Rows are
                    // written before sending, so Error_format can look them up once a request id
                    // is stored against them.
                    cmd.CommandText = "INSERT INTO NoAnswerTTN_Hide_Table (НомерСтроки, ИдентификаторЗапроса, Статус, НомерTTN, Акт) VALUES (@n, '', '[ОТПРАВКА]', @ttn, @act)";
                    for (int i = 0; i < номера.Count; i++)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@n", i);
                        cmd.Parameters.AddWithValue("@ttn", номера[i]);
                        cmd.Parameters.AddWithValue("@act", акты[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            Kernel.Mass_OUT_UTM("NoAnswerTTN_Hide_Table", акты, Лимиты.ПодтвержденияТТН);
            // Reloads from the database so the list shows the rows just written.
            analiz();
        }

        private void button3_Click(object sender, EventArgs e)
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
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            panel1 = new Panel();
            textBox1 = new TextBox();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            label1 = new Label();
            label2 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader1, columnHeader2 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 218);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 270);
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
            columnHeader1.Tag = "3";
            columnHeader1.Text = "Рег. номер ТТН";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "6";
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
            panel1.Controls.Add(button3);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(776, 200);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(8, 8);
            label1.Name = "label1";
            label1.TabIndex = 58;
            label1.Text = "Рег. номера ТТН (по одному в строке):";
            // 
            // textBox1
            // 
            textBox1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(12, 30);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = ScrollBars.Vertical;
            textBox1.Size = new Size(326, 158);
            textBox1.TabIndex = 1;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(350, 30);
            button1.Name = "button1";
            button1.Size = new Size(410, 35);
            button1.TabIndex = 2;
            button1.Text = "Взять из списка неотработанных";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(350, 75);
            button2.Name = "button2";
            button2.Size = new Size(410, 35);
            button2.TabIndex = 3;
            button2.Text = "Подтвердить ТТН";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(350, 120);
            button3.Name = "button3";
            button3.Size = new Size(410, 35);
            button3.TabIndex = 4;
            button3.Text = "Обновить журнал";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(350, 165);
            label2.Name = "label2";
            label2.TabIndex = 59;
            label2.Text = "В журнале: -";
            // 
            // Слепая_Приемка_ТТН
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 500);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Слепая_Приемка_ТТН";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Слепая приемка ТТН";
            this.Shown += Слепая_Приемка_ТТН_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
