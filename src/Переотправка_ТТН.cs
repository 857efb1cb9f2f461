using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Переотправка_ТТН : Form
    {
        public Переотправка_ТТН()
        {
        }

    }
}
