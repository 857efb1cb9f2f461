using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Загрузка_марок_из_файла : Form
    {
        public Загрузка_марок_из_файла()
        {
        }

    }
}
