/*
 * Shows waybills that still await an answer, as read from the last ReplyNoAnswerTTN document saved
 * by Kernel. button1 writes a QueryNATTN request to a file and sends it to УТМ; the reply arrives
 * later and is saved through load_XML, replacing the previous document. analiz parses that
 * document with Список_ТТН into positions, and Обновление_Списка hands them to the shared
 * FunctionList state behind the virtual ListView. Deleting rows changes only the in-memory list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// ТТН, на которые еще не отправлен ответ: запрос списка у ЕГАИС (QueryNATTN) и показ последнего
    /// полученного списка (ReplyNoAnswerTTN в Documents).
    /// </summary>
    public class Неотработанные_ТТН : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader5;
        public Panel panel1;
        private Button button1;
        private Button button2;
        private Label label2;

        public Неотработанные_ТТН()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ответ ReplyNoAnswerTTN (поток опроса): заменяет сохраненный прежде список.
        /// </summary>
        public void load_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            // The фон flag is not used; the reply is only stored, and the grid changes on the next
            // analiz.
            Kernel.Сохранить_документ("ReplyNoAnswerTTN", Ответ, Запрос, Ответ_УТМ);
        }

        /// <summary>
        /// ТТН сохраненного списка: рег. номер, номер, дата, грузоотправитель.
        /// </summary>
        public static List<string[]> Список_ТТН()
        {
            string xml = Kernel.Прочитать_документ("ReplyNoAnswerTTN");
            // An empty document means no reply has been saved yet; null tells analiz to show a
            // hint instead of a count.
            if (xml == "")
                return null;
            // Elements are matched by local name, so namespace prefixes do not matter; a missing
            // child gives "". For example, a NoAnswer element with only WbRegID and ttnNumber
            // yields [id, number, "", ""].
            return XDocument.Parse(xml).Descendants().Where(x => x.Name.LocalName == "NoAnswer")
                .Select(x => new[] { "WbRegID", "ttnNumber", "ttnDate", "Shipper" }
                    .Select(имя => x.Elements().FirstOrDefault(y => y.Name.LocalName == имя)?.Value ?? "").ToArray())
                .ToList();
        }

        public void analiz()
        {
            positions = new List<positia>();
            List<string[]> список = Список_ТТН();
            if (список != null)
                positions = список.Select(x => new positia(x[0], x[1], x[2], x[3])).ToList();
            Обновление_Списка();
            // Set after Обновление_Списка because that method overwrites label2 with the count.
            if (список == null)
                label2.Text = "Список еще не получен: запросите его у ЕГАИС";
        }

        public void Обновление_Списка()
        {
            FunctionList.link_positions = positions.Cast<object>().ToList();
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = "Неотработанных ТТН: " + positions.Count;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        public void Удаление_всех_записей()
        {
            // Only the in-memory list is cleared; the saved document is untouched, so Обновить
            // brings the rows back.
            positions.Clear();
            Обновление_Списка();
        }

        public void Удаление_Записи(int index)
        {
            if (listView1.Items.Count <= 0) return;
            // Removes only the shown row; the next analiz restores it from the saved document.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        private List<positia> positions;

        private class positia
        {
            public positia(string рег_номер, string номер, string дата, string грузоотправитель)
            {
                РегНомер = рег_номер;
                Номер = номер;
                Дата = дата;
                Грузоотправитель = грузоотправитель;
            }

            public string РегНомер = "";
            public string Номер = "";
            public string Дата = "";
            public string Грузоотправитель = "";
        }

        private void Неотработанные_ТТН_Shown(object sender, EventArgs e)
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
        /// Запросить список у ЕГАИС; ответ сохранит опрос.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // The request is written to xml_zapros under the startup folder and then sent from
            // that file.
            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryNATTN.xml", Kernel.Запрос_ЕГАИС("QueryNATTN", "КОД", Data.ФСРАР_айди));
            Kernel.OUT_UTM_BD("xml_zapros/QueryNATTN.xml", "opt/in/QueryNATTN", "NoAnswerTTN");
            // The list is not reloaded here because the reply comes through the polling; the user
            // presses Обновить after it arrives.
            label2.Text = "Запрос отправлен: список придет в течение нескольких минут, затем обновите";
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

        private void InitializeComponent()
        {
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            columnHeader3 = new ColumnHeader();
            columnHeader5 = new ColumnHeader();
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
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader4, columnHeader1, columnHeader2, columnHeader3, columnHeader5 });
            listView1.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            listView1.FullRowSelect = true;
            listView1.GridLines = true;
            listView1.HideSelection = false;
            listView1.Location = new Point(12, 118);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 320);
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
            columnHeader2.Tag = "2";
            columnHeader2.Text = "Номер";
            // 
            // columnHeader3
            // 
            columnHeader3.Tag = "2";
            columnHeader3.Text = "Дата";
            // 
            // columnHeader5
            // 
            columnHeader5.Tag = "3";
            columnHeader5.Text = "Грузоотправитель";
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
            panel1.Size = new Size(776, 100);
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
            button1.Text = "Запросить у ЕГАИС";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button2
            // 
            button2.FlatStyle = FlatStyle.Flat;
            button2.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button2.Location = new Point(350, 10);
            button2.Name = "button2";
            button2.Size = new Size(326, 35);
            button2.TabIndex = 281;
            button2.Text = "Обновить список";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label2.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(8, 55);
            label2.Name = "label2";
            label2.Size = new Size(760, 36);
            label2.TabIndex = 59;
            label2.Text = "Неотработанных ТТН: -";
            // 
            // Неотработанные_ТТН
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Name = "Неотработанные_ТТН";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Неотработанные ТТН";
            this.Shown += Неотработанные_ТТН_Shown;
            panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
