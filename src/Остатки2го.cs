/*
 * Builds an in-memory list of shop-register stock positions from a stored XML reply, then counts
 * and filters that list. Загрузить_из_БД reads the row for a document name from the SQLite
 * Documents table under Data.БДЛокер. If the reply is non-empty, it passes it to Загрузить_из_XML,
 * which appends one Позиция2гоРегистра per ShopPosition node; each new position classifies itself
 * as marked or unmarked from Data's code lists. Произвести_определение_заблокированных then flags
 * positions whose alcocode is in the Ban table. The Удалить_ methods prune the list in place, and
 * Получить_счетчики summarizes whatever remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data.SQLite;
using static Egais_Master.Перечисления_ошибок;
using System.Windows.Forms;
using static Egais_Master.Отчеты;
using System.Net.Mail;
using System.Data.SqlTypes;

namespace Egais_Master
{
    class Остатки2го
    {
        /// <summary>
        /// Загрузить_из_XML appends without clearing, so loading twice leaves every position in the
        /// list twice.
        /// </summary>
        public List<Позиция2гоРегистра> позиции_2го_рег = new List<Позиция2гоРегистра>();
        public string бд_дата_запроса = "";
        public string бд_исходящий_XML = "";
        public string бд_ключ_запроса = "";

        /// <summary>
        /// The raw reply from the database, parsed by Загрузить_из_XML when no argument is passed.
        /// </summary>
        public string бд_входящий_XML = "";
        public string входящая_дата = "";
        /// <summary>
        /// The full RestsDate text; входящая_дата keeps only the part before the first '|', so
        /// "A|B" gives "A", and text without '|' is kept whole.
        /// </summary>
        public string входящая_дата_с_учетом_коротких = "";
        public void Загрузить_из_XML(string XML = "")
        {
            // An empty argument means the stored database reply is parsed instead.
            if(XML == "")
            {
                XML = бд_входящий_XML;
            }

            XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(XML);

                    var nsManager = GetNamespaceManager(xmlDoc);

                    // The reply must contain an rst:RestsDate node; otherwise dateNode is null and
                    // reading InnerText throws before any position is added.
                    var dateNode = xmlDoc.SelectSingleNode("//rst:RestsDate", nsManager);
                    входящая_дата_с_учетом_коротких = dateNode.InnerText;
                    входящая_дата = входящая_дата_с_учетом_коротких.Split('|')[0];

                    var positionNodes = xmlDoc.SelectNodes("//rst:ShopPosition", nsManager);
                    foreach (XmlNode node in positionNodes)
                    {
                        // Quantity text gets "." swapped for the configured separator, so "12.5"
                        // becomes "12,5" and parses as 12.5 under a comma culture. A missing
                        // Quantity node makes Replace run on null and throw.
                        double Количество = Convert.ToDouble((node.SelectSingleNode("rst:Quantity",nsManager)?.InnerText).Replace(".", Data.Символ_разделитель_числа));
                        string Имя = node.SelectSingleNode("rst:Product/pref:FullName",nsManager)?.InnerText;
                        string Алкокод = node.SelectSingleNode("rst:Product/pref:AlcCode", nsManager)?.InnerText;
                        string Единица = "";
                        string Объем = "-";
                         
                        // The flag picks the unit vocabulary: Packed/Unpacked, which
                        // Удалить_розливные_XML filters on, or шт/дкл, which Получить_счетчики
                        // compares with "шт". Either way the test is whether the node's whole
                        // markup contains "Packed".
                        if (загрузить_единицу_XML)
                        {
                            if (node.OuterXml.IndexOf("Packed") != -1)
                            {
                                Единица = "Packed";
                                // Only the packaged branch reads Capacity; the other branch keeps
                                // "-" as the volume.
                                Объем = node.SelectSingleNode("rst:Product/pref:Capacity", nsManager)?.InnerText;
                            }
                            else
                            { 
                                Единица = "Unpacked";
                                Объем = "-";
                            }
                        }
                        else
                        {
                            if (node.OuterXml.IndexOf("Packed") != -1)
                            {
                                Единица = "шт";
                                Объем = node.SelectSingleNode("rst:Product/pref:Capacity", nsManager)?.InnerText;
                            }
                            else
                            {
                                Единица = "дкл";
                                Объем = "-";
                            }
                        }
                        string Крепость = node.SelectSingleNode("rst:Product/pref:AlcVolume", nsManager)?.InnerText;
                        string  КодВидаПродукции = node.SelectSingleNode("rst:Product/pref:ProductVCode",nsManager)?.InnerText;
                        // InnerXml keeps the Producer element's child markup rather than just its
                        // text.
                        string Производитель = node.SelectSingleNode("rst:Product/pref:Producer", nsManager)?.InnerXml;

                        // Construction may show a message box if the product code is in neither of
                        // Data's lists.
                        Позиция2гоРегистра Позиция = new Позиция2гоРегистра(Имя,
                                                                            Количество,
                                                                            Единица, 
                                                                            Алкокод, 
                                                                            Объем, 
                                                                            Крепость,
                                                                            КодВидаПродукции,
                                                                            Производитель);

                        позиции_2го_рег.Add(Позиция);
                    }

        }
        /// <summary>
        /// Binds the prefixes the XPath queries use; the queries in this class use rst and pref.
        /// </summary>
        private XmlNamespaceManager GetNamespaceManager(XmlDocument xmlDoc)
        {
            XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("rst", "http://fsrar.ru/WEGAIS/ReplyRestsShop_v2");
            nsManager.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
            nsManager.AddNamespace("tc", "http://fsrar.ru/WEGAIS/Ticket");
            nsManager.AddNamespace("pref", "http://fsrar.ru/WEGAIS/ProductRef_v2");
            return nsManager;
        }
        /// <summary>
        /// Must be set before loading, since units are fixed per position at parse time; the
        /// default false gives шт/дкл.
        /// </summary>
        public bool загрузить_единицу_XML = false;
        public void Загрузить_из_БД(string название_документа_БД = "ReplyRestsShop")
        {
            // Carries the result out of the lock, so XML parsing runs after the connection is
            // closed and the lock is released.
            bool ответ_есть = false;

            lock (Data.БДЛокер)
            {
                using (SQLiteConnection connection = new SQLiteConnection(Data.ПодключениеКБД))
                {

                    connection.Open();

                    SQLiteCommand sQLiteCommand =
                    new SQLiteCommand()
                    {
                        Connection = connection,
                        CommandText = "SELECT * FROM Documents WHERE name = @name",
                    };
                    sQLiteCommand.Parameters.AddWithValue("@name", название_документа_БД);

                    SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();

                    // Only the first matching row is read. With no row, or a row whose reply is
                    // still empty, nothing is parsed.
                    if (sQLiteDataReader.Read())
                    {
                        бд_дата_запроса = sQLiteDataReader["date"].ToString();
                        бд_исходящий_XML = sQLiteDataReader["outxml"].ToString();
                        бд_ключ_запроса = sQLiteDataReader["keyxml"].ToString();
                        бд_входящий_XML = sQLiteDataReader["xml"].ToString();
                        
                        // An empty reply means the request has no answer yet, so parsing is
                        // skipped.
                        ответ_есть = бд_входящий_XML != "";
                    }
                    sQLiteDataReader.Close();
                }
            }

            if (ответ_есть)
            {
                Загрузить_из_XML();
            }
        }
        /// <summary>
        /// Marked positions are counted as крепких and unmarked ones as пивных; unmarked ones split
        /// into unit "шт" and everything else. Example: marked 3 and -2, unmarked шт 6 and дкл 1.5
        /// give 4 positions, 2 крепких (1 positive totalling 3, 1 negative totalling -2), and 1 шт
        /// totalling 6 plus 1 розлив totalling 1.5. Marked zero quantities count as крепких but
        /// fall into neither sign bucket. With Packed/Unpacked units, every unmarked position lands
        /// in розлив.
        /// </summary>
        public Dictionary<string,double> Получить_счетчики()
        {
            Dictionary<string, double> счетчики = new Dictionary<string, double>();

            счетчики["количество_позиций"] = позиции_2го_рег.Count();
            счетчики["количество_пивных_позиций"] = позиции_2го_рег.Count(x => !x.Маркированный);
            счетчики["количество_пивных_позиций_штучные"] = позиции_2го_рег.Count(x => !x.Маркированный && x.Единица == "шт");
            счетчики["количество_пивных_позиций_штучные_в_количестве"] = позиции_2го_рег.Where(x => !x.Маркированный && x.Единица == "шт").Sum(x => x.Количество);
            счетчики["количество_пивных_позиций_розлив"] = позиции_2го_рег.Count(x => !x.Маркированный && x.Единица != "шт");
            счетчики["количество_пивных_позиций_розлив_в_количестве"] = позиции_2го_рег.Where(x => !x.Маркированный && x.Единица != "шт").Sum(x => x.Количество);
            счетчики["количество_крепких_позиций"] = позиции_2го_рег.Count(x => x.Маркированный);
            счетчики["количество_крепких_позиций_положительных"] = позиции_2го_рег.Count(x => x.Маркированный && x.Количество > 0);
            счетчики["количество_крепких_позиций_положительных_в_количестве"] = позиции_2го_рег.Where(x => x.Маркированный && x.Количество > 0).Sum(x => x.Количество);
            счетчики["количество_крепких_позиций_отрицательных"] = позиции_2го_рег.Count(x => x.Маркированный && x.Количество < 0);
            счетчики["количество_крепких_позиций_отрицательных_в_количестве"] = позиции_2го_рег.Where(x => x.Маркированный && x.Количество < 0).Sum(x => x.Количество);

            return счетчики;
        }

        /// <summary>
        /// Builds a three-line summary from the counter dictionary; the double values are formatted
        /// with the current culture.
        /// </summary>
        public string Получить_счетчики_текстом()
        {
            Dictionary<string, double> Счетчики = Получить_счетчики();

            return "Всего позиций: " + Счетчики["количество_позиций"] +
                " = " + "\t" +
                "пивных: " + Счетчики["количество_пивных_позиций"] +
                " + " + "\t" +
                "крепких: " + Счетчики["количество_крепких_позиций"] + 
                                "\n" + 
                "Крепких положительных: " + Счетчики["количество_крепких_позиций_положительных"] + 
                " позиции в кол-ве " + Счетчики["количество_крепких_позиций_положительных_в_количестве"] + " шт." +
                "\t" +
                "Крепких отрицательных: " + Счетчики["количество_крепких_позиций_отрицательных"] +
                " позиции в кол-ве " + Счетчики["количество_крепких_позиций_отрицательных_в_количестве"] + " шт." +
                "\n" +
                "Пиво шт: " + Счетчики["количество_пивных_позиций_штучные"] +
                " позиции в кол-ве " + Счетчики["количество_пивных_позиций_штучные_в_количестве"] + " шт." + 
                " " + "\t" +
                "Пиво розлив: " + Счетчики["количество_пивных_позиций_розлив"] +
                " позиции " + Счетчики["количество_пивных_позиций_розлив_в_количестве"] + " дкл.";
        }
        /// <summary>
        /// Reads every Ban row into a dictionary keyed by alcocode, then flags matching positions.
        /// A duplicate alcocode keeps the last comment read. Flags are only ever set, never
        /// cleared, so an earlier result persists even if the ban was removed since. The comment is
        /// copied only on request; otherwise it stays as it was.
        /// </summary>
        public void Произвести_определение_заблокированных(bool Подгрузить_комментарий_блокировки = false)
        {
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();

                    // Создаем словарь для хранения алкокодов и их комментариев
                    var array_баннод = new Dictionary<string, string>();

                    using (SQLiteCommand sqLiteCommand_баны = new SQLiteCommand("SELECT алкокод, комментарий FROM Ban", connection))
                    {
                        using (SQLiteDataReader sqLiteDataReader_баны = sqLiteCommand_баны.ExecuteReader())
                        {
                            // Заполняем словарь данными из таблицы "Ban"
                            while (sqLiteDataReader_баны.Read())
                            {
                                string Алкокод_бан = sqLiteDataReader_баны["алкокод"].ToString();
                                string КомментарийБлокировки = sqLiteDataReader_баны["комментарий"].ToString();

                                // Если алкокод уже существует в словаре, обновляем комментарий
                                array_баннод[Алкокод_бан] = КомментарийБлокировки;
                            }
                        }
                    }

                    // Итерация по позиции и обновление заблокированной продукции
                    foreach (var Позиция in позиции_2го_рег)
                    {
                        // Dictionary lookup makes matching exact and case-sensitive on the
                        // alcocode string.
                        if (array_баннод.TryGetValue(Позиция.Алкокод, out string КомментарийБлокировки))
                        {
                            Позиция.Заблокирована = Позиция_заблокирована.Да;
                            if (Подгрузить_комментарий_блокировки)
                                Позиция.КомментарийБлокировки = КомментарийБлокировки;  // Устанавливаем комментарий
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each Удалить_ method removes in place and returns how many positions it removed.
        /// </summary>
        public int Удалить_не_маркированные()
        {
            return позиции_2го_рег.RemoveAll(x => !x.Маркированный);
        }
        /// <summary>
        /// With the global ignore flag on, flagged positions stay and 0 is returned.
        /// </summary>
        public int Удалить_заблокированные()
        {
            if (!Data.Включено_игнорирование_забаненных)
            {
                return позиции_2го_рег.RemoveAll(x => x.Заблокирована == Позиция_заблокирована.Да);
            }
            else return 0;
        }
        /// <summary>
        /// Zero quantities survive both this and Удалить_отрицательные_позиции.
        /// </summary>
        public int Удалить_положительные_позиции()
        {
            return позиции_2го_рег.RemoveAll(x => x.Количество > 0);
        }
        public int Удалить_отрицательные_позиции()
        {
            return позиции_2го_рег.RemoveAll(x => x.Количество < 0);
        }

        /// <summary>
        /// Matches only when загрузить_единицу_XML was true at load time; with шт/дкл units it
        /// removes nothing.
        /// </summary>
        public int Удалить_розливные_XML()
        {
            return позиции_2го_рег.RemoveAll(x => x.Единица == "Unpacked");
        }
    }

    /// <summary>
    /// One position of the shop register parsed from XML.
    /// </summary>
    class Позиция2гоРегистра
    {
        public Позиция2гоРегистра(string имя, double количество, string единица, string алкокод, string объем, string крепость, string кодвидапродукции, string производитель_xml)
        {
            Имя = имя;
            Количество = количество;
            Единица = единица;
            Алкокод = алкокод;
            Объем = объем;
            Крепость = крепость;
            КодВидаПродукции = кодвидапродукции;
            Производитель_XML = производитель_xml;


            // The marked list is checked first, so a code present in both lists counts as marked.
            // A code in neither list shows a message box and leaves Маркированный at false.
            if (Data.МаркированныйАлкогольКоды.IndexOf("<" + КодВидаПродукции + ">") != -1)
            {
                Маркированный = true;
            }
            else
            if (Data.НЕМаркированныйАлкогольКоды.IndexOf("<" + КодВидаПродукции + ">") != -1)
            {
                Маркированный = false;
            }
            else
            {
                MessageBox.Show("Алкольного кода: " + КодВидаПродукции + " нет в базе алкоголя! Обновите классификатор!");
            }

        }
        public string Имя = "";

        /// <summary>
        /// Остаток
        /// </summary>  
        public double Количество;


        public bool Маркированный;
        public string Единица = "";
        public string Алкокод = "";
        public string Объем = "";
        public string Крепость = "";
        public string КодВидаПродукции = "";

        /// <summary>
        /// Keeps the enum's default value until Произвести_определение_заблокированных sets it to
        /// Да.
        /// </summary>
        public Позиция_заблокирована Заблокирована;
        public string КомментарийБлокировки = "";
        public string Производитель_XML = "";
    }
}
