using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Неотработанные_ТТН : Form
    {
        public Неотработанные_ТТН()
        {
        }

        public void load_XML(string Ответ, string Запрос, string Ответ_УТМ, bool фон)
        {
        }
    }
}
