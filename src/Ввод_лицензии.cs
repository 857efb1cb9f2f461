using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Ввод_лицензии : Form
    {
        public Ввод_лицензии()
        {
        }

    }
}
