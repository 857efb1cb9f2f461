using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Egais_Master;
using UtmStub;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Egais_Master.Tests
{
    /// <summary>
    /// Общая среда тестов: один поток окон (STA) с циклом сообщений, закрытие окон сообщений,
    /// УТМ-заглушка на свободном порту, запуск программы и один проход опроса ответов.
    /// </summary>
    public static class Среда
    {
        private static Form окно_потока;
        public static readonly List<string> Сообщения = new List<string>();
        public static Utm Утм;
        public static Главная Главная;

        private static FileStream замок;

        static Среда()
        {
            // Под dotnet test все запуски делят одну папку программы (папку testhost) и ее базу:
            // тестовые процессы работают по одному.
            замок = new FileStream(Path.Combine(Path.GetTempPath(), "egais-master-tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            while (true)
            {
                try { замок.Lock(0, 1); break; }
                catch (IOException) { Thread.Sleep(500); }
            }
            ManualResetEvent готово = new ManualResetEvent(false);
            Form окно = null;
            Thread поток = new Thread(() =>
            {
                окно = new Form();
                IntPtr h = окно.Handle;
                System.Windows.Forms.Timer закрыватель = new System.Windows.Forms.Timer { Interval = 200 };
                закрыватель.Tick += (s, e) => Закрыть_сообщения();
                закрыватель.Start();
                готово.Set();
                Application.Run();
            });
            поток.SetApartmentState(ApartmentState.STA);
            поток.IsBackground = true;
            поток.Start();
            готово.WaitOne();
            окно_потока = окно;
            // Под dotnet test программа "запущена" из папки testhost: данные программы - туда.
            string папка_тестов = Path.GetDirectoryName(new Uri(typeof(Среда).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "schema"));
            foreach (string файл in Directory.GetFiles(Path.Combine(папка_тестов, "schema")))
                File.Copy(файл, Path.Combine(Application.StartupPath, "schema", Path.GetFileName(файл)), true);
        }

        private static void Закрыть_сообщения()
        {
            foreach (Form окно in Application.OpenForms.Cast<Form>().ToList())
            {
                if (окно.GetType().Name.Contains("MessageBox"))
                {
                    FieldInfo поле = окно.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    lock (Сообщения)
                        Сообщения.Add(Convert.ToString(поле?.GetValue(окно) ?? окно.Text));
                    окно.Close();
                }
            }
        }

        /// <summary>
        /// Выполняет действие в потоке окон и возвращает его исключение сюда.
        /// </summary>
        public static void UI(Action действие)
        {
            Exception ошибка = null;
            окно_потока.Invoke((MethodInvoker)(() =>
            {
                try { действие(); }
                catch (Exception e) { ошибка = e; }
            }));
            if (ошибка != null)
                throw new Exception(ошибка.ToString());
        }

        public static T UI<T>(Func<T> функция)
        {
            T результат = default(T);
            UI(() => { результат = функция(); });
            return результат;
        }

        /// <summary>
        /// Ждет условия, в потоке окон прокачивая сообщения.
        /// </summary>
        public static void Ждать(Func<bool> условие, int секунд = 60)
        {
            DateTime конец = DateTime.Now.AddSeconds(секунд);
            while (!условие())
            {
                if (DateTime.Now > конец)
                    throw new TimeoutException("Условие не выполнено за " + секунд + " с");
                if (!окно_потока.InvokeRequired)
                    Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Новая база, заглушка УТМ (или адрес без УТМ) в файле настроек, запуск программы как в
        /// Program.Main. Лимиты обнуляются, чтобы Mass_OUT_UTM не ждал.
        /// </summary>
        public static void Старт(bool с_утм = true)
        {
            Стоп();
            UI(() => Program.Подготовить_папки());
            // Незакрытые читатели держат файл базы до сборки мусора: освободить перед удалением.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SQLiteConnection.ClearAllPools();
            foreach (string файл in Directory.GetFiles(Path.Combine(Application.StartupPath, "bd")))
                File.Delete(файл);
            string адрес = "http://localhost:1/";
            if (с_утм)
            {
                Утм = new Utm();
                Утм.Start(0);
                адрес = Утм.Url;
            }
            Kernel.WriteBD(Program.Файл_настроек, адрес);
            UI(() =>
            {
                Главная = new Главная();
                IntPtr h = Главная.Handle;
                Program.Подключение_к_УТМ(Главная);
                Главная.timer1.Stop();
            });
            foreach (PropertyInfo лимит in typeof(Лимиты).GetProperties())
                лимит.SetValue(null, 0);
        }

        public static void Стоп()
        {
            Утм?.Stop();
            Утм = null;
            if (Главная != null)
                UI(() =>
                {
                    // Окна прошлого теста закрываются, чтобы их таймеры и FunctionList не мешали.
                    foreach (Form окно in Application.OpenForms.Cast<Form>().Where(x => x != окно_потока && x != Главная).ToList())
                        окно.Close();
                    Главная.timer1.Stop();
                    Главная.Dispose();
                });
            Главная = null;
        }

        /// <summary>
        /// Один проход опроса ответов УТМ (Главная.timer1_Tick) до его конца.
        /// </summary>
        public static void Опрос()
        {
            UI(() =>
            {
                typeof(Главная).GetMethod("timer1_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Главная, new object[] { null, EventArgs.Empty });
                Ждать(() => Главная.timer1.Enabled);
                Главная.timer1.Stop();
            });
        }

        /// <summary>
        /// Полные остатки обоих регистров от УТМ в таблицу Documents (как по кнопке окна остатков).
        /// </summary>
        public static void Запросить_остатки()
        {
            foreach (string[] запрос in new[] { new[] { "QueryRests_v2", "ReplyRests" }, new[] { "QueryRestsShop_v2", "ReplyRestsShop" } })
            {
                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\" + запрос[0] + ".xml", Kernel.Запрос_ЕГАИС(запрос[0]));
                Kernel.OUT_UTM_BD("xml_zapros/" + запрос[0] + ".xml", "opt/in/" + запрос[0], запрос[1]);
            }
            Ждать(() =>
            {
                Опрос();
                return Строки("SELECT name FROM Documents WHERE name IN ('ReplyRests', 'ReplyRestsShop')").Count == 2;
            });
        }

        /// <summary>
        /// Строки запроса к базе программы, поля текстом (NULL - null).
        /// </summary>
        public static List<string[]> Строки(string sql)
        {
            List<string[]> строки = new List<string[]>();
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection conn = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    conn.Open();
                    using (SQLiteDataReader r = new SQLiteCommand(sql, conn).ExecuteReader())
                    {
                        while (r.Read())
                            строки.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i))).ToArray());
                    }
                }
            }
            return строки;
        }

        /// <summary>
        /// Ждет, пока все строки журнала получат финальный статус, делая проходы опроса.
        /// </summary>
        public static void Опрос_до_финала(string таблица, string поле = "Статус")
        {
            Ждать(() =>
            {
                Опрос();
                return Строки("SELECT " + поле + " FROM " + таблица).All(x => x[0] != null && x[0].StartsWith("[ФИНАЛ]"));
            }, 90);
        }
    }
}
