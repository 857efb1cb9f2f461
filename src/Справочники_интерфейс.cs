using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Справочники_интерфейс : Form
    {
        public Справочники_интерфейс()
        {
        }

    }
}
