namespace Egais_Master
{
    public static class Отчеты
    {
        /// <summary>
        /// Марка 1го регистра; Остаток "0" - марка без остатка, null - остаток не пришел.
        /// </summary>
        public class Марка1го
        {
            public string Значение_марки;
            public string Остаток;

            public Марка1го()
            {
            }

            public Марка1го(string марка, string остаток)
            {
                Значение_марки = марка;
                Остаток = остаток;
            }
        }
    }
}
