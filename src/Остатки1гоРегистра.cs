/*
 * Shows the saved balances of register 1 in a virtual list and lets the user send empty full or
 * short balance requests to the UTM. Replies arrive through the main window's polling, which calls
 * load_XML or load_short_XML to store them under Имя_документа. A 3-second timer compares the
 * stored "date" and "other" fields with the pair last shown and reloads the list when they change.
 * The rows reach the list view through the static FunctionList.link_positions, cache and cIdx,
 * which Обновление_Списка resets on each reload. Остатки2гоРегистра reuses this form by overriding
 * the document names, the columns and the loading.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Egais_Master
{
    /// <summary>
    /// Остатки 1 регистра: запрос полных и кратких остатков, ответы принимает опрос главной
    /// (load_XML, load_short_XML), окно показывает сохраненные остатки.
    /// </summary>
    public class Остатки1гоРегистра : Form
    {
        /// <summary>
        /// Runs in virtual mode, so its rows come from the FunctionList handlers attached in
        /// Остатки_Shown rather than from Items.
        /// </summary>
        protected ListView listView1;
        private Button buttonПолные;
        private Button buttonКраткие;
        private Button buttonОбновить;
        private Label labelДата;
        private Label labelСчетчики;
        private Timer timerОтвет;
        /// <summary>
        /// Holds the "date" and "other" fields joined together as they were at the last reload; it
        /// starts empty and the timer compares against it.
        /// </summary>
        private string показанная_дата = "";
        private List<object> positions = new List<object>();

        /// <summary>
        /// This key is used to store and read the balances. It also picks Update1Reg or Update2Reg
        /// for short replies and sets the window title.
        /// </summary>
        protected virtual string Имя_документа => "ReplyRests";
        /// <summary>
        /// The short request type is also passed as the registrator when the short request is sent.
        /// </summary>
        protected virtual string Краткие => "QueryRests_Mini";

        public Остатки1гоРегистра()
        {
            InitializeComponent();
        }

        public void load_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            Kernel.Сохранить_остатки(Имя_документа, Ответ, Запрос, Ответ_УТМ);
        }

        public void load_short_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            // "ReplyRests" selects Update1Reg and any other name selects Update2Reg, so the
            // register 2 subclass gets Update2Reg.
            Kernel.Сохранить_остатки(Имя_документа, Ответ, Запрос, Ответ_УТМ, Имя_документа == "ReplyRests" ? (Func<string, string, string>)Kernel.Update1Reg : Kernel.Update2Reg);
        }

        protected virtual string Документ_полных()
        {
            // v3 is used only when it is both supported and switched on. Otherwise the v1 flag
            // chooses between QueryRests and QueryRests_v2, so supported=true, use v3=false and
            // v1=false give QueryRests_v2.
            if (Data.Поддерживаются_остатки_1рег_v3 && Data.Использовать_остатки_1рег_v3)
                return "QueryRests_v3";
            return Data.Использовать_остатки_1рег_v1 ? "QueryRests" : "QueryRests_v2";
        }

        /// <summary>
        /// Пустой запрос ЕГАИС documentType в УТМ под регистратором registrator.
        /// </summary>
        private void Запросить(string documentType, string registrator)
        {
            // The request file is written under xml_zapros first because the next call refers to
            // it by that relative path.
            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\" + documentType + ".xml", Kernel.Запрос_ЕГАИС(documentType));
            Kernel.OUT_UTM_BD("xml_zapros/" + documentType + ".xml", "opt/in/" + documentType, registrator);
            // The list is not reloaded here. The reply shows up once polling stores it and the
            // timer sees a changed date.
            labelДата.Text = "Запрос отправлен, ответ придет через опрос УТМ";
        }

        /// <summary>
        /// Позиции сохраненных остатков с их признаками; дата и счетчики - в out.
        /// </summary>
        protected virtual List<object> Загрузить(out string дата, out string счетчики)
        {
            // The enrichment steps run on the loaded data before the date, the counters and the
            // rows are read from it.
            Остатки1го остатки = new Остатки1го();
            остатки.Загрузить_из_БД(Имя_документа);
            остатки.Произвести_определение_заблокированных(true);
            остатки.Произвести_определение_расхождения1го3го();
            остатки.Произвести_определение_объемно_сортовых_и_штучных();
            остатки.Произвести_определение_марок();
            дата = остатки.входящая_дата_с_учетом_коротких;
            счетчики = остатки.Получить_счетчики_текстом();
            // Each position is wrapped in positia and cast to object, because
            // FunctionList.link_positions holds a List<object>.
            return остатки.позиции_1го_рег.Select(x => (object)new positia(x)).ToList();
        }

        public void Обновление_Списка()
        {
            // The snapshot is taken before loading, so the timer treats this state as already
            // shown.
            показанная_дата = Kernel.Прочитать_документ(Имя_документа, "date") + Kernel.Прочитать_документ(Имя_документа, "other");
            // An empty stored document means no balances were ever saved, so an empty list and a
            // prompt are shown instead.
            if (Kernel.Прочитать_документ(Имя_документа) == "")
            {
                positions = new List<object>();
                labelДата.Text = "Остатки еще не получены: запросите их у УТМ";
                labelСчетчики.Text = "";
            }
            else
            {
                positions = Загрузить(out string дата, out string счетчики);
                string ошибка = Kernel.Прочитать_документ(Имя_документа, "other");
                // A non-empty "other" field is shown as the reason the short balances were not
                // accepted.
                labelДата.Text = "Остатки на " + дата + (ошибка == "" ? "" : "\r\nКраткие остатки не приняты: " + ошибка);
                labelСчетчики.Text = счетчики;
            }
            // These static FunctionList fields are shared with other forms. The cache is dropped
            // and the index reset so that items built for the previous list are not reused.
            FunctionList.link_positions = positions;
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            // The virtual size must equal the row count, or the list view would ask for indexes
            // the list does not have.
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
        }

        /// <summary>
        /// The fields follow the same order as the Столбцы headers after "#", ten fields for ten
        /// headers.
        /// </summary>
        private class positia
        {
            public positia(Позиция1гоРегистра x)
            {
                Имя = x.Имя;
                Количество = x.Количество;
                Единица = x.Единица;
                Алкокод = x.Алкокод;
                Справка1 = x.Справка1;
                Справка2 = x.Справка2;
                // The block comment is appended after a space only when it is non-empty, for
                // example "A" plus "B" gives "A B", and "A" plus "" stays "A".
                Заблокирована = x.Заблокирована + (x.КомментарийБлокировки == "" ? "" : " " + x.КомментарийБлокировки);
                Расхождение1го3го = x.Расхождение1го3го;
                ОбъемноСортовая = x.ОбъемноСортовая;
                // The mark count comes first, followed by a space and the status that compares
                // marks with quantity.
                Марки = x.Марки.Count + " " + x.Получить_статус_сравнения_количества_марок_с_количеством();
            }

            public string Имя;
            public double Количество;
            public string Единица;
            public string Алкокод;
            public string Справка1;
            public string Справка2;
            public string Заблокирована;
            public Перечисления_ошибок.Позиция_в_расхождении_марок Расхождение1го3го;
            public Перечисления_ошибок.Позиция_объемно_сортовая ОбъемноСортовая;
            public string Марки;
        }

        /// <summary>
        /// The handlers are attached on Shown, and the size handler is called once by hand to size
        /// the columns. The timer starts only after the first load.
        /// </summary>
        private void Остатки_Shown(object sender, EventArgs e)
        {
            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            FormClosed += FunctionList.Form_FormClosed;
            FunctionList.ListView_SizeChanged(listView1, null);
            Обновление_Списка();
            timerОтвет.Start();
        }

        /// <summary>
        /// The list is reloaded only when the stored date or other field differs from the snapshot.
        /// </summary>
        private void timerОтвет_Tick(object sender, EventArgs e)
        {
            if (Kernel.Прочитать_документ(Имя_документа, "date") + Kernel.Прочитать_документ(Имя_документа, "other") != показанная_дата)
                Обновление_Списка();
        }

        /// <summary>
        /// Each entry has the form "header:value". InitializeComponent splits it on ':' into the
        /// column Text and Tag. It is called from the base constructor, so an override must not
        /// depend on subclass instance fields.
        /// </summary>
        protected virtual string[] Столбцы => new[] { "Имя:4", "Количество:1", "Ед.:1", "Алкокод:2", "Справка 1:2", "Справка 2:2", "Блокировка:2", "Расхождение 1го-3го:1", "Объемно-сортовая:1", "Марки:1" };

        /// <summary>
        /// The column set and the window title depend on virtual members, so a subclass changes
        /// both by overriding them.
        /// </summary>
        private void InitializeComponent()
        {
            listView1 = new ListView();
            buttonПолные = new Button();
            buttonКраткие = new Button();
            buttonОбновить = new Button();
            labelДата = new Label();
            labelСчетчики = new Label();
            timerОтвет = new Timer();
            this.SuspendLayout();
            listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView1.Columns.Add(new ColumnHeader { Text = "#", Tag = "1" });
            foreach (string столбец in Столбцы)
                listView1.Columns.Add(new ColumnHeader { Text = столбец.Split(':')[0], Tag = столбец.Split(':')[1] });
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 110);
            listView1.MultiSelect = false;
            listView1.Size = new Size(1000, 440);
            listView1.View = View.Details;
            listView1.VirtualMode = true;
            buttonПолные.Location = new Point(12, 12);
            buttonПолные.Size = new Size(200, 30);
            buttonПолные.Text = "Запросить остатки";
            buttonПолные.Click += (s, e) => Запросить(Документ_полных(), Имя_документа);
            buttonКраткие.Location = new Point(222, 12);
            buttonКраткие.Size = new Size(200, 30);
            buttonКраткие.Text = "Запросить краткие остатки";
            buttonКраткие.Click += (s, e) => Запросить(Краткие, Краткие);
            buttonОбновить.Location = new Point(432, 12);
            buttonОбновить.Size = new Size(120, 30);
            buttonОбновить.Text = "Обновить";
            buttonОбновить.Click += (s, e) => Обновление_Списка();
            labelДата.Location = new Point(570, 12);
            labelДата.Size = new Size(440, 40);
            labelСчетчики.Location = new Point(12, 50);
            labelСчетчики.Size = new Size(1000, 55);
            timerОтвет.Interval = 3000;
            timerОтвет.Tick += timerОтвет_Tick;
            this.ClientSize = new Size(1024, 562);
            this.Controls.Add(listView1);
            this.Controls.Add(buttonПолные);
            this.Controls.Add(buttonКраткие);
            this.Controls.Add(buttonОбновить);
            this.Controls.Add(labelДата);
            this.Controls.Add(labelСчетчики);
            this.BackColor = Color.White;
            this.Name = GetType().Name;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — " + (Имя_документа == "ReplyRests" ? "Остатки 1 регистра" : "Остатки 2 регистра");
            this.Shown += Остатки_Shown;
            this.ResumeLayout(false);
        }
    }
}
