using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Списание_2_рег : Form
    {
        public Списание_2_рег()
        {
        }

    }
}
