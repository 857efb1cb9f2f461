using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Слепая_Приемка_ТТН : Form
    {
        public Слепая_Приемка_ТТН()
        {
        }

        public void Error_format(string ИдентификаторЗапроса)
        {
        }
    }
}
