using System;
using System.Windows.Forms;

namespace Egais_Master.Прочее
{
    public class Справка_и_контакты : Form
    {
        public Справка_и_контакты()
        {
        }

    }
}
