/*
 * Pairs marked second-register products that are short (negative balance) with products in surplus
 * (positive balance), and turns each pair into a regrading row that moves the smaller of the two
 * open amounts. analiz loads the balances and splits them into shortages and surpluses.
 * Обновить_выбор fills the two drop-down lists with positions whose balance is not yet used up by
 * pairs. Sending replaces every Peresort journal row with the current pairs and hands one
 * write-off request per pair to Kernel.Mass_OUT_UTM. GeneratePost later reads a row back by its
 * write-off request id and builds the charge-on act from the values stored in that row.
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
    /// Мастер пересортицы 2го регистра: излишек одной продукции списывается (ActWriteOffShop_v2),
    /// после проведения списания то же количество ставится на продукцию в недостаче
    /// (ActChargeOnShop_v2, GeneratePost).
    /// </summary>
    public class Пересорт_2_регистр : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        public Panel panel1;
        private Label label1;
        private Label label2;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private Button button1;
        private Button button2;
        private Button button3;

        /// <summary>
        /// The journal keeps the shortage product's description (name, volume, strength, kind code,
        /// producer XML), so GeneratePost can build the charge-on act without reloading balances.
        /// The CREATE IF NOT EXISTS statement runs before each read and write here, so the table
        /// exists on first use.
        /// </summary>
        private const string Создание_журнала = "CREATE TABLE IF NOT EXISTS Peresort (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерСтроки INTEGER, Запрос_списание TEXT, Статус_списание TEXT, Запрос_постановка TEXT, Статус_постановка TEXT, Алкокод_списание TEXT, Алкокод TEXT, Имя TEXT, Объем TEXT, Крепость TEXT, КодВидаПродукции TEXT, Производитель TEXT, Количество REAL)";

        /// <summary>
        /// Full lists from the last balance load: shortages hold negative Количество and surpluses
        /// hold positive; zero balances go into neither list.
        /// </summary>
        private List<Позиция2гоРегистра> недостачи = new List<Позиция2гоРегистра>();
        private List<Позиция2гоРегистра> излишки = new List<Позиция2гоРегистра>();
        /// <summary>
        /// Subsets shown in comboBox1 and comboBox2. A combo index maps to the same index here, so
        /// these lists and the combo items must always be rebuilt together.
        /// </summary>
        private List<Позиция2гоРегистра> выбор_недостачи = new List<Позиция2гоРегистра>();
        private List<Позиция2гоРегистра> выбор_излишки = new List<Позиция2гоРегистра>();
        /// <summary>
        /// Pairs built in this session and not yet saved; their amounts are subtracted from the
        /// balances to give what is still open.
        /// </summary>
        private List<positia> пары = new List<positia>();
        /// <summary>
        /// Rows the list view shows: either journal rows read from the database or, after a pair is
        /// added, the very same list object as пары.
        /// </summary>
        private List<positia> positions;

        /// <summary>
        /// One list row with the product codes to write off and to charge on, the amount and both
        /// statuses. Излишек and Недостача point back to balance objects only for pairs built in
        /// this session; for rows read from the journal they stay null.
        /// </summary>
        private class positia
        {
            public positia(string списать, string поставить, double количество, string статус_списание, string статус_постановка)
            {
                Списать = списать;
                Поставить = поставить;
                Количество = количество;
                Статус_списание = статус_списание;
                Статус_постановка = статус_постановка;
            }

            internal Позиция2гоРегистра Излишек;
            internal Позиция2гоРегистра Недостача;
            public string Списать = "";
            public string Поставить = "";
            public double Количество;
            public string Статус_списание = "";
            public string Статус_постановка = "";
        }

        public Пересорт_2_регистр()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ActChargeOnShop_v2: постановка количества продукции на 2й регистр (Производитель -
        /// содержимое pref:Producer из остатков 2го регистра).
        /// </summary>
        private static string ActChargeOnShop_v2(int номер, string алкокод, string имя, string объем, string крепость, string код_вида, string производитель, double количество)
        {
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace ainp = "http://fsrar.ru/WEGAIS/ActChargeOnShop_v2";
            XNamespace pref = "http://fsrar.ru/WEGAIS/ProductRef_v2";
            // The row number is appended to the time-to-the-second digits, so acts made within the
            // same second still get different numbers.
            string номер_акта = DateTime.Now.ToString("yyMMddHHmmss") + номер;
            // Producer is parsed as raw XML rather than set as text because the stored value is
            // the element's content; declaring pref and oref on the wrapper lets its prefixes
            // resolve. Quantity uses the invariant culture, so 1.5 is written with a point
            // whatever the system locale.
            XElement документ = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "ainp", ainp), new XAttribute(XNamespace.Xmlns + "pref", pref),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + "ActChargeOnShop_v2",
                    new XElement(ainp + "Header",
                        new XElement(ainp + "Number", номер_акта),
                        new XElement(ainp + "ActDate", DateTime.Now.ToString("yyyy-MM-dd")),
                        new XElement(ainp + "TypeChargeOn", "Пересортица")),
                    new XElement(ainp + "Content", new XElement(ainp + "Position",
                        new XElement(ainp + "Identity", 1),
                        new XElement(ainp + "Product",
                            new XElement(pref + "FullName", имя),
                            new XElement(pref + "AlcCode", алкокод),
                            new XElement(pref + "Capacity", объем),
                            new XElement(pref + "AlcVolume", крепость),
                            new XElement(pref + "ProductVCode", код_вида),
                            XElement.Parse("<pref:Producer xmlns:pref=\"" + pref + "\" xmlns:oref=\"http://fsrar.ru/WEGAIS/ClientRef_v2\">" + производитель + "</pref:Producer>")),
                        new XElement(ainp + "Quantity", количество.ToString(CultureInfo.InvariantCulture)))))));
            // The declaration is added by hand because converting an XElement to a string emits
            // none.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + документ;
        }

        /// <summary>
        /// Остатки 2го регистра из БД: маркированные позиции ниже и выше нуля для выбора пар.
        /// </summary>
        public void analiz()
        {
            Остатки2го остатки2го = new Остатки2го();
            остатки2го.Загрузить_из_БД("ReplyRestsShop");
            // Only marked positions remain, so unmarked products never reach either drop-down.
            остатки2го.Удалить_не_маркированные();
            недостачи = остатки2го.позиции_2го_рег.Where(x => x.Количество < 0).ToList();
            излишки = остатки2го.позиции_2го_рег.Where(x => x.Количество > 0).ToList();
            // Old pairs are dropped because they reference balance objects from the previous load,
            // which Недостача and Излишек would no longer match by reference.
            пары = new List<positia>();
            Обновить_выбор();
            // The journal is loaded last, so on opening the list shows saved rows rather than
            // pairs.
            Загрузить_журнал();
        }

        /// <summary>
        /// Выбор - позиции с остатком, не занятым уже составленными парами.
        /// </summary>
        private void Обновить_выбор()
        {
            // A shortage of -5 with one pair of 3 leaves 2 and stays selectable. With pairs
            // totalling 5, it drops out of the list.
            выбор_недостачи = недостачи.Where(x => Недостача(x) > 0).ToList();
            выбор_излишки = излишки.Where(x => Излишек(x) > 0).ToList();
            comboBox1.Items.Clear();
            comboBox1.Items.AddRange(выбор_недостачи.Select(x => x.Алкокод + " " + x.Имя + " (не хватает " + Недостача(x) + ")").ToArray());
            comboBox2.Items.Clear();
            comboBox2.Items.AddRange(выбор_излишки.Select(x => x.Алкокод + " " + x.Имя + " (излишек " + Излишек(x) + ")").ToArray());
        }

        /// <summary>
        /// Returns the open shortage as a positive number: the negated balance minus the amounts of
        /// pairs referencing this same object. For example, a balance of -5 with a pair of 2 gives
        /// 3.
        /// </summary>
        private double Недостача(Позиция2гоРегистра позиция)
        {
            return -позиция.Количество - пары.Where(x => x.Недостача == позиция).Sum(x => x.Количество);
        }

        /// <summary>
        /// Returns the open surplus: the balance minus paired amounts. For example, a balance of 4
        /// with pairs of 1 and 2 gives 1.
        /// </summary>
        private double Излишек(Позиция2гоРегистра позиция)
        {
            return позиция.Количество - пары.Where(x => x.Излишек == позиция).Sum(x => x.Количество);
        }

        /// <summary>
        /// Журнал Peresort в список.
        /// </summary>
        public void Загрузить_журнал()
        {
            // A new list is created rather than clearing the old one, so a list that positions
            // shared with пары is left intact.
            positions = new List<positia>();
            // The shared lock serialises database access with the polling thread that runs
            // GeneratePost.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    // Rows come back in НомерСтроки order, the same order in which the write-off
                    // requests were queued.
                    using (SQLiteDataReader sqlR = new SQLiteCommand { Connection = conn, CommandText = "SELECT Алкокод_списание, Алкокод, Количество, Статус_списание, Статус_постановка FROM Peresort ORDER BY НомерСтроки" }.ExecuteReader())
                    {
                        while (sqlR.Read())
                        {
                            positions.Add(new positia(sqlR.GetString(0), sqlR.GetString(1), sqlR.GetDouble(2), sqlR.GetString(3), sqlR.GetString(4)));
                        }
                    }
                }
            }
            Обновление_Списка();
        }

        public void Обновление_Списка()
        {
            // The virtual list view reads rows from FunctionList.link_positions, a copy built
            // here. The cache and index are reset so stale items are not drawn, and the context
            // menu is rebound to this form's delete handlers.
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        /// <summary>
        /// Убирает строки только из списка; несохраненные пары возвращают остаток в выбор.
        /// </summary>
        public void Удаление_всех_записей()
        {
            // When positions is the same object as пары, this clears every pair and Обновить_выбор
            // returns their amounts to the drop-downs; journal rows in the database are not
            // touched either way.
            positions.Clear();
            Обновить_выбор();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            // The index comes from the context menu; the guard skips the call when the list is
            // empty.
            if (listView1.Items.Count <= 0) return;
            // When positions and пары are one list, this also removes the pair, and its amount
            // becomes open again.
            positions.RemoveAt(index);
            Обновить_выбор();
            Обновление_Списка();
        }

        /// <summary>
        /// Пара: недостача и излишек на меньшее из двух количеств.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (comboBox1.SelectedIndex < 0 || comboBox2.SelectedIndex < 0)
            {
                MessageBox.Show("Выберите позицию в недостаче и позицию с излишком");
                return;
            }
            // The combo indices map straight into выбор_*, because those lists and the combo items
            // are built in the same order.
            Позиция2гоРегистра недостача = выбор_недостачи[comboBox1.SelectedIndex];
            Позиция2гоРегистра излишек = выбор_излишки[comboBox2.SelectedIndex];
            // The amount is the smaller open value. For example, shortage 5 and surplus 3 give a
            // pair of 3, using up the surplus and leaving 2 still short.
            positia пара = new positia(излишек.Алкокод, недостача.Алкокод, Math.Min(Недостача(недостача), Излишек(излишек)), "", "") { Излишек = излишек, Недостача = недостача };
            пары.Add(пара);
            // positions now shares the пары object, so the list shows unsaved pairs and deletions
            // from the list edit пары directly.
            positions = пары;
            // Rebuilding the choices drops positions that are now fully covered and clears both
            // combo selections.
            Обновить_выбор();
            Обновление_Списка();
        }

        /// <summary>
        /// Пары - строки Peresort и по одному ActWriteOffShop_v2 на строку.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (пары.Count == 0)
            {
                MessageBox.Show("Составьте пары для пересортицы");
                return;
            }
            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = Создание_журнала }.ExecuteNonQuery();
                    // All earlier journal rows are deleted, so sending replaces the previous run
                    // together with its statuses.
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Peresort" }.ExecuteNonQuery();
                    for (int i = 0; i < пары.Count; i++)
                    {
                        Позиция2гоРегистра недостача = пары[i].Недостача;
                        SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "INSERT INTO Peresort (НомерСтроки, Запрос_списание, Статус_списание, Запрос_постановка, Статус_постановка, Алкокод_списание, Алкокод, Имя, Объем, Крепость, КодВидаПродукции, Производитель, Количество) VALUES (@НомерСтроки, '', '[ОТПРАВКА]', '', '', @Алкокод_списание, @Алкокод, @Имя, @Объем, @Крепость, @КодВидаПродукции, @Производитель, @Количество)" };
                        // НомерСтроки i equals the request's index in запросы and is later used by
                        // GeneratePost as the index of the charge-on act.
                        cmd.Parameters.AddWithValue("@НомерСтроки", i);
                        cmd.Parameters.AddWithValue("@Алкокод_списание", пары[i].Излишек.Алкокод);
                        cmd.Parameters.AddWithValue("@Алкокод", недостача.Алкокод);
                        // The description columns come from the shortage product, because the
                        // charge-on act is for that product. Nulls are stored as empty strings so
                        // that GeneratePost's GetString reads succeed.
                        cmd.Parameters.AddWithValue("@Имя", недостача.Имя ?? "");
                        cmd.Parameters.AddWithValue("@Объем", недостача.Объем ?? "");
                        cmd.Parameters.AddWithValue("@Крепость", недостача.Крепость ?? "");
                        cmd.Parameters.AddWithValue("@КодВидаПродукции", недостача.КодВидаПродукции ?? "");
                        cmd.Parameters.AddWithValue("@Производитель", недостача.Производитель_XML ?? "");
                        cmd.Parameters.AddWithValue("@Количество", пары[i].Количество);
                        cmd.ExecuteNonQuery();
                        // Each pair gets its own write-off act holding only the surplus product
                        // and the pair amount, which keeps one write-off and one charge-on per
                        // row.
                        запросы.Add(Списание_2_рег.Акт_списания("Пересортица", new List<(Позиция2гоРегистра, double)> { (пары[i].Излишек, пары[i].Количество) }));
                    }
                }
            }
            // Requests are queued only after the connection is closed and the lock released.
            Kernel.Mass_OUT_UTM("Peresort", запросы, Лимиты.Списание2регистра);
            // Сохраненные остатки устарели до нового запроса остатков: выбор пуст.
            недостачи.Clear();
            излишки.Clear();
            пары = new List<positia>();
            Обновить_выбор();
            Загрузить_журнал();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            Загрузить_журнал();
        }

        /// <summary>
        /// Списание строки проведено (поток опроса; без окон и исключений): статус списания и
        /// постановка того же количества на продукцию в недостаче, индекс = НомерСтроки.
        /// </summary>
        public void GeneratePost(string Ответ, string Запрос_списание)
        {
            List<string> запросы = new List<string>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "UPDATE Peresort SET Статус_списание = '[ФИНАЛ] Проведен', Статус_постановка = '[ОТПРАВКА]' WHERE Запрос_списание = @regId" };
                    cmd.Parameters.AddWithValue("@regId", Запрос_списание);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "SELECT НомерСтроки, Алкокод, Имя, Объем, Крепость, КодВидаПродукции, Производитель, Количество FROM Peresort WHERE Запрос_списание = @regId";
                    using (SQLiteDataReader sqlR = cmd.ExecuteReader())
                    {
                        if (sqlR.Read())
                        {
                            int номер = sqlR.GetInt32(0);
                            // The list is padded with empty strings up to НомерСтроки so the act
                            // sits at that index. For example, row 2 gives ["", "", act].
                            запросы.AddRange(Enumerable.Repeat("", номер + 1));
                            запросы[номер] = ActChargeOnShop_v2(номер, sqlR.GetString(1), sqlR.GetString(2), sqlR.GetString(3), sqlR.GetString(4), sqlR.GetString(5), sqlR.GetString(6), sqlR.GetDouble(7));
                        }
                    }
                }
            }
            // Nothing is queued when no row matched the request id.
            if (запросы.Count > 0)
                Kernel.Mass_OUT_UTM("Peresort_post", запросы, Лимиты.Списание2регистра);
        }

        private void Пересорт_2_регистр_Shown(object sender, EventArgs e)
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
            // The size handler is called once directly so the columns fit the list's current width
            // before any resize.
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
        /// Builds the layout: a panel with two drop-down lists and three buttons above a
        /// virtual-mode list view whose six columns match the fields of positia.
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
            panel1 = new Panel();
            label1 = new Label();
            label2 = new Label();
            comboBox1 = new ComboBox();
            comboBox2 = new ComboBox();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1, columnHeader2, columnHeader3, columnHeader4, columnHeader5, columnHeader6 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 142);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(876, 296);
            listView1.TabIndex = 290;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            // 
            // columnHeader1..6
            // 
            columnHeader1.Tag = "1";
            columnHeader1.Text = "#";
            columnHeader2.Tag = "4";
            columnHeader2.Text = "Списать (излишек)";
            columnHeader3.Tag = "4";
            columnHeader3.Text = "Поставить (недостача)";
            columnHeader4.Tag = "2";
            columnHeader4.Text = "Количество";
            columnHeader5.Tag = "5";
            columnHeader5.Text = "Статус списания";
            columnHeader6.Tag = "5";
            columnHeader6.Text = "Статус постановки";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(label1);
            panel1.Controls.Add(label2);
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(comboBox2);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(876, 124);
            panel1.TabIndex = 289;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(10, 12);
            label1.Name = "label1";
            label1.Size = new Size(100, 20);
            label1.TabIndex = 1;
            label1.Text = "Недостача:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(10, 46);
            label2.Name = "label2";
            label2.Size = new Size(100, 20);
            label2.TabIndex = 3;
            label2.Text = "Излишек:";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox1.Location = new Point(120, 10);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(560, 24);
            comboBox1.TabIndex = 2;
            // 
            // comboBox2
            // 
            comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox2.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox2.Location = new Point(120, 44);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new Size(560, 24);
            comboBox2.TabIndex = 4;
            // 
            // button1
            // 
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button1.Location = new Point(695, 8);
            button1.Name = "button1";
            button1.Size = new Size(170, 62);
            button1.TabIndex = 5;
            button1.Text = "Добавить пару";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(10, 80);
            button2.Name = "button2";
            button2.Size = new Size(300, 32);
            button2.TabIndex = 6;
            button2.Text = "Отправить пересортицу";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(320, 80);
            button3.Name = "button3";
            button3.Size = new Size(200, 32);
            button3.TabIndex = 7;
            button3.Text = "Журнал";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // Пересорт_2_регистр
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(900, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Пересорт_2_регистр";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Мастер пересортицы 2го регистра";
            this.Shown += Пересорт_2_регистр_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
