/*
 * Plans transfers that cover negative marked second-register rests from first-register rests with
 * the same alkocode, shows the plan in a virtual list through FunctionList, and sends the planned
 * rows as one document. The Shown handler wires the list and runs analiz; button1 builds the
 * document with ПереносВЛоб.TransferToShop, replaces the journal table with it, passes it to
 * Kernel.Mass_OUT_UTM and reloads the list from the journal; button2 only reloads the journal.
 * Both the plan and the journal view fill the same positions list.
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
    /// Групповой перенос с 1го регистра: отрицательные маркированные позиции 2го регистра
    /// покрываются переносом с позиций 1го регистра того же алкокода (не заблокированных, не
    /// поштучных) одним TransferToShop.
    /// </summary>
    public class Гашение_отрицательных_2го_регистра : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Label label1;

        /// <summary>
        /// button1 sends only rows whose status equals this text, so after the journal is loaded a
        /// row is sent only if its stored status matches it.
        /// </summary>
        private const string К_переносу = "К переносу";
        /// <summary>
        /// Executed before each read and write of the journal, so the table exists on first use.
        /// </summary>
        private const string Создание_журнала = "CREATE TABLE IF NOT EXISTS PerenosReg2Mass_Table (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Документ TEXT)";

        private List<positia> positions;

        /// <summary>
        /// The public fields become the columns after "#" through FunctionList.
        /// </summary>
        private class positia
        {
            public positia(string алкокод, string справка2, double количество, string статус)
            {
                Алкокод = алкокод;
                Справка2 = справка2;
                Количество = количество;
                Статус = статус;
            }

            public string Алкокод = "";
            public string Справка2 = "";
            public double Количество;
            public string Статус = "";
        }

        public Гашение_отрицательных_2го_регистра()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Что будет перенесено и что не покрыть: по остаткам 1го и 2го регистра из БД.
        /// </summary>
        public void analiz()
        {
            Остатки2го остатки2го = new Остатки2го();
            остатки2го.Загрузить_из_БД("ReplyRestsShop");
            остатки2го.Удалить_не_маркированные();
            остатки2го.Удалить_положительные_позиции();

            Остатки1го остатки1го = new Остатки1го();
            остатки1го.Загрузить_из_БД("ReplyRests");
            остатки1го.Произвести_определение_заблокированных();
            остатки1го.Произвести_определение_объемно_сортовых_и_штучных();
            остатки1го.Удалить_заблокированные();
            остатки1го.Удалить_поштучные();

            positions = new List<positia>();
            foreach (Позиция2гоРегистра позиция2 in остатки2го.позиции_2го_рег.Where(x => x.Количество < 0))
            {
                // The absolute quantity must be covered; same-alkocode first-register rows are
                // taken in list order until it is met. Example: -5 against sources of 3 and 4
                // gives rows of 3 and 2 marked К переносу; against a single 3 it gives 3 К
                // переносу and 2 Не покрыто.
                double нужно = -позиция2.Количество;
                foreach (Позиция1гоРегистра позиция1 in остатки1го.позиции_1го_рег.Where(x => x.Алкокод == позиция2.Алкокод))
                {
                    if (нужно <= 0) break;
                    double взять = Math.Min(нужно, позиция1.Количество);
                    positions.Add(new positia(позиция1.Алкокод, позиция1.Справка2, взять, К_переносу));
                    нужно -= взять;
                }
                // The uncovered remainder gets "-" for Справка2; its status differs from
                // К_переносу, so button1 does not send it.
                if (нужно > 0)
                    positions.Add(new positia(позиция2.Алкокод, "-", нужно, "Не покрыто"));
            }
            Обновление_Списка();
        }

        /// <summary>
        /// Журнал PerenosReg2Mass_Table: позиции его документов со статусом строки.
        /// </summary>
        public void Загрузить_журнал()
        {
            positions = new List<positia>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT Статус, Документ FROM PerenosReg2Mass_Table ORDER BY НомерСтроки" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                        {
                            string статус = sqlR.GetString(0);
                            // Every element whose local name is Position becomes a row whatever
                            // its namespace, and all rows of one document take that journal row's
                            // status.
                            foreach (XElement позиция in XDocument.Parse(sqlR.GetString(1)).Descendants().Where(x => x.Name.LocalName == "Position"))
                            {
                                // Takes the first descendant with that local name; First throws if
                                // a position lacks it.
                                string Поле(string имя) => позиция.Descendants().First(x => x.Name.LocalName == имя).Value;
                                // The invariant culture means the document's quantity uses a dot
                                // as decimal separator.
                                positions.Add(new positia(Поле("ProductCode"), Поле("F2RegId"), double.Parse(Поле("Quantity"), CultureInfo.InvariantCulture), статус));
                            }
                        }
                    }
                }
            }
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            // ToList gives FunctionList a copy, so this must run after every change to positions;
            // resetting the cache keeps old rows from showing.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label1.Text = "Позиций: " + positions.Count;
            // Rebinds the shared menu to this form's delete methods.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        /// <summary>
        /// Убирает строки только из списка (перенос без них).
        /// </summary>
        public void Удаление_всех_записей()
        {
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;
            // index is the menu's first selected row; the journal table is not touched.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        /// <summary>
        /// Позиции к переносу - один TransferToShop, строка журнала с индексом 0.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Each tuple carries alkocode, Справка2 and quantity for TransferToShop.
            List<Tuple<string, string, double>> перенос = positions.Where(x => x.Статус == К_переносу).Select(x => Tuple.Create(x.Алкокод, x.Справка2, x.Количество)).ToList();
            if (перенос.Count == 0)
            {
                MessageBox.Show("Нет позиций для переноса");
                return;
            }
            string документ = ПереносВЛоб.TransferToShop(перенос);
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    // Deleting first leaves only the latest document in the journal, stored as row
                    // 0 with an empty request id and status [ОТПРАВКА].
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM PerenosReg2Mass_Table" }.ExecuteNonQuery();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "INSERT INTO PerenosReg2Mass_Table (НомерСтроки, ИдентификаторЗапроса, Статус, Документ) VALUES (0, '', '[ОТПРАВКА]', @Документ)" };
                    cmd.Parameters.AddWithValue("@Документ", документ);
                    cmd.ExecuteNonQuery();
                }
            }
            // Runs after the lock is released, with the journal table name, the single document
            // and Лимиты.Передача2регистр.
            Kernel.Mass_OUT_UTM("PerenosReg2Mass_Table", new List<string> { документ }, Лимиты.Передача2регистр);
            Загрузить_журнал();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Загрузить_журнал();
        }

        private void Гашение_отрицательных_2го_регистра_Shown(object sender, EventArgs e)
        {
            // The empty list is published before the handlers are attached, so the first
            // RetrieveVirtualItem finds a valid source.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // Sizes the columns once at start; the handler ignores its event argument, so null is
            // accepted.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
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
        /// Column Tag values are the width weights read by ListView_SizeChanged: 1, 4, 3, 2 and 6
        /// out of 16.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader4 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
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
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3, columnHeader4, columnHeader5 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 82);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 356);
            listView1.TabIndex = 290;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            // 
            // columnHeader1..5
            // 
            columnHeader1.Tag = "1";
            columnHeader1.Text = "#";
            columnHeader2.Tag = "4";
            columnHeader2.Text = "Алкокод";
            columnHeader3.Tag = "3";
            columnHeader3.Text = "Справка 2";
            columnHeader4.Tag = "2";
            columnHeader4.Text = "Количество";
            columnHeader5.Tag = "6";
            columnHeader5.Text = "Статус";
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
            panel1.Size = new Size(776, 64);
            panel1.TabIndex = 289;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(12, 10);
            button1.Name = "button1";
            button1.Size = new Size(300, 35);
            button1.TabIndex = 280;
            button1.Text = "Перенести с 1го регистра";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(324, 10);
            button2.Name = "button2";
            button2.Size = new Size(200, 35);
            button2.TabIndex = 281;
            button2.Text = "Журнал";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(540, 17);
            label1.Name = "label1";
            label1.Size = new Size(200, 20);
            label1.TabIndex = 59;
            label1.Text = "Позиций: -";
            // 
            // Гашение_отрицательных_2го_регистра
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Гашение_отрицательных_2го_регистра";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Отрицательные 2го регистра: групповой перенос с 1го регистра";
            this.Shown += Гашение_отрицательных_2го_регистра_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
