using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Настройки : Form
    {
        public Настройки()
        {
        }

        public void Настройки_Shown(object sender, EventArgs e)
        {
        }

        public void button4_Click_1(object sender, EventArgs e)
        {
        }
    }
}
