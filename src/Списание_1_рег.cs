using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Списание_1_рег : Form
    {
        public Списание_1_рег()
        {
        }

    }
}
