/*
 * Connects the rest of the program to the local UTM HTTP service and to a SQLite file kept for
 * each organization. GetVersiaUTM_CreateDB must run once Data.ФСРАР_айди and Data.Путь_до_утм are
 * set. It builds Data.ПодключениеКБД, then creates or migrates the database, and every database
 * method here opens a fresh connection from that string under Data.БДЛокер. Outgoing documents are
 * written to a file with WriteBD, posted by UploadFile and logged into Out by OUT_UTM_BD;
 * Mass_OUT_UTM follows the returned Out row id to the reply key. Remains go into Documents and are
 * merged with short remains by Update1Reg or Update2Reg through Сохранить_остатки.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Egais_Master
{
    public static class Kernel
    {
        /// <summary>
        /// Overwrites the file at put with text, creating it if needed, and returns true once a
        /// write succeeds. Each exception shows its message and starts another attempt with no
        /// pause. flag counts the failures, so the sequence 0, 1, 2, 3, 4 and then 102 allows five
        /// attempts and five message boxes before it returns false. Data.ФайлЛокер is held for the
        /// whole loop, including while a message box waits, so ReadBD, UploadFile and other WriteBD
        /// calls in the process queue behind it.
        /// </summary>
        public static bool WriteBD(string put, string text)
        {
            lock (Data.ФайлЛокер)
            {
                // flag serves both as the failure count (0 to 4) and as the exit code: 101 means
                // written and 102 means given up. The loop runs while flag is below 101.
                int flag = 0;
                do
                {
                    try
                    {
                        // FileMode.Create truncates an existing file, and FileShare.Read lets
                        // other handles read while the write is under way. A StreamWriter built
                        // over a stream writes UTF-8 without a byte order mark.
                        using (StreamWriter streamWriter = new StreamWriter((Stream) new FileStream(put, FileMode.Create, FileAccess.Write, FileShare.Read)))
                        {
                            streamWriter.Write(text);
                            streamWriter.Close();
                        }
                        flag = 101;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        if (flag < 4)
                            ++flag;
                        else
                            flag = 102;
                    }
                }
                while (flag < 101);
                return flag == 101;
            }
        }

        /// <summary>
        /// Returns the whole text of the file at put. It returns "" when the file does not exist or
        /// when five reads in a row throw, so a caller cannot tell a missing file from an empty one
        /// or from a failed read. The retries have no pause between them, and Data.ФайлЛокер
        /// serializes reads with WriteBD and UploadFile in this process.
        /// </summary>
        public static string ReadBD(string put)
        {
            lock (Data.ФайлЛокер)
            {
                bool flag = false;
                int num = 0;
                string str = "";
                if (File.Exists(put))
                {
                    do
                    {
                        try
                        {
                            // FileShare.ReadWrite allows opening a file that another handle is
                            // still writing. StreamReader decodes UTF-8 unless a byte order mark
                            // names another encoding.
                            StreamReader streamReader = new StreamReader((Stream) new FileStream(put, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                            str = streamReader.ReadToEnd();
                            streamReader.Close();
                            flag = false;
                        }
                        catch
                        {
                            // A failed attempt only counts; the last text read stays in str, which
                            // is "" unless an earlier attempt succeeded.
                            flag = true;
                            ++num;
                        }
                    }
                    while (flag && num < 5);
                }
                return str;
            }
        }

        /// <summary>
        /// Sends a GET to url and returns the body decoded as UTF-8. HttpWebRequest.GetResponse
        /// throws on error status codes as well as on connection failures, so every failure yields
        /// "". A message box naming the url appears only when message is true.
        /// GetVersiaUTM_CreateDB passes false and treats "" as no version.
        /// </summary>
        public static string SendRequest(string url, bool message = true)
        {
            string str = "";
            try
            {
                using (StreamReader streamReader = new StreamReader(((System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest).GetResponse() as System.Net.HttpWebResponse).GetResponseStream(), Encoding.UTF8))
                    str = streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                if (message)
                    MessageBox.Show("Не работает УТМ\r\n" + ex.Message + "\r\n" + url);
            }
            return str;
        }

        /// <summary>
        /// Returns the FSRAR id found in organization XML. It runs
        /// Организация_Информация.ПолучитьИзXML on the text and reads
        /// Организация_Информация.FsrarID right after, so the result comes from that shared static
        /// member rather than from a return value. An empty string returns "" without any parsing,
        /// and any exception from either step is swallowed and also gives "".
        /// </summary>
        public static string GetFSRARID(string xml)
        {
            string fsrarId = "";
            try
            {
                if (xml != "")
                {
                    Организация_Информация.ПолучитьИзXML(xml);
                    return Организация_Информация.FsrarID;
                }
            }
            catch
            {
            }
            return fsrarId;
        }

        /// <summary>
        /// Reads the UTM version and sets the connection string. If the database file is missing it
        /// creates the database, and then it raises the schema to level 4 step by step. The level
        /// is kept in bd\&lt;id&gt;_migrate.txt. Each step runs only when the stored level is below
        /// its number and rewrites the file after its work, so a step that throws leaves the level
        /// unchanged and runs again on the next call. Exceptions from SQLite propagate to the
        /// caller.
        /// </summary>
        public static void GetVersiaUTM_CreateDB()
        {
            // No message box here: an unreachable UTM gives "", IndexOf finds no 'b', and
            // Data.Поддерживаются_остатки_1рег_v3 keeps whatever value it already had.
            Data.Версия_УТМ = Kernel.SendRequest(Data.Путь_до_утм + "info/version", false);
            int num1 = 2646;
            int result1 = 0;
            // The text after the first 'b' must parse as an integer and be greater than num1. For
            // example, a version ending in "b2700" gives 2700 and sets the flag true, and "b2646"
            // sets it false. "b27x" fails TryParse and leaves the flag unchanged.
            int num2 = Data.Версия_УТМ.IndexOf('b');
            if (num2 != -1 && Data.Версия_УТМ.Length > num2 + 1 && int.TryParse(Data.Версия_УТМ.Substring(num2 + 1), out result1))
                Data.Поддерживаются_остатки_1рег_v3 = result1 > num1;
            // Every database method in this class connects through this string, so it has to be
            // set before any of them runs. The file is bd\<FSRAR id>.db under the application
            // folder.
            Data.ПодключениеКБД = "Data Source=" + Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + ".db;Version=3;Encoding=windows-1251;Pooling=True;";
            // A brand-new database gets its base tables here, including those that migration 1
            // would add, and the level is written as 1. Migration 1 is therefore skipped, while
            // migrations 2 to 4 still run below and add Protocol_ActWriteOff, its renamed columns
            // and the Источник column of Marki.
            if (!File.Exists(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + ".db"))
            {
                lock (Data.БДЛокер)
                {
                    // Opening a connection to a file that does not exist makes SQLite create it,
                    // which is how the .db file comes into being.
                    using (SQLiteConnection connection = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        connection.Open();
                        // Documents requires name, date, xml, outxml and keyxml.
                        // Сохранить_документ supplies all five, and other stays NULL until
                        // Сохранить_остатки writes a merge error there.
                        new SQLiteCommand()
                        {
                            Connection = connection,
                            CommandText = "CREATE TABLE Documents(id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE, name TEXT NOT NULL, date TEXT NOT NULL, xml TEXT NOT NULL, outxml TEXT NOT NULL, keyxml TEXT NOT NULL, other TEXT)"
                        }.ExecuteNonQuery();
                        // One command object is reused for the remaining tables by swapping
                        // CommandText before each ExecuteNonQuery.
                        SQLiteCommand sqLiteCommand = new SQLiteCommand();
                        sqLiteCommand.Connection = connection;
                        sqLiteCommand.CommandText = "CREATE TABLE Out(id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE, registrator TEXT NOT NULL, outxml TEXT NOT NULL, keyxml TEXT NOT NULL, key TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE InU(id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE, registrator TEXT NOT NULL, xml TEXT NOT NULL, key TEXT, work TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE SpravkaB (id INTEGER PRIMARY KEY AUTOINCREMENT, Справка TEXT, Поштучная TEXT, ОбъемноСортовая TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE Reg3_error (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, xml TEXT, операция TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE Ban (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, комментарий TEXT, xml TEXT, операция TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE TTN (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерTTN TEXT, xml TEXT NOT NULL, outxml TEXT NOT NULL, keyxml TEXT NOT NULL , Статус TEXT)";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "CREATE TABLE Marki (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, марка TEXT, остаток TEXT, списано Text)";
                        sqLiteCommand.ExecuteNonQuery();
                        // WriteBD is called while Data.БДЛокер is held and then takes
                        // Data.ФайлЛокер. OUT_UTM_BD nests the two locks in the same order, and no
                        // method here takes them in the opposite order.
                        Kernel.WriteBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt", "1");
                    }
                }
            }
            // A missing marker file reads as "" and leaves the level at 0, so a database without
            // one goes through every migration. Text that is not an integer makes Convert.ToInt32
            // throw out of this method.
            int int32 = 0;
            string str = Kernel.ReadBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt");
            if (str != "")
                int32 = Convert.ToInt32(str);
            // Level 1 makes sure the five later tables exist, then renames stored document names
            // and Out registrators ending in _v2 to their plain forms. Running it twice gives the
            // same result, because existing tables are skipped and renamed rows no longer match
            // the WHERE clauses.
            if (int32 < 1)
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        sqLiteConnection.Open();
                        SQLiteCommand sqLiteCommand = new SQLiteCommand();
                        sqLiteCommand.Connection = sqLiteConnection;
                        // Table names come from sqlite_master, so each CREATE below runs only for
                        // a table that is missing.
                        sqLiteCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                        List<string> stringList = new List<string>();
                        using (SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader())
                        {
                            while (sqLiteDataReader.Read())
                                stringList.Add(sqLiteDataReader.GetString(0));
                        }
                        if (!stringList.Contains("SpravkaB"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE SpravkaB (id INTEGER PRIMARY KEY AUTOINCREMENT, Справка TEXT, Поштучная TEXT, ОбъемноСортовая TEXT)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                        if (!stringList.Contains("Reg3_error"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE Reg3_error (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, xml TEXT, операция TEXT)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                        if (!stringList.Contains("Ban"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE Ban (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, комментарий TEXT, xml TEXT, операция TEXT)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                        if (!stringList.Contains("TTN"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE TTN (id INTEGER PRIMARY KEY AUTOINCREMENT, НомерTTN TEXT, xml TEXT NOT NULL, outxml TEXT NOT NULL, keyxml TEXT NOT NULL , Статус TEXT)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                        if (!stringList.Contains("Marki"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE Marki (id INTEGER PRIMARY KEY AUTOINCREMENT, алкокод TEXT, справка2 TEXT, марка TEXT, остаток TEXT, списано Text)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                        // After these updates, lookups by ReplyRests, ReplyRests_start,
                        // ReplyRestsShop and ReplyRestsShop_start also find rows that were saved
                        // under the _v2 names.
                        sqLiteCommand.CommandText = "UPDATE Documents SET name = 'ReplyRests' WHERE name = 'ReplyRests_v2'";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "UPDATE Out SET registrator = 'ReplyRests' WHERE registrator = 'ReplyRests_v2'";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "UPDATE Documents SET name = 'ReplyRests_start' WHERE name = 'ReplyRests_v2_start'";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "UPDATE Documents SET name = 'ReplyRestsShop' WHERE name = 'ReplyRestsShop_v2'";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "UPDATE Out SET registrator = 'ReplyRestsShop' WHERE registrator = 'ReplyRestsShop_v2'";
                        sqLiteCommand.ExecuteNonQuery();
                        sqLiteCommand.CommandText = "UPDATE Documents SET name = 'ReplyRestsShop_start' WHERE name = 'ReplyRestsShop_v2_start'";
                        sqLiteCommand.ExecuteNonQuery();
                    }
                }
                // The level is written only after the lock and connection are released. int32 is
                // raised so the next step runs in this same call.
                Kernel.WriteBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt", "1");
                int32 = 1;
            }
            // Level 2 adds Protocol_ActWriteOff with outxml and inxml columns if the table is
            // missing; level 3 replaces those columns right after.
            if (int32 < 2)
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        sqLiteConnection.Open();
                        SQLiteCommand sqLiteCommand = new SQLiteCommand();
                        sqLiteCommand.Connection = sqLiteConnection;
                        sqLiteCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                        List<string> stringList = new List<string>();
                        using (SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader())
                        {
                            while (sqLiteDataReader.Read())
                                stringList.Add(sqLiteDataReader.GetString(0));
                        }
                        if (!stringList.Contains("Protocol_ActWriteOff"))
                        {
                            sqLiteCommand.CommandText = "CREATE TABLE Protocol_ActWriteOff (id INTEGER PRIMARY KEY AUTOINCREMENT, outxml TEXT NOT NULL, inxml TEXT NOT NULL)";
                            sqLiteCommand.ExecuteNonQuery();
                        }
                    }
                }
                Kernel.WriteBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt", "2");
                int32 = 2;
            }
            // Level 3 adds Исходящий_XML and Входящий_XML, copies outxml and inxml into them for
            // existing rows, then drops the old columns. Unlike the earlier steps it does not look
            // at the schema first, so it expects the table exactly as level 2 leaves it.
            if (int32 < 3)
            {
                lock (Data.БДЛокер)
                {
                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                    {
                        sqLiteConnection.Open();
                        // Both ALTER statements sit in one CommandText, and System.Data.SQLite
                        // runs them one after another.
                        using (SQLiteCommand sqLiteCommand1 = new SQLiteCommand("ALTER TABLE Protocol_ActWriteOff ADD COLUMN Исходящий_XML TEXT;\r\n                                 ALTER TABLE Protocol_ActWriteOff ADD COLUMN Входящий_XML TEXT;", sqLiteConnection))
                            sqLiteCommand1.ExecuteNonQuery();
                        using (SQLiteCommand sqLiteCommand2 = new SQLiteCommand("UPDATE Protocol_ActWriteOff SET Исходящий_XML = outxml, Входящий_XML = inxml;", sqLiteConnection))
                            sqLiteCommand2.ExecuteNonQuery();
                        using (SQLiteCommand sqLiteCommand3 = new SQLiteCommand("ALTER TABLE Protocol_ActWriteOff DROP COLUMN outxml;\r\n                                     ALTER TABLE Protocol_ActWriteOff DROP COLUMN inxml;", sqLiteConnection))
                            sqLiteCommand3.ExecuteNonQuery();
                    }
                }
                // int32 is not raised here, but any value below 3 is also below 4, so the last
                // step still runs in the same call.
                Kernel.WriteBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt", "3");
            }
            // Level 4 runs for stored levels up to 3 and adds the Источник column to Marki.
            if (int32 >= 4)
                return;
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    sqLiteConnection.Open();
                    using (SQLiteCommand sqLiteCommand = new SQLiteCommand("ALTER TABLE Marki ADD COLUMN Источник TEXT;", sqLiteConnection))
                        sqLiteCommand.ExecuteNonQuery();
                }
            }
            Kernel.WriteBD(Application.StartupPath + "\\bd\\" + Data.ФСРАР_айди + "_migrate.txt", "4");
        }

        /// <summary>
        /// Posts the file as a multipart form and returns the reply body. The form has a single
        /// part named xml_file that carries the file name. A non-success status throws
        /// HttpRequestException from EnsureSuccessStatusCode, and a missing file throws from
        /// FileStream; the callers in this class catch both. The call blocks on the async methods
        /// and holds Data.ФайлЛокер for the whole round trip, so WriteBD and ReadBD elsewhere wait
        /// until the UTM answers.
        /// </summary>
        public static string UploadFile(string filename, string url)
        {
            lock (Data.ФайлЛокер)
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    using (MultipartFormDataContent content1 = new MultipartFormDataContent())
                    {
                        using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            using (StreamContent content2 = new StreamContent((Stream)fileStream))
                            {
                                // The file part itself is labelled multipart/form-data rather than
                                // being left without a content type.
                                content2.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data");
                                content1.Add((HttpContent)content2, "xml_file", Path.GetFileName(filename));
                                HttpResponseMessage result = httpClient.PostAsync(url, (HttpContent)content1).GetAwaiter().GetResult();
                                result.EnsureSuccessStatusCode();
                                return result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds two code strings from schema\Классификатор.txt, whose lines have the form
        /// code=flag. Flag "1" puts the code into Data.МаркированныйАлкогольКоды and any other
        /// value puts it into Data.НЕМаркированныйАлкогольКоды, each code wrapped in angle
        /// brackets. For example, lines "200=1" and "20=0" give "&lt;200&gt;" and "&lt;20&gt;", so
        /// a search for "&lt;20&gt;" cannot match inside "&lt;200&gt;".
        /// </summary>
        public static void Load_classificator()
        {
            // Both strings are cleared first, so a second call does not duplicate codes, and a
            // missing file leaves them empty.
            Data.МаркированныйАлкогольКоды = "";
            Data.НЕМаркированныйАлкогольКоды = "";
            // Lines are split on '\n' only. Trim then removes the '\r' of CRLF endings and any
            // spaces around the code and the flag.
            foreach (string str1 in Kernel.ReadBD(Application.StartupPath + "\\schema\\Классификатор.txt").Split('\n'))
            {
                string[] strArray = str1.Split('=');
                // Blank lines, lines without '=' and lines with more than one '=' split into a
                // count other than 2 and are skipped.
                if (strArray.Length != 2)
                    continue;
                if (strArray[1].Trim() == "1")
                    Data.МаркированныйАлкогольКоды += "<" + strArray[0].Trim() + ">";
                else
                    Data.НЕМаркированныйАлкогольКоды += "<" + strArray[0].Trim() + ">";
            }
        }

        /// <summary>
        /// Reads schema\Лимиты.txt as name=value lines and stores integer values into the matching
        /// Лимиты fields. Names must match exactly after trimming, case included. Unknown names,
        /// values that are not integers and lines with more than one '=' are ignored. The fields
        /// are not reset first, so each one keeps its previous value unless a valid line overrides
        /// it, and a later line for the same name wins.
        /// </summary>
        public static void Load_limit()
        {
            foreach (string str1 in Kernel.ReadBD(Application.StartupPath + "\\schema\\Лимиты.txt").Split('\n'))
            {
                if (!string.IsNullOrWhiteSpace(str1) && str1.Contains("="))
                {
                    string[] strArray = str1.Split('=');
                    if (strArray.Length == 2)
                    {
                        string str2 = strArray[0].Trim();
                        string str3 = strArray[1].Trim();
                        int result;
                        // Every continue in this switch moves on to the next line of the file;
                        // when TryParse fails, the field is simply left as it was.
                        switch (str2)
                        {
                            case "НеотработанныеТТН":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.НеотработанныеТТН = result;
                                    continue;
                                }
                                continue;
                            case "Остатки1регистра":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.Остатки1регистра = result;
                                    continue;
                                }
                                continue;
                            case "Остатки2регистра":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.Остатки2регистра = result;
                                    continue;
                                }
                                continue;
                            case "ПодтвержденияТТН":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ПодтвержденияТТН = result;
                                    continue;
                                }
                                continue;
                            case "ПерезапросТТН":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ПерезапросТТН = result;
                                    continue;
                                }
                                continue;
                            case "Передача2регистр":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.Передача2регистр = result;
                                    continue;
                                }
                                continue;
                            case "ПолучениеИнфоОбОрганизации":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ПолучениеИнфоОбОрганизации = result;
                                    continue;
                                }
                                continue;
                            case "ЗапросМарок":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ЗапросМарок = result;
                                    continue;
                                }
                                continue;
                            case "ПроверкаМарок":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ПроверкаМарок = result;
                                    continue;
                                }
                                continue;
                            case "Списание1регистра":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.Списание1регистра = result;
                                    continue;
                                }
                                continue;
                            case "Списание2регистра":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.Списание2регистра = result;
                                    continue;
                                }
                                continue;
                            case "ПолучениеИнфоДвиженияПоСправке2":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ПолучениеИнфоДвиженияПоСправке2 = result;
                                    continue;
                                }
                                continue;
                            case "ОтвязкаМарок":
                                if (int.TryParse(str3, out result))
                                {
                                    Лимиты.ОтвязкаМарок = result;
                                    continue;
                                }
                                continue;
                            default:
                                continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends each non-empty request in zapros to the UTM on one background thread and returns
        /// at once. Most table names share one pattern: write the XML to a fixed file under
        /// xml_zapros and send it with OUT_UTM_BD. Then read key from the returned Out row, store
        /// it in the table_name row whose НомерСтроки equals the list index, and sleep limit_time
        /// seconds. Check_mark_Table reads the reply directly instead and writes a final status. An
        /// unknown table_name ends the thread without doing anything.
        /// </summary>
        public static void Mass_OUT_UTM(
          string table_name,
          List<string> zapros,
          int limit_time)
        {
            // The thread reads zapros by index while it runs, so it expects the caller's list not
            // to change until the run ends. Nothing reports completion; progress shows only in the
            // table rows.
            new Thread((ThreadStart)(() =>
            {
                if (table_name == "NoAnswerTTN_Hide_Table")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        // Empty entries are skipped with no send and no pause, but they still
                        // advance index.
                        if (!(str == ""))
                        {
                            string id = "";
                            // The endpoint is chosen by the first version marker found, checked
                            // from v4 downward. Plain WayBillAct is the fallback for text that
                            // carries none of them.
                            if (str.IndexOf("WayBillAct_v4") != -1)
                            {
                                // Each item overwrites the same xml_zapros file before it is sent.
                                // OUT_UTM_BD reads that file back into Out.outxml, so the Out row
                                // holds the text actually sent.
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\WayBillAct_v4.xml", str);
                                // This relative path resolves against the current directory, while
                                // WriteBD above uses Application.StartupPath. Both point to the
                                // same file only when the process runs with its startup folder as
                                // the current directory.
                                id = Kernel.OUT_UTM_BD("xml_zapros/WayBillAct_v4.xml", "opt/in/WayBillAct_v4", "NoAnswerTTN_Hide_Table");
                            }
                            else if (str.IndexOf("WayBillAct_v3") != -1)
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\WayBillAct_v3.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/WayBillAct_v3.xml", "opt/in/WayBillAct_v3", "NoAnswerTTN_Hide_Table");
                            }
                            else if (str.IndexOf("WayBillAct_v2") != -1)
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\WayBillAct_v2.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/WayBillAct_v2.xml", "opt/in/WayBillAct_v2", "NoAnswerTTN_Hide_Table");
                            }
                            else
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\WayBillAct.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/WayBillAct.xml", "opt/in/WayBillAct", "NoAnswerTTN_Hide_Table");
                            }
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    // Out.key holds the text of the <url> element that OUT_UTM_BD
                                    // found in the UTM reply, or "" if the send failed. A failed
                                    // send therefore still writes "" into the table row.
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE NoAnswerTTN_Hide_Table SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        // index is the zero-based position in zapros, counting
                                        // skipped empty entries. НомерСтроки in the target table
                                        // must therefore count from 0 in the same order as the
                                        // list.
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            // limit_time is in seconds. The pause follows only items that were
                            // sent, and 0 sends them back to back.
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "TTN_Reload")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            // Same pattern with one fixed endpoint, QueryResendDoc.
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryResendDoc.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/QueryResendDoc.xml", "opt/in/QueryResendDoc", "TTN_Reload");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE TTN_Reload SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Get_org_fsrar_id")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            // Get_org_fsrar_id and Get_org_inn post to the same QueryClients_v2
                            // endpoint, but through different files, and they record different
                            // registrators in Out.
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryClients_v2.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/QueryClients_v2.xml", "opt/in/QueryClients_v2", "Get_org_fsrar_id");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE Get_org_fsrar_id SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Get_org_inn")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryClients_v2_inn.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/QueryClients_v2_inn.xml", "opt/in/QueryClients_v2", "Get_org_inn");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE Get_org_inn SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "ActUnFixBarCode")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActUnFixBarCode.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/ActUnFixBarCode.xml", "opt/in/ActUnFixBarCode", "ActUnFixBarCode");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE ActUnFixBarCode SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Get_History_Form_2")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            string id = "";
                            // A request containing QueryForm2History goes to that endpoint;
                            // anything else is sent as QueryHistoryFormB.
                            if (str.IndexOf("QueryForm2History") != -1)
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryForm2History.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/QueryForm2History.xml", "opt/in/QueryForm2History", "Get_History_Form_2");
                            }
                            else
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryHistoryFormB.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/QueryHistoryFormB.xml", "opt/in/QueryHistoryFormB", "Get_History_Form_2");
                            }
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE Get_History_Form_2 SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "PerenosReg2_Table")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            // PerenosReg2_Table and PerenosReg2Mass_Table both post to
                            // TransferToShop and differ only in file name, registrator and target
                            // table.
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\TransferToShop.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/TransferToShop.xml", "opt/in/TransferToShop", "PerenosReg2_Table");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE PerenosReg2_Table SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "PerenosReg2Mass_Table")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\TransferToShop_Mass.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/TransferToShop_Mass.xml", "opt/in/TransferToShop", "PerenosReg2Mass_Table");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE PerenosReg2Mass_Table SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Zapros_Marok_Table")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryRestBCode.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/QueryRestBCode.xml", "opt/in/QueryRestBCode", "Zapros_Marok_Table");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE Zapros_Marok_Table SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "ActWriteOff_reg1")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            string id = "";
                            // Text containing ActWriteOff_v3 goes to the v3 endpoint; everything
                            // else, including text marked v4 or with no version, goes to v4.
                            if (str.IndexOf("ActWriteOff_v3") != -1)
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActWriteOff_v3.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/ActWriteOff_v3.xml", "opt/in/ActWriteOff_v3", "ActWriteOff_reg1");
                            }
                            else
                            {
                                Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActWriteOff_v4.xml", str);
                                id = Kernel.OUT_UTM_BD("xml_zapros/ActWriteOff_v4.xml", "opt/in/ActWriteOff_v4", "ActWriteOff_reg1");
                            }
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE ActWriteOff_reg1 SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "ActWriteOff_reg2")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActWriteOffShop_v2.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/ActWriteOffShop_v2.xml", "opt/in/ActWriteOffShop_v2", "ActWriteOff_reg2");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE ActWriteOff_reg2 SET ИдентификаторЗапроса = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Peresort")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActWriteOffShop_v2_Peresort.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/ActWriteOffShop_v2_Peresort.xml", "opt/in/ActWriteOffShop_v2", "Peresort");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        // Peresort and Peresort_post fill two columns of the same
                                        // Peresort table, matched by НомерСтроки. The write-off
                                        // key goes into Запрос_списание here, and the
                                        // ActChargeOnShop_v2 key goes into Запрос_постановка in
                                        // the next branch.
                                        sqLiteCommand.CommandText = "UPDATE Peresort SET Запрос_списание = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else if (table_name == "Peresort_post")
                {
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str = zapros[index];
                        if (!(str == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\ActChargeOnShop_v2.xml", str);
                            string id = Kernel.OUT_UTM_BD("xml_zapros/ActChargeOnShop_v2.xml", "opt/in/ActChargeOnShop_v2", "Peresort_post");
                            lock (Data.БДЛокер)
                            {
                                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                {
                                    sqLiteConnection.Open();
                                    SQLiteCommand sqLiteCommand = new SQLiteCommand();
                                    sqLiteCommand.Connection = sqLiteConnection;
                                    sqLiteCommand.CommandText = "SELECT keyxml, key FROM Out WHERE id = @rowid";
                                    sqLiteCommand.Parameters.AddWithValue("@rowid", (object)id);
                                    SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader();
                                    if (sqLiteDataReader.Read())
                                    {
                                        string str1 = sqLiteDataReader.GetString(0);
                                        string str2 = sqLiteDataReader.GetString(1);
                                        sqLiteDataReader.Close();
                                        sqLiteCommand.Parameters.Clear();
                                        sqLiteCommand.CommandText = "UPDATE Peresort SET Запрос_постановка = @key WHERE НомерСтроки = @id";
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)str2);
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
                else
                {
                    // Any table name not handled above, other than Check_mark_Table, returns here
                    // and the thread ends.
                    if (!(table_name == "Check_mark_Table"))
                        return;
                    for (int index = 0; index < zapros.Count; ++index)
                    {
                        string str1 = zapros[index];
                        if (!(str1 == ""))
                        {
                            Kernel.WriteBD(Application.StartupPath + "\\xml_zapros\\QueryFilter.xml", str1);
                            // SendUTMGetOtvet returns the reply itself, not an Out row id. This
                            // branch decides the outcome from the reply text and writes nothing to
                            // Out.
                            string Otvet = Kernel.SendUTMGetOtvet("xml_zapros/QueryFilter.xml", "opt/in/QueryFilter");
                            // The checks run in this order. A reply containing Проверка пройдена
                            // marks the row done. Otherwise a reply containing Штрихкод не найден
                            // is parsed for marks to write off. Anything else, including UTM error
                            // texts, is flagged for manual review.
                            if (Otvet.IndexOf("Проверка пройдена") != -1)
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        sqLiteConnection.Open();
                                        SQLiteCommand sqLiteCommand = new SQLiteCommand()
                                        {
                                            Connection = sqLiteConnection,
                                            CommandText = "UPDATE Check_mark_Table SET ИдентификаторЗапроса = @key,Статус = @result WHERE НомерСтроки = @id"
                                        };
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)"Выполнено");
                                        sqLiteCommand.Parameters.AddWithValue("@result", (object)"[ФИНАЛ] Проверка пройдена");
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            else if (Otvet.IndexOf("Штрихкод не найден") != -1)
                            {
                                // LoadXml throws on a reply that is not well-formed XML, and
                                // nothing in this thread catches it.
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.LoadXml(Otvet);
                                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                                namespaceManager.AddNamespace("ns", "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01");
                                namespaceManager.AddNamespace("default", "http://fsrar.ru/WEGAIS/ReplyFilter");
                                // ReplyFilter is looked up in the ns namespace, while its bc
                                // children are in the ReplyFilter namespace under the prefix
                                // default. If the element is missing, no Marki row changes and the
                                // count stays 0.
                                XmlNode xmlNode = xmlDocument.SelectSingleNode("//ns:ReplyFilter", namespaceManager);
                                int num = 0;
                                if (xmlNode != null)
                                {
                                    foreach (XmlNode selectNode in xmlNode.SelectNodes("default:bc", namespaceManager))
                                    {
                                        string innerText = selectNode.InnerText;
                                        ++num;
                                        // Each mark gets its own lock and connection, so other
                                        // database work can run between marks. Every Marki row
                                        // with that mark text gets the timestamped note in
                                        // списано.
                                        lock (Data.БДЛокер)
                                        {
                                            using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                            {
                                                sqLiteConnection.Open();
                                                SQLiteCommand sqLiteCommand = new SQLiteCommand()
                                                {
                                                    Connection = sqLiteConnection,
                                                    CommandText = "UPDATE Marki SET списано = @result WHERE марка = @марка"
                                                };
                                                sqLiteCommand.Parameters.AddWithValue("@result", (object)("Проверкой марок в фильтре " + DateTime.Now.ToString()));
                                                sqLiteCommand.Parameters.AddWithValue("@марка", (object)innerText);
                                                sqLiteCommand.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                }
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        sqLiteConnection.Open();
                                        SQLiteCommand sqLiteCommand = new SQLiteCommand()
                                        {
                                            Connection = sqLiteConnection,
                                            CommandText = "UPDATE Check_mark_Table SET ИдентификаторЗапроса = @key,Статус = @result WHERE НомерСтроки = @id"
                                        };
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)"Обновлено");
                                        // num counts the bc elements read, not the rows updated.
                                        // Three bc elements give "[ФИНАЛ] Списано 3 шт." even if
                                        // some of those marks are absent from Marki.
                                        sqLiteCommand.Parameters.AddWithValue("@result", (object)("[ФИНАЛ] Списано " + (object)num + " шт."));
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                lock (Data.БДЛокер)
                                {
                                    using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                                    {
                                        sqLiteConnection.Open();
                                        SQLiteCommand sqLiteCommand = new SQLiteCommand()
                                        {
                                            Connection = sqLiteConnection,
                                            CommandText = "UPDATE Check_mark_Table SET ИдентификаторЗапроса = @key,Статус = @result WHERE НомерСтроки = @id"
                                        };
                                        sqLiteCommand.Parameters.AddWithValue("@key", (object)"Отказ");
                                        sqLiteCommand.Parameters.AddWithValue("@result", (object)"[ФИНАЛ][ПОКАЗ ОТВЕТА] Неизвестный ответ - разберитесь в ситуации вручную!");
                                        sqLiteCommand.Parameters.AddWithValue("@id", (object)index);
                                        sqLiteCommand.ExecuteNonQuery();
                                    }
                                }
                                // The reply is shown only after the row is written. PokasOtvetaUTM
                                // saves it under output and tries to open it.
                                Kernel.PokasOtvetaUTM(Otvet);
                            }
                            Thread.Sleep(limit_time * 1000);
                        }
                    }
                }
            }))
            {
                // A background thread does not keep the process alive, so closing the program
                // stops any remaining requests partway through the list.
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// Posts a request file to the UTM path url, logs the attempt as one Out row and returns
        /// that row's id as a string. On success, the reply text goes into keyxml and the content
        /// of its first &lt;url&gt; element goes into key. When the reply contains &lt;/error&gt;
        /// or anything throws, keyxml gets an error text starting with Ошибка УТМ and key stays "".
        /// A row is inserted in each of these cases; database exceptions propagate.
        /// </summary>
        public static string OUT_UTM_BD(string filename, string url, string registrator)
        {
            string Otvet = "";
            string url1 = "";
            string str1 = "";
            try
            {
                str1 = Kernel.UploadFile(filename, Data.Путь_до_утм + url);
                // The reply is converted before both checks, and str1 is overwritten as well, so
                // the catch text below carries the converted reply. If UploadFile itself throws,
                // str1 is still "" there.
                string result_otv = str1 = Kernel.ConvertUTF8toWindows(str1);
                if (result_otv.IndexOf("</error>") != -1)
                {
                    try
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(result_otv);
                        // An <error> element anywhere in the reply supplies the message. If there
                        // is none, the whole reply follows the prefix.
                        XmlNode xmlNode = xmlDocument.SelectSingleNode("//error");
                        if (xmlNode != null)
                            Otvet = "Ошибка УТМ: " + xmlNode.InnerText;
                        else
                            Otvet = "Ошибка УТМ: " + result_otv;
                    }
                    catch (Exception ex)
                    {
                        Otvet = "Ошибка УТМ: (преобразование xml не возможно)" + ex.Message + " ответ УТМ " + result_otv;
                    }
                }
                else
                {
                    Otvet = result_otv;
                    XmlDocument xmlDocument = new XmlDocument();
                    // A success reply that is not XML throws here. The outer catch then replaces
                    // Otvet with an error text and leaves url1 empty.
                    xmlDocument.LoadXml(result_otv);
                    XmlNode xmlNode = xmlDocument.SelectSingleNode("//url");
                    if (xmlNode != null)
                        url1 = xmlNode.InnerText;
                }
            }
            catch (Exception ex)
            {
                Otvet = "Ошибка УТМ: (ошибка выполнения запроса)" + ex.Message + " ответ УТМ " + str1;
            }
            string id = "-1";
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    sqLiteConnection.Open();
                    SQLiteCommand sqLiteCommand = new SQLiteCommand()
                    {
                        Connection = sqLiteConnection,
                        CommandText = "INSERT INTO Out (registrator, outxml, keyxml, key) VALUES ( @registrator, @outxml, @keyxml, @key)"
                    };
                    sqLiteCommand.Parameters.AddWithValue("@registrator", (object)registrator);
                    // outxml is read back from the request file through the same relative path
                    // used for the upload, which nests Data.ФайлЛокер inside Data.БДЛокер.
                    sqLiteCommand.Parameters.AddWithValue("@outxml", (object)Kernel.ReadBD(filename));
                    sqLiteCommand.Parameters.AddWithValue("@keyxml", (object)Otvet);
                    sqLiteCommand.Parameters.AddWithValue("@key", (object)url1);
                    sqLiteCommand.ExecuteNonQuery();
                    // last_insert_rowid is tracked per connection. This connection belongs to the
                    // call and is held under the lock, so it returns the row just inserted.
                    sqLiteCommand.CommandText = "SELECT last_insert_rowid()";
                    id = sqLiteCommand.ExecuteScalar().ToString();
                }
            }
            return id;
        }

        /// <summary>
        /// Posts a file and returns the UTM reply text itself rather than its url. Only error
        /// replies, recognised by &lt;/error&gt;, are converted and reduced to "Ошибка УТМ: " plus
        /// the &lt;error&gt; text; success replies come back unconverted. A failed upload shows a
        /// message box, even when called from Mass_OUT_UTM's background thread. It then returns the
        /// fixed unavailable-UTM text, which Check_mark_Table treats as an unknown reply.
        /// </summary>
        public static string SendUTMGetOtvet(string filename, string url)
        {
            string str1 = "";
            string str2 = "";
            try
            {
                str2 = Kernel.UploadFile(filename, Data.Путь_до_утм + url);
                if (str2.IndexOf("</error>") != -1)
                {
                    try
                    {
                        string result_otv = str2 = Kernel.ConvertUTF8toWindows(str2);
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(result_otv);
                        XmlNode xmlNode = xmlDocument.SelectSingleNode("//error");
                        if (xmlNode != null)
                            str1 = "Ошибка УТМ: " + xmlNode.InnerText;
                        else
                            str1 = "Ошибка УТМ: " + result_otv;
                    }
                    catch (Exception ex)
                    {
                        str1 = "Ошибка УТМ: (преобразование xml не возможно)" + ex.Message + " ответ УТМ " + str2;
                    }
                }
                else
                    str1 = str2;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + str2);
                str1 = "Ошибка! Не доступен УТМ!";
            }
            return str1;
        }

        /// <summary>
        /// Posts a file and returns the reply's &lt;url&gt; text on success, or a message for the
        /// user on failure. When namefile is given, the raw reply is saved to
        /// zapros\aid_&lt;namefile&gt;.txt before any check. An error reply gives the key-check
        /// message, or the phrase from через up to &lt;/error&gt; prefixed with Повторите. An error
        /// reply containing neither phrase returns "".
        /// </summary>
        public static string SendUTM(string filename, string url, string namefile = "")
        {
            string str1 = "";
            string str2 = "";
            try
            {
                str2 = Kernel.UploadFile(filename, Data.Путь_до_утм + url);
                if (namefile != "")
                    Kernel.WriteBD(Application.StartupPath + "\\zapros\\aid_" + namefile + ".txt", str2);
                if (str2.IndexOf("</error>") != -1)
                {
                    string otv = Kernel.ConvertUTF8toWindows(str2);
                    if (otv.IndexOf("Ошибка при проверке ключа") != -1)
                    {
                        str1 = "Ошибка при проверке ключа - перезапустите УТМ или перезапишите РСА";
                    }
                    else
                    {
                        // Example: an error text ending in "через 5 минут</error>" gives
                        // "Повторите через 5 минут". The slice stops at the first </error>.
                        if (otv.IndexOf("через") != -1)
                            str1 = "Повторите " + otv.Substring(otv.IndexOf("через"), otv.IndexOf("</error>") - otv.IndexOf("через"));
                    }

                }
                else
                {
                    // In a success reply without <url>, IndexOf returns -1 and startIndex becomes
                    // 4. The search for </url> then fails, and Substring throws, which the catch
                    // turns into the unavailable-UTM message. For <a><url>X</url></a>, startIndex
                    // is 8, </url> is at 9, and the slice is exactly X.
                    int startIndex = str2.IndexOf("<url>") + "<url>".Length;
                    int num = str2.IndexOf("</url>", startIndex);
                    str1 = str2.Substring(startIndex, num - startIndex);
                }
            }
            catch (Exception ex)
            {
                str1 = "Ошибка! Не доступен УТМ! " + ex.Message;
            }
            return str1;
        }

        /// <summary>
        /// Prefixes the UTM base address unless url already contains it somewhere, so "opt/out" and
        /// the full address reach the same GET. Failures show a message box, because SendRequest is
        /// called with message left at true.
        /// </summary>
        public static string GetUTM(string url)
        {
            if (url.IndexOf(Data.Путь_до_утм) == -1)
                url = Data.Путь_до_утм + url;
            return Kernel.SendRequest(url);
        }

        /// <summary>
        /// Encodes the text to Windows-1251 bytes, then has Encoding.Convert read those bytes as
        /// UTF-8 and re-encode them as Windows-1251, and finally decodes the result. The net effect
        /// is the UTF-8 reading of the text's Windows-1251 bytes. ASCII passes through unchanged,
        /// and characters that are UTF-8 bytes shown one by one in Windows-1251 come back as the
        /// characters they encode. Byte runs that are not valid UTF-8 become U+FFFD, which
        /// Windows-1251 cannot hold, so they end up as '?'.
        /// </summary>
        public static string ConvertUTF8toWindows(string result_otv)
        {
            Encoding utf8 = Encoding.GetEncoding("UTF-8");
            Encoding windows1251 = Encoding.GetEncoding("Windows-1251");
            byte[] bytes = windows1251.GetBytes(result_otv);
            byte[] numArray = Encoding.Convert(utf8, windows1251, bytes);
            return windows1251.GetString(numArray);
        }

        /// <summary>
        /// Writes result_otv to a new file under output and opens it with the program associated
        /// with .txt files. Names are random numbers from 11111111 to 999999998, drawn again while
        /// a file of that name already exists. If no program can open the file, Process.Start
        /// throws Win32Exception and only the saved copy remains; other exceptions propagate.
        /// </summary>
        public static void PokasOtvetaUTM(string result_otv)
        {
            string str;
            do
            {
                str = new Random().Next(11111111, 999999999).ToString();
            }
            while (File.Exists(Application.StartupPath + "\\output\\" + str + ".txt"));
            Kernel.WriteBD(Application.StartupPath + "\\output\\" + str + ".txt", result_otv);
            try
            {
                System.Diagnostics.Process.Start(Application.StartupPath + "\\output\\" + str + ".txt");
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Нечем открыть файл (Mono): копия ответа остается в output, работа продолжается.
            }
        }

        /// <summary>
        /// Looks for a license file for the current month and returns "full" when it matches, or ""
        /// in free mode; Data.Лицензия gets the matching label. The file's whole content must equal
        /// the uppercase MD5 hex of a fixed prefix, the FSRAR id, the month_year text and a fixed
        /// suffix. Nothing is trimmed, so a trailing newline makes the check fail. A file that does
        /// not match is deleted and the free mode is announced.
        /// </summary>
        public static string GetFunctional()
        {
            string str = "";
            if (!Directory.Exists(Application.StartupPath + "\\lice"))
                Directory.CreateDirectory(Application.StartupPath + "\\lice");
            // Creates lice and lice\<FSRAR id> when they are absent; nothing is written into them
            // here.
            if (!Directory.Exists(Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди))
                Directory.CreateDirectory(Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди);
            // The month has no leading zero, so month 3 gives a name starting with 3_ followed by
            // the year. Each new month therefore needs its own file.
            string index = DateTime.Now.Month.ToString() + "_" + DateTime.Now.Year.ToString();
            if (!File.Exists(Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди + "\\" + index + ".akv"))
            {
                Data.Лицензия = "Бесплатная";
                int num = (int) MessageBox.Show("Не найдена лицензия на программу!\r\nАктивирую бесплатный режим.", "EGAIS MASTER", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
            else
            {
                StreamReader streamReader = new StreamReader((Stream) new FileStream(Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди + "\\" + index + ".akv", FileMode.Open, FileAccess.Read, FileShare.Read));
                string s = streamReader.ReadToEnd();
                streamReader.Close();
                string instr = "LICENSE_SALT_PREFIX" + Data.ФСРАР_айди + index + "LICENSE_SALT_SUFFIX";
                string str2 = Kernel.MD5Hash(instr);
                if (s == str2)
                {
                    // Split('_') yields the month and then the year, so the label names the month
                    // number and the year the license covers.
                    Data.Лицензия = "Платная " + index.Split('_')[0] + " месяц " + index.Split('_')[1] + " года";
                    str = "full";
                }
                else
                {
                    // Only the current month's file is removed; files for other months in the
                    // folder are left alone.
                    File.Delete(Application.StartupPath + "\\lice\\" + Data.ФСРАР_айди + "\\" + index + ".akv");
                    Data.Лицензия = "Бесплатная";
                    int num = (int) MessageBox.Show("Не найдена лицензия на программу!\r\nАктивирую бесплатный режим.", "EGAIS MASTER", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the MD5 of instr as 32 uppercase hex characters, two per byte. On .NET
        /// Framework, Encoding.Default is the system ANSI code page, so the hash of non-ASCII input
        /// can differ between machines with different code pages. ASCII input hashes the same
        /// everywhere.
        /// </summary>
        public static string MD5Hash(string instr)
        {
            string empty = string.Empty;
            foreach (byte num in new MD5CryptoServiceProvider().ComputeHash(Encoding.Default.GetBytes(instr)))
                empty += num.ToString("X2");
            return empty;
        }

        /// <summary>
        /// Sends an HTTP DELETE to url exactly as given, without adding the UTM base as GetUTM
        /// does, and returns the reply body whatever its status code. Blocking on .Result wraps
        /// connection failures in AggregateException, which reaches the caller.
        /// </summary>
        public static string DelUTM(string url)
        {
            string str = "";
            using (HttpClient httpClient = new HttpClient())
                str = httpClient.DeleteAsync(url).Result.Content.ReadAsStringAsync().Result;
            return str;
        }

        /// <summary>
        /// Запрос ЕГАИС: документ documentType от Data.ФСРАР_айди с одним параметром или без.
        /// </summary>
        public static string Запрос_ЕГАИС(string documentType, string name = null, string value = null)
        {
            // Builds the request envelope: Documents with Version 1.0, Owner/FSRAR_ID set to
            // Data.ФСРАР_айди, and a Document holding one element named documentType. Without
            // name, that element is empty, because a null content item is ignored. With name, it
            // holds a single Parameters/Parameter pair of Name and Value. For example,
            // documentType QueryX with no name ends in <ns:Document><ns:QueryX
            // /></ns:Document></ns:Documents>.
            XNamespace ns = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
            XNamespace qp = "http://fsrar.ru/WEGAIS/QueryParameters";
            // Declaring xmlns:ns and xmlns:qp on the root makes the output use those two prefixes
            // throughout.
            XElement xml = new XElement(ns + "Documents", new XAttribute("Version", "1.0"),
                new XAttribute(XNamespace.Xmlns + "ns", ns), new XAttribute(XNamespace.Xmlns + "qp", qp),
                new XElement(ns + "Owner", new XElement(ns + "FSRAR_ID", Data.ФСРАР_айди)),
                new XElement(ns + "Document", new XElement(ns + documentType, name == null ? null :
                    new XElement(qp + "Parameters", new XElement(qp + "Parameter",
                        new XElement(qp + "Name", name), new XElement(qp + "Value", value))))));
            // XElement.ToString omits the XML declaration, so the UTF-8 declaration is added in
            // front by hand. DisableFormatting keeps the whole document on one line.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Записывает документ в Documents под именем name вместо прежнего.
        /// </summary>
        public static void Сохранить_документ(string name, string xml, string outxml, string keyxml)
        {
            // Deletes every Documents row with this name and inserts one new row, so after the
            // call only the new row carries the name. date is DateTime.Now in the current
            // culture's default format. other is left NULL, which clears any merge error recorded
            // earlier.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    sqLiteConnection.Open();
                    SQLiteCommand sqLiteCommand = new SQLiteCommand { Connection = sqLiteConnection, CommandText = "DELETE FROM Documents WHERE name = @name" };
                    sqLiteCommand.Parameters.AddWithValue("@name", name);
                    sqLiteCommand.ExecuteNonQuery();
                    // The @name parameter is kept for the INSERT; only the new values are added
                    // before the second execution.
                    sqLiteCommand.CommandText = "INSERT INTO Documents (name, date, xml, outxml, keyxml) VALUES (@name, @date, @xml, @outxml, @keyxml)";
                    sqLiteCommand.Parameters.AddWithValue("@date", DateTime.Now.ToString());
                    sqLiteCommand.Parameters.AddWithValue("@xml", xml);
                    sqLiteCommand.Parameters.AddWithValue("@outxml", outxml);
                    sqLiteCommand.Parameters.AddWithValue("@keyxml", keyxml);
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Поле документа Documents по имени; "" - документа нет.
        /// </summary>
        public static string Прочитать_документ(string name, string field = "xml")
        {
            // Returns the chosen column of the Documents row named name. It gives "" when there is
            // no row or the value is NULL, since Convert.ToString returns "" for both null and
            // DBNull. If several rows share the name, the first one SQLite returns wins.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    sqLiteConnection.Open();
                    // The column name goes straight into the SQL text, so only the literals other
                    // and date are passed through. Any other field value, misspelled or not, reads
                    // xml.
                    SQLiteCommand sqLiteCommand = new SQLiteCommand { Connection = sqLiteConnection, CommandText = "SELECT " + (field == "other" || field == "date" ? field : "xml") + " FROM Documents WHERE name = @name" };
                    sqLiteCommand.Parameters.AddWithValue("@name", name);
                    return Convert.ToString(sqLiteCommand.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Полные остатки: текущие (name) и основа для кратких (name_start). Краткие сливаются с
        /// основой через update; ошибка слияния оставляет текущие и пишется в их other.
        /// </summary>
        public static void Сохранить_остатки(string name, string Ответ, string Запрос, string Ответ_УТМ, Func<string, string, string> update = null)
        {
            // Without update, the reply is a full remains document and becomes both the current
            // copy (name) and the merge base (name_start). With update, Ответ is a short remains
            // document merged into the base. The base is never replaced on this path, so each
            // short reply is applied to the last full remains, not to the previous merge.
            if (update == null)
            {
                Kernel.Сохранить_документ(name, Ответ, Запрос, Ответ_УТМ);
                Kernel.Сохранить_документ(name + "_start", Ответ, Запрос, Ответ_УТМ);
                return;
            }
            // A missing base reads as "", which Update1Reg and Update2Reg answer with an [ERROR]
            // text. A short reply that arrives before any full one therefore ends in the error
            // branch.
            string result = update(Kernel.Прочитать_документ(name + "_start"), Ответ);
            if (!result.StartsWith("[ERROR]"))
            {
                Kernel.Сохранить_документ(name, result, Запрос, Ответ_УТМ);
                return;
            }
            // On an [ERROR] result the current row keeps its xml and gets the error text in other.
            // If no row has this name, the UPDATE changes nothing.
            lock (Data.БДЛокер)
            {
                using (SQLiteConnection sqLiteConnection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    sqLiteConnection.Open();
                    SQLiteCommand sqLiteCommand = new SQLiteCommand { Connection = sqLiteConnection, CommandText = "UPDATE Documents SET other = @other WHERE name = @name" };
                    sqLiteCommand.Parameters.AddWithValue("@other", result);
                    sqLiteCommand.Parameters.AddWithValue("@name", name);
                    sqLiteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Merges a short remains reply (ОстаткиМиниРег1) into a full one (ОстаткиРегистр1) by
        /// string search, without XML parsing. It returns the merged text or a text starting with
        /// [ERROR], and the short reply must be strictly newer. Each full StockPosition whose
        /// registration ids and AlcCode appear in the short reply is copied with the short reply's
        /// quantity. Positions not found there are left out of the result, and any short position
        /// that matches no full one makes the merge fail.
        /// </summary>
        public static string Update1Reg(string ОстаткиРегистр1, string ОстаткиМиниРег1)
        {
            if (string.IsNullOrEmpty(ОстаткиРегистр1))
                return "[ERROR] Остатки на 1м регистре пустые!";
            if (string.IsNullOrEmpty(ОстаткиМиниРег1))
                return "[ERROR] Краткие остатки на 1м регистре пустые!";
            try
            {
                string str1 = ОстаткиРегистр1;
                // Each date is cut from just after the opening RestsDate tag up to the next '<'.
                // The same offsets are used again below to copy the header.
                int num1 = str1.IndexOf("<rst:RestsDate>") + "<rst:RestsDate>".Length;
                int num2 = str1.IndexOf("<", num1);
                string str2 = str1.Substring(num1, num2 - num1);
                string asOtvetReq1Reg = ОстаткиМиниРег1;
                int num3 = asOtvetReq1Reg.IndexOf("<rst:RestsDate>") + "<rst:RestsDate>".Length;
                int num4 = asOtvetReq1Reg.IndexOf("<", num3);
                string str3 = asOtvetReq1Reg.Substring(num3, num4 - num3);
                StringBuilder stringBuilder = new StringBuilder();
                // Both dates must fit yyyy-MM-dd HH:mm:ss.fff once T is replaced by a space, with
                // exactly three fractional digits. Any other form makes ParseExact throw, and the
                // catch returns the conversion error.
                if (DateTime.ParseExact(str3.Replace("T", " "), "yyyy-MM-dd HH:mm:ss.fff", (IFormatProvider) null) > DateTime.ParseExact(str2.Replace("T", " "), "yyyy-MM-dd HH:mm:ss.fff", (IFormatProvider) null))
                {
                    // The header is copied with the full date, a marker and the short date inside
                    // the RestsDate element. Then comes the rest of the header up to the first
                    // StockPosition.
                    stringBuilder.Append(str1.Substring(0, num1));
                    stringBuilder.Append(str2).Append("| модифицировано краткими от ").Append(str3);
                    int length = str1.IndexOf("<rst:StockPosition", num2);
                    stringBuilder.Append(str1.Substring(num2, length - num2));
                    int startIndex = 0;
                    // startIndex jumps past each closing tag, so every full position is visited
                    // once. num2 is reused as a scratch offset inside the loop.
                    while ((startIndex = str1.IndexOf("<rst:StockPosition", startIndex)) != -1)
                    {
                        int num5 = startIndex;
                        int num6 = str1.IndexOf("</rst:StockPosition>", num5) + "</rst:StockPosition>".Length;
                        startIndex = num6;
                        string str4 = str1.Substring(num5, num6 - num5);
                        int num7 = str4.IndexOf("<pref:AlcCode>") + "<pref:AlcCode>".Length;
                        num2 = str4.IndexOf("<", num7);
                        string str5 = str4.Substring(num7, num2 - num7);
                        int num8 = str4.IndexOf("<rst:InformF1RegId>") + "<rst:InformF1RegId>".Length;
                        num2 = str4.IndexOf("<", num8);
                        string str6 = str4.Substring(num8, num2 - num8);
                        int num9 = str4.IndexOf("<rst:InformF2RegId>") + "<rst:InformF2RegId>".Length;
                        num2 = str4.IndexOf("<", num9);
                        string str7 = str4.Substring(num9, num2 - num9);
                        // The short reply is matched on this exact text. Its Inform1RegId,
                        // Inform2RegId and AlcCode must appear in this order with nothing between
                        // the tags. Another order or any whitespace means no match, and the full
                        // position is dropped.
                        string str8 = "<rst:Inform1RegId>" + str6 + "</rst:Inform1RegId><rst:Inform2RegId>" + str7 + "</rst:Inform2RegId><rst:AlcCode>" + str5 + "</rst:AlcCode>";
                        if (asOtvetReq1Reg.IndexOf(str8) != -1)
                        {
                            int num10 = asOtvetReq1Reg.IndexOf(str8);
                            // The quantity taken is the last <rst:Quantity> before the match, so
                            // each short position is expected to list its Quantity before its
                            // registration ids.
                            int startIndex1 = asOtvetReq1Reg.LastIndexOf("<rst:Quantity>", num10);
                            int num11 = startIndex1 + "<rst:Quantity>".Length;
                            string str9 = asOtvetReq1Reg.Substring(num11, asOtvetReq1Reg.IndexOf("<", num11) - num11);
                            int num12 = str4.IndexOf("<rst:Quantity>") + "<rst:Quantity>".Length;
                            num2 = str4.IndexOf("<", num12);
                            string str10 = str4.Substring(num12, num2 - num12);
                            // Example: a full position with Quantity 5 and a short one with 3 for
                            // the same ids is appended with Quantity 3. A full position absent
                            // from the short reply is never appended.
                            string updatedPosition = str4.Replace("<rst:Quantity>" + str10, "<rst:Quantity>" + str9);
                            stringBuilder.Append(updatedPosition);
                            string str11 = asOtvetReq1Reg;
                            int num13 = num10 + str8.Length - startIndex1;
                            // Cutting the short reply from that Quantity to the end of the AlcCode
                            // consumes the position. Each short entry matches at most once, and
                            // whatever is left afterwards is unmatched.
                            string str12 = str11.Remove(startIndex1, num13);
                            asOtvetReq1Reg = str12;
                        }
                    }
                    // Any AlcCode left in the short reply is a position the full remains lacks,
                    // and the merge is refused. Otherwise the document tail from </rst:Products>
                    // onward is appended, without the text that lay between the last position and
                    // that tag.
                    if (asOtvetReq1Reg.IndexOf("<rst:AlcCode>") == -1)
                    {
                        int num5 = str1.IndexOf("</rst:Products>");
                        stringBuilder.Append(str1.Substring(num5));
                        return stringBuilder.ToString();
                    }
                    else
                    {
                        return "[ERROR] Не возможно подправить остатки 1 регистра! Найдены позиции, которых нет в полных остатках!";
                    }
                }
                else
                {
                    // Equal dates also land here, since the check requires the short date to be
                    // strictly greater.
                    return "[ERROR] Дата кратких остатков 1 регистра меньше даты полных!";
                }
            }
            catch
            {
                // Any exception from the string offsets or from date parsing ends here. This
                // includes a missing tag, whose -1 index produces an invalid Substring range.
                return "[ERROR] ОШИБКА ПРЕОБРАЗОВАНИЯ, Скорей всего остатки на 1м регистре пустые!";
            }
        }

        /// <summary>
        /// Runs the same merge for shop remains with ShopPosition elements, matched on AlcCode
        /// alone. The full position's pref:AlcCode text is looked up as
        /// &lt;rst:AlcCode&gt;…&lt;/rst:AlcCode&gt; in the short reply. Unmatched full positions
        /// are left out, leftover short positions make it fail, and the header marker reads
        /// модифицировано короткими.
        /// </summary>
        public static string Update2Reg(string ОстаткиРегистр2, string ОстаткиМиниРег2)
        {
            if (string.IsNullOrEmpty(ОстаткиРегистр2))
                return "[ERROR] Остатки на 2м регистре пустые!";
            if (string.IsNullOrEmpty(ОстаткиМиниРег2))
                return "[ERROR] Краткие остатки на 2м регистре пустые!";
            try
            {
                string str1 = ОстаткиРегистр2;
                int num1 = str1.IndexOf("<rst:RestsDate>") + "<rst:RestsDate>".Length;
                int num2 = str1.IndexOf("<", num1);
                string str2 = str1.Substring(num1, num2 - num1);
                string asOtvetReq1Reg = ОстаткиМиниРег2;
                int num3 = asOtvetReq1Reg.IndexOf("<rst:RestsDate>") + "<rst:RestsDate>".Length;
                int num4 = asOtvetReq1Reg.IndexOf("<", num3);
                string str3 = asOtvetReq1Reg.Substring(num3, num4 - num3);
                string str4 = "";
                // The short reply must be strictly newer, with the same date format and three
                // fractional digits as in Update1Reg.
                if (DateTime.ParseExact(str3.Replace("T", " "), "yyyy-MM-dd HH:mm:ss.fff", (IFormatProvider) null) > DateTime.ParseExact(str2.Replace("T", " "), "yyyy-MM-dd HH:mm:ss.fff", (IFormatProvider) null))
                {
                    str4 = str1.Substring(0, num1);
                    str4 = str4 + str2 + "| модифицировано короткими от " + str3;
                    int length = str1.IndexOf("<rst:ShopPosition", num2);
                    str4 += str1.Substring(num2, length - num2);
                    int id = 0;
                    // Each search restarts from id, the end of the previous position, so positions
                    // are visited in document order exactly once.
                    while (str1.IndexOf("<rst:ShopPosition", id) != -1)
                    {
                        int num5 = str1.IndexOf("<rst:ShopPosition", id);
                        int num6 = str1.IndexOf("</rst:ShopPosition>", num5) + "</rst:ShopPosition>".Length;
                        id = num6;
                        string str5 = str1.Substring(num5, num6 - num5);
                        int num7 = str5.IndexOf("<pref:AlcCode>") + "<pref:AlcCode>".Length;
                        num2 = str5.IndexOf("<", num7);
                        string str6 = str5.Substring(num7, num2 - num7);
                        if (asOtvetReq1Reg.IndexOf("<rst:AlcCode>" + str6 + "</rst:AlcCode>") != -1)
                        {
                            int num8 = asOtvetReq1Reg.IndexOf("<rst:AlcCode>" + str6 + "</rst:AlcCode>");
                            // The quantity again comes from the last <rst:Quantity> before the
                            // matched AlcCode.
                            int startIndex = asOtvetReq1Reg.LastIndexOf("<rst:Quantity>", num8);
                            int num9 = startIndex + "<rst:Quantity>".Length;
                            string str7 = asOtvetReq1Reg.Substring(num9, asOtvetReq1Reg.IndexOf("<", num9) - num9);
                            int num10 = str5.IndexOf("<rst:Quantity>") + "<rst:Quantity>".Length;
                            num2 = str5.IndexOf("<", num10);
                            string str8 = str5.Substring(num10, num2 - num10);
                            str5 = str5.Replace("<rst:Quantity>" + str8, "<rst:Quantity>" + str7);
                            str4 += str5;
                            // Replace removes every occurrence of the cut text, not only the
                            // first, so one match consumes all identical short entries.
                            asOtvetReq1Reg = asOtvetReq1Reg.Replace(asOtvetReq1Reg.Substring(startIndex, num8 + ("<rst:AlcCode>" + str6 + "</rst:AlcCode>").Length - startIndex), "");
                        }
                    }
                    // A remaining AlcCode means the short reply lists a product missing from the
                    // full remains; otherwise the tail from </rst:Products> closes the document.
                    if (asOtvetReq1Reg.IndexOf("<rst:AlcCode>") == -1)
                    {
                        int num5 = str1.IndexOf("</rst:Products>");
                        str4 += str1.Substring(num5);
                        return str4;
                    }
                    return "[ERROR] Не возможно подправить остатки 2 регистра! Найдены позиции, которых нет в полных остатках!";
                }
                // Reached when the short date is not later than the full one; equal dates count as
                // not later.
                return "[ERROR] Дата кратких остатков 2 регистра меньше даты полных!";
            }
            catch
            {
                // Offsets from a missing tag or a date that does not fit the format throw into
                // this catch, so the message covers more than empty remains.
                return "[ERROR] ОШИБКА ПРЕОБРАЗОВАНИЯ, Скорей всего остатки на 2м регистре пустые!";
            }
        }
    }
}
