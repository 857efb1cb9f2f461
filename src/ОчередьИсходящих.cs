/*
 * Windows form that lists the rows of the SQLite table Out (id, registrator, key) in a
 * virtual-mode list view and deletes one row, all rows, or the rows of one registrator. On Shown
 * it attaches FunctionList handlers to the list view, registers the two delete callbacks, and
 * calls analiz. analiz loads the table into positions, and Обновление_Списка publishes that list
 * to FunctionList.link_positions and resizes the view. The delete methods first change the
 * database under the Data.БДЛокер lock, then apply the same change to positions and refresh. Every
 * database call here opens its own connection inside that lock.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Egais_Master
{
    public class ОчередьИсходящих: Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        public Panel panel1;
        private Button button3;
        private Label label2;

        public ОчередьИсходящих()
        {
            InitializeComponent();
        }

        #region Вспомогательные функции

        /// <summary>
        /// Анализ pos-файлов
        /// </summary>
        public void analiz()
        {
            // Counts rows as they are read; after the loop it equals positions.Count, so this
            // label text matches the one Обновление_Списка writes.
            int i = 0;

            

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                   
                    conn.Open();
                    using (SQLiteDataReader sqlR =
                        new SQLiteCommand { Connection = conn, CommandText = "SELECT id,registrator ,key FROM Out" }.ExecuteReader())
                    {
                        // A fresh list replaces the old one, so calling analiz again reloads the
                        // rows instead of appending duplicates.
                        positions = new List<positia>();
                        while (sqlR.Read())
                        {
                            // id is read as an integer but kept as a string; Удаление_Записи sends
                            // this string back as the @id parameter.
                            string id = sqlR.GetInt32(0).ToString();
                            string регистратор = sqlR.GetString(1);
                            string ключ = sqlR.GetString(2);

                            positia pos = new positia(id, регистратор, ключ);
                            positions.Add(pos);

                            i = i + 1;
                        }
                        sqlR.Close();
                    }
                    label2.Text = @"Количество исходящих пакетов: " + i;
                    // A new list holding the same positia objects is handed to FunctionList, so
                    // each change to positions must be published again, which Обновление_Списка
                    // does.
                    FunctionList.link_positions = positions.Select(x => x).Cast<object>().ToList();

                    Обновление_Списка();
                }
            }
        }

        /// <summary>
        /// Обновить список
        /// </summary>
        public void Обновление_Списка()
        {
            FunctionList.link_positions = positions.Select(x => x).Cast<object>().ToList();
            #region Обновить
            // Resets FunctionList.cache and cIdx before the row count changes, so the view is
            // rebuilt from the newly published list.
            FunctionList.cache = null;
            FunctionList.cIdx = 0;
            // In virtual mode this property alone sets how many rows the view shows; for example,
            // deleting one of 5 rows makes it 4.
            listView1.VirtualListSize = positions.Count;
            listView1.Refresh();
            label2.Text = @"Количество исходящих пакетов: " + positions.Count;
            #endregion

            // Registers the delete callbacks again with the form's name after every refresh.
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
        }

        /// <summary>
        /// Удалить все записи
        /// </summary>
        public void Удаление_всех_записей()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Out" }.ExecuteNonQuery();
                }
            }
            // The in-memory list is cleared only after the DELETE has run, so if the command
            // throws, positions keeps its rows.
            positions.Clear();
            Обновление_Списка();
        }

        /// <summary>
        /// Удаление записи
        /// </summary>
        public void Удаление_Записи(int index)
        {
            // Nothing is deleted when the view shows no rows.
            if (listView1.Items.Count <= 0) return;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Out WHERE id=@id" };
                    // index is a row of the view, which is also an index into positions, because
                    // VirtualListSize is set to positions.Count.
                    cmd.Parameters.AddWithValue("@id", positions[index].Id);
                    cmd.ExecuteNonQuery();
                }
            }

            // Removing row 2 of 5 moves the later rows up one place, and the refresh that follows
            // shows a count of 4.
            positions.RemoveAt(index);
            Обновление_Списка();
        }

        #endregion

        private List<positia> positions;

        private class positia
        {

            public positia(string id, string регистратор, string ключ)
            {
                Id = id;
                Регистратор = регистратор;
                Ключ = ключ;
            }

            public string Id = "";
            public string Регистратор = "";
            public string Ключ = "";
        }



        private void ОчередьИсходящих_Shown(object sender, EventArgs e)
        {

            // An empty list is published before the event handlers are attached, so the handlers
            // have a list before analiz fills it.
            positions = new List<positia>();
            FunctionList.link_positions = positions.Select(x => x).Cast<object>().ToList();

            listView1.RetrieveVirtualItem += FunctionList.listView_RetrieveVirtualItem;
            listView1.CacheVirtualItems += FunctionList.listView_CacheVirtualItems;
            listView1.SizeChanged += FunctionList.ListView_SizeChanged;
            listView1.MouseClick += FunctionList.listView_MouseClick;
            FormClosed += FunctionList.Form_FormClosed;
            // Called once directly with a null argument to apply the starting column sizing.
            FunctionList.ListView_SizeChanged(listView1, null);

            listView1.ContextMenuStrip = FunctionList.contextMenuStrip;
            FunctionList.initializationContextMenuEditor(this.Name, Удаление_Записи, Удаление_всех_записей);
            // Data is loaded last, after the handlers and the context menu are in place.
            analiz();
        }

        /// <summary>
        /// Changes only the database: positions and the view keep the removed rows until analiz
        /// runs again.
        /// </summary>
        public void УдалитьПоРегистратору(string registrator)
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    var cmd = new SQLiteCommand { Connection = conn, CommandText = "DELETE FROM Out WHERE registrator = @registrator" };
                    cmd.Parameters.AddWithValue("@registrator", registrator);
                    cmd.ExecuteNonQuery();
                }
            }       
        }


        private void button3_Click(object sender, EventArgs e)
        {
            Удаление_всех_записей();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ОчередьИсходящих));
            listView1 = new ListView();
            columnHeader4 = new ColumnHeader();
            columnHeader8 = new ColumnHeader();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            panel1 = new Panel();
            button3 = new Button();
            label2 = new Label();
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
            listView1.Location = new Point(12, 82);
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.Size = new Size(776, 356);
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
            columnHeader8.Tag = "1";
            columnHeader8.Text = "id";
            // 
            // columnHeader1
            // 
            columnHeader1.Tag = "3";
            columnHeader1.Text = "Регистратор";
            // 
            // columnHeader2
            // 
            columnHeader2.Tag = "2";
            columnHeader2.Text = "Ключ";
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(button3);
            panel1.Controls.Add(label2);
            panel1.Location = new Point(12, 12);
            panel1.Name = "panel1";
            panel1.Size = new Size(776, 64);
            panel1.TabIndex = 289;
            // 
            // button3
            // 
            button3.FlatStyle = FlatStyle.Flat;
            button3.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            button3.Location = new Point(12, 10);
            button3.Name = "button3";
            button3.Size = new Size(326, 35);
            button3.TabIndex = 280;
            button3.Text = "Очистить очередь";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 204);
            label2.Location = new Point(366, 14);
            label2.Name = "label2";
            label2.Size = new Size(349, 25);
            label2.TabIndex = 59;
            label2.Text = "Количество исходящих пакетов: -";
            // 
            // ОчередьИсходящих
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(listView1);
            this.Controls.Add(panel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "ОчередьИсходящих";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Egais-Master — Очередь Исходящих";
            this.Shown += ОчередьИсходящих_Shown;
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
