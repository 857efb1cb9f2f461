/*
 * Starts the program: prepares folders and the working directory, creates the main form, tries to
 * connect with the address from the settings file, then runs the message loop. Подключение_к_УТМ
 * fills the shared Data fields and decides which parts of the main form are unlocked.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Egais_Master.Tests")]

namespace Egais_Master
{
    public static class Program
    {
        /// <summary>
        /// Файл настроек рядом с программой: одна строка, адрес УТМ.
        /// </summary>
        public static string Файл_настроек => Application.StartupPath + "\\Путь_до_утм.txt";

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Runs first, so the folders exist and relative paths resolve against the program
            // folder before anything else starts.
            Подготовить_папки();
            Главная главная = new Главная();
            Подключение_к_УТМ(главная);
            Application.Run(главная);
        }

        public static void Подготовить_папки()
        {
            foreach (string папка in new[] { "bd", "xml_zapros", "zapros", "output", "lice", "schema" })
                Directory.CreateDirectory(Path.Combine(Application.StartupPath, папка));
            Directory.SetCurrentDirectory(Application.StartupPath);
            // Decimal separator of the current culture, for example "," or ".", kept in Data.
            Data.Символ_разделитель_числа = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Соединение с УТМ по адресу из файла настроек: организация, база, классификатор, лимиты,
        /// лицензия и опрос ответов; меню открывается по итогу. Без ответа УТМ ФСРАР_айди = "0".
        /// </summary>
        public static void Подключение_к_УТМ(Главная главная)
        {
            string путь = Kernel.ReadBD(Файл_настроек).Trim();
            // An empty or whitespace-only settings file falls back to a default local address.
            Data.Путь_до_утм = путь == "" ? "http://localhost:8080/" : путь;
            Data.ФСРАР_айди = Kernel.GetFSRARID(Kernel.SendRequest(Data.Путь_до_утм + "diagnosis", false));
            // Offline branch: both lockPay and lockFree are applied, organisation info is parsed
            // from an empty element, and timer1 is not started.
            if (string.IsNullOrEmpty(Data.ФСРАР_айди))
            {
                Data.ФСРАР_айди = "0";
                Data.Версия_УТМ = "";
                Организация_Информация.ПолучитьИзXML("<A/>");
                главная.lockPay();
                главная.lockFree();
                return;
            }
            Kernel.GetVersiaUTM_CreateDB();
            Kernel.Load_classificator();
            Kernel.Load_limit();
            // Only the exact value "full" unlocks the paid part; the free part is unlocked
            // whenever an id was received.
            if (Kernel.GetFunctional() == "full")
                главная.unlockPay();
            else
                главная.lockPay();
            главная.unlockFree();
            главная.timer1.Start();
        }
    }
}
