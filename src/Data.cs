/*
 * Holds process-wide static state that other classes read and write: program and UTM settings,
 * organization details parsed from XML, and integer limits. The two product-code lists must be set
 * before any position is built, because both position constructors search them. БДЛокер is the
 * lock Остатки2го takes around each database connection it opens.
 */
namespace Egais_Master
{
    static public class Data
    {
        static public string Модификация_Программы { get; set; }

        static public int Версия_Программы = 29;
        static public string Дата_выпуска_программы = "25.01.2026";

        static public string ФСРАР_айди { get; set; }
        static public string Путь_до_утм { get; set; }

        /// <summary>
        /// Both code lists are searched for "&lt;" + code + "&gt;", so each code must appear
        /// wrapped in angle brackets. They must be non-null before a position is constructed, or
        /// IndexOf throws.
        /// </summary>
        static public string МаркированныйАлкогольКоды { get; set; }
        static public string НЕМаркированныйАлкогольКоды { get; set; }

        static public string Лицензия { get; set; }

        static public string Версия_УТМ { get; set; }

        static public string ПодключениеКБД { get; set; }

        static public object БДЛокер = new object();
        static public object ФайлЛокер = new object();

        /// <summary>
        /// When true, Остатки2го.Удалить_заблокированные removes nothing and returns 0.
        /// </summary>
        static public bool Включено_игнорирование_забаненных = false;

        static public bool Поддерживаются_остатки_1рег_v3 = false;
        static public bool Использовать_остатки_1рег_v3 = true;
        static public bool Использовать_остатки_1рег_v1 = false;

        static public string Символ_разделитель_числа = ",";
    }

    static public class Организация_Информация
    {
        public static string КПП { get; set; }
        public static string Имя { get; set; }
        public static string ИНН { get; set; }
        public static string FsrarID { get; set; }

        /// <summary>
        /// Fills the four properties from child elements of the root. A missing element leaves its
        /// property null, while text that is not XML makes Parse throw.
        /// </summary>
        public static void ПолучитьИзXML(string xmlContent)
        {
            var doc = System.Xml.Linq.XDocument.Parse(xmlContent);
            КПП = doc.Root.Element("L")?.Value;
            Имя = doc.Root.Element("O")?.Value;
            ИНН = doc.Root.Element("OU")?.Value;
            FsrarID = doc.Root.Element("CN")?.Value;
        }
    }
    static public class Лимиты
    {
        static public int НеотработанныеТТН { get; set; }
        static public int Остатки1регистра { get; set; }
        static public int Остатки2регистра { get; set; }
        static public int ПодтвержденияТТН { get; set; }
        static public int ПерезапросТТН { get; set; }
        static public int Передача2регистр { get; set; }
        static public int ПолучениеИнфоОбОрганизации { get; set; }
        static public int ЗапросМарок { get; set; }
        static public int ПроверкаМарок { get; set; }
        static public int Списание1регистра { get; set; }
        static public int Списание2регистра { get; set; }
        static public int ПолучениеИнфоДвиженияПоСправке2 { get; set; }
        static public int ОтвязкаМарок { get; set; }
    }
}
