using System;
using System.Windows.Forms;

namespace Egais_Master
{
    public class Пересорт_2_регистр : Form
    {
        public Пересорт_2_регистр()
        {
        }

        public void GeneratePost(string Ответ, string Запрос_списание)
        {
        }
    }
}
