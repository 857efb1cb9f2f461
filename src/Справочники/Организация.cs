namespace Egais_Master.Справочники
{
    /// <summary>
    /// A partner organisation record. Unlike Марка, its id is an int, so the generic loader
    /// converts it with Convert.ToInt32.
    /// </summary>
    public class Организация
    {
        /// <summary>
        /// Id записи
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// FSRAR_ID
        /// </summary>
        public string FSRAR_ID { get; set; } = "";
        /// <summary>
        /// Полное название
        /// </summary>
        public string Полное_название { get; set; } = "";
        /// <summary>
        /// Сокращенное название
        /// </summary>
        public string Сокращенное_название { get; set; } = "";
        /// <summary>
        /// ИНН
        /// </summary>
        public string ИНН { get; set; } = "";
        /// <summary>
        /// КПП
        /// </summary>
        public string КПП { get; set; } = "";
        /// <summary>
        /// Код страны
        /// </summary>
        public string Код_страны { get; set; } = "";
        /// <summary>
        /// Код региона
        /// </summary>
        public string Код_региона { get; set; } = "";
        /// <summary>
        /// Юридический адрес
        /// </summary>
        public string Юридический_адрес { get; set; } = "";
        /// <summary>
        /// Фактический адрес
        /// </summary>
        public string Фактический_адрес { get; set; } = "";
        /// <summary>
        /// Состояние активации
        /// </summary>
        public string Состояние_активации { get; set; } = "";
        /// <summary>
        /// Версия протокола
        /// </summary>
        public string Версия_протокола { get; set; } = "";
        /// <summary>
        /// Метод получения
        /// </summary>
        public string Метод_получения { get; set; } = "";
        /// <summary>
        /// Лицензия
        /// </summary>
        public bool Есть_лицензия { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Организация()
        {

        }
        /// <summary>
        /// Служебная функция для формирования данных в таблице
        /// </summary>
        public static int[] Коэффициенты_заголовков()
        {
            // One width weight per property, in declaration order.
            return new int[] { 1, 2, 3, 2, 2, 2, 1, 1, 3, 3, 1, 1, 1, 1 };
        }
        /// <summary>
        /// Служебная функция для формирования формы просмотра справочника
        /// </summary>
        public static string Имя_справочника()
        {
            return "Организации";
        }
        /// <summary>
        /// Служебная функция для формирования базы данных
        /// </summary>
        public static string Имя_таблицы()
        {
            return "Organizacii";
        }
        /// <summary>
        /// Служебная функция для формирования sql запроса поиска в таблице
        /// </summary>
        public static string Запрос_поиска()
        {
            return "(id LIKE '%' || @searchText || '%' OR FSRAR_ID LIKE '%' || @searchText || '%' OR Полное_название LIKE '%' || @searchText || '%' OR Сокращенное_название LIKE '%' || @searchText || '%' OR ИНН LIKE '%' || @searchText || '%' OR КПП LIKE '%' || @searchText || '%')";
        }
    }
}
