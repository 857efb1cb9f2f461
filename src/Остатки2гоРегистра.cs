/*
 * Reuses the register 1 balances window for register 2, the shop floor. It overrides the stored
 * document name, the request types, the columns and the loading, and the base form's request,
 * polling and list logic then run on ReplyRestsShop data.
 */
using System.Collections.Generic;
using System.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Остатки 2 регистра (торговый зал): то же окно, что и для 1 регистра, со своими документами.
    /// </summary>
    public class Остатки2гоРегистра : Остатки1гоРегистра
    {
        protected override string Имя_документа => "ReplyRestsShop";
        protected override string Краткие => "QueryRestsShop_Mini";
        /// <summary>
        /// The five headers match the five positia fields below, in order.
        /// </summary>
        protected override string[] Столбцы => new[] { "Имя:4", "Количество:1", "Ед.:1", "Алкокод:2", "Блокировка:2" };

        /// <summary>
        /// A single full request type is used, whatever the version flags are.
        /// </summary>
        protected override string Документ_полных()
        {
            return "QueryRestsShop_v2";
        }

        /// <summary>
        /// Only the blocking check runs. The discrepancy, volume/sort and mark checks of register 1
        /// are not applied here.
        /// </summary>
        protected override List<object> Загрузить(out string дата, out string счетчики)
        {
            Остатки2го остатки = new Остатки2го();
            остатки.Загрузить_из_БД(Имя_документа);
            остатки.Произвести_определение_заблокированных(true);
            дата = остатки.входящая_дата_с_учетом_коротких;
            счетчики = остатки.Получить_счетчики_текстом();
            return остатки.позиции_2го_рег.Select(x => (object)new positia(x)).ToList();
        }

        /// <summary>
        /// This nested type hides the base positia and carries only the five shown fields.
        /// </summary>
        private class positia
        {
            public positia(Позиция2гоРегистра x)
            {
                Имя = x.Имя;
                Количество = x.Количество;
                Единица = x.Единица;
                Алкокод = x.Алкокод;
                Заблокирована = x.Заблокирована + (x.КомментарийБлокировки == "" ? "" : " " + x.КомментарийБлокировки);
            }

            public string Имя;
            public double Количество;
            public string Единица;
            public string Алкокод;
            public string Заблокирована;
        }
    }
}
