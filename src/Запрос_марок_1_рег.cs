using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Запрос_марок_1_рег : Form
    {
        public Запрос_марок_1_рег()
        {
        }

    }
}
