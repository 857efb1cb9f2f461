using System;
using System.Windows.Forms;

namespace Egais_Master.Справочники
{
    /// <summary>
    /// A stamp record. Every field, including id, remaining volume and the write-off mark, is
    /// stored as text.
    /// </summary>
    class Марка
    {
        //№ Переменные класса
        /// <summary>
        /// Id записи в БД
        /// </summary>
        public string id { get; set; } = "";
        /// <summary>
        /// Алкокод
        /// </summary>
        public string алкокод { get; set; } = "";
        /// <summary>
        /// Отметка о справке 2 по алкокоду
        /// </summary>
        public string справка2 { get; set; } = "";
        /// <summary>
        /// Значение марки
        /// </summary>
        public string марка { get; set; } = "";
        /// <summary>
        /// Остаток в мл
        /// </summary>
        public string остаток { get; set; } = "";
        /// <summary>
        /// Отметка о списании
        /// </summary>
        public string списано { get; set; } = "";
        /// <summary>
        /// Источник
        /// </summary>
        public string Источник { get; set; } = "";
        /// <summary>
        /// Конструктор
        /// </summary>
        public Марка(string id, string алкокод, string справка2, string значение_марки, string остаток_мл, string списано, string источник)
        {
            this.id = id;
            this.алкокод = алкокод;
            this.справка2 = справка2;
            марка = значение_марки;
            остаток = остаток_мл;
            this.списано = списано;
            Источник = источник;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        public Марка()
        {

        }
        //№ Служебные функции класса
        /// <summary>
        /// Служебная функция для формирования данных в таблице
        /// </summary>
        public static int[] Коэффициенты_заголовков()
        {
            // One width weight per property, in declaration order: seven values for seven
            // properties. Adding or removing a property requires changing this array too.
            return new int[] { 1, 2, 2, 3, 1, 2, 2 };
        }
        /// <summary>
        /// Служебная функция для формирования формы просмотра справочника
        /// </summary>
        public static string Имя_справочника()
        {
            return "Марки";
        }
        /// <summary>
        /// Служебная функция для формирования базы данных
        /// </summary>
        public static string Имя_таблицы()
        {
            // Used as the SQL table name, so it must remain a valid identifier.
            return "Marki";
        }
        /// <summary>
        /// Служебная функция для формирования sql запроса поиска в таблице
        /// </summary>
        public static string Запрос_поиска()
        {
            // Every branch expects an @searchText parameter. остаток and Источник are not
            // searched.
            return "(id LIKE '%' || @searchText || '%' OR алкокод LIKE '%' || @searchText || '%' OR справка2 LIKE '%' || @searchText || '%'  OR марка LIKE '%' || @searchText || '%'  OR списано LIKE '%' || @searchText || '%')";
        }
        /// <summary>
        /// Проверка марки на русский язык
        /// </summary>
        /// <param name="значение_марки">Значеник марки</param>
        public static bool Проверка_марки_на_русский_язык(string значение_марки)
        {
            // True if the value contains at least one Cyrillic letter in either case.
            return System.Text.RegularExpressions.Regex.IsMatch(значение_марки, @"[а-яёА-ЯЁ]");
        }
        /// <summary>
        /// Преобразование значения марки в английский
        /// </summary>
        /// <param name="значение_марки">Значение марки</param>
        public static string Преобразовать_марку_в_английский(string значение_марки)
        {
            // Maps uppercase Cyrillic letters to the Latin letters on the same keys of a standard
            // layout, for example "ЙЦУ" becomes "QWE". Lowercase Cyrillic and letters outside this
            // list stay unchanged. The mapping is letter-for-letter, so the order of the
            // replacements does not matter.
            значение_марки = значение_марки.Replace('Й', 'Q');
            значение_марки = значение_марки.Replace('Ц', 'W');
            значение_марки = значение_марки.Replace('У', 'E');
            значение_марки = значение_марки.Replace('К', 'R');
            значение_марки = значение_марки.Replace('Е', 'T');
            значение_марки = значение_марки.Replace('Н', 'Y');
            значение_марки = значение_марки.Replace('Г', 'U');
            значение_марки = значение_марки.Replace('Ш', 'I');
            значение_марки = значение_марки.Replace('Щ', 'O');
            значение_марки = значение_марки.Replace('З', 'P');
            значение_марки = значение_марки.Replace('Ф', 'A');
            значение_марки = значение_марки.Replace('Ы', 'S');
            значение_марки = значение_марки.Replace('В', 'D');
            значение_марки = значение_марки.Replace('А', 'F');
            значение_марки = значение_марки.Replace('П', 'G');
            значение_марки = значение_марки.Replace('Р', 'H');
            значение_марки = значение_марки.Replace('О', 'J');
            значение_марки = значение_марки.Replace('Л', 'K');
            значение_марки = значение_марки.Replace('Д', 'L');
            значение_марки = значение_марки.Replace('Я', 'Z');
            значение_марки = значение_марки.Replace('Ч', 'X');
            значение_марки = значение_марки.Replace('С', 'C');
            значение_марки = значение_марки.Replace('М', 'V');
            значение_марки = значение_марки.Replace('И', 'B');
            значение_марки = значение_марки.Replace('Т', 'N');
            значение_марки = значение_марки.Replace('Ь', 'M');
            return значение_марки;
        }
    }
}
