using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class ПереносВЛоб : Form
    {
        public ПереносВЛоб()
        {
        }

    }
}
