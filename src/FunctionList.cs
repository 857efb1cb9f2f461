/*
 * Supplies shared handlers that the forms attach to their virtual ListViews and to one context
 * menu. A form publishes its rows into link_positions and resets cache and cIdx; the ListView then
 * calls CacheVirtualItems and RetrieveVirtualItem, which build rows through Строка. Every field is
 * static, so all forms share one row source, one cache and one menu, and the form that last
 * publishes rows or calls initializationContextMenuEditor decides what is shown and deleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Egais_Master
{
    /// <summary>
    /// Общие обработчики виртуальных списков: строки берутся из link_positions, столбец "#" -
    /// номер строки, дальше публичные поля объекта строки по порядку.
    /// </summary>
    public static class FunctionList
    {
        /// <summary>
        /// Whoever replaces this list must also set cache to null, or rows already cached keep
        /// showing the old objects.
        /// </summary>
        public static List<object> link_positions = new List<object>();
        public static ListViewItem[] cache;
        /// <summary>
        /// Row index held in cache[0]; the cache covers rows cIdx through cIdx + cache.Length - 1.
        /// </summary>
        public static int cIdx;
        public static ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
        /// <summary>
        /// List last right-clicked, used by the delete action when the menu reports no
        /// SourceControl.
        /// </summary>
        private static ListView список_меню;

        /// <summary>
        /// An index past the end of link_positions yields a row with only its number; a null field
        /// value becomes an empty cell through Convert.ToString.
        /// </summary>
        private static ListViewItem Строка(int index)
        {
            ListViewItem строка = new ListViewItem((index + 1).ToString());
            if (index < link_positions.Count)
            {
                object позиция = link_positions[index];
                foreach (FieldInfo поле in позиция.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    строка.SubItems.Add(Convert.ToString(поле.GetValue(позиция)));
            }
            return строка;
        }

        public static void listView_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
        {
            // Keeps the cache when the requested range lies inside it: with cIdx 10 and 5 cached
            // rows (10..14), a request for 11..14 is served as is, while 11..15 rebuilds from 11.
            if (cache != null && e.StartIndex >= cIdx && e.EndIndex < cIdx + cache.Length)
                return;
            cIdx = e.StartIndex;
            cache = new ListViewItem[e.EndIndex - e.StartIndex + 1];
            for (int i = 0; i < cache.Length; i++)
                cache[i] = Строка(cIdx + i);
        }

        public static void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // A cached row sits at offset ItemIndex - cIdx; rows outside the cache are built on
            // demand and not stored.
            if (cache != null && e.ItemIndex >= cIdx && e.ItemIndex < cIdx + cache.Length)
                e.Item = cache[e.ItemIndex - cIdx];
            else
                e.Item = Строка(e.ItemIndex);
        }

        /// <summary>
        /// Делит ширину списка между столбцами по весам из Tag.
        /// </summary>
        public static void ListView_SizeChanged(object sender, EventArgs e)
        {
            ListView список = (ListView)sender;
            // A missing or non-integer Tag counts as weight 1.
            int Вес(ColumnHeader столбец) => int.TryParse(Convert.ToString(столбец.Tag), out int вес) ? вес : 1;
            int сумма = список.Columns.Cast<ColumnHeader>().Sum(Вес);
            if (сумма == 0)
                return;
            // Scroll bar width is reserved whether or not one is shown. Example: 776 usable and
            // weights 1, 4, 3, 2, 6 (sum 16) give 48, 194, 145, 97 and 291; integer division can
            // leave a pixel or two unused, and no column is narrower than 20.
            int ширина = список.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            foreach (ColumnHeader столбец in список.Columns)
                столбец.Width = Math.Max(ширина * Вес(столбец) / сумма, 20);
        }

        public static void listView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                список_меню = (ListView)sender;
                contextMenuStrip.Show(список_меню, e.Location);
            }
        }

        public static void initializationContextMenuEditor(string имя_формы, Action<int> удалить_запись, Action удалить_все_записи)
        {
            contextMenuStrip.Name = имя_формы;
            // Clearing first makes each call replace the previous form's actions instead of adding
            // to them.
            contextMenuStrip.Items.Clear();
            contextMenuStrip.Items.Add("Удалить запись", null, (s, e) =>
            {
                // SourceControl is used when the menu was opened over a control, else the list
                // stored on the last right click; only the first selected row is deleted.
                ListView список = contextMenuStrip.SourceControl as ListView ?? список_меню;
                if (список != null && список.SelectedIndices.Count > 0)
                    удалить_запись(список.SelectedIndices[0]);
            });
            contextMenuStrip.Items.Add("Удалить все записи", null, (s, e) => удалить_все_записи());
        }

        /// <summary>
        /// Закрытое окно меню возвращает меню главной.
        /// </summary>
        public static void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            (((Form)sender).Owner as Главная)?.unlock_interface();
        }

        public static bool Check_Exist_Table(string имя_таблицы)
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    // sqlite_master has one row per schema object, so a count above zero means a
                    // table with this name exists.
                    SQLiteCommand cmd = new SQLiteCommand { Connection = conn, CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name" };
                    cmd.Parameters.AddWithValue("@name", имя_таблицы);
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
        }
    }
}
