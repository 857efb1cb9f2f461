using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Остатки2гоРегистра : Form
    {
        public Остатки2гоРегистра()
        {
        }

        public void load_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            Kernel.Сохранить_остатки("ReplyRestsShop", Ответ, Запрос, Ответ_УТМ);
        }

        public void load_short_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            Kernel.Сохранить_остатки("ReplyRestsShop", Ответ, Запрос, Ответ_УТМ, Kernel.Update2Reg);
        }
    }
}
