using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Утилиты : Form
    {
        public Утилиты()
        {
        }

    }
}
