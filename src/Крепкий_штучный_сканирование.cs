using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Крепкий_штучный_сканирование : Form
    {
        public Крепкий_штучный_сканирование()
        {
        }

    }
}
