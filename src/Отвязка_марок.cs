using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Отвязка_марок : Form
    {
        public Отвязка_марок()
        {
        }

    }
}
