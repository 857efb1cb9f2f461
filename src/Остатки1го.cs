/*
 * Turns a stock-rests reply XML into a list of Позиция1гоРегистра and then annotates and filters
 * that list against several SQLite tables. Загрузить_из_БД reads the reply and its request data
 * from the Documents row and passes the XML to Загрузить_из_XML. That method picks a namespace set
 * for the schema version, reads the rests date and builds one position per StockPosition element.
 * The Произвести_определение_ methods each take Data.БДЛокер, open their own connection and set
 * flags or stamp lists on positions by справка2 or by the pair (алкокод, справка2). The Удалить_
 * methods remove positions by those marks, so the marking calls must come first.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Xml;
using static Egais_Master.Отчеты;

namespace Egais_Master
{
    internal class Остатки1го
    {
        /// <summary>
        /// Filled only by Загрузить_из_БД from the first Documents row with the requested name,
        /// together with the three fields below.
        /// </summary>
        public string бд_дата_запроса = "";
        public string бд_исходящий_XML = "";
        public string бд_ключ_запроса = "";
        public string бд_входящий_XML = "";

        /// <summary>
        /// Date part of RestsDate, up to the first '|'. The field below keeps the full text,
        /// including any tail after the bar.
        /// </summary>
        public string входящая_дата = "";
        public string входящая_дата_с_учетом_коротких = "";

        /// <summary>
        /// Filled by Загрузить_из_XML, annotated in place by the Произвести_определение_ methods,
        /// and shrunk or replaced by the Удалить_ and Раскрыть methods.
        /// </summary>
        public List<Позиция1гоРегистра> позиции_1го_рег = new List<Позиция1гоРегистра>();

        /// <summary>
        /// Set to true by Загрузить_из_XML and never set back to false there; both stay false for
        /// the default v2 layout.
        /// </summary>
        public bool Это_остатки_v3;
        public bool Это_остатки_v1;

        public void Загрузить_из_XML(string XML = "")
        {
            // An empty argument falls back to the stored reply, so Загрузить_из_БД can call this
            // method with "".
            if (string.IsNullOrEmpty(XML))
            {
                XML = бд_входящий_XML;
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(XML);
            // v2 is the default. The raw-text checks below only match documents that use the "ns"
            // prefix. v3 is tested first, and the v1 test includes the closing '>', so
            // "<ns:ReplyRests_v2" does not match it.
            var nsManager = GetNamespaceManager_v2(xmlDoc);
            if (XML.IndexOf("ns:ReplyRests_v3") != -1)
            {
                nsManager = GetNamespaceManager_v3(xmlDoc);
                Это_остатки_v3 = true;
            }
            else if (XML.IndexOf("<ns:ReplyRests>") != -1)
            {
                nsManager = GetNamespaceManager_v1(xmlDoc);
                Это_остатки_v1 = true;
            }

            // A missing RestsDate gives "" in both date fields. Split on "" returns a single empty
            // string, so indexing [0] is still valid.
            входящая_дата_с_учетом_коротких = xmlDoc.SelectSingleNode("//rst:RestsDate", nsManager)?.InnerText ?? "";
            // Example: "A|B" gives "A", and text without a bar is kept whole.
            входящая_дата = входящая_дата_с_учетом_коротких.Split('|')[0];

            // Each call appends to позиции_1го_рег without clearing it first.
            foreach (XmlNode node in xmlDoc.SelectNodes("//rst:StockPosition", nsManager))
            {
                // Local helper bound to the current node and namespace manager. A missing element
                // yields "" rather than null.
                string GetText(string xpath)
                {
                    return node.SelectSingleNode(xpath, nsManager)?.InnerText ?? "";
                }
                double количество = Convert.ToDouble(GetText("rst:Quantity").Replace(".", Data.Символ_разделитель_числа));
                string справка1 = "";
                // v1 replies name the two references InformARegId and InformBRegId. v2 and v3 use
                // InformF1RegId and InformF2RegId, and both end up in the same справка1 and
                // справка2 slots.
                if (Это_остатки_v1)
                {
                    справка1 = GetText("rst:InformARegId");
                }
                else
                {
                    справка1 = GetText("rst:InformF1RegId");
                }
                string справка2 = "";
                if (Это_остатки_v1)
                {
                    справка2 = GetText("rst:InformBRegId");
                }
                else
                {
                    справка2 = GetText("rst:InformF2RegId");
                }
                string название = GetText("rst:Product/pref:FullName");
                string алкокод = GetText("rst:Product/pref:AlcCode");
                string крепость = GetText("rst:Product/pref:AlcVolume");
                string кодвидапродукции = GetText("rst:Product/pref:ProductVCode");
                // The wildcard accepts any child element under Producer, so the short name is
                // found whatever element type wraps the producer.
                string производитель = GetText("rst:Product/pref:Producer/*/oref:ShortName");
                string Емкость = "-";
                string единица = "";
                // The unit is decided by a substring search over the whole serialized position,
                // not by an element lookup. v1 tests for "Capacity" and later versions for
                // "Packed", so either word appearing anywhere in the node gives "шт".
                if (Это_остатки_v1)
                {
                    единица = node.OuterXml.Contains("Capacity") ? "шт" : "дкл";
                }
                else
                {
                    единица = node.OuterXml.Contains("Packed") ? "шт" : "дкл";
                }
                // Capacity is read only for piece units; bulk positions keep "-".
                if (единица == "шт")
                {
                    Емкость = GetText("rst:Product/pref:Capacity");
                }
                позиции_1го_рег.Add(new Позиция1гоРегистра(название, количество, единица, алкокод, Емкость, крепость, кодвидапродукции, справка1, справка2, производитель));
            }
        }

        /// <summary>
        /// Parses only as far as RestsDate and returns its full text, including any part after '|'.
        /// It returns "" when the element is absent. No fields, flags or positions are changed.
        /// </summary>
        public string Проверить_дату_в_XML(string XML = "")
        {
            string result = "";
            if (string.IsNullOrEmpty(XML))
            {
                XML = бд_входящий_XML;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(XML);

            // Uses the same version choice as Загрузить_из_XML, so both methods resolve the date
            // node the same way.
            var nsManager = GetNamespaceManager_v2(xmlDoc);
            if (XML.IndexOf("ns:ReplyRests_v3") != -1)
            {
                nsManager = GetNamespaceManager_v3(xmlDoc);
            }
            else if (XML.IndexOf("<ns:ReplyRests>") != -1)
            {
                nsManager = GetNamespaceManager_v1(xmlDoc);
            }

            XmlNode dateNode = xmlDoc.SelectSingleNode("//rst:RestsDate", nsManager);
            if (dateNode != null)
            {
                result = dateNode.InnerText;
            }

            return result;
        }

        /// <summary>
        /// All three managers bind the same four prefixes used in the XPath queries. v1 uses the
        /// unversioned schemas. v3 differs from v2 only in the namespace bound to "rst".
        /// </summary>
        private XmlNamespaceManager GetNamespaceManager_v1(XmlDocument xmlDoc)
        {
            var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("rst", "http://fsrar.ru/WEGAIS/ReplyRests");
            nsManager.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
            nsManager.AddNamespace("pref", "http://fsrar.ru/WEGAIS/ProductRef");
            nsManager.AddNamespace("oref", "http://fsrar.ru/WEGAIS/ClientRef");
            return nsManager;
        }

        private XmlNamespaceManager GetNamespaceManager_v2(XmlDocument xmlDoc)
        {
            var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("rst", "http://fsrar.ru/WEGAIS/ReplyRests_v2");
            nsManager.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
            nsManager.AddNamespace("pref", "http://fsrar.ru/WEGAIS/ProductRef_v2");
            nsManager.AddNamespace("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
            return nsManager;
        }

        private XmlNamespaceManager GetNamespaceManager_v3(XmlDocument xmlDoc)
        {
            var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("rst", "http://fsrar.ru/WEGAIS/ReplyRests_v3");
            nsManager.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
            nsManager.AddNamespace("pref", "http://fsrar.ru/WEGAIS/ProductRef_v2");
            nsManager.AddNamespace("oref", "http://fsrar.ru/WEGAIS/ClientRef_v2");
            return nsManager;
        }

        /// <summary>
        /// Only the first matching row is used. If there is none, the fields and positions stay as
        /// they were; a row with an empty reply is not parsed. Loading runs under Data.БДЛокер, so
        /// the XML parse also happens while the lock is held.
        /// </summary>
        public void Загрузить_из_БД(string название_документа_БД = "ReplyRests")
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection соединение = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    соединение.Open();
                    // The document name is passed as a parameter rather than pasted into the SQL
                    // text.
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT date, outxml, keyxml, xml FROM Documents WHERE name = @name", соединение))
                    {
                        команда.Parameters.AddWithValue("@name", название_документа_БД);
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            if (читатель.Read())
                            {
                                бд_дата_запроса = читатель["date"]?.ToString();
                                бд_исходящий_XML = читатель["outxml"]?.ToString();
                                бд_ключ_запроса = читатель["keyxml"]?.ToString();
                                бд_входящий_XML = читатель["xml"]?.ToString();
                                if (бд_входящий_XML != "")
                                    Загрузить_из_XML("");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts are stored as doubles next to the quantity sums. Example: among positions that
        /// are not Маркированный, two "шт" rows with quantities 3 and 5 and one bulk row with 1.5
        /// give штучные 2, штучные_в_количестве 8, розлив 1 and розлив_в_количестве 1.5.
        /// </summary>
        public Dictionary<string, double> Получить_счетчики()
        {
            Dictionary<string, double> dictionary = new Dictionary<string, double>();
            dictionary["количество_позиций"] = позиции_1го_рег.Count();
            dictionary["количество_пивных_позиций"] = позиции_1го_рег.Count(x => !x.Маркированный);
            dictionary["количество_пивных_позиций_штучные"] = позиции_1го_рег.Count(x => !x.Маркированный && x.Единица == "шт");
            dictionary["количество_пивных_позиций_штучные_в_количестве"] = позиции_1го_рег.Where(x => !x.Маркированный && x.Единица == "шт").Sum(x => x.Количество);
            // Bulk here means any unit other than "шт", so this matches the "дкл" assigned during
            // parsing.
            dictionary["количество_пивных_позиций_розлив"] = позиции_1го_рег.Count(x => !x.Маркированный && x.Единица != "шт");
            dictionary["количество_пивных_позиций_розлив_в_количестве"] = позиции_1го_рег.Where(x => !x.Маркированный && x.Единица != "шт").Sum(x => x.Количество);
            dictionary["количество_крепких_позиций"] = позиции_1го_рег.Count(x => x.Маркированный);
            dictionary["количество_крепких_позиций_в_количестве"] = позиции_1го_рег.Where(x => x.Маркированный).Sum(x => x.Количество);
            return dictionary;
        }

        /// <summary>
        /// Concatenating the doubles formats them with the current culture, so fractional bulk
        /// totals show that culture's decimal separator.
        /// </summary>
        public string Получить_счетчики_текстом()
        {
            Dictionary<string, double> счетчики = Получить_счетчики();
            return "Всего позиций: " + счетчики["количество_позиций"] + " = " +
                   "\tпивных: " + счетчики["количество_пивных_позиций"] + " + " + "\tкрепких: "+ счетчики["количество_крепких_позиций"] +
                   "\n" +
                   "Крепких шт: " + счетчики["количество_крепких_позиций"] + " позиции в кол-ве " + счетчики["количество_крепких_позиций_в_количестве"] + " шт." +
                   "\n" +
                   "Пиво шт: " + счетчики["количество_пивных_позиций_штучные"] + " позиции в кол-ве " + счетчики["количество_пивных_позиций_штучные_в_количестве"] + " шт. " +
                   "\tПиво розлив: " + счетчики["количество_пивных_позиций_розлив"] + " позиции " + счетчики["количество_пивных_позиций_розлив_в_количестве"] + " дкл.";
        }

        /// <summary>
        /// Loads the whole Ban table into memory and then matches each position by (алкокод,
        /// справка2). A matched position is marked Да. An unmatched one keeps whatever value it
        /// had, because nothing here sets Нет.
        /// </summary>
        public void Произвести_определение_заблокированных(bool Подгрузить_комментарий_блокировки = false)
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection соединение = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    соединение.Open();
                    Dictionary<(string, string), string> блокированные_сочетания = new Dictionary<(string, string), string>();
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT * FROM Ban", соединение))
                    {
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            while (читатель.Read())
                            {
                                string алкокод = читатель["алкокод"].ToString();
                                string справка2 = читатель["справка2"].ToString();
                                // The comment column is read only on request; otherwise null is
                                // stored. If Ban holds duplicate pairs, the last row read wins.
                                string комментарий_блока = Подгрузить_комментарий_блокировки ? читатель["комментарий"].ToString() : null;
                                блокированные_сочетания[(алкокод, справка2)] = комментарий_блока;
                            }
                        }
                    }
                    foreach (Позиция1гоРегистра позиция in позиции_1го_рег)
                    {
                        string комментарий_блокировки;
                        if (блокированные_сочетания.TryGetValue((позиция.Алкокод, позиция.Справка2), out комментарий_блокировки))
                        {
                            позиция.Заблокирована = Перечисления_ошибок.Позиция_заблокирована.Да;
                            if (Подгрузить_комментарий_блокировки)
                            {
                                позиция.КомментарийБлокировки = комментарий_блокировки;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks positions whose (алкокод, справка2) pair appears in Reg3_error. Unmatched
        /// positions are left untouched, and the set ignores duplicate rows.
        /// </summary>
        public void Произвести_определение_расхождения1го3го()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection соединение = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    соединение.Open();
                    HashSet<(string, string)> расхождения = new HashSet<(string, string)>();
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT алкокод, справка2 FROM Reg3_error", соединение))
                    {
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            while (читатель.Read())
                            {
                                string алкокод = читатель["алкокод"].ToString();
                                string справка2 = читатель["справка2"].ToString();
                                расхождения.Add((алкокод, справка2));
                            }
                        }
                    }
                    foreach (Позиция1гоРегистра позиция in позиции_1го_рег)
                    {
                        if (расхождения.Contains((позиция.Алкокод, позиция.Справка2)))
                        {
                            позиция.Расхождение1го3го = Перечисления_ошибок.Позиция_в_расхождении_марок.Да;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads two sets of справка values and tags positions by справка2. A value present in both
        /// sets is tagged Да because the volume-sort check runs first. A value in neither set
        /// leaves ОбъемноСортовая unchanged.
        /// </summary>
        public void Произвести_определение_объемно_сортовых_и_штучных()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection соединение = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    соединение.Open();
                    HashSet<string> справка_объемноСортовая = new HashSet<string>();
                    HashSet<string> справка_поштучная = new HashSet<string>();
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT Справка FROM SpravkaB WHERE ОбъемноСортовая='1'", соединение))
                    {
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            while (читатель.Read())
                            {
                                справка_объемноСортовая.Add(читатель.GetString(0));
                            }
                        }
                    }
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT Справка FROM SpravkaB WHERE Поштучная='1'", соединение))
                    {
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            while (читатель.Read())
                            {
                                справка_поштучная.Add(читатель.GetString(0));
                            }
                        }
                    }
                    foreach (Позиция1гоРегистра позиция in позиции_1го_рег)
                    {
                        if (справка_объемноСортовая.Contains(позиция.Справка2))
                        {
                            позиция.ОбъемноСортовая = Перечисления_ошибок.Позиция_объемно_сортовая.Да;
                        }
                        else if (справка_поштучная.Contains(позиция.Справка2))
                        {
                            позиция.ОбъемноСортовая = Перечисления_ошибок.Позиция_объемно_сортовая.Нет;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups stamps that are not written off by справка2. Each matching position receives the
        /// grouped list itself, so positions with the same справка2 share one list object.
        /// Positions without a match keep their current Марки.
        /// </summary>
        public void Произвести_определение_марок()
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection соединение = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    соединение.Open();
                    Dictionary<string, List<Марка1го>> марки_по_справкам = new Dictionary<string, List<Марка1го>>();
                    using (SQLiteCommand команда = new SQLiteCommand("SELECT справка2, марка, остаток FROM Marki WHERE списано='0'", соединение))
                    {
                        using (SQLiteDataReader читатель = команда.ExecuteReader())
                        {
                            while (читатель.Read())
                            {
                                string справка2 = читатель["справка2"].ToString();
                                string марка = читатель["марка"].ToString();
                                string остаток = читатель["остаток"].ToString() ?? "";
                                var новая_марка = new Марка1го(марка, остаток);
                                if (!марки_по_справкам.ContainsKey(справка2))
                                {
                                    марки_по_справкам[справка2] = new List<Марка1го>();
                                }
                                марки_по_справкам[справка2].Add(новая_марка);
                            }
                        }
                    }
                    foreach (Позиция1гоРегистра позиция in позиции_1го_рег)
                    {
                        List<Марка1го> найденные_марки;
                        if (марки_по_справкам.TryGetValue(позиция.Справка2, out найденные_марки))
                        {
                            позиция.Марки = найденные_марки;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the list with one position per stamp, each with quantity 1. Example: a position
        /// holding 3 stamps becomes 3 copies, each holding one of those stamps. A position with no
        /// stamps is carried over as the same object, quantity unchanged. This only has effect
        /// after Произвести_определение_марок has filled Марки.
        /// </summary>
        public void Раскрыть_марки_на_отдельные_позиции()
        {
            List<Позиция1гоРегистра> разложенные = new List<Позиция1гоРегистра>();
            for (int i = 0; i < позиции_1го_рег.Count; i++)
            {
                if (позиции_1го_рег[i].Марки.Count == 0) разложенные.Add(позиции_1го_рег[i]);
                else
                {
                    for (int m = 0; m < позиции_1го_рег[i].Марки.Count; m++)
                    {
                        // The copy constructor gives the copy a list of its own, and each copy's
                        // list is cleared and refilled with one stamp. If the copy shared the
                        // original's list, Clear would also empty the source while m is still
                        // indexing into it.
                        var новая_позиция1го = new Позиция1гоРегистра(позиции_1го_рег[i]);
                        новая_позиция1го.Количество = 1;
                        новая_позиция1го.Марки.Clear();
                        новая_позиция1го.Марки.Add(позиции_1го_рег[i].Марки[m]);
                        разложенные.Add(новая_позиция1го);
                    }
                }
            }
            // The old list is dropped and the field now points at the new one.
            позиции_1го_рег = разложенные;
        }

        /// <summary>
        /// RemoveAll returns how many positions were removed, which each Удалить_ method passes
        /// back to the caller.
        /// </summary>
        public int Удалить_не_маркированные()
        {
            return позиции_1го_рег.RemoveAll(x => !x.Маркированный);
        }

        public int Удалить_заблокированные()
        {
            // When Data.Включено_игнорирование_забаненных is on, banned positions stay in the list
            // and the method reports 0.
            if (!Data.Включено_игнорирование_забаненных)
            {
                return позиции_1го_рег.RemoveAll(x => x.Заблокирована == Перечисления_ошибок.Позиция_заблокирована.Да);
            }
            return 0;
        }

        public int Удалить_расхождения1го3го()
        {
            return позиции_1го_рег.RemoveAll(x => x.Расхождение1го3го == Перечисления_ошибок.Позиция_в_расхождении_марок.Да);
        }

        public int Удалить_объемно_сортовые()
        {
            return позиции_1го_рег.RemoveAll(x => x.ОбъемноСортовая == Перечисления_ошибок.Позиция_объемно_сортовая.Да);
        }

        /// <summary>
        /// Нет is assigned only by Произвести_определение_объемно_сортовых_и_штучных for справка
        /// values in the piece set alone. Positions it never tagged are not removed.
        /// </summary>
        public int Удалить_поштучные()
        {
            return позиции_1го_рег.RemoveAll(x => x.ОбъемноСортовая == Перечисления_ошибок.Позиция_объемно_сортовая.Нет);
        }

        public int Удалить_без_марок()
        {
            return позиции_1го_рег.RemoveAll(x => x.Марки.Count == 0);
        }

        /// <summary>
        /// Compares a double quantity with an integer stamp count exactly. A quantity of 2 with 2
        /// stamps is removed, but 2.5 never matches any count.
        /// </summary>
        public int Удалить_количество_марок_равное_количеству()
        {
            return позиции_1го_рег.RemoveAll(x => x.Количество == x.Марки.Count);
        }
    } //класс
}
//пространство
