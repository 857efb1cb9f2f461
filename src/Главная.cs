/*
 * Runs the main menu window and, on each tick of timer1, a background pass that pulls replies from
 * the module's outbox and applies them to the local SQLite database. Most menu labels check the
 * connection, open a child form with Show(this) and call lock_interface, which disables the panels
 * and saves in unlockPayBool whether the paid panels were on, so unlock_interface can restore
 * them; lockPay, unlockPay, lockFree and unlockFree switch the paid and free groups. timer1_Tick
 * stops the timer and starts a worker thread. The worker matches each reply to an Out row,
 * dispatches on the row's outxml to update the matching journal table, and in most outcomes
 * deletes the Out row and the module reply. Database steps run under Data.БДЛокер, and the worker
 * restarts the timer on the UI thread when a pass ends.
 */
using Egais_Master.Прочее;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Xml;

namespace Egais_Master
{
    public partial class Главная : Form
    {
        /// <summary>
        /// Remembers whether panelPay1 and panelPay2 should come back enabled when unlock_interface
        /// runs. unlockPay sets it to true, and lock_interface overwrites it with the current
        /// panelPay1.Enabled before disabling anything. It starts false, but panelPay1 is enabled
        /// by default on a fresh form, so a lock_interface call before any lockPay stores true
        /// unless panelFUNC is already off.
        /// </summary>
        bool unlockPayBool = false;
        /// <summary>
        /// Builds the form from the designer code and does no license or connection work itself.
        /// timer1 gets only its Interval and Tick handler in the designer, so it is not running
        /// when the constructor returns.
        /// </summary>
        public Главная()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the read-only information box with the program version, release date and
        /// modification from Data, the organisation's name, INN, KPP and FSRAR ID from
        /// Организация_Информация, the module version and the license text. It reads the shared
        /// values on each call, so calling it again after they change refreshes the box. Values
        /// other than the version are concatenated directly, so a null one leaves its label blank.
        /// </summary>
        public void Главная_Shown(object sender, EventArgs e)
        {
            // The version line is "4." followed by Data.Версия_Программы, so a version value of 12
            // shows as "Egais-Master v 4.12". Lines are separated by CR LF, and blank lines split
            // the program, organisation and license blocks.
            richTextBoxИнформация.Text = "Egais-Master v 4." + Data.Версия_Программы.ToString() + "\r\n" +
                "Дата выпуска:" + Data.Дата_выпуска_программы + "\r\n" +
                "Модификация:" + Data.Модификация_Программы + "\r\n\r\n" +

                "Организация:" + "\r\n" + Организация_Информация.Имя + "\r\nИНН:" + Организация_Информация.ИНН + "\r\nКПП:" + Организация_Информация.КПП + "\r\nFSRAR ID:" + Организация_Информация.FsrarID + "\r\nВерсия УТМ:" + Data.Версия_УТМ + "\r\n\r\n" +

                "Лицензия:" + Data.Лицензия;
        }

        /// <summary>
        /// Disables the paid features: first every child of both pay panels, then the panels
        /// themselves. unlock_interface only toggles the panels, so after lockPay the labels inside
        /// stay off even when a later unlock_interface turns the panels back on; here only
        /// unlockPay enables them again. unlockPayBool is left unchanged.
        /// </summary>
        public void lockPay()
        {
            foreach (Control cc in panelPay1.Controls)
            {
                cc.Enabled = false;
            }

            foreach (Control cc in panelPay2.Controls)
            {
                cc.Enabled = false;
            }

            // Because the panels are off as well as their labels, a later lock_interface reads
            // panelPay1.Enabled as false and records that the pay panels must stay off after
            // unlocking.
            panelPay1.Enabled = false;
            panelPay2.Enabled = false;
        }

        /// <summary>
        /// Turns the paid features on: the flag first, then both pay panels and every label inside
        /// them. The flag matters because unlock_interface restores the pay panels from it after a
        /// child form has locked the menu. The labels only react to clicks if panelFUNC, which
        /// contains both pay panels, is also enabled.
        /// </summary>
        public void unlockPay()
        {
            unlockPayBool = true;
            panelPay1.Enabled = true;
            panelPay2.Enabled = true;

            foreach (Control cc in panelPay1.Controls)
            {
                cc.Enabled = true;
            }

            foreach (Control cc in panelPay2.Controls)
            {
                cc.Enabled = true;
            }
        }

        /// <summary>
        /// Restricts the free panel to settings. Every child of panelFree is disabled except the
        /// settings header, the connection settings label and the license label, matched by their
        /// designer Name. Then the whole panelFUNC is disabled, which also covers both pay panels
        /// inside it. panelFree itself stays enabled, so the three labels remain clickable.
        /// </summary>
        public void lockFree()
        {
            foreach (Control cc in panelFree.Controls)
            {
                // The test is on Control.Name, so a label renamed in the designer without changing
                // these strings would be disabled as well. The & operator evaluates all three
                // comparisons; for bool operands the result is the same as with &&.
                if (cc.Name != "labelНастройки" & cc.Name != "labelНастройкаСвязиСУТМ" & cc.Name != "ЛицензияНаПрограмму")
                {
                    cc.Enabled = false;
                }
            }

            // The three labels are enabled explicitly because the loop only ever disables, so a
            // label left off by an earlier step would otherwise stay off.
            labelНастройки.Enabled = true;
            labelНастройкаСвязиСУТМ.Enabled = true;
            ЛицензияНаПрограмму.Enabled = true;
            // panelFUNC holds every feature group on the right, including panelPay1 and panelPay2.
            // While it is off, their Enabled getters report false, so lock_interface will record
            // the pay panels as locked.
            panelFUNC.Enabled = false;

        }

        /// <summary>
        /// Re-enables every child of panelFree and the whole panelFUNC. The pay panels' own flags
        /// and their labels are not touched, so paid features become usable again only if they were
        /// enabled before, for example through unlockPay.
        /// </summary>
        public void unlockFree()
        {
            foreach (Control cc in panelFree.Controls)
            {

                cc.Enabled = true;
            }

            panelFUNC.Enabled = true;
        }

        /// <summary>
        /// Disables both top-level panels and the two pay panels while a child form is open, and
        /// saves in unlockPayBool whether the pay panels were on, so unlock_interface can put them
        /// back. A second call before unlock_interface reads the pay panel as already off and saves
        /// false, and the pay panels then stay off after unlocking.
        /// </summary>
        public void lock_interface()
        {
            panelFree.Enabled = false;
            // Read at this point, before panelFUNC is switched off. panelPay1 sits inside
            // panelFUNC, and a Windows Forms Enabled getter returns false whenever a parent is
            // disabled, so a read after the next line would always store false.
            unlockPayBool = panelPay1.Enabled;
            panelFUNC.Enabled = false;
            // The pay panels' own flags are cleared too, so unlock_interface can set them from
            // unlockPayBool independently of panelFUNC.
            panelPay1.Enabled = false;
            panelPay2.Enabled = false;
        }

        /// <summary>
        /// Undoes lock_interface: both top-level panels are enabled unconditionally and the pay
        /// panels are set from unlockPayBool. Children disabled one by one by lockPay or lockFree
        /// keep their own flag and stay disabled. panelFUNC comes back on even if lockFree had
        /// switched it off.
        /// </summary>
        public void unlock_interface()
        {
            panelFree.Enabled = true;
            panelFUNC.Enabled = true;
            // With unlockPayBool false the pay panels stay disabled, and their labels with them,
            // even though panelFUNC is enabled again.
            panelPay1.Enabled = unlockPayBool;
            panelPay2.Enabled = unlockPayBool;
        }

        /// <summary>
        /// Opens the settings form for the module connection. Unlike most menu handlers it does not
        /// check Data.ФСРАР_айди, so it can be used before any connection exists.
        /// </summary>
        private void label12_Click(object sender, EventArgs e)
        {
            //Настройки
            Настройки FormNASTR = new Настройки();
            FormNASTR.Show(this);
            // Show(this) makes this form the owner and returns at once. The menu is locked after
            // that and stays locked until something calls unlock_interface.
            lock_interface();
        }

        /// <summary>
        /// Application.Exit ends the message loop. The polling thread is marked as a background
        /// thread, so a pass still running does not keep the process alive.
        /// </summary>
        private void Главная_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Закрытие главной, а за ней все зависимые окна
            Application.Exit();
        }

        private void label13_Click(object sender, EventArgs e)
        {
        }

