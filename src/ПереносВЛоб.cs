/*
 * Lets the user move whole 1st-register positions onto the 2nd register and follow the result in
 * the PerenosReg2_Table journal. The transfer button builds the list of remaining rests and
 * rewrites the journal inside one transaction, with one '[ОТПРАВКА]' row per position. It builds
 * one TransferToShop XML per row in the same order and passes the batch to Kernel.Mass_OUT_UTM.
 * analiz then rereads the table into positions, and Обновление_Списка pushes that list to the
 * shared FunctionList helpers that draw listView1 and run the delete menu. Every database access
 * here runs under Data.БДЛокер.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Перенос в лоб c 1го регистра: каждая позиция 1го регистра с неизвестным типом справки 2
    /// переносится целиком на 2й регистр, ответ ЕГАИС определяет тип справки (SpravkaB).
    /// </summary>
    public class ПереносВЛоб : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Label label1;

        /// <summary>
        /// Journal rows in НомерСтроки order; row deletion indexes into this list, while the
        /// virtual list only sees a copy made by Обновление_Списка.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// One journal row held as text, since the values are only displayed; Id keeps the table's
        /// id so that single-row deletion can target it.
        /// </summary>
        private class positia
        {
            public positia(string id, string справка2, string алкокод, string количество, string объемноСортовая, string поштучная, string статус)
            {
                Id = id;
                Справка2 = справка2;
                Алкокод = алкокод;
                Количество = количество;
                ОбъемноСортовая = объемноСортовая;
                Поштучная = поштучная;
                Статус = статус;
            }

            internal string Id = "";
            public string Справка2 = "";
            public string Алкокод = "";
            public string Количество = "";
            public string ОбъемноСортовая = "";
            public string Поштучная = "";
            public string Статус = "";
        }

        public ПереносВЛоб()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared by analiz, Удаление_всех_записей and button1_Click so each works on a database
        /// where the journal table does not exist yet; a SELECT or DELETE on a missing SQLite table
        /// would fail.
        /// </summary>
        private const string Создание_журнала = "CREATE TABLE IF NOT EXISTS PerenosReg2_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, Алкокод TEXT, ОбъемноСортовая TEXT, Поштучная TEXT, Количество REAL)";

        /// <summary>
        /// TransferToShop: позиции (алкокод, справка 2, количество) из 1го регистра в торговый зал.
        /// </summary>
        public static string TransferToShop(List<Tuple<string, string, double>> позиции)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace tts = "http://fsrar.ru/WEGAIS/TransferToShop";
            XNamespace pref = "http://fsrar.ru/WEGAIS/ProductRef_v2";
            // This 15-digit time stamp, from the year down to milliseconds, is used as both the
            // document Identity and TransferNumber.
            string номер = DateTime.Now.ToString("yyMMddHHmmssfff");
            // Positions are numbered from 1 in list order. Quantity uses the invariant culture, so
            // 1.5 is written as "1.5" and not "1,5" under a Russian culture. Each position carries
            // its certificate 2 number as pref:F2RegId, and an empty list gives an empty Content
            // element.
            XElement документ = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "tts", tts), new XAttribute(XNamespace.Xmlns + "pref", pref),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + "TransferToShop",
                    new XElement(tts + "Identity", номер),
                    new XElement(tts + "Header",
                        new XElement(tts + "TransferNumber", номер),
                        new XElement(tts + "TransferDate", DateTime.Now.ToString("yyyy-MM-dd"))),
                    new XElement(tts + "Content", позиции.Select((п, i) => new XElement(tts + "Position",
                        new XElement(tts + "Identity", i + 1),
                        new XElement(tts + "ProductCode", п.Item1),
                        new XElement(tts + "Quantity", п.Item3.ToString(CultureInfo.InvariantCulture)),
                        new XElement(tts + "InformF2", new XElement(pref + "F2RegId", п.Item2))))))));
            // The XML declaration is prepended by hand because turning an XElement into a string
            // does not emit one.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + документ;
        }

        /// <summary>
        /// Журнал PerenosReg2_Table в список.
        /// </summary>
        public void analiz()
        {
            // A fresh list is built on every load, so deleted rows vanish and no row is appended
            // twice.
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    // Ordering by НомерСтроки shows rows in the order their requests were built in
                    // button1_Click.
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT id, Справка2, Алкокод, Количество, ОбъемноСортовая, Поштучная, Статус FROM PerenosReg2_Table ORDER BY НомерСтроки" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                        {
                            // Convert.ToString turns a NULL column into an empty string, and the
                            // REAL Количество becomes text formatted by the current culture.
                            positions.Add(new positia(Convert.ToString(sqlR[0]), Convert.ToString(sqlR[1]), Convert.ToString(sqlR[2]), Convert.ToString(sqlR[3]), Convert.ToString(sqlR[4]), Convert.ToString(sqlR[5]), Convert.ToString(sqlR[6])));
                        }
                    }
                }
            }
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            // link_positions receives a new object list rather than the live one, so later changes
            // to positions show only after this method runs again; cache and cIdx are reset
            // together with it.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            // The finished count includes every status that begins with "[ФИНАЛ]", whatever text
            // follows the tag.
            label1.Text = "Позиций: " + positions.Count + ", завершено: " + positions.Count(x => x.Статус.StartsWith("[ФИНАЛ]"));
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM PerenosReg2_Table" }.ExecuteNonQuery();
                }
            }
            // The in-memory list is cleared only after the table is emptied, which keeps the view
            // matched to the database.
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            // Returns on an empty view; index is a position in positions, which the view mirrors.
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM PerenosReg2_Table WHERE id=@id" };
                    // The row is deleted by its table id and then removed at the same index in
                    // memory, so the list and the table stay in step.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        /// <summary>
        /// Позиции 1го регистра без блокировки и с неизвестным типом справки 2 - в журнал и по
        /// одному TransferToShop на всё количество позиции.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Rests are loaded from ReplyRests. The three removal calls run after both
            // determination calls and, per this method's summary, leave only unblocked positions
            // whose certificate 2 type is unknown.
            Остатки1го остатки = new Остатки1го();
            остатки.Загрузить_из_БД("ReplyRests");
            остатки.Произвести_определение_заблокированных();
            остатки.Произвести_определение_объемно_сортовых_и_штучных();
            остатки.Удалить_заблокированные();
            остатки.Удалить_объемно_сортовые();
            остатки.Удалить_поштучные();
            // An empty result stops here, before the journal is cleared, so the previous journal
            // is kept.
            if (остатки.позиции_1го_рег.Count == 0)
            {
                MessageBox.Show("Нет позиций для переноса: загрузите остатки 1го регистра");
                return;
            }

            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // Clearing and refilling happen in one transaction; if an exception escapes
                    // before Commit, disposing the transaction rolls it back and the old journal
                    // survives.
                    using (SQLiteTransaction транзакция = conn.BeginTransaction())
                    {
                        new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                        new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM PerenosReg2_Table" }.ExecuteNonQuery();
                        for (int i = 0; i < остатки.позиции_1го_рег.Count; i++)
                        {
                            Позиция1гоРегистра позиция = остатки.позиции_1го_рег[i];
                            SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "INSERT INTO PerenosReg2_Table (НомерСтроки, ИдентификаторЗапроса, Статус, Справка2, Алкокод, ОбъемноСортовая, Поштучная, Количество) VALUES (@НомерСтроки, '', '[ОТПРАВКА]', @Справка2, @Алкокод, '', '', @Количество)" };
                            // НомерСтроки is the loop index, and the request goes to the same
                            // index in запросы, so journal row i matches request i; three
                            // positions give rows 0, 1 and 2.
                            cmd.Parameters.AddWithValue("@НомерСтроки", i);
                            cmd.Parameters.AddWithValue("@Справка2", позиция.Справка2);
                            cmd.Parameters.AddWithValue("@Алкокод", позиция.Алкокод);
                            cmd.Parameters.AddWithValue("@Количество", позиция.Количество);
                            cmd.ExecuteNonQuery();
                            // Each position gets its own single-position document carrying its
                            // whole quantity, so its Position Identity is always 1.
                            запросы.Add(TransferToShop(new List<Tuple<string, string, double>> { Tuple.Create(позиция.Алкокод, позиция.Справка2, позиция.Количество) }));
                        }
                        транзакция.Commit();
                    }
                }
            }
            // Sending starts only after the commit and outside the lock; the reload afterwards
            // shows whatever the journal holds at that moment.
            Kernel.Mass_OUT_UTM("PerenosReg2_Table", запросы, Лимиты.Передача2регистр);
            analiz();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Only rereads the journal; nothing is sent.
            analiz();
        }

        private void ПереносВЛоб_Shown(object sender, EventArgs e)
        {
            // An empty list is set up before the handlers are attached, so they have a list to
            // read before analiz does the first load.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // Called once by hand with null event args to apply the sizing logic to the initial
            // size.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            // The first load runs on Shown, once the form is visible, not in the constructor.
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
        /// Builds and lays out the controls and wires the two button Click events and Shown.
        /// listView1 is in virtual mode, so its rows come from the RetrieveVirtualItem handler
        /// added in ПереносВЛоб_Shown.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader4 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
            columnHeader6 = new ColumnHeader();
            columnHeader7 = new ColumnHeader();
            panel1 = new Panel();
            button1 = new Button();
            button2 = new Button();
            label1 = new Label();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3, columnHeader4, columnHeader5, columnHeader6, columnHeader7 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 82);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(876, 356);
            listView1.TabIndex = 290;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            // 
            // columnHeader1..7
            // 
            columnHeader1.Tag = "1";
            columnHeader1.Text = "#";
            columnHeader2.Tag = "3";
            columnHeader2.Text = "Справка 2";
            columnHeader3.Tag = "4";
            columnHeader3.Text = "Алкокод";
            columnHeader4.Tag = "2";
            columnHeader4.Text = "Количество";
            columnHeader5.Tag = "2";
            columnHeader5.Text = "Объемно-сортовая";
            columnHeader6.Tag = "2";
            columnHeader6.Text = "Поштучная";
            columnHeader7.Tag = "7";
            columnHeader7.Text = "Статус";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(label1);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(876, 64);
            panel1.TabIndex = 289;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 10);
            button1.Name = "button1";
            button1.Size = new Size(326, 35);
            button1.TabIndex = 280;
            button1.Text = "Перенести на 2й регистр";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(350, 10);
            button2.Name = "button2";
            button2.Size = new Size(160, 35);
            button2.TabIndex = 281;
            button2.Text = "Обновить";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(525, 17);
            label1.Name = "label1";
            label1.Size = new Size(200, 20);
            label1.TabIndex = 59;
            label1.Text = "Позиций: -";
            // 
            // ПереносВЛоб
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(900, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "ПереносВЛоб";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Перенос в лоб c 1го, определение типа справки 2";
            this.Shown += ПереносВЛоб_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
