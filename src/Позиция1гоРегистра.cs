/*
 * Represents one first-register stock position together with its list of stamps. The copy
 * constructor clones all public fields and properties by reflection, then gives the copy its own
 * stamp list. The value constructor classifies the position as marked or unmarked from Data's code
 * lists, as Позиция2гоРегистра does. The helper methods render stamps as text and compare the
 * stamp count with the quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Egais_Master.Перечисления_ошибок;
using static Egais_Master.Отчеты;

namespace Egais_Master
{
    public class Позиция1гоРегистра
    {
        /// <summary>
        /// The reflection loop copies references, so Марки still points at other's list afterwards.
        /// The final statement replaces it with a new list: adding or removing stamps on the copy
        /// then leaves the original alone, but both lists share the same Марка1го objects.
        /// </summary>
        public Позиция1гоРегистра(Позиция1гоРегистра other)
        {
            Type type = typeof(Позиция1гоРегистра);

            var props = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var prop in props)
            {
                prop.SetValue(this, prop.GetValue(other));
            }

            foreach (var field in fields)
            {
                field.SetValue(this, field.GetValue(other));
            }

            Марки = new List<Марка1го>(other.Марки);
        }

        public Позиция1гоРегистра(string имя,double количество,string единица,string алкокод,string объем,string крепость,string кодвидапродукции,string справка1,string справка2,string производитель)
        {
            Имя = имя;
            Количество = количество;
            Единица = единица;
            Алкокод = алкокод;
            Объем = объем;
            Крепость = крепость;
            КодВидаПродукции = кодвидапродукции;
            Справка1 = справка1;
            Справка2 = справка2;
            Производитель = производитель;


            // The marked list wins when a code is in both; a code in neither shows a message box
            // and leaves Маркированный false.
            if (Data.МаркированныйАлкогольКоды.IndexOf("<" + КодВидаПродукции + ">") != -1)
            {
                Маркированный = true;
            }
            else
            if (Data.НЕМаркированныйАлкогольКоды.IndexOf("<" + КодВидаПродукции + ">") != -1)
            {
                Маркированный = false;
            }
            else
            {
                MessageBox.Show("Алкольного кода: " + КодВидаПродукции + " нет в базе алкоголя! Обновите классификатор!");
            }

        }

        public string Получить_марки_в_строку_с_остатком()
        {
            string марки_в_строку = "";

            for (int i = 0; i < Марки.Count; i++)
            {
                // The remainder is appended unless it is the string "0": Остаток "250" gives "X =
                // 250 мл.", while "0" gives just "X". Every line, including the last, ends with
                // "\n".
                марки_в_строку += Марки[i].Значение_марки + (Марки[i].Остаток != "0" ? " = " + Марки[i].Остаток + " мл." : "") + "\n";
            }

            return марки_в_строку;
        }

        public string Получить_марки_в_строку_без_остатка(bool дополнить_марки_bc = false)
        {
            string марки_в_строку = "";

            for (int i = 0; i < Марки.Count; i++)
            {
                if (дополнить_марки_bc)
                {
                    // Wraps each stamp in bc tags, one stamp per line.
                    марки_в_строку += "<bc>" + Марки[i].Значение_марки + "</bc>\n";
                }
                else
                {
                    марки_в_строку += Марки[i].Значение_марки + "\n";
                }
            }

            return марки_в_строку;
        }

        public string Получить_статус_сравнения_количества_марок_с_количеством()
        {
            // Exact comparison of the double quantity with the stamp count: 3 with three stamps
            // gives "=", while 2.5 or 4 with three stamps gives "<>".
            if (Количество == Марки.Count)
            {
                return "=";
            }
            else
            {
                return "<>";
            }
        }

        public string Имя = "";

        /// <summary>
        /// Остаток
        /// </summary>  
        public double Количество;


        public bool Маркированный;
        public string Единица = "";
        public string Алкокод = "";
        public string Объем = "";
        public string Крепость = "";
        public string КодВидаПродукции = "";
                
        public string Справка1 = "";
        public string Справка2 = "";

        public string Производитель = "";
        public Позиция_заблокирована Заблокирована;
        public Позиция_в_расхождении_марок Расхождение1го3го;
        public string КомментарийБлокировки = "";
        public Позиция_объемно_сортовая ОбъемноСортовая;
        public List<Марка1го> Марки = new List<Марка1го>();
    }
}
