/*
 * Combines buttons for the outgoing queue and two letters with a query journal. comboBox1's index
 * selects an entry in four parallel arrays. Столбцы rebuilds the list columns, and analiz reads
 * that journal table into positions and id_строк, kept parallel by index. Обновление_Списка then
 * hands a copy to FunctionList, which feeds the virtual listView1 and its context menu. Отправить
 * replaces the journal with one row per input line and passes the built requests to
 * Kernel.Mass_OUT_UTM. Every database access runs under Data.БДЛокер.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Утилиты и отчеты: очередь исходящих, письма в ФСРАР и справочные запросы (организация по
    /// ФСРАР ID, организации по ИНН, история движения справки 2) с их журналами.
    /// </summary>
    public class Утилиты : Form
    {
        private IContainer components;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Button button3;
        public Panel panel2;
        private ComboBox comboBox1;
        private TextBox textBox1;
        private Button button4;
        private Button button5;
        private Label label1;
        private Label label2;
        private ListView listView1;

        // Журналы по пунктам comboBox1: таблица, столбец запрошенного значения, документ, параметр.
        private static readonly string[] Таблицы = { "Get_org_fsrar_id", "Get_org_inn", "Get_History_Form_2" };
        private static readonly string[] Столбцы_запроса = { "ФСРАР_ID", "ИНН", "Справка2" };
        private static readonly string[] Документы = { "QueryClients_v2", "QueryClients_v2", "QueryForm2History" };
        private static readonly string[] Параметры = { "СИО", "ИНН", "RFB" };

        /// <summary>
        /// Row i in the list corresponds to database id id_строк[i]. Deletion depends on both lists
        /// staying aligned.
        /// </summary>
        private List<object> positions;
        private List<long> id_строк;

        /// <summary>
        /// One row of the organisation journals (indexes 0 and 1). Columns that are empty in the
        /// table come back as "".
        /// </summary>
        private class positia
        {
            public positia(string статус, string фсрар_id, string инн, string кпп, string наименование_полное, string наименование_короткое, string страна, string регион, string адрес)
            {
                Статус = статус;
                ФСРАР_ID = фсрар_id;
                ИНН = инн;
                КПП = кпп;
                НаименованиеПолное = наименование_полное;
                НаименованиеКороткое = наименование_короткое;
                Страна = страна;
                Регион = регион;
                Адрес = адрес;
            }

            public string Статус = "";
            public string ФСРАР_ID = "";
            public string ИНН = "";
            public string КПП = "";
            public string НаименованиеПолное = "";
            public string НаименованиеКороткое = "";
            public string Страна = "";
            public string Регион = "";
            public string Адрес = "";
        }

        /// <summary>
        /// One row of the history journal (index 2). История_движения holds the already formatted
        /// steps.
        /// </summary>
        private class positia_история
        {
            public positia_история(string статус, string справка2, string история_движения)
            {
                Статус = статус;
                Справка2 = справка2;
                История_движения = история_движения;
            }

            public string Статус = "";
            public string Справка2 = "";
            public string История_движения = "";
        }

        public Утилиты()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both table layouts share id, НомерСтроки, ИдентификаторЗапроса and Статус. Only the
        /// remaining columns differ.
        /// </summary>
        private static string Создание_журнала(string таблица)
        {
            if (таблица == "Get_History_Form_2")
                return "CREATE TABLE IF NOT EXISTS Get_History_Form_2 (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, Справка2 TEXT, История_движения TEXT)";
            return "CREATE TABLE IF NOT EXISTS " + таблица + " (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, ИдентификаторЗапроса TEXT, Статус TEXT, ФСРАР_ID TEXT, ИНН TEXT, КПП TEXT, НаименованиеПолное TEXT, НаименованиеКороткое TEXT, Страна TEXT, Регион TEXT, Адрес TEXT)";
        }

        /// <summary>
        /// Загрузка выбранного журнала
        /// </summary>
        public void analiz()
        {
            int вид = comboBox1.SelectedIndex;
            positions = new List<object>();
            id_строк = new List<long>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // Creating the table first keeps the SELECT from failing before anything has
                    // been sent for this kind.
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала(Таблицы[вид]) }.ExecuteNonQuery();
                    using (SQLiteDataReader r = new SQLiteCommand { Connection = conn, CommandText = "SELECT * FROM " + Таблицы[вид] + " ORDER BY id" }.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Rows are read in ORDER BY id, so list positions follow insertion
                            // order.
                            id_строк.Add(Convert.ToInt64(r["id"]));
                            // Index 2 is read with the history columns and its stored response is
                            // reduced to text. The other indexes use the organisation columns.
                            if (вид == 2)
                                positions.Add(new positia_история(r["Статус"].ToString(), r["Справка2"].ToString(), Шаги_истории(r["История_движения"].ToString())));
                            else
                                positions.Add(new positia(r["Статус"].ToString(), r["ФСРАР_ID"].ToString(), r["ИНН"].ToString(), r["КПП"].ToString(), r["НаименованиеПолное"].ToString(), r["НаименованиеКороткое"].ToString(), r["Страна"].ToString(), r["Регион"].ToString(), r["Адрес"].ToString()));
                        }
                    }
                }
            }
            Обновление_Списка();
        }

        /// <summary>
        /// История движения одной строкой: по каждому шагу ответа дата, операция, количество и документ.
        /// </summary>
        private static string Шаги_истории(string ответ)
        {
            // An empty stored response gives an empty string without parsing.
            if (ответ == "") return "";
            string[] поля = { "OperDate", "OperationB", "Quantity", "DocType", "DocId" };
            // Each step element becomes its five fields separated by spaces, and steps are
            // separated by "; ". For example, a step with values D, Op, 5, T, 7 gives "D Op 5 T
            // 7". A missing field adds nothing, which leaves a double space.
            return string.Join("; ", XDocument.Parse(ответ).Descendants().Where(x => x.Name.LocalName == "step")
                .Select(шаг => string.Join(" ", поля.Select(поле => шаг.Elements().FirstOrDefault(x => x.Name.LocalName == поле)?.Value))));
        }

        /// <summary>
        /// Обновить список
        /// </summary>
        public void Обновление_Списка()
        {
            // ToList gives FunctionList its own list, so later changes to positions show only
            // after the next call here.
            FunctionList.link_positions = positions.ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            // The virtual list size must follow positions.Count so that no index past the data is
            // requested.
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = @"Строк в журнале: " + positions.Count;
            // This is registered on every refresh, so the shared context menu calls this form's
            // delete methods again after another window has used FunctionList.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        /// <summary>
        /// Столбцы списка под выбранный журнал
        /// </summary>
        private void Столбцы()
        {
            // Each entry is "header:number". The part before the colon becomes the header text,
            // and the number is kept in Tag. For example, "Наименование полное:4" gives text
            // "Наименование полное" and Tag "4".
            string[] столбцы = comboBox1.SelectedIndex == 2
                ? new[] { "Статус:3", "Справка 2:2", "История движения:8" }
                : new[] { "Статус:3", "ФСРАР ID:2", "ИНН:2", "КПП:2", "Наименование полное:4", "Наименование короткое:3", "Страна:2", "Регион:1", "Адрес:4" };
            // The list is emptied before the columns change, so no row is requested against a
            // column set that no longer matches.
            listView1.VirtualListSize = 0;
            listView1.Columns.Clear();
            listView1.Columns.Add(new ColumnHeader { Text = "#", Tag = "1" });
            foreach (string столбец in столбцы)
                listView1.Columns.Add(new ColumnHeader { Text = столбец.Split(':')[0], Tag = столбец.Split(':')[1] });
            FunctionList.ListView_SizeChanged(listView1, null);
        }

        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // Removes every row of the current journal. The table exists because analiz
                    // ran when this index was selected.
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM " + Таблицы[comboBox1.SelectedIndex] }.ExecuteNonQuery();
                }
            }
            positions.Clear();
            id_строк.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            // Guards against deleting when the list shows no rows.
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM " + Таблицы[comboBox1.SelectedIndex] + " WHERE id=@id" };
                    // The list position is turned into the database id through id_строк.
                    cmd.Parameters.AddWithValue("@id", id_строк[index]);
                    cmd.ExecuteNonQuery();
                }
            }
            // Both lists lose the same index so that they stay aligned.
            positions.RemoveAt(index);
            id_строк.RemoveAt(index);
            Обновление_Списка();
        }

        private void Утилиты_Shown(object sender, EventArgs e)
        {
            // The lists are created before the combo box handler is attached, because setting the
            // index below at once runs Столбцы and analiz.
            positions = new List<object>();
            id_строк = new List<long>();
            FunctionList.link_positions = positions.ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            // The handler is attached here rather than in InitializeComponent, so the first
            // selection loads only after the form is shown.
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            comboBox1.SelectedIndex = 0;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Столбцы();
            analiz();
        }

        /// <summary>
        /// Очередь исходящих. Она берет общий список FunctionList себе, поэтому окно утилит
        /// недоступно (и его список пуст), пока она открыта, и по ее закрытии забирает список обратно.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            ОчередьИсходящих очередь = new ОчередьИсходящих();
            очередь.FormClosed += (s, a) =>
            {
                Enabled = true;
                Обновление_Списка();
            };
            очередь.Show(this);
            // Disabling the form and emptying the virtual list stops it from reading the shared
            // list while the queue holds it. The FormClosed handler restores both.
            Enabled = false;
            listView1.VirtualListSize = 0;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Письма.Письмо_заблокированные();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Письма.Письмо_расхождения1го3го();
        }

        /// <summary>
        /// Отправить: по строке поля - строка журнала и запрос; новая пачка заменяет прежнюю.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            int вид = comboBox1.SelectedIndex;
            // Only trimmed, non-blank lines count. For example, "  123 ", "" and "456" give the
            // values 123 and 456.
            List<string> значения = textBox1.Lines.Select(x => x.Trim()).Where(x => x != "").ToList();
            if (значения.Count == 0) return;

            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала(Таблицы[вид]) }.ExecuteNonQuery();
                    // The previous batch is deleted, so the journal holds only the latest send.
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM " + Таблицы[вид] }.ExecuteNonQuery();
                    for (int i = 0; i < значения.Count; i++)
                    {
                        // Table and column names come from the fixed arrays, and the value is
                        // passed as a parameter. A new row starts with status [ОТПРАВКА] and an
                        // empty request identifier.
                        var cmd = new SQLiteCommand { Connection = conn, CommandText = "INSERT INTO " + Таблицы[вид] + " (НомерСтроки, ИдентификаторЗапроса, Статус, " + Столбцы_запроса[вид] + ") VALUES (@НомерСтроки, '', '[ОТПРАВКА]', @значение)" };
                        // НомерСтроки is the 0-based input position, the same index the value's
                        // request gets in запросы.
                        cmd.Parameters.AddWithValue("@НомерСтроки", i);
                        cmd.Parameters.AddWithValue("@значение", значения[i]);
                        cmd.ExecuteNonQuery();
                        // The request text is built from the document name, the parameter name and
                        // the value for this kind.
                        запросы.Add(Kernel.Запрос_ЕГАИС(Документы[вид], Параметры[вид], значения[i]));
                    }
                }
            }
            // Sending happens after the lock is released. Index 2 uses the history limit, and
            // every other index uses the organisation limit.
            Kernel.Mass_OUT_UTM(Таблицы[вид], запросы, вид == 2 ? Лимиты.ПолучениеИнфоДвиженияПоСправке2 : Лимиты.ПолучениеИнфоОбОрганизации);
            // Reloading shows the new rows with their sending status.
            analiz();
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // Rereads the journal so that statuses written since the last load become visible.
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
        /// The order of the comboBox1 items must match the arrays. listView1 is virtual, so its
        /// rows come only through the FunctionList handlers attached in Утилиты_Shown.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            panel2 = new Panel();
            label1 = new Label();
            comboBox1 = new ComboBox();
            textBox1 = new TextBox();
            button4 = new Button();
            button5 = new Button();
            label2 = new Label();
            listView1 = new ListView();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(976, 58);
            panel1.TabIndex = 1;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(10, 10);
            button1.Name = "button1";
            button1.Size = new Size(220, 35);
            button1.TabIndex = 1;
            button1.Text = "Очередь исходящих";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(240, 10);
            button2.Name = "button2";
            button2.Size = new Size(330, 35);
            button2.TabIndex = 2;
            button2.Text = "Письмо: заблокированные позиции";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(580, 10);
            button3.Name = "button3";
            button3.Size = new Size(384, 35);
            button3.TabIndex = 3;
            button3.Text = "Письмо: расхождение 1го и 3го регистров";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // panel2
            // 
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Controls.Add(label1);
            panel2.Controls.Add(comboBox1);
            panel2.Controls.Add(textBox1);
            panel2.Controls.Add(button4);
            panel2.Controls.Add(button5);
            panel2.Controls.Add(label2);
            panel2.Location = new Point(12, 76);
            panel2.Name = "panel2";
            panel2.Size = new Size(976, 130);
            panel2.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(10, 10);
            label1.Name = "label1";
            label1.Size = new Size(300, 16);
            label1.TabIndex = 0;
            label1.Text = "Запрос (значения - по одному в строке):";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox1.Items.AddRange(new object[] { "Организация по ФСРАР ID", "Организации по ИНН", "История движения справки 2" });
            comboBox1.Location = new Point(10, 32);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(300, 24);
            comboBox1.TabIndex = 1;
            // 
            // textBox1
            // 
            textBox1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            textBox1.Location = new Point(320, 10);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ScrollBars = ScrollBars.Vertical;
            textBox1.Size = new Size(300, 108);
            textBox1.TabIndex = 2;
            // 
            // button4
            // 
            button4.FlatStyle = FlatStyle.Flat;
            button4.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button4.Location = new Point(630, 10);
            button4.Name = "button4";
            button4.Size = new Size(160, 35);
            button4.TabIndex = 3;
            button4.Text = "Отправить";
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // button5
            // 
            button5.FlatStyle = FlatStyle.Flat;
            button5.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button5.Location = new Point(800, 10);
            button5.Name = "button5";
            button5.Size = new Size(160, 35);
            button5.TabIndex = 4;
            button5.Text = "Обновить";
            button5.UseVisualStyleBackColor = true;
            button5.Click += button5_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(630, 60);
            label2.Name = "label2";
            label2.Size = new Size(200, 20);
            label2.TabIndex = 5;
            label2.Text = "Строк в журнале: -";
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 212);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(976, 376);
            listView1.TabIndex = 3;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            // 
            // Утилиты
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(1000, 600);
            this.Controls.Add(listView1);
            this.Controls.Add(panel2);
            this.Controls.Add(panel1);
            this.Name = "Утилиты";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Утилиты и отчеты";
            this.Shown += Утилиты_Shown;
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
