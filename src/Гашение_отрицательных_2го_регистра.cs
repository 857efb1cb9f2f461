using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Гашение_отрицательных_2го_регистра : Form
    {
        public Гашение_отрицательных_2го_регистра()
        {
        }

    }
}