        private void label14_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
        }

        /// <summary>
        /// Opens the license entry form without a connection check and locks the menu like the
        /// other handlers.
        /// </summary>
        private void label11_Click(object sender, EventArgs e)
        {
            Ввод_лицензии FormLic = new Ввод_лицензии();
            FormLic.Show(this);
            lock_interface();
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }

        private void label17_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the form for direct transfer from the first register. Like most handlers here it
        /// requires a connection first, then shows the form owned by this one and locks the menu.
        /// </summary>
        private void labelПереносВЛоб_Click(object sender, EventArgs e)
        {
            // Data.ФСРАР_айди holding the string "0" is treated as no connection. The user gets a
            // message, no form opens and the menu is not locked.
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            ПереносВЛоб FormPereBible = new ПереносВЛоб();
            FormPereBible.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens a new settings form and drives it in code. It shows the form, then calls its
        /// Настройки_Shown and button4_Click_1 handlers directly with null sender and arguments, so
        /// neither handler may use them. Unlike label12_Click it does not lock the menu.
        /// </summary>
        public void updatelic()
        {
            Настройки FormNASTR = new Настройки();
            FormNASTR.Show(this);
            // Настройки_Shown is called by hand right after Show and before button4_Click_1, so
            // the button handler runs on a form where Настройки_Shown has already run once.
            FormNASTR.Настройки_Shown(null, null);
            FormNASTR.button4_Click_1(null, null);
        }

        /// <summary>
        /// Opens the second-register regrading wizard (labelПересортицаРег2 is wired to this
        /// handler in the designer) after the connection check. Its write-off and posting replies
        /// come back through the Peresort and Peresort_post branches of timer1_Tick.
        /// </summary>
        private void label20_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Пересорт_2_регистр FormPere2 = new Пересорт_2_регистр();
            FormPere2.Show(this);
            lock_interface();
        }

        private void label21_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the first-register stock form after the connection check. Replies whose Out row is
        /// ReplyRests or QueryRests_Mini are applied by timer1_Tick through a separate, never shown
        /// instance of the same class.
        /// </summary>
        private void labelОстатки1го_регистра_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Остатки1гоРегистра FormOstatki1reg = new Остатки1гоРегистра();
            FormOstatki1reg.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens the unprocessed waybills form after the connection check. Replies stored as
        /// NoAnswerTTN are loaded by timer1_Tick through its own instance of this class.
        /// </summary>
        private void labelНеотработанныеТТН_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Неотработанные_ТТН FormNerasobTtn = new Неотработанные_ТТН();
            FormNerasobTtn.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Runs one polling pass over the module's outbox on a new worker thread. The worker
        /// restarts the timer through Invoke when it returns early or finishes, so ticks never
        /// overlap and the next pass starts one Interval (30000 ms in the designer, 30 seconds)
        /// after the restart. The pass first handles replies that carry a replyId, matched to Out
        /// rows by key, and then replies without one, matched by URL content and Out registrator.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            //КОНТРОЛЬ ОПЕРАЦИЙ

            //Останавливает таймер, чтоб избежать одновременного выполнения чего либо
            timer1.Enabled = false;
            //создали поток, в нем выполняется вся работа.
            System.Threading.Thread newThread = new System.Threading.Thread(delegate ()
            {
                //Отправка запроса в УТМ и получение ответа
                string texter = Kernel.SendRequest(Data.Путь_до_утм + "opt/out", false);
                //обработка, проверка профилактики УТМ
                if ((texter == null) || (texter == ""))
                {
                    // timer1 is a Windows Forms timer bound to the UI thread, so Start is
                    // marshalled there with Invoke. Invoke blocks this worker until the UI thread
                    // has run the delegate.
                    this.Invoke((MethodInvoker)delegate
                    {
                        //Обработка закончена UI обновлен, запуск таймера
                        timer1.Start();
                    });
                    // An empty or missing list ends the pass with no database work.
                    return;
                }

                // A reply that is not XML (an error page) ends the pass like an empty one.
                XmlDocument doc = new XmlDocument();
                //загружаем ответ УТМ как XML
                try
                {
                    // The list is parsed whole; below only url elements are read from it, wherever
                    // they sit in the tree.
                    doc.LoadXml(texter);
                }
                catch (XmlException)
                {
                    this.Invoke((MethodInvoker)delegate { timer1.Start(); });
                    return;
                }
                //Переменные
                string Ответ00;
                string ID2;
                string outxml;
                string bodyxml;
                string keyxml;
                string ID;
                string RowID;
                //Внутренний цикл проверки ответов УТМ
                foreach (XmlNode node in doc.SelectNodes("//url[@replyId]"))
                {
                    // The element text is the address of the reply document on the module. It is
                    // fetched below and later passed to Kernel.DelUTM to remove the reply.
                    Ответ00 = node.InnerText;
                    // replyId links the reply to the request that produced it. The XPath selects
                    // only url elements that have this attribute, so the lookup cannot return null
                    // here.
                    ID2 = node.Attributes["replyId"].Value;
                    if (ID2 != "")
                    {
                        // Out stores the identifier without the organisation prefix: with
                        // Data.ФСРАР_айди "X", a replyId "X-abc" becomes "abc". Every occurrence
                        // of "X-" is removed, not only a leading one. An empty replyId stays ""
                        // and is then looked up as such.
                        ID2 = ID2.Replace(Data.ФСРАР_айди + "-", "");
                    }

                    // The row fields are reset for each reply, so a reply with no matching Out row
                    // cannot reuse the values of the previous one.
                    RowID = "";
                    outxml = "";
                    bodyxml = "";
                    keyxml = "";
                    ID = "";

                    // All database work in this file is serialised through Data.БДЛокер. The
                    // lock is released even if Open or a query throws. Each block opens and
                    // disposes its own connection.
                    lock (Data.БДЛокер)
                    {
                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                        {
                            connect.Open();
                            // SELECT * depends on column order. Position 0 is read as an integer
                            // row id, and positions 1 to 4 are read as strings into outxml,
                            // bodyxml, keyxml and ID. Reordering the Out table's columns changes
                            // what each variable holds.
                            SQLiteCommand myCommand01 = new SQLiteCommand { CommandText = "SELECT * FROM Out WHERE key = @key", Connection = connect };
                            myCommand01.Parameters.AddWithValue("@key", ID2);
                            // Only the first row with this key is read. If several Out rows share
                            // a key, the others are ignored here, but every later DELETE ... WHERE
                            // key removes all of them.
                            using (SQLiteDataReader DataReader01 = myCommand01.ExecuteReader())
                            //если найден только один необратботанный запуск - выполняем его
                            if (DataReader01.Read())
                            {
                                // RowID is the integer id as text. In this loop it only flags that
                                // a row was found; the second loop also uses it to delete by id.
                                int ID3 = DataReader01.GetInt32(0);
                                RowID = ID3.ToString();
                                outxml = DataReader01.GetString(1);
                                bodyxml = DataReader01.GetString(2);
                                keyxml = DataReader01.GetString(3);
                                ID = DataReader01.GetString(4);
                            }
                        }

                    }

                    // No Out row for the key means the reply was not requested through this table.
                    // It is neither fetched nor deleted from the module, so it shows up again in
                    // the next list.
                    if (RowID != "")
                    {
                        // The reply document is fetched as text and dispatched below on outxml,
                        // the request type stored with the Out row. The second argument differs
                        // from the one used for the list request.
                        string Ответ = Kernel.SendRequest(Ответ00, true);
                        // A failed fetch gives "": the Out row and the module reply stay for the
                        // next pass.
                        if (Ответ == "") continue;
                        // Lower-case copy for checks that must match a phrase regardless of case.
                        // Many checks test both the original and this copy, and the lower-case
                        // test alone would already cover the exact-case one.
                        string ОтветНижнийРег = Ответ.ToLower();

                        //Запрос по неотработанным ТТН
                        if (outxml == "NoAnswerTTN")
                        {
                            // NoAnswerTTN: the form class is instantiated only to run its loader
                            // on the reply with the stored body and key, and it is never shown.
                            // Every loader call in this pass passes the trailing true the same
                            // way.
                            Неотработанные_ТТН NA_TTN = new Неотработанные_ТТН();
                            NA_TTN.load_XML(Ответ, bodyxml, keyxml, true);

                            // The Out row is deleted only after the loader returns, so if load_XML
                            // throws, both the row and the module reply remain.
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    connect.Open();
                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                    cmd3.ExecuteNonQuery();
                                }
                            }

                            // The reply is removed from the module only after the local database
                            // reflects it; the same order holds in every branch below.
                            Kernel.DelUTM(Ответ00);
                        }
                        else if (outxml == "ReplyRests")
                        {
                            // ReplyRests: the full first-register stock reply, loaded by
                            // Остатки1гоРегистра.load_XML; the cleanup is the same as for
                            // NoAnswerTTN.
                            Остатки1гоРегистра Ost1 = new Остатки1гоРегистра();
                            Ost1.load_XML(Ответ, bodyxml, keyxml, true);

                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    connect.Open();
                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                    cmd3.ExecuteNonQuery();
                                }
                            }

                            Kernel.DelUTM(Ответ00);
                        }
                        else if (outxml == "QueryRests_Mini")
                        {
                            // QueryRests_Mini: the short first-register stock reply, loaded with
                            // load_short_XML instead of load_XML.
                            var Ost1 = new Egais_Master.Остатки1гоРегистра();
                            Ost1.load_short_XML(Ответ, bodyxml, keyxml, true);

                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    connect.Open();
                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                    cmd3.ExecuteNonQuery();
                                }
                            }

                            Kernel.DelUTM(Ответ00);
                        }
                        else if (outxml == "QueryRestsShop_Mini")
                        {
                            // QueryRestsShop_Mini and ReplyRestsShop below do the same for the
                            // second register through Остатки2гоРегистра, with load_short_XML and
                            // load_XML respectively.
                            var Ost2 = new Egais_Master.Остатки2гоРегистра();
                            Ost2.load_short_XML(Ответ, bodyxml, keyxml, true);

                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    connect.Open();
                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                    cmd3.ExecuteNonQuery();
                                }
                            }

                            Kernel.DelUTM(Ответ00);
                        }
                        else if (outxml == "ReplyRestsShop")
                        {
                            var Ost2 = new Остатки2гоРегистра();
                            Ost2.load_XML(Ответ, bodyxml, keyxml, true);

                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    connect.Open();
                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                    cmd3.ExecuteNonQuery();
                                }
                            }

                            Kernel.DelUTM(Ответ00);
                        }
                        else if (outxml == "NoAnswerTTN_Hide_Table")
                        {
                            // Every status-tracking branch from here on first checks that the
                            // journal table it writes to exists. If it does not, the reply is
                            // discarded by deleting the Out row and the module reply, with no
                            // journal update.
                            if (FunctionList.Check_Exist_Table("NoAnswerTTN_Hide_Table") == true)
                            {
                                // The exact-case and lower-case checks are joined by |. Under C#
                                // precedence the trailing == true applies only to the second
                                // comparison and leaves its value unchanged, so the whole test is
                                // a plain OR.
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1 == true)
                                {
                                    // An acceptance only marks the request as waiting. The Out row
                                    // is not deleted here, so a later reply with the same replyId
                                    // still finds its row; only this acceptance reply is removed
                                    // from the module.
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    // The acceptance status is keyed by ИдентификаторЗапроса, the
                                    // ID column of the Out row, while the final acceptance below
                                    // is keyed by waybill number.
                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    //Подтвеждение ТТН
                                    if (Ответ.IndexOf("подтверждена") != -1)
                                    {
                                        // НомерТТН stays empty when the reply is not a ticket. The
                                        // UPDATE by НомерTTN and the INSERT into TTN then both run
                                        // with an empty TTN number.
                                        var НомерТТН = "";

                                        //вычленить ТТН
                                        if (Тикет.XML_является_тикетом(Ответ) == true) { НомерТТН = Тикет.Получить_RegID_тикета(Ответ); }

                                        // Final acceptance, recognised by "подтверждена"
                                        // (confirmed). The status is written by TTN number rather
                                        // than by request id, a TTN row is stored, and the Out row
                                        // is deleted.
                                        string Результат_журнал = "[ФИНАЛ] Принята";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                // This UPDATE matches on НомерTTN, so every journal
                                                // row carrying that number gets the final status.
                                                cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Статус = @result WHERE НомерTTN = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", НомерТТН);
                                                cmd.ExecuteNonQuery();
                                                // The same command is reused, so the UPDATE's
                                                // parameters stay attached and the INSERT binds its
                                                // own by name. It stores the reply as xml, the
                                                // outgoing body as outxml and the key.
                                                cmd.CommandText = "INSERT INTO TTN (НомерTTN, xml, outxml, keyxml, Статус) VALUES (@НомерTTN, @xml, @outxml, @keyxml, @Статус)";
                                                cmd.Parameters.AddWithValue("@НомерTTN", НомерТТН);
                                                cmd.Parameters.AddWithValue("@xml", Ответ);
                                                cmd.Parameters.AddWithValue("@outxml", bodyxml);
                                                cmd.Parameters.AddWithValue("@keyxml", keyxml);
                                                cmd.Parameters.AddWithValue("@Статус", Результат_журнал);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                // Here the module reply is deleted while the
                                                // database lock is still held; most other branches
                                                // call DelUTM after leaving the lock.
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Format version mismatch: a new blind-acceptance form
                                        // instance handles it through Error_format with the
                                        // request id. Then the Out row and the reply are removed,
                                        // with no journal update in this branch.
                                        if (Ответ.IndexOf("не соответствует версии формата") != -1)
                                        {
                                            var s0 = new Egais_Master.Слепая_Приемка_ТТН();
                                            // Error_format receives the same request id that other
                                            // branches use as ИдентификаторЗапроса.
                                            s0.Error_format(ID);

                                            lock (Data.БДЛокер)
                                            {
                                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                {
                                                    connect.Open();
                                                    SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                                    cmd3.Parameters.AddWithValue("@key", ID2);
                                                    cmd3.ExecuteNonQuery();
                                                }
                                            }

                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            // An act was already sent for this waybill. The status
                                            // gets a fixed warning telling the user to check the
                                            // waybill's status and contact the supplier, and the
                                            // Out row and reply are removed.
                                            if (Ответ.IndexOf("Вами уже высылался акт на данную ТТН") != -1 | ОтветНижнийРег.IndexOf("вами уже высылался акт на данную") != -1 == true)
                                            {
                                                //Вами уже высылался акт на данную ТТН RUCBB-000015
                                                string Результат_журнал = "[ФИНАЛ] Акт уже высылался! ";

                                                Результат_журнал = Результат_журнал + " Проверьте статус накладной на check1.fsrar.ru - скорей всего поставщик не принял расхождение! Свяжитесь с поставщиком!";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }

                                                Kernel.DelUTM(Ответ00);
                                            }
                                            else
                                            {
                                                // Any other reply is final too. The status asks for
                                                // a manual check, Kernel.PokasOtvetaUTM shows the
                                                // reply text, and only after that is the reply
                                                // removed from the module.
                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }

                                                Kernel.PokasOtvetaUTM(Ответ);
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Journal table missing: the reply is consumed without any status
                                // update.
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        //Переоткрытие ТТН
                        else if (outxml == "TTN_Reload")
                        {
                            // TTN_Reload (re-request of a waybill) has three final outcomes, and
                            // each deletes the Out row: a wait-and-retry answer, a success answer,
                            // or anything else, which is shown to the user.
                            if (FunctionList.Check_Exist_Table("TTN_Reload") == true)
                            {
                                // Matches the request to retry later. The stored status explains
                                // that the search may take a long time and suggests blind
                                // acceptance instead.
                                if (Ответ.IndexOf("Повторите запрос через некоторое время") != -1 | ОтветНижнийРег.IndexOf("повторите запрос через некоторое время") != -1 == true)
                                {
                                    string Результат_журнал = "[ФИНАЛ] ЕГАИС просит время на поиск ТТН - это может занять сутки, а может месяц. Либо воспользуйтесь слепой приемкой.";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE TTN_Reload SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                            Kernel.DelUTM(Ответ00);
                                        }
                                    }
                                }
                                else
                                {
                                    // The success phrase means the request was processed; the
                                    // status records that the waybill has reached the module.
                                    if (Ответ.IndexOf("Запрос успешно обработан") != -1 | ОтветНижнийРег.IndexOf("запрос успешно обработан") != -1 == true)
                                    {
                                        string Результат_журнал = "[ФИНАЛ] Получена на УТМ";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE TTN_Reload SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Unknown answers get the manual-check status and are
                                        // displayed before being removed from the module.
                                        string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE TTN_Reload SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                            }
                                        }

                                        Kernel.PokasOtvetaUTM(Ответ);
                                        Kernel.DelUTM(Ответ00);
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        //получение организации FSRAR_ID
                        else if (outxml == "Get_org_fsrar_id")
                        {
                            // Get_org_fsrar_id looks up one organisation. The reply is parsed only
                            // if its raw text contains FullName; anything else is treated as an
                            // unknown answer.
                            if (FunctionList.Check_Exist_Table("Get_org_fsrar_id") == true)
                            {
                                if (Ответ.IndexOf("FullName") != -1)
                                {
                                    XmlDocument tus = new XmlDocument();
                                    // The reply is parsed as its own document, since the FullName
                                    // test above was only a text search.
                                    tus.LoadXml(Ответ);
                                    // Three prefixes are registered, but only oref is used by the
                                    // queries below.
                                    XmlNamespaceManager nsm = new XmlNamespaceManager(tus.NameTable);
                                    nsm.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
                                    nsm.AddNamespace("rc", "http://fsrar.ru/WEGAIS/ReplyClient_v2");
                                    nsm.AddNamespace("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
                                    // Each path starts with //, so the first matching element
                                    // anywhere in the reply is taken; a reply listing several
                                    // organisations yields the first one's fields.
                                    XmlNode quantityNode = tus.SelectSingleNode("//oref:INN", nsm);
                                    XmlNode quantityNode1 = tus.SelectSingleNode("//oref:KPP", nsm);
                                    XmlNode quantityNode2 = tus.SelectSingleNode("//oref:FullName", nsm);
                                    XmlNode quantityNode3 = tus.SelectSingleNode("//oref:ShortName", nsm);
                                    XmlNode quantityNode4 = tus.SelectSingleNode("//oref:address/oref:Country", nsm);
                                    XmlNode quantityNode5 = tus.SelectSingleNode("//oref:address/oref:RegionCode", nsm);
                                    XmlNode quantityNode6 = tus.SelectSingleNode("//oref:address/oref:description", nsm);
                                    XmlNode quantityNode7 = tus.SelectSingleNode("//oref:State", nsm);
                                    XmlNode quantityNode8 = tus.SelectSingleNode("//oref:VersionWB", nsm);
                                    // Missing elements give null here instead of throwing, and the
                                    // null is passed on as the parameter value.
                                    string ИНН = (quantityNode != null) ? quantityNode.InnerText : null;
                                    string КПП = (quantityNode1 != null) ? quantityNode1.InnerText : null;
                                    string НаименованиеПолное = (quantityNode2 != null) ? quantityNode2.InnerText : null;
                                    string НаименованиеКороткое = (quantityNode3 != null) ? quantityNode3.InnerText : null;
                                    string Страна = (quantityNode4 != null) ? quantityNode4.InnerText : null;
                                    string Регион = (quantityNode5 != null) ? quantityNode5.InnerText : null;
                                    string Адрес = (quantityNode6 != null) ? quantityNode6.InnerText : null;
                                    // State and VersionWB are appended to the country in brackets:
                                    // country "RU", state "S" and version "V" give "RU[S][V]". If
                                    // all three are missing the result is "[][]", because
                                    // concatenating null adds nothing.
                                    Страна = Страна + "[" + ((quantityNode7 != null) ? quantityNode7.InnerText : null) + "]";
                                    Страна = Страна + "[" + ((quantityNode8 != null) ? quantityNode8.InnerText : null) + "]";
                                    string Результат_журнал = "[ФИНАЛ] Организация получена";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            // One UPDATE writes the status and every parsed field
                                            // to the journal row whose request id equals ID.
                                            cmd.CommandText = "UPDATE Get_org_fsrar_id SET Статус = @result,ИНН=@ИНН,КПП=@КПП, НаименованиеПолное=@НаименованиеПолное, НаименованиеКороткое=@НаименованиеКороткое, Страна=@Страна, Регион=@Регион, Адрес=@Адрес WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.Parameters.AddWithValue("@ИНН", ИНН);
                                            cmd.Parameters.AddWithValue("@КПП", КПП);
                                            cmd.Parameters.AddWithValue("@НаименованиеПолное", НаименованиеПолное);
                                            cmd.Parameters.AddWithValue("@НаименованиеКороткое", НаименованиеКороткое);
                                            cmd.Parameters.AddWithValue("@Страна", Страна);
                                            cmd.Parameters.AddWithValue("@Регион", Регион);
                                            cmd.Parameters.AddWithValue("@Адрес", Адрес);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    // The reply is removed only after the row has been updated and
                                    // the Out row deleted under the lock.
                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    // Without FullName the reply is filed as unknown and shown to
                                    // the user; no fields are written.
                                    string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE Get_org_fsrar_id SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.PokasOtvetaUTM(Ответ);
                                    Kernel.DelUTM(Ответ00);
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        else if (outxml == "Get_History_Form_2")
                        {
                            // Get_History_Form_2: a reply that contains "OperationB" counts as a
                            // movement history. The whole reply text is stored in История_движения
                            // without parsing.
                            if (FunctionList.Check_Exist_Table("Get_History_Form_2") == true)
                            {
                                if (Ответ.IndexOf("OperationB") != -1)
                                {
                                    string Результат_журнал = "[ФИНАЛ] История получена";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            // Status and history go in one UPDATE, so the journal
                                            // row never shows the final status without its
                                            // history.
                                            cmd.CommandText = "UPDATE Get_History_Form_2 SET Статус = @result,История_движения=@История_движения WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.Parameters.AddWithValue("@История_движения", Ответ);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE Get_History_Form_2 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.PokasOtvetaUTM(Ответ);
                                    Kernel.DelUTM(Ответ00);
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        //получение организации по ИНН
                        else if (outxml == "Get_org_inn")
                        {
                            // Get_org_inn: a lookup by INN may return several organisations. Each
                            // rc:Client becomes a new row in the same Get_org_inn table, and the
                            // request row then gets a status that points to those rows.
                            if (FunctionList.Check_Exist_Table("Get_org_inn") == true)
                            {
                                if (Ответ.IndexOf("FullName") != -1)
                                {
                                    XmlDocument tus = new XmlDocument();
                                    tus.LoadXml(Ответ);
                                    XmlNamespaceManager nsm = new XmlNamespaceManager(tus.NameTable);
                                    nsm.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
                                    nsm.AddNamespace("rc", "http://fsrar.ru/WEGAIS/ReplyClient_v2");
                                    nsm.AddNamespace("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
                                    // Client nodes are selected with the rc prefix and their
                                    // fields with oref, each relative to its client (.//), so
                                    // fields of one client are not mixed with those of another.
                                    XmlNodeList nodes = tus.SelectNodes("//rc:Client", nsm);

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            // One command serves every INSERT in the loop and the
                                            // final UPDATE and DELETE. The rows are inserted
                                            // before the request row is updated, so they already
                                            // exist when the status tells the user to look at the
                                            // rows below.
                                            SQLiteCommand cmd = new SQLiteCommand();
                                            cmd.Connection = connect;
                                            string Результат_журнал = "[ФИНАЛ] Расшифровка";

                                            // With no clients nothing is inserted, yet the request
                                            // row still gets the found status.
                                            foreach (XmlNode clientNode in nodes)
                                            {
                                                XmlNode quantityNode = clientNode.SelectSingleNode(".//oref:ClientRegId", nsm);
                                                XmlNode quantityNode1 = clientNode.SelectSingleNode(".//oref:INN", nsm);
                                                XmlNode quantityNode2 = clientNode.SelectSingleNode(".//oref:KPP", nsm);
                                                XmlNode quantityNode3 = clientNode.SelectSingleNode(".//oref:FullName", nsm);
                                                XmlNode quantityNode4 = clientNode.SelectSingleNode(".//oref:ShortName", nsm);
                                                XmlNode quantityNode5 = clientNode.SelectSingleNode(".//oref:Country", nsm);
                                                XmlNode quantityNode6 = clientNode.SelectSingleNode(".//oref:RegionCode", nsm);
                                                XmlNode quantityNode7 = clientNode.SelectSingleNode(".//oref:description", nsm);
                                                XmlNode quantityNode8 = clientNode.SelectSingleNode(".//oref:State", nsm);
                                                XmlNode quantityNode9 = clientNode.SelectSingleNode(".//oref:VersionWB", nsm);
                                                // ClientRegId is stored in the ФСРАР_ID column; a
                                                // missing field gives null.
                                                string FSRAR_ID = (quantityNode != null) ? quantityNode.InnerText : null;
                                                string ИНН = (quantityNode1 != null) ? quantityNode1.InnerText : null;
                                                string КПП = (quantityNode2 != null) ? quantityNode2.InnerText : null;
                                                string НаименованиеПолное = (quantityNode3 != null) ? quantityNode3.InnerText : null;
                                                string НаименованиеКороткое = (quantityNode4 != null) ? quantityNode4.InnerText : null;
                                                string Страна = (quantityNode5 != null) ? quantityNode5.InnerText : null;
                                                string Регион = (quantityNode6 != null) ? quantityNode6.InnerText : null;
                                                string Адрес = (quantityNode7 != null) ? quantityNode7.InnerText : null;
                                                // Same bracket format as the single lookup, for
                                                // example "RU[S][V]".
                                                Страна = Страна + "[" + ((quantityNode8 != null) ? quantityNode8.InnerText : null) + "]";
                                                Страна = Страна + "[" + ((quantityNode9 != null) ? quantityNode9.InnerText : null) + "]";
                                                // The inserted rows carry the status "[ФИНАЛ]
                                                // Расшифровка" and no ИдентификаторЗапроса, so the
                                                // UPDATE below, which matches on the request id,
                                                // does not touch them.
                                                cmd.CommandText = "INSERT INTO Get_org_inn (ФСРАР_ID,ИНН, КПП, НаименованиеПолное, НаименованиеКороткое, Страна, Регион, Адрес, Статус) VALUES (@ФСРАР_ID,@ИНН, @КПП, @НаименованиеПолное, @НаименованиеКороткое, @Страна, @Регион, @Адрес, @Статус)";
                                                cmd.Parameters.AddWithValue("@ФСРАР_ID", FSRAR_ID);
                                                cmd.Parameters.AddWithValue("@ИНН", ИНН);
                                                cmd.Parameters.AddWithValue("@КПП", КПП);
                                                cmd.Parameters.AddWithValue("@НаименованиеПолное", НаименованиеПолное);
                                                cmd.Parameters.AddWithValue("@НаименованиеКороткое", НаименованиеКороткое);
                                                cmd.Parameters.AddWithValue("@Страна", Страна);
                                                cmd.Parameters.AddWithValue("@Регион", Регион);
                                                cmd.Parameters.AddWithValue("@Адрес", Адрес);
                                                cmd.Parameters.AddWithValue("@Статус", Результат_журнал);
                                                cmd.ExecuteNonQuery();
                                            }
                                            // The status text changes before the UPDATE, so the
                                            // request row and the client rows end up with
                                            // different statuses.
                                            Результат_журнал = "[ФИНАЛ] Организация получена см. строки ниже";
                                            cmd.CommandText = "UPDATE Get_org_inn SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE Get_org_inn SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd.Parameters.AddWithValue("@key", ID2);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.PokasOtvetaUTM(Ответ);
                                    Kernel.DelUTM(Ответ00);
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        //Перенос с 1го регистра на 2й
                        else if (outxml == "PerenosReg2_Table")
                        {
                            // PerenosReg2_Table (move from the first register to the second). The
                            // branches are tried in a fixed order and the first phrase found
                            // decides, so a reply containing "проведен" counts as done even if it
                            // also mentions a block.
                            if (FunctionList.Check_Exist_Table("PerenosReg2_Table") == true)
                            {
                                //ошибка схемы - акцепт на схему
                                if (Ответ.IndexOf("Документ успешно принят") != -1)
                                {
                                    // Acceptance only: status set to waiting, and the Out row is
                                    // kept for the final reply.
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    // Only the acceptance reply leaves the module; the request
                                    // stays pending in Out.
                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    //Перемещение прошло успешно! Новое количество: 0.117
                                    if (Ответ.IndexOf("проведен") != -1)
                                    {
                                        // "проведен" (carried out): final status, then the Out row
                                        // and the reply are removed.
                                        string Результат_журнал = "[ФИНАЛ] Проведен";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //не определен алкокод в этой организации для этой продукции, фсрарайди в этой организации отсутствует, Регистрация прекращена в связи с ликвидацией, очень расстроен пока алкокод
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1)
                                        {
                                            // Blocked position, recognised by "ограничена",
                                            // "нелегальном" or "Falcon Exception". Besides the
                                            // status, the row's certificate and alcohol code are
                                            // copied into Ban together with the ticket text and
                                            // the whole reply, under the operation name for the
                                            // move to the second register.
                                            string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Позиция заблокирована!";

                                            lock (Data.БДЛокер)
                                            {
                                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                {
                                                    connect.Open();
                                                    SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                    cmd.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                    cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                    cmd.Parameters.AddWithValue("@regId", ID);
                                                    cmd.ExecuteNonQuery();

                                                    // The row's Справка2 and Алкокод are read back from
                                                    // the journal by request id. If no row matches, both
                                                    // stay empty and Ban gets empty values.
                                                    cmd.CommandText = "SELECT Справка2,Алкокод FROM PerenosReg2_Table WHERE ИдентификаторЗапроса = @regId";
                                                    cmd.Parameters.AddWithValue("@regId", ID);
                                                    string Спр2 = ""; string Алкокод = "";
                                                    using (SQLiteDataReader sqlerw = cmd.ExecuteReader()) if (sqlerw.Read()) { Спр2 = sqlerw.GetString(0); Алкокод = sqlerw.GetString(1); }
                                                    string Текст = "";
                                                    // The comment text is only filled when the reply is
                                                    // a ticket; any other reply gives Ban an empty
                                                    // comment.
                                                    if (Тикет.XML_является_тикетом(Ответ) == true) { Текст = Текст + Тикет.Получить_текст_тикета(Ответ); }

                                                    cmd.CommandText = "INSERT INTO Ban (алкокод, справка2, комментарий,xml,операция) VALUES (@алкокод, @справка2, @комментарий,@xml,@операция)";
                                                    cmd.Parameters.AddWithValue("@алкокод", Алкокод);
                                                    cmd.Parameters.AddWithValue("@справка2", Спр2);
                                                    cmd.Parameters.AddWithValue("@комментарий", Текст);
                                                    cmd.Parameters.AddWithValue("@xml", Ответ);
                                                    cmd.Parameters.AddWithValue("@операция", "Перенос на 2й регистр");
                                                    cmd.ExecuteNonQuery();

                                                    cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                    cmd.Parameters.AddWithValue("@key", ID2);
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }

                                            Kernel.PokasOtvetaUTM(Ответ);
                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            //недостаточно марок
                                            if (Ответ.IndexOf("Необеспеченный расход") != -1)
                                            {
                                                // Not enough stock ("Необеспеченный расход",
                                                // unsecured outflow): final status, with no other
                                                // record written.
                                                string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //Перевод продукции в торговый зал возможен только в случае если количество продукции в справке совпадает с остатком данной продукции на складе
                                                if (Ответ.IndexOf("Перевод продукции в торговый зал возможен только в случае") != -1)
                                                {
                                                    // Quantity mismatch for the sales floor: the journal
                                                    // row is marked volume-sorted and not
                                                    // piece-registered, and a SpravkaB row records the
                                                    // certificate with Поштучная "0" and ОбъемноСортовая
                                                    // "1". The marks request branch below reads SpravkaB
                                                    // to classify certificates.
                                                    string Результат_журнал = "[ФИНАЛ] Не подходит по количеству";

                                                    lock (Data.БДЛокер)
                                                    {
                                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                        {
                                                            connect.Open();
                                                            SQLiteCommand cmd4 = new SQLiteCommand();
                                                            cmd4.Connection = connect;
                                                            // The two type columns are set to literal 'Да' and
                                                            // 'Нет' in the SQL, while SpravkaB below uses "1"
                                                            // and "0".
                                                            cmd4.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result,ОбъемноСортовая='Да',Поштучная='Нет' WHERE ИдентификаторЗапроса = @regId";
                                                            cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                            cmd4.Parameters.AddWithValue("@regId", ID);
                                                            cmd4.ExecuteNonQuery();
                                                            cmd4.CommandText = "SELECT Справка2 FROM PerenosReg2_Table WHERE ИдентификаторЗапроса = @regId";
                                                            cmd4.Parameters.AddWithValue("@regId", ID);
                                                            string Спр2 = "";
                                                            using (SQLiteDataReader sql67 = cmd4.ExecuteReader()) { if (sql67.Read()) { Спр2 = sql67.GetString(0); } }
                                                            // A new SpravkaB row is inserted on each such reply;
                                                            // no existing row for the certificate is looked up
                                                            // first in this branch.
                                                            cmd4.CommandText = "INSERT INTO SpravkaB (Справка, Поштучная, ОбъемноСортовая) VALUES (@Справка, @Поштучная, @ОбъемноСортовая)";
                                                            cmd4.Parameters.AddWithValue("@Справка", Спр2);
                                                            cmd4.Parameters.AddWithValue("@Поштучная", "0");
                                                            cmd4.Parameters.AddWithValue("@ОбъемноСортовая", "1");
                                                            cmd4.ExecuteNonQuery();
                                                            cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                            cmd4.Parameters.AddWithValue("@key", ID2);
                                                            cmd4.ExecuteNonQuery();
                                                            Kernel.DelUTM(Ответ00);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //		Запрещено передавать объемно-сортовую продукцию с поштучным порядком регистрации акцизных марок 
                                                    if (Ответ.IndexOf("Запрещено передавать") != -1)
                                                    {
                                                        // "Запрещено передавать" (transfer forbidden) marks
                                                        // the certificate as piece-registered: the opposite
                                                        // values, Поштучная "1" and ОбъемноСортовая "0",
                                                        // which the marks request branch finds when it looks
                                                        // for Поштучная='1'.
                                                        string Результат_журнал = "[ФИНАЛ] Поштучный порядок";

                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd4 = new SQLiteCommand();
                                                                cmd4.Connection = connect;
                                                                cmd4.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result,Поштучная='Да',ОбъемноСортовая='Нет' WHERE ИдентификаторЗапроса = @regId";
                                                                cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                                cmd4.ExecuteNonQuery();
                                                                cmd4.CommandText = "SELECT Справка2 FROM PerenosReg2_Table WHERE ИдентификаторЗапроса = @regId";
                                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                                string Спр2 = "";
                                                                using (SQLiteDataReader sql67 = cmd4.ExecuteReader()) { if (sql67.Read()) { Спр2 = sql67.GetString(0); } }
                                                                // Same insert as in the quantity branch, with the
                                                                // two flags swapped.
                                                                cmd4.CommandText = "INSERT INTO SpravkaB (Справка, Поштучная, ОбъемноСортовая) VALUES (@Справка, @Поштучная, @ОбъемноСортовая)";
                                                                cmd4.Parameters.AddWithValue("@Справка", Спр2);
                                                                cmd4.Parameters.AddWithValue("@Поштучная", "1");
                                                                cmd4.Parameters.AddWithValue("@ОбъемноСортовая", "0");
                                                                cmd4.ExecuteNonQuery();
                                                                cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd4.Parameters.AddWithValue("@key", ID2);
                                                                cmd4.ExecuteNonQuery();
                                                                Kernel.DelUTM(Ответ00);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //неизвестный ответ
                                                        string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                                        // Unknown reply: status set to manual check, Out row
                                                        // removed, reply shown and then removed from the
                                                        // module.
                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                                cmd.CommandText = "UPDATE PerenosReg2_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }

                                                        Kernel.PokasOtvetaUTM(Ответ);
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Групповое перемещение с 1 - го регистра на 2-й
                        else if (outxml == "PerenosReg2Mass_Table")
                        {
                            // PerenosReg2Mass_Table (group move) uses the same phrase order and
                            // statuses as the single move, but only the journal status is written;
                            // no Ban or SpravkaB rows are created here.
                            if (FunctionList.Check_Exist_Table("PerenosReg2Mass_Table") == true)
                            {
                                //ошибка схемы - акцепт на схему
                                if (Ответ.IndexOf("Документ успешно принят") != -1)
                                {
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    //Перемещение прошло успешно! Новое количество: 0.117
                                    if (Ответ.IndexOf("проведен") != -1)
                                    {
                                        string Результат_журнал = "[ФИНАЛ] Проведен";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //не определен алкокод в этой организации для этой продукции, фсрарайди в этой организации отсутствует, Регистрация прекращена в связи с ликвидацией, очень расстроен пока алкокод
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1)
                                        {
                                            // The blocked status asks the user to remove the
                                            // certificate of the blocked position and retry, and
                                            // the reply is shown.
                                            string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Одна из позиций заблокирована! Попробуйте удалить ее справку 2";

                                            lock (Data.БДЛокер)
                                            {
                                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                {
                                                    connect.Open();
                                                    SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                    cmd.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                    cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                    cmd.Parameters.AddWithValue("@regId", ID);
                                                    cmd.ExecuteNonQuery();
                                                    cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                    cmd.Parameters.AddWithValue("@key", ID2);
                                                    cmd.ExecuteNonQuery();
                                                }
                                            }

                                            Kernel.PokasOtvetaUTM(Ответ);
                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            //недостаточно марок
                                            if (Ответ.IndexOf("Необеспеченный расход") != -1)
                                            {
                                                string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //Перевод продукции в торговый зал возможен только в случае если количество продукции в справке совпадает с остатком данной продукции на складе
                                                if (Ответ.IndexOf("Перевод продукции в торговый зал возможен только в случае") != -1)
                                                {
                                                    // Quantity mismatch only changes the status here,
                                                    // while the single move also records the certificate
                                                    // in SpravkaB.
                                                    string Результат_журнал = "[ФИНАЛ] Не подходит по количеству";

                                                    lock (Data.БДЛокер)
                                                    {
                                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                        {
                                                            connect.Open();
                                                            SQLiteCommand cmd4 = new SQLiteCommand { Connection = connect };
                                                            cmd4.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                            cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                            cmd4.Parameters.AddWithValue("@regId", ID);
                                                            cmd4.ExecuteNonQuery();
                                                            cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                            cmd4.Parameters.AddWithValue("@key", ID2);
                                                            cmd4.ExecuteNonQuery();
                                                            Kernel.DelUTM(Ответ00);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //		Запрещено передавать объемно-сортовую продукцию с поштучным порядком регистрации акцизных марок 
                                                    if (Ответ.IndexOf("Запрещено передавать") != -1)
                                                    {
                                                        // Piece-registration refusal: status only, no
                                                        // SpravkaB row.
                                                        string Результат_журнал = "[ФИНАЛ] Поштучный порядок";

                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd4 = new SQLiteCommand { Connection = connect };
                                                                cmd4.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                                cmd4.ExecuteNonQuery();
                                                                cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd4.Parameters.AddWithValue("@key", ID2);
                                                                cmd4.ExecuteNonQuery();
                                                                Kernel.DelUTM(Ответ00);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        //неизвестный ответ
                                                        string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";

                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                                cmd.CommandText = "UPDATE PerenosReg2Mass_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }

                                                        Kernel.PokasOtvetaUTM(Ответ);
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Списание со 1-го регистра
                        else if (outxml == "ActWriteOff_reg1")
                        {
                            // ActWriteOff_reg1 (write-off from the first register). After
                            // acceptance, restriction phrases are checked before success, so a
                            // reply containing "проведения " or "проверки" is filed as restricted
                            // even if it also contains "проведен".
                            if (FunctionList.Check_Exist_Table("ActWriteOff_reg1") == true)
                            {
                                //если прошло успешно - ответ должен быть универсальным для регистров в целом
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1)
                                {
                                    // Waiting status; the Out row stays until the final reply.
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    // All six phrases are tested on the lower-case copy.
                                    // "проведения " and "проведенной " include a trailing space,
                                    // so they do not match the shorter "проведен" that the success
                                    // test looks for.
                                    if (ОтветНижнийРег.IndexOf("режим фиксации в егаис") != -1 | ОтветНижнийРег.IndexOf("проведения ") != -1 | ОтветНижнийРег.IndexOf("заблокирован") != -1 | ОтветНижнийРег.IndexOf("экспертизы") != -1 | ОтветНижнийРег.IndexOf("проведенной ") != -1 | ОтветНижнийРег.IndexOf("проверки") != -1)
                                    {
                                        // For restrictions the whole reply text is appended to the
                                        // status, so the stored status can be as long as the
                                        // reply.
                                        string Результат_журнал = "[ФИНАЛ] Ограничена или заблокирована " + Ответ;

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A second restriction test on the original text, plus
                                        // "falcon exception" on the lower-case copy; it gives the
                                        // same status and cleanup as the first.
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1 | ОтветНижнийРег.IndexOf("falcon exception") != -1)
                                        {
                                            string Результат_журнал = "[ФИНАЛ] Ограничена или заблокирована " + Ответ;

                                            lock (Data.БДЛокер)
                                            {
                                                using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                {
                                                    connect.Open();
                                                    SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                    cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                    cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                    cmd.Parameters.AddWithValue("@regId", ID);
                                                    cmd.ExecuteNonQuery();
                                                    cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                    cmd.Parameters.AddWithValue("@key", ID2);
                                                    cmd.ExecuteNonQuery();
                                                    Kernel.DelUTM(Ответ00);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //после его продажи в общепите
                                            if (Ответ.IndexOf("после его продажи в общепите") != -1)
                                            {
                                                // Sold earlier in catering ("после его продажи в
                                                // общепите"): the marks listed for this request are
                                                // removed from Marki, and the status tells the user
                                                // to request them again.
                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand();
                                                        cmd.Connection = connect;
                                                        //вытаскиваем все марки для исходящего xml
                                                        cmd.CommandText = "SELECT Марки FROM ActWriteOff_reg1 WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        string Марки_поиск = "";
                                                        using (SQLiteDataReader SQLdr56 = cmd.ExecuteReader())
                                                        {
                                                            if (SQLdr56.Read())
                                                            {
                                                                Марки_поиск = SQLdr56.GetString(0);
                                                            }

                                                            SQLdr56.Close();
                                                        }

                                                        // The column holds one mark per line. Example:
                                                        // "A\r\nB\r\n" becomes "A\nB\n" once CR is removed,
                                                        // and splits into "A", "B" and an empty piece, which
                                                        // the checks skip. Split never yields null, so only
                                                        // the emptiness tests have an effect.
                                                        if ((Марки_поиск != null))
                                                        {
                                                            if ((Марки_поиск != ""))
                                                            {
                                                                Марки_поиск = Марки_поиск.Replace("\r", "");

                                                                foreach (string Марка in Марки_поиск.Split('\n'))
                                                                {
                                                                    if ((Марка != null))
                                                                    {
                                                                        if ((Марка != ""))
                                                                        {
                                                                            //обнуляем марки, для отправки отказа
                                                                            if (Марка.Length > 0)
                                                                            {
                                                                                cmd.CommandText = "DELETE FROM Marki WHERE марка = @regId";
                                                                                cmd.Parameters.AddWithValue("@regId", Марка);
                                                                                cmd.ExecuteNonQuery();
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // The status is written after the marks loop, on the
                                                        // same command.
                                                        string Результат_журнал = "[ФИНАЛ] Отказ - марка продавалась в общепите! Значения марок удалено из базы - перезапросите их из ЕГАИС!";
                                                        cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //недостаточно марок
                                                //Не найдена продукция на складе, 
                                                if (Ответ.IndexOf("Необеспеченный расход") != -1 | ОтветНижнийРег.IndexOf("необеспеченный расход") != -1 | Ответ.IndexOf("не найден в системе") != -1 | Ответ.IndexOf("Не найдена продукция на складе") != -1 | Ответ.IndexOf("не найдена продукция на складе") != -1)
                                                {
                                                    // Five phrases give the no-stock status: unsecured
                                                    // outflow in either case, not found in the system,
                                                    // and product not found in the warehouse in two
                                                    // capitalisations.
                                                    string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                    lock (Data.БДЛокер)
                                                    {
                                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                        {
                                                            connect.Open();
                                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                            cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                            cmd.Parameters.AddWithValue("@regId", ID);
                                                            cmd.ExecuteNonQuery();
                                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                            cmd.Parameters.AddWithValue("@key", ID2);
                                                            cmd.ExecuteNonQuery();
                                                            Kernel.DelUTM(Ответ00);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Success needs both "проведен" and the text
                                                    // ">Accepted<"; & evaluates both sides.
                                                    if (Ответ.IndexOf("проведен") != -1 & Ответ.IndexOf(">Accepted<") != -1)
                                                    {
                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand();
                                                                cmd.Connection = connect;
                                                                //вытаскиваем все марки для исходящего xml
                                                                cmd.CommandText = "SELECT Марки,XML FROM ActWriteOff_reg1 WHERE ИдентификаторЗапроса = @regId";
                                                                // Reads the marks and the outgoing XML of the
                                                                // request; the XML goes into the protocol row
                                                                // written below.
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                string Марки_поиск = "";
                                                                string XMLов = "";
                                                                using (SQLiteDataReader SQLdr56 = cmd.ExecuteReader())
                                                                {
                                                                    if (SQLdr56.Read())
                                                                    {
                                                                        Марки_поиск = SQLdr56.GetString(0);
                                                                        XMLов = SQLdr56.GetString(1);
                                                                    }

                                                                    SQLdr56.Close();
                                                                }

                                                                if ((Марки_поиск != null))
                                                                {
                                                                    if ((Марки_поиск != ""))
                                                                    {
                                                                        Марки_поиск = Марки_поиск.Replace("\r", "");

                                                                        foreach (string Марка in Марки_поиск.Split('\n'))
                                                                        {
                                                                            if ((Марка != null))
                                                                            {
                                                                                if ((Марка != ""))
                                                                                {
                                                                                    if (Марка.Length > 0)
                                                                                    {
                                                                                        // Each listed mark is flagged in Marki as written
                                                                                        // off by the first-register act rather than deleted,
                                                                                        // so Marki keeps a record of how the mark left the
                                                                                        // register.
                                                                                        cmd.CommandText = "UPDATE Marki SET списано = 'Актом списания с 1 регистра' WHERE марка = @regId";
                                                                                        cmd.Parameters.AddWithValue("@regId", Марка);
                                                                                        cmd.ExecuteNonQuery();
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                string Результат_журнал = "[ФИНАЛ] Проведен";
                                                                cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                // Protocol_ActWriteOff stores the outgoing and
                                                                // incoming XML of the act as one row.
                                                                cmd.CommandText = "INSERT INTO Protocol_ActWriteOff (Исходящий_XML, Входящий_XML) VALUES (@Исходящий_XML, @Входящий_XML)";
                                                                cmd.Parameters.AddWithValue("@Исходящий_XML", XMLов);
                                                                cmd.Parameters.AddWithValue("@Входящий_XML", Ответ);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                                Kernel.DelUTM(Ответ00);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                                cmd.CommandText = "UPDATE ActWriteOff_reg1 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                // Here the unknown-answer status also carries the
                                                                // whole reply text.
                                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную! " + Ответ;
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }

                                                        Kernel.PokasOtvetaUTM(Ответ);
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Списание с крепки
                        else if (outxml == "ActUnFixBarCode")
                        {
                            // ActUnFixBarCode (unbinding marks). Success is recognised by "по
                            // маркам успешно обработана". Restrictions and catering sales only
                            // show the reply and remove it from the module, leaving the Out row
                            // and the journal status unchanged.
                            if (FunctionList.Check_Exist_Table("ActUnFixBarCode") == true)
                            {
                                //если прошло успешно - ответ должен быть универсальным для регистров в целом
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1)
                                {
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE ActUnFixBarCode SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    if (Ответ.IndexOf("по маркам успешно обработана") != -1)
                                    {
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand();
                                                cmd.Connection = connect;
                                                //вытаскиваем все марки для исходящего xml
                                                cmd.CommandText = "SELECT Марка FROM ActUnFixBarCode WHERE ИдентификаторЗапроса = @regId";
                                                // Reads the Марка column (singular here, Марки in
                                                // the write-off table); its text is split into lines
                                                // the same way as in the write-off.
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                string Марки_поиск = "";
                                                using (SQLiteDataReader SQLdr56 = cmd.ExecuteReader())
                                                {
                                                    if (SQLdr56.Read())
                                                    {
                                                        Марки_поиск = SQLdr56.GetString(0);
                                                    }

                                                    SQLdr56.Close();
                                                }

                                                if ((Марки_поиск != null))
                                                {
                                                    if ((Марки_поиск != ""))
                                                    {
                                                        Марки_поиск = Марки_поиск.Replace("\r", "");

                                                        foreach (string Марка in Марки_поиск.Split('\n'))
                                                        {
                                                            if ((Марка != null))
                                                            {
                                                                if ((Марка != ""))
                                                                {
                                                                    if (Марка.Length > 0)
                                                                    {
                                                                        // Each mark is flagged in Marki as written off by
                                                                        // the unbinding act.
                                                                        cmd.CommandText = "UPDATE Marki SET списано = 'Актом отвязки марок' WHERE марка = @regId";
                                                                        cmd.Parameters.AddWithValue("@regId", Марка);
                                                                        cmd.ExecuteNonQuery();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Final status and cleanup use the same command
                                                // after the marks loop.
                                                string Результат_журнал = "[ФИНАЛ] Отвязана";
                                                cmd.CommandText = "UPDATE ActUnFixBarCode SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No database work in this branch: the Out row stays, so
                                        // its key remains in Out, while the reply itself is gone
                                        // from the module.
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1 | ОтветНижнийРег.IndexOf("falcon exception") != -1)
                                        {
                                            Kernel.PokasOtvetaUTM(Ответ);
                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            // Catering sale: handled like a restriction here, with
                                            // no change to Marki, unlike the first-register
                                            // write-off.
                                            if (Ответ.IndexOf("после его продажи в общепите") != -1)
                                            {
                                                Kernel.PokasOtvetaUTM(Ответ);
                                                Kernel.DelUTM(Ответ00);
                                            }
                                            else
                                            {
                                                // "не зарегистрирован пересорт в количестве"
                                                // (regrading not registered in that quantity): final
                                                // status, Out row and reply removed.
                                                if (Ответ.IndexOf("не зарегистрирован пересорт в количестве") != -1)
                                                {
                                                    string Результат_журнал = "[ФИНАЛ] Не зарегистрирован пересорт";

                                                    lock (Data.БДЛокер)
                                                    {
                                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                        {
                                                            connect.Open();
                                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                            cmd.CommandText = "UPDATE ActUnFixBarCode SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                            cmd.Parameters.AddWithValue("@regId", ID);
                                                            cmd.ExecuteNonQuery();
                                                            cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                            cmd.Parameters.AddWithValue("@key", ID2);
                                                            cmd.ExecuteNonQuery();
                                                            Kernel.DelUTM(Ответ00);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    //недостаточно марок
                                                    //Не найдена продукция на складе, 
                                                    if (Ответ.IndexOf("Необеспеченный расход") != -1 | ОтветНижнийРег.IndexOf("необеспеченный расход") != -1 | Ответ.IndexOf("не найден в системе") != -1 | Ответ.IndexOf("Не найдена продукция на складе") != -1 | Ответ.IndexOf("не найдена продукция на складе") != -1)
                                                    {
                                                        string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                                cmd.CommandText = "UPDATE ActUnFixBarCode SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                                Kernel.DelUTM(Ответ00);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Unknown reply: manual-check status, Out row
                                                        // removed, reply shown and removed.
                                                        lock (Data.БДЛокер)
                                                        {
                                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                            {
                                                                connect.Open();
                                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                                cmd.CommandText = "UPDATE ActUnFixBarCode SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";
                                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                                cmd.ExecuteNonQuery();
                                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }

                                                        Kernel.PokasOtvetaUTM(Ответ);
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Списание со 2-го регистра
                        else if (outxml == "ActWriteOff_reg2")
                        {
                            // ActWriteOff_reg2 (write-off from the second register) has the same
                            // shape as the first-register branch but fewer cases: any "проведен"
                            // means done, restrictions only show the reply, and the no-stock test
                            // uses three phrases. Marki is not touched.
                            if (FunctionList.Check_Exist_Table("ActWriteOff_reg2") == true)
                            {
                                //если прошло успешно - ответ должен быть универсальным для регистров в целом
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1)
                                {
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            cmd.CommandText = "UPDATE ActWriteOff_reg2 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    // The success test comes before the restriction test, so a
                                    // reply containing "проведен" is filed as done whatever else
                                    // it says.
                                    if (Ответ.IndexOf("проведен") != -1)
                                    {
                                        string Результат_журнал = "[ФИНАЛ] Проведен";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE ActWriteOff_reg2 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // As in ActUnFixBarCode, a restricted reply is shown and
                                        // deleted from the module, but Out and the journal are
                                        // left as they are.
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1 | ОтветНижнийРег.IndexOf("falcon exception") != -1)
                                        {
                                            Kernel.PokasOtvetaUTM(Ответ);
                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            //недостаточно марок
                                            if (Ответ.IndexOf("Необеспеченный расход") != -1 | ОтветНижнийРег.IndexOf("необеспеченный расход") != -1 | Ответ.IndexOf("не найден в системе") != -1)
                                            {
                                                string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE ActWriteOff_reg2 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Unknown reply: manual-check status, Out row
                                                // removed, reply shown and removed.
                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE ActWriteOff_reg2 SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                        string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }

                                                Kernel.PokasOtvetaUTM(Ответ);
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Пересорт на 2 регистре
                        else if (outxml == "Peresort")
                        {
                            // Peresort (write-off side of a regrading): statuses go to
                            // Статус_списание on the row whose Запрос_списание equals ID.
                            if (FunctionList.Check_Exist_Table("Peresort") == true)
                            {
                                //если прошло успешно - ответ должен быть универсальным для регистров в целом
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1)
                                {
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            // The write-off request id is matched against
                                            // Запрос_списание, not ИдентификаторЗапроса as in the
                                            // other journals.
                                            cmd.CommandText = "UPDATE Peresort SET Статус_списание = @result WHERE Запрос_списание = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    if (Ответ.IndexOf("проведен") != -1)
                                    {
                                        // When the write-off is done, the regrading form's
                                        // GeneratePost receives the reply and the request id. No
                                        // status is written in this branch, and the Out row is
                                        // removed after GeneratePost returns.
                                        Пересорт_2_регистр FormPere2 = new Пересорт_2_регистр();
                                        FormPere2.GeneratePost(Ответ, ID);

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };

                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Restricted: shown and removed from the module only; Out
                                        // and Peresort stay unchanged.
                                        if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1 | ОтветНижнийРег.IndexOf("falcon exception") != -1)
                                        {
                                            Kernel.PokasOtvetaUTM(Ответ);
                                            Kernel.DelUTM(Ответ00);
                                        }
                                        else
                                        {
                                            //недостаточно марок
                                            if (Ответ.IndexOf("Необеспеченный расход") != -1 | ОтветНижнийРег.IndexOf("необеспеченный расход") != -1 | Ответ.IndexOf("не найден в системе") != -1)
                                            {
                                                string Результат_журнал = "[ФИНАЛ] Нет на остатках (необеспеченный расход)";

                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE Peresort SET Статус_списание = @result WHERE Запрос_списание = @regId";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                        Kernel.DelUTM(Ответ00);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                lock (Data.БДЛокер)
                                                {
                                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                                    {
                                                        connect.Open();
                                                        SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                        cmd.CommandText = "UPDATE Peresort SET Статус_списание = @result WHERE Запрос_списание = @regId";
                                                        string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";
                                                        cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                        cmd.Parameters.AddWithValue("@regId", ID);
                                                        cmd.ExecuteNonQuery();
                                                        cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                        cmd.Parameters.AddWithValue("@key", ID2);
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }

                                                Kernel.PokasOtvetaUTM(Ответ);
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }

                        //Пересорт на 2 регистре постановка
                        else if (outxml == "Peresort_post")
                        {
                            // Peresort_post (posting side of a regrading) checks for the Peresort
                            // table, not a table of its own name, and writes Статус_постановка
                            // keyed by Запрос_постановка. It only tells acceptance, done and
                            // unknown apart.
                            if (FunctionList.Check_Exist_Table("Peresort") == true)
                            {
                                //если прошло успешно - ответ должен быть универсальным для регистров в целом
                                if (Ответ.IndexOf("Документ успешно принят") != -1 | ОтветНижнийРег.IndexOf("документ успешно принят") != -1)
                                {
                                    string Результат_журнал = "[ОЖИДАЙТЕ] Обрабатывается ЕГАИС...";

                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                            // Waiting status for the posting request; the Out row
                                            // is kept for the final reply.
                                            cmd.CommandText = "UPDATE Peresort SET Статус_постановка = @result WHERE Запрос_постановка = @regId";
                                            cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd.Parameters.AddWithValue("@regId", ID);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    if (Ответ.IndexOf("проведен") != -1)
                                    {
                                        string Результат_журнал = "[ФИНАЛ] Проведен";

                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE Peresort SET Статус_постановка = @result WHERE Запрос_постановка = @regId";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                                Kernel.DelUTM(Ответ00);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE Peresort SET Статус_постановка = @result WHERE Запрос_постановка = @regId";
                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                            }
                                        }

                                        Kernel.PokasOtvetaUTM(Ответ);
                                        Kernel.DelUTM(Ответ00);
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                        //Запрос марок 1 рег
                        else if (outxml == "Zapros_Marok_Table")
                        {
                            // Zapros_Marok_Table (first-register marks request). A reply
                            // containing ReplyRestBCode_v2 carries the marks; the request-limit
                            // answer, restrictions and unknown replies are handled after it.
                            if (FunctionList.Check_Exist_Table("Zapros_Marok_Table") == true)
                            {
                                //если прошло успешно - расковыриваем массив с марками и начинается магия!
                                if (Ответ.IndexOf("ReplyRestBCode_v2") != -1)
                                {
                                    XmlDocument doc2 = new XmlDocument();
                                    doc2.LoadXml(Ответ);
                                    XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                                    ns.AddNamespace("ce", "http://fsrar.ru/WEGAIS/CommonV3");
                                    ns.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
                                    ns.AddNamespace("rst", "http://fsrar.ru/WEGAIS/ReplyRestBCode");
                                    // МаркиМешок builds a text list of marks, one per line, with
                                    // the remaining volume when the reply gives one, while marki
                                    // holds the same data as objects for the Marki inserts.
                                    // Example: mark A with amcvol 5 and mark B without it give "A
                                    // остаток: 5\r\nB\r\n".
                                    string МаркиМешок = "";
                                    List<Отчеты.Марка1го> marki = new List<Отчеты.Марка1го>();
                                    //ам может одна, а может пачка
                                    foreach (XmlNode markNode in doc2.SelectNodes("//ce:amccat", ns))
                                    {
                                        string Значение_марки = markNode.SelectSingleNode("ce:amc", ns).InnerText;
                                        // amcvol is optional: ?. gives null when it is absent, and
                                        // that mark's Остаток is then not set.
                                        string Остаток = markNode.SelectSingleNode("ce:amcvol", ns)?.InnerText;
                                        МаркиМешок = МаркиМешок + Значение_марки;
                                        Отчеты.Марка1го Ispol = new Отчеты.Марка1го();
                                        Ispol.Значение_марки = Значение_марки;

                                        if (Остаток != null)
                                        {
                                            МаркиМешок = МаркиМешок + " остаток: " + Остаток;
                                            Ispol.Остаток = Остаток;
                                        }

                                        marki.Add(Ispol);
                                        МаркиМешок = МаркиМешок + "\r\n";
                                    }

                                    //мы поняли кол-во этих самых марок в нутрях, вставляем список марок в базу
                                    if (МаркиМешок == "")
                                    {
                                        //если марок нет - то очень может быть с проблема А записи 1 регистра и 3 регистра
                                        lock (Data.БДЛокер)
                                        {
                                            // No marks in the reply: the certificate and alcohol
                                            // code are read back, and SpravkaB decides the status.
                                            // A certificate already known as piece-registered
                                            // points to a mismatch between the first and third
                                            // registers and is logged in Reg3_error; otherwise the
                                            // status says the product may be volume-sorted.
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd4 = new SQLiteCommand();
                                                cmd4.Connection = connect;
                                                //чето с базой
                                                cmd4.CommandText = "SELECT Справка2,Алкокод FROM Zapros_Marok_Table WHERE ИдентификаторЗапроса = @regId";
                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                string Спр2 = "";
                                                string Алкокод = "";
                                                using (SQLiteDataReader sql67 = cmd4.ExecuteReader())
                                                {
                                                    if (sql67.Read())
                                                    {
                                                        Спр2 = sql67.GetString(0);
                                                        Алкокод = sql67.GetString(1);
                                                    }

                                                    sql67.Close();
                                                }

                                                // Trig becomes true on the first SpravkaB row with
                                                // Поштучная '1' for this certificate, and the loop
                                                // stops after that row, so this is only an existence
                                                // test.
                                                bool Trig = false;

                                                cmd4.CommandText = "SELECT * FROM SpravkaB WHERE Поштучная='1' AND Справка=@spravka";
                                                cmd4.Parameters.AddWithValue("@spravka", Спр2);
                                                SQLiteDataReader myreader4 = cmd4.ExecuteReader();

                                                while (myreader4.Read())
                                                {
                                                    string Спр3 = myreader4.GetString(1);
                                                    Trig = true;
                                                    break;
                                                }

                                                myreader4.Close();

                                                if (Trig == true)
                                                {
                                                    string Результат_журнал = "[ФИНАЛ] Расхождение марок 1го и 3го регистров!";
                                                    cmd4.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                    cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                    cmd4.Parameters.AddWithValue("@regId", ID);
                                                    cmd4.ExecuteNonQuery();
                                                    // Reg3_error keeps the alcohol code, certificate and
                                                    // full reply under the operation name of the marks
                                                    // request.
                                                    cmd4.CommandText = "INSERT INTO Reg3_error (алкокод, справка2,xml,операция) VALUES (@алкокод, @справка2,@xml,@операция)";
                                                    cmd4.Parameters.AddWithValue("@алкокод", Алкокод);
                                                    cmd4.Parameters.AddWithValue("@справка2", Спр2);
                                                    cmd4.Parameters.AddWithValue("@xml", Ответ);
                                                    cmd4.Parameters.AddWithValue("@операция", "Запрос марок");
                                                    cmd4.ExecuteNonQuery();
                                                }
                                                else
                                                {
                                                    // The status tells the user to run the direct
                                                    // transfer from the first register to find the
                                                    // certificate type, then request the marks again.
                                                    string Результат_журнал = "[ФИНАЛ] Нет марок: это может быть объемно-сортовая позиция или расхождение 1го и 3го регистра! Выполните перенос в лоб с 1го регистра для определения типа справки2 и повторите запрос марок";
                                                    cmd4.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                    cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                    cmd4.Parameters.AddWithValue("@regId", ID);
                                                    cmd4.ExecuteNonQuery();
                                                }

                                                // The Out row is deleted in both sub-cases, and the
                                                // module reply is removed after the lock is
                                                // released.
                                                cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd4.Parameters.AddWithValue("@key", ID2);
                                                cmd4.ExecuteNonQuery();

                                            }
                                        }
                                    }
                                    else
                                    {
                                        //если марки есть
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd4 = new SQLiteCommand();
                                                cmd4.Connection = connect;
                                                //чето с базой
                                                cmd4.CommandText = "SELECT Справка2,Алкокод FROM Zapros_Marok_Table WHERE ИдентификаторЗапроса = @regId";
                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                string Спр2 = "";
                                                string Алкокод = "";
                                                using (SQLiteDataReader sql67 = cmd4.ExecuteReader())
                                                {
                                                    if (sql67.Read())
                                                    {
                                                        Спр2 = sql67.GetString(0);
                                                        Алкокод = sql67.GetString(1);
                                                    }

                                                    sql67.Close();
                                                }

                                                bool Trig = false;

                                                cmd4.CommandText = "SELECT * FROM SpravkaB WHERE Поштучная='1' AND Справка=@spravka";
                                                cmd4.Parameters.AddWithValue("@spravka", Спр2);
                                                SQLiteDataReader myreader4 = cmd4.ExecuteReader();

                                                while (myreader4.Read())
                                                {
                                                    string Спр3 = myreader4.GetString(1);
                                                    Trig = true;
                                                    break;
                                                }

                                                myreader4.Close();

                                                // A reply with marks makes the code record the
                                                // certificate as piece-registered in SpravkaB,
                                                // unless a row with Поштучная '1' exists already.
                                                if (Trig == false)
                                                {
                                                    cmd4.CommandText = "INSERT INTO SpravkaB (Справка, Поштучная, ОбъемноСортовая) VALUES (@Справка, @Поштучная, @ОбъемноСортовая)";
                                                    cmd4.Parameters.AddWithValue("@Справка", Спр2);
                                                    cmd4.Parameters.AddWithValue("@Поштучная", "1");
                                                    cmd4.Parameters.AddWithValue("@ОбъемноСортовая", "0");
                                                    cmd4.ExecuteNonQuery();
                                                }

                                                //теперь пишем марки в базу!
                                                string Результат_журнал = "[ФИНАЛ] Марки получены";
                                                // The text list of marks is stored on the request
                                                // row together with the final status.
                                                cmd4.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result,Марки=@Марки WHERE ИдентификаторЗапроса = @regId";
                                                cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd4.Parameters.AddWithValue("@Марки", МаркиМешок);
                                                cmd4.Parameters.AddWithValue("@regId", ID);
                                                cmd4.ExecuteNonQuery();
                                                //очищаем марки в случае повторного запроса если они есть
                                                cmd4.CommandText = "SELECT COUNT(*) FROM Marki WHERE алкокод = @алкокод AND справка2 = @справка2";
                                                // From here the parameters are cleared before each
                                                // command, so only the ones named in its SQL are
                                                // bound.
                                                cmd4.Parameters.Clear();
                                                cmd4.Parameters.AddWithValue("@алкокод", Алкокод);
                                                cmd4.Parameters.AddWithValue("@справка2", Спр2);
                                                // Marks already stored for this alcohol code and
                                                // certificate are deleted first, so a repeated
                                                // request replaces the list instead of adding
                                                // duplicates; the COUNT only decides whether the
                                                // DELETE runs.
                                                if (Convert.ToInt32(cmd4.ExecuteScalar()) > 0)
                                                {
                                                    cmd4.CommandText = "DELETE FROM Marki WHERE алкокод = @алкокод AND справка2 = @справка2";
                                                    cmd4.Parameters.Clear();
                                                    cmd4.Parameters.AddWithValue("@алкокод", Алкокод);
                                                    cmd4.Parameters.AddWithValue("@справка2", Спр2);
                                                    cmd4.ExecuteNonQuery();
                                                }

                                                //Добавляем в базу, цикл для пачки
                                                for (int t = 0, loopTo = marki.Count - 1; t <= loopTo; t++)
                                                {
                                                    // One INSERT per parsed mark, each with списано "0".
                                                    // The list is not empty in this branch, because
                                                    // МаркиМешок gained text for every parsed mark.
                                                    cmd4.CommandText = "INSERT INTO Marki (алкокод, справка2,марка,остаток,списано) VALUES (@алкокод, @справка2,@марка,@остаток,@списано)";
                                                    cmd4.Parameters.Clear();
                                                    cmd4.Parameters.AddWithValue("@алкокод", Алкокод);
                                                    cmd4.Parameters.AddWithValue("@справка2", Спр2);
                                                    cmd4.Parameters.AddWithValue("@марка", marki[t].Значение_марки);
                                                    cmd4.Parameters.AddWithValue("@остаток", marki[t].Остаток);
                                                    cmd4.Parameters.AddWithValue("@списано", "0");
                                                    cmd4.ExecuteNonQuery();
                                                }

                                                // The last mark's parameters are still attached; the
                                                // DELETE binds @key by name.
                                                cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd4.Parameters.AddWithValue("@key", ID2);
                                                cmd4.ExecuteNonQuery();
                                            }
                                        }
                                    }

                                    // The reply is removed from the module once, after either
                                    // sub-case.
                                    Kernel.DelUTM(Ответ00);
                                }
                                else if (Ответ.IndexOf("не чаще 1-го раза в") != -1)
                                {
                                    // Request limit ("не чаще 1-го раза в", no more than once per
                                    // period): the final status asks the user to reset the
                                    // document and request again after the limit, and the Out row
                                    // is deleted.
                                    lock (Data.БДЛокер)
                                    {
                                        using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                        {
                                            connect.Open();
                                            SQLiteCommand cmd4 = new SQLiteCommand { Connection = connect };
                                            cmd4.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                            string Результат_журнал = "[ФИНАЛ] Лимит запросов, после окончания сбросьте документ и запросите по новой!";
                                            cmd4.Parameters.AddWithValue("@result", Результат_журнал);
                                            cmd4.Parameters.AddWithValue("@regId", ID);
                                            cmd4.ExecuteNonQuery();
                                            cmd4.CommandText = "DELETE FROM Out WHERE key = @key";
                                            cmd4.Parameters.AddWithValue("@key", ID2);
                                            cmd4.ExecuteNonQuery();
                                        }
                                    }

                                    Kernel.DelUTM(Ответ00);
                                }
                                else
                                {
                                    // Blocked position: as in the single transfer, the certificate
                                    // and alcohol code are copied into Ban with the ticket text
                                    // and the reply, under the operation name of the marks
                                    // request.
                                    if (Ответ.IndexOf("ограничена") != -1 | Ответ.IndexOf("нелегальном") != -1 | Ответ.IndexOf("Falcon Exception") != -1)
                                    {
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand();
                                                cmd.Connection = connect;
                                                cmd.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Позиция заблокирована!";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                // Certificate and alcohol code are read by request
                                                // id; if no row matches, Ban gets empty values.
                                                cmd.CommandText = "SELECT Справка2,Алкокод FROM Zapros_Marok_Table WHERE ИдентификаторЗапроса = @regId";
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                string Спр2 = ""; string Алкокод = "";
                                                using (SQLiteDataReader sqlerw = cmd.ExecuteReader()) if (sqlerw.Read()) { Спр2 = sqlerw.GetString(0); Алкокод = sqlerw.GetString(1); }
                                                string Текст = "";
                                                if (Тикет.XML_является_тикетом(Ответ) == true) { Текст = Текст + Тикет.Получить_текст_тикета(Ответ); }
                                                cmd.CommandText = "INSERT INTO Ban (алкокод, справка2, комментарий,xml,операция) VALUES (@алкокод, @справка2, @комментарий,@xml,@операция)";
                                                cmd.Parameters.AddWithValue("@алкокод", Алкокод);
                                                cmd.Parameters.AddWithValue("@справка2", Спр2);
                                                cmd.Parameters.AddWithValue("@комментарий", Текст);
                                                cmd.Parameters.AddWithValue("@xml", Ответ);
                                                cmd.Parameters.AddWithValue("@операция", "Запрос марок");
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                            }
                                        }

                                        Kernel.PokasOtvetaUTM(Ответ);
                                        Kernel.DelUTM(Ответ00);
                                    }
                                    else
                                    {
                                        // Unknown reply: manual-check status, Out row removed,
                                        // reply shown and removed.
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                connect.Open();
                                                SQLiteCommand cmd = new SQLiteCommand { Connection = connect };
                                                cmd.CommandText = "UPDATE Zapros_Marok_Table SET Статус = @result WHERE ИдентификаторЗапроса = @regId";
                                                string Результат_журнал = "[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!";
                                                cmd.Parameters.AddWithValue("@result", Результат_журнал);
                                                cmd.Parameters.AddWithValue("@regId", ID);
                                                cmd.ExecuteNonQuery();
                                                cmd.CommandText = "DELETE FROM Out WHERE key = @key";
                                                cmd.Parameters.AddWithValue("@key", ID2);
                                                cmd.ExecuteNonQuery();
                                            }
                                        }

                                        Kernel.PokasOtvetaUTM(Ответ);
                                        Kernel.DelUTM(Ответ00);
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE key = @key" };
                                        cmd3.Parameters.AddWithValue("@key", ID2);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(Ответ00);
                            }
                        }
                    }
                }

                // Second loop: replies without replyId cannot be matched by key, so they are
                // matched by URL content to an Out row whose registrator is the stored request
                // name. Only two URL kinds are recognised; any other reply without replyId stays
                // on the module.
                foreach (XmlNode node in doc.SelectNodes("//url[not(@replyId)]"))
                {
                    string url_адресс = node.InnerText;
                    string Запрос = "";

                    // "ReplyRests_v2" is tested first, so it wins for a URL that contains both
                    // substrings. Example: a URL with ReplyRests_v2 maps to the request
                    // "ReplyRests", and one with ReplyRests_Mini maps to "QueryRests_Mini".
                    if (url_адресс.IndexOf("ReplyRests_v2") != -1)
                    {
                        Запрос = "ReplyRests";
                    }
                    else if (url_адресс.IndexOf("ReplyRests_Mini") != -1)
                    {
                        Запрос = "QueryRests_Mini";
                    }

                    // ID is not reset here, as nothing in this loop reads it.
                    if (Запрос != "")
                    {
                        RowID = "";
                        outxml = "";
                        bodyxml = "";
                        keyxml = "";

                        lock (Data.БДЛокер)
                        {
                            using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                            {
                                connect.Open();
                                // The first Out row with that registrator is taken, so several
                                // pending requests of the same kind are answered one per reply.
                                // Without ORDER BY, SQL does not define which row comes first.
                                SQLiteCommand myCommand01 = new SQLiteCommand { CommandText = "SELECT * FROM Out WHERE registrator = @registrator", Connection = connect };
                                myCommand01.Parameters.AddWithValue("@registrator", Запрос);
                                using (SQLiteDataReader DataReader01 = myCommand01.ExecuteReader())
                                //если найден только один необратботанный запуск - выполняем его
                                if (DataReader01.Read())
                                {
                                    int ID3 = DataReader01.GetInt32(0);
                                    RowID = ID3.ToString();
                                    outxml = DataReader01.GetString(1);
                                    bodyxml = DataReader01.GetString(2);
                                    keyxml = DataReader01.GetString(3);
                                }
                            }
                        }

                        // With no such row the reply stays on the module and appears again in the
                        // next list.
                        if (RowID != "")
                        {
                            // A failed fetch leaves both the Out row and the reply for the next
                            // pass, as in the first loop.
                            string Ответ = Kernel.SendRequest(url_адресс, true);
                            if (Ответ == "") continue;
                            string ОтветНижнийРег = Ответ.ToLower();
                            if (outxml == "ReplyRests")
                            {
                                Остатки1гоРегистра Ost1 = new Остатки1гоРегистра();
                                Ost1.load_XML(Ответ, bodyxml, keyxml, true);

                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        // Deletion is by the row id read above, not by key, so
                                        // exactly that one Out row is removed.
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE id = @id" };
                                        cmd3.Parameters.AddWithValue("@id", RowID);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(url_адресс);
                            }
                            else if (outxml == "QueryRests_Mini")
                            {
                                // Short stock reply: loaded with load_short_XML, then the same
                                // cleanup by id.
                                var Ost1 = new Egais_Master.Остатки1гоРегистра();
                                Ost1.load_short_XML(Ответ, bodyxml, keyxml, true);

                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection connect = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        connect.Open();
                                        SQLiteCommand cmd3 = new SQLiteCommand { Connection = connect, CommandText = "DELETE FROM Out WHERE id = @id" };
                                        cmd3.Parameters.AddWithValue("@id", RowID);
                                        cmd3.ExecuteNonQuery();
                                    }
                                }

                                Kernel.DelUTM(url_адресс);
                            }
                        }
                    }
                }

                // Here the timer restarts when both loops finish normally. The timer stays
                // stopped for as long as a pass runs, however long the HTTP calls take.
                this.Invoke((MethodInvoker)delegate
                {
                    //Обработка закончена UI обновлен, запуск таймера
                    timer1.Start();
                });


            });
            // запуск потока
            newThread.IsBackground = true;
            // IsBackground is set before Start, so a pass still running when the application exits
            // does not keep the process alive.
            newThread.Start();

        }

        /// <summary>
        /// Opens blind acceptance of waybills after the connection check. Format errors in its
        /// replies come back through Error_format in the NoAnswerTTN_Hide_Table branch of
        /// timer1_Tick.
        /// </summary>
        private void labelПриемкаТТН_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Слепая_Приемка_ТТН FormChecnTTN = new Слепая_Приемка_ТТН();
            FormChecnTTN.Show(this);
            lock_interface();
        }
        /// <summary>
        /// Opens re-sending of waybills after the connection check and locks the menu.
        /// </summary>
        private void labelПереотправкаТТН_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Переотправка_ТТН FormPereotpravkaTtn = new Переотправка_ТТН();
            FormPereotpravkaTtn.Show(this);
            lock_interface();
        }
        /// <summary>
        /// Opens second-register stock after the connection check. ReplyRestsShop and
        /// QueryRestsShop_Mini replies are applied by timer1_Tick through a separate instance of
        /// the same class.
        /// </summary>
        private void labelОстатки2го_регистра_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Остатки2гоРегистра FormOstatki2reg = new Остатки2гоРегистра();
            FormOstatki2reg.Show(this);
            lock_interface();
        }
        /// <summary>
        /// Opens the group transfer from the first register (the label's text), shown under the
        /// negative second-register heading, after the connection check.
        /// </summary>
        private void labelГашениеОтрицательных2гоРегистра_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Гашение_отрицательных_2го_регистра FormGash = new Гашение_отрицательных_2го_регистра();
            FormGash.Show(this);
            lock_interface();
        }


        /// <summary>
        /// Empty: label5 is wired to it in the designer but created hidden, so no click reaches it
        /// while Visible stays false.
        /// </summary>
        private void label5_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens utilities and reports after the connection check.
        /// </summary>
        private void labelУтилиты_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Утилиты FormUtility = new Утилиты();
            FormUtility.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens the first-register marks request. timer1_Tick applies replies whose Out row has
        /// outxml "Zapros_Marok_Table".
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Запрос_марок_1_рег FormMAP = new Запрос_марок_1_рег();
            FormMAP.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens Проверка_фильтра_УТМ (label text: check in the module) after the connection check.
        /// </summary>
        private void labelПересорт_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }
            Проверка_фильтра_УТМ FormS4 = new Проверка_фильтра_УТМ();
            FormS4.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens the first-register write-off form; replies with outxml "ActWriteOff_reg1" are
        /// handled in timer1_Tick.
        /// </summary>
        private void labelСписаниеРег1_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Списание_1_рег FormS1 = new Списание_1_рег();
            FormS1.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens the second-register write-off form; replies with outxml "ActWriteOff_reg2" are
        /// handled in timer1_Tick.
        /// </summary>
        private void labelСписаниеРег2_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Списание_2_рег FormS2 = new Списание_2_рег();
            FormS2.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens Загрузка_марок_из_файла, which loads marks from a file, after the connection
        /// check.
        /// </summary>
        private void labelЗагрузитьИз1С_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Загрузка_марок_из_файла FormLoad1C = new Загрузка_марок_из_файла();
            FormLoad1C.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens the reference editors (label text: open editors) after the connection check.
        /// </summary>
        private void label2_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Справочники_интерфейс FormSpravochniki = new Справочники_интерфейс();
            FormSpravochniki.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens unbinding of marks; replies with outxml "ActUnFixBarCode" are handled in
        /// timer1_Tick.
        /// </summary>
        private void labelОтвязкаМарок_Click(object sender, EventArgs e)
        {
            if (Data.ФСРАР_айди == "0")
            {
                MessageBox.Show("Для выполнения операции необходимо соединение с УТМ");
                return;
            }

            Отвязка_марок FormOtvyazka = new Отвязка_марок();
            FormOtvyazka.Show(this);
            lock_interface();
        }

        /// <summary>
        /// Opens help and contacts with no connection check and no lock, so the menu stays usable
        /// while that form is open.
        /// </summary>
        private void labelКонтактыИСправка_Click(object sender, EventArgs e)
        {
            var FormN = new Egais_Master.Прочее.Справка_и_контакты();
            FormN.Show(this);
        }

        /// <summary>
        /// Opens strong piece-alcohol scanning for inventory. It locks the menu but, unlike most
        /// feature handlers, skips the connection check.
        /// </summary>
        private void labelИнвентКрепШТ_Click(object sender, EventArgs e)
        {
            Крепкий_штучный_сканирование FormInvent = new Крепкий_штучный_сканирование();
            FormInvent.Show(this);
            lock_interface();
        }
    }
}
