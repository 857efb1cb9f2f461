/*
 * Maps a class's public properties onto one SQLite table by reflection, so any class with an id
 * property and a public parameterless constructor can be created, read, saved and deleted. Each
 * instance is bound to one table name, and that name is pasted into every SQL statement, while
 * record values are passed as parameters. Table creation derives column types from property types.
 * Loading reads each matching column back into a fresh instance. Saving counts rows with the
 * entity's id and then runs either an UPDATE or an INSERT. Every public method takes the shared
 * lock Data.БДЛокер and opens its own connection from Data.ПодключениеКБД, which is disposed
 * before the method returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Remoting.Contexts;

namespace Egais_Master.Универсальные_операции
{
    class Универсальные_операции_БД
    {
        /// <summary>
        /// The table name given here is used by every later call on this instance; it is inserted
        /// into SQL as raw text, not as a parameter.
        /// </summary>
        public Универсальные_операции_БД(string имя_таблицы)
        {
            this.Имя_таблицы = имя_таблицы;
        }
        //№ Условия и квалификации
        private string Имя_таблицы { get; set; } = ""; //Имя таблицы

        //№ Функции

        /// <summary>
        /// Создать таблицу в БД по шаблону класса
        /// </summary>
        /// <typeparam name="T">Класс</typeparam>
        public void Создать_таблицу<T>()
        {
            // Serialises all schema and data access that uses the same lock object. Because a C#
            // lock can be re-entered by the thread that holds it, nested calls such as the list
            // save do not block themselves.
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // With IF NOT EXISTS, calling this on an existing table does nothing, so
                    // columns for properties added to the class later are not created.
                    using (var command = new SQLiteCommand(
                        GenerateCreateTableSQL(typeof(T)), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Загрузка записи по указанному id в объект
        /// </summary>
        /// <typeparam name="T">Класс</typeparam>
        /// <param name="id_value">id записи</param>
        /// <returns>Объект</returns>
        public T Загрузить_из_бд_запись<T>(int id_value)
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    using (var command = new SQLiteCommand(
                        "SELECT * FROM " + Имя_таблицы + " WHERE id = @id; ", connection))
                    {
                        command.Parameters.AddWithValue("@id", id_value);
                        using (var reader = command.ExecuteReader())
                        {
                            // If no row has this id, the method returns default(T), which is null
                            // for class types such as Марка.
                            if (!reader.Read()) return default(T);
                            // Requires a public parameterless constructor. The property
                            // initializers, such as = "", therefore give the starting values.
                            T obj = Activator.CreateInstance<T>();

                            foreach (var prop in typeof(T).GetProperties())
                            {
                                string columnName = prop.Name;
                                // Columns are looked up by the exact property name, so every
                                // public property of T must have a column of that name in the
                                // result.
                                object value = reader[columnName];
                                // A NULL column is skipped, so the property keeps its initializer
                                // value instead of being set to null.
                                if (value == DBNull.Value)
                                {
                                    continue;
                                }
                                // Only bool, int and double are converted; every other property
                                // receives value.ToString(). For example, the INTEGER id 5 becomes
                                // the string "5" in Марка.id and the int 5 in Организация.id.
                                if (prop.PropertyType == typeof(bool))
                                    prop.SetValue(obj, Convert.ToBoolean(value));
                                else if (prop.PropertyType == typeof(int))
                                    prop.SetValue(obj, Convert.ToInt32(value));
                                else if (prop.PropertyType == typeof(double))
                                    prop.SetValue(obj, Convert.ToDouble(value));
                                else
                                    prop.SetValue(obj, value.ToString());
                            }
                            return obj;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Сохранение записи объекта в базе данных
        /// </summary>
        /// <typeparam name="T">Класс</typeparam>
        /// <param name="entity">Объект</param>
        public void Сохранить_в_бд_запись<T>(T entity)
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // The lookup is by the exact, case-sensitive name "id"; without such a
                    // property nothing is written.
                    var idProperty = typeof(T).GetProperty("id");
                    if (idProperty == null)
                        throw new ArgumentException("Объект должен содержать поле 'id'.");
                    object idValue = idProperty.GetValue(entity);

                    string checkQuery = " SELECT COUNT(*) FROM " + Имя_таблицы + " WHERE id = @id;";
                    using (var checkCommand = new SQLiteCommand(checkQuery, connection))
                    {
                        checkCommand.Parameters.AddWithValue("@id", idValue);

                        // A count above zero means a row with this id exists, so it is updated in
                        // place; otherwise a new row is inserted.
                        int count = Convert.ToInt32(checkCommand.ExecuteScalar());
                        string query = "";
                        if (count > 0)
                        {
                            // The update rewrites every column except id with the entity's current
                            // values.
                            query = BuildUpdateQuery(entity);
                        }
                        else
                        {
                            // The insert leaves id out, so the table gives the new row its id.
                            query = BuildInsertQuery(entity);
                        }

                        using (var command = new SQLiteCommand(query, connection))
                        {
                            // The same parameter set serves both queries, because it covers every
                            // property, including the @id that the UPDATE's WHERE clause needs.
                            AddParameters(command, entity);
                            // After an insert, the id chosen by the table is not read back, so the
                            // entity keeps the id value it had.
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Удалить таблицу
        /// </summary>
        public void Удалить_таблицу()
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // IF EXISTS makes dropping a missing table a no-op instead of an error.
                    using (var command = new SQLiteCommand(@"
                    DROP TABLE IF EXISTS " + Имя_таблицы + ";", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Очистить таблицу
        /// </summary>
        public void Очистить_таблицу()
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // Removes every row but keeps the table. Because the id column is
                    // AUTOINCREMENT, SQLite keeps counting, and new rows get ids above the old
                    // maximum.
                    using (var command = new SQLiteCommand(@"
                    DELETE FROM " + Имя_таблицы + ";", connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Удалить запись по id
        /// </summary>
        /// <param name="id_value">id</param>
        public void Удалить_запись(int id_value)
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // Deleting an id that has no row affects nothing and raises no error.
                    using (var command = new SQLiteCommand(@"
                    DELETE FROM " + Имя_таблицы + @"
                    WHERE id = @id;", connection))
                    {
                        command.Parameters.AddWithValue("@id", id_value);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Загрузить список объектов из бд
        /// </summary>
        /// <typeparam name="T">Тэг</typeparam>
        /// <param name="whereClause">Условия</param>
        /// <param name="parameters">Параметры в условии</param>
        public List<T> Загрузить_из_бд_список<T>(string whereClause = "", IDictionary<string, object> parameters = null)
        {
            lock (Data.БДЛокер)
            {
                using (var connection = new SQLiteConnection(Data.ПодключениеКБД))
                {
                    connection.Open();
                    // whereClause is appended verbatim. For example, passing Марка.Запрос_поиска()
                    // with parameters {"@searchText": "123"} gives SELECT * FROM Marki WHERE (id
                    // LIKE '%' || @searchText || '%' OR …), which matches rows where any of the
                    // listed columns contains "123".
                    string query = "SELECT * FROM " + Имя_таблицы;

                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        query += " WHERE " + whereClause;
                    }

                    using (var command = new SQLiteCommand(query, connection))
                    {
                        if (parameters != null)
                        {
                            foreach (var param in parameters)
                            {
                                // Each dictionary key must match the placeholder name in
                                // whereClause exactly, including the leading @.
                                command.Parameters.Add(new SQLiteParameter(param.Key, param.Value));
                            }
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            List<T> result = new List<T>();
                            // When no row matches, the method returns an empty list, not null.
                            // Rows are converted with the same rules as the single-record load.
                            while (reader.Read())
                            {
                                T obj = Activator.CreateInstance<T>();

                                foreach (var prop in typeof(T).GetProperties())
                                {
                                    string columnName = prop.Name;
                                    object value = reader[columnName];
                                    if (value == DBNull.Value)
                                    {
                                        continue;
                                    }
                                    if (prop.PropertyType == typeof(bool))
                                        prop.SetValue(obj, Convert.ToBoolean(value));
                                    else if (prop.PropertyType == typeof(int))
                                        prop.SetValue(obj, Convert.ToInt32(value));
                                    else if (prop.PropertyType == typeof(double))
                                        prop.SetValue(obj, Convert.ToDouble(value));
                                    else
                                        prop.SetValue(obj, value.ToString());
                                }
                                result.Add(obj);
                            }
                            return result;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Сохранить список объектов в БД
        /// </summary>
        /// <typeparam name="T">Тэг</typeparam>
        /// <param name="entities">Список</param>
        public void Сохранить_в_бд_список<T>(List<T> entities)
        {
            // The lock is held across the whole list, so other threads cannot interleave. Each
            // entity is still saved on its own connection without a transaction, so entities saved
            // before a failure stay saved.
            lock (Data.БДЛокер)
            {
                foreach (var entity in entities)
                {
                    Сохранить_в_бд_запись(entity);
                }
            }
        }
        //№ Воспомогательные
        /// <summary>
        /// Генерация SQL запроса для создания таблице по шаблону класса
        /// </summary>
        /// <param name="type">Тэг</param>
        private string GenerateCreateTableSQL(Type type)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("CREATE TABLE IF NOT EXISTS " + Имя_таблицы + " (\n");
            // The id column is always created as an INTEGER autoincrement key, whatever type the
            // class declares for id, such as the string id of Марка.
            sql.Append("id INTEGER PRIMARY KEY AUTOINCREMENT,\n");

            foreach (var prop in type.GetProperties())
            {
                if (prop.Name == ("id"))
                    continue;
                // Chooses the column type from the property's type name. For example,
                // Организация.Есть_лицензия becomes "Есть_лицензия BOOLEAN DEFAULT FALSE, ", and
                // any type not listed falls back to TEXT.
                switch (prop.PropertyType.Name)
                {
                    case "String":
                        sql.Append($"{prop.Name} TEXT DEFAULT '', ");
                        break;
                    case "Boolean":
                        sql.Append($"{prop.Name} BOOLEAN DEFAULT FALSE, ");
                        break;
                    case "Int32":
                        sql.Append($"{prop.Name} INTEGER DEFAULT 0, ");
                        break;
                    case "Double":
                        sql.Append($"{prop.Name} REAL DEFAULT 0.0, ");
                        break;
                    default:
                        sql.Append($"{prop.Name} TEXT DEFAULT '', ");
                        break;
                }
            }

            // Убираем запятую в конце
            sql.Length -= 2;
            // The two characters trimmed just above are the ", " after the last column. For a
            // class that has only id, they are the ",\n" after the key line, so the statement
            // stays valid in both cases.
            sql.Append("\n);\n");
            return sql.ToString();
        }
        /// <summary>
        /// Создание SQL запроса для обновления записи в БД
        /// </summary>
        /// <typeparam name="T">Тэг</typeparam>
        /// <param name="entity">Объект</param>
        private string BuildUpdateQuery<T>(T entity)
        {
            // Builds one "name = @name" pair per property except id. For Марка this gives "алкокод
            // = @алкокод, справка2 = @справка2, …".
            var updateFields = typeof(T).GetProperties()
                .Where(prop => prop.Name != "id")
                .Select(prop => $"{prop.Name} = @{prop.Name}")
                .ToArray();
            return $@"
            UPDATE {Имя_таблицы} SET
                {string.Join(", ", updateFields)}
            WHERE id = @id;";
        }
        /// <summary>
        /// Создание SQL запроса для вставки записи в БД
        /// </summary>
        /// <typeparam name="T">Тэг</typeparam>
        /// <param name="entity">Объект</param>
        private string BuildInsertQuery<T>(T entity)
        {
            // Every property but id becomes a column. For a class with id and алкокод this
            // gives INSERT INTO t (алкокод) VALUES (@алкокод).
            var properties = typeof(T).GetProperties().Where(prop => prop.Name != "id").ToArray();
            var columns = properties.Select(prop => prop.Name).ToArray();
            var values = properties.Select(prop => $"@{prop.Name}").ToArray();

            // The column list and the value list come from the same filtered array, so each column
            // lines up with its own parameter.
            return $@"
            INSERT INTO {Имя_таблицы} ({string.Join(", ", columns)})
            VALUES ({string.Join(", ", values)});";
        }
        /// <summary>
        /// Добавление параметров в команду (необходимо для избежания SQL инъекций)
        /// </summary>
        /// <typeparam name="T">Тэг</typeparam>
        /// <param name="command">Ссылка на SQL команду</param>
        /// <param name="entity">Объект</param>
        private void AddParameters<T>(SQLiteCommand command, T entity)
        {
            // Adds one parameter per public property, named by the property with a leading @,
            // which matches the placeholders produced by both query builders.
            foreach (var prop in typeof(T).GetProperties())
            {
                object value = prop.GetValue(entity);
                command.Parameters.AddWithValue($"@{prop.Name}", value);
            }
        }
    }
}
