using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Остатки1гоРегистра : Form
    {
        public Остатки1гоРегистра()
        {
        }

        public void load_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            Kernel.Сохранить_остатки("ReplyRests", Ответ, Запрос, Ответ_УТМ);
        }

        public void load_short_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
            Kernel.Сохранить_остатки("ReplyRests", Ответ, Запрос, Ответ_УТМ, Kernel.Update1Reg);
        }
    }
}
