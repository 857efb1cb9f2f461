using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Проверка_фильтра_УТМ : Form
    {
        public Проверка_фильтра_УТМ()
        {
        }

    }
}
