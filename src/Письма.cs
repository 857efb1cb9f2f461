/*
 * Builds two HTML explanatory letters from the program's stock positions, writes each to an .html
 * file under the application's xml_zapros folder, then opens it. Each public method loads register
 * data with Загрузить_из_БД and runs a marking pass that sets a status on every position. It then
 * filters by that status and, only if something matches, assembles the page in a StringBuilder:
 * head and styles, an organisation header from Организация_Информация, a fixed paragraph, a table
 * with a count, and a closing request. With no matches it shows a message box and writes nothing.
 */
using Egais_Master;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace Egais_Master
{
    /// <summary>
    /// The class has no fields, so its methods share no state. Every call builds new register
    /// objects, reloads the data and writes its letter again.
    /// </summary>
    public static class Письма
    {

        /// <summary>
        /// Covers register 1 (data key "ReplyRests") and register 2 ("ReplyRestsShop"). The letter
        /// lists positions whose Заблокирована equals Да after the marking pass, with a separate
        /// table for each register.
        /// </summary>
        public static void Письмо_заблокированные()
        {
            Остатки1го ОД = new Остатки1го();
            Остатки2го ОДТ = new Остатки2го();
            ОД.Загрузить_из_БД("ReplyRests");
            ОДТ.Загрузить_из_БД("ReplyRestsShop");
            // Both marking calls must run before the filters below are enumerated, because the
            // Where queries read Заблокирована only at enumeration time. Both calls pass true.
            ОД.Произвести_определение_заблокированных(true);
            ОДТ.Произвести_определение_заблокированных(true);
            // These are deferred queries, so every Count() and foreach below filters
            // позиции_1го_рег again. The position lists must not change while the letter is being
            // built.
            IEnumerable<Позиция1гоРегистра> заблокированные_1го = ОД.позиции_1го_рег.Where(x => x.Заблокирована == Перечисления_ошибок.Позиция_заблокирована.Да);
            IEnumerable<Позиция2гоРегистра> заблокированные_2го = ОДТ.позиции_2го_рег.Where(x => x.Заблокирована == Перечисления_ошибок.Позиция_заблокирована.Да);

            // The letter is built if either register has a blocked position. For example, 0 in
            // register 1 and 3 in register 2 gives 0 + 3 = 3 > 0, and only the register-2 section
            // is emitted below.
            if (заблокированные_1го.Count() + заблокированные_2го.Count() > 0) 
            {
                
                // The page is assembled piece by piece. AppendLine adds Environment.NewLine after
                // each piece, which affects only the file's layout, not the rendered page.
                StringBuilder htmlBuilder = new StringBuilder();

                htmlBuilder.AppendLine("<!DOCTYPE html>");
                htmlBuilder.AppendLine("<html lang='ru'>");
                htmlBuilder.AppendLine("<head>");
                htmlBuilder.AppendLine("<meta charset='UTF-8'>");
                htmlBuilder.AppendLine("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
                htmlBuilder.AppendLine("<title>Письмо в ФСРАР - заблокированные позиции ЕГАИС</title>");
                // The shared style gives data tables full width and 1px black cell borders. The
                // header table below overrides this inline with border: none on the table and each
                // cell.
                htmlBuilder.AppendLine("<style>");
                htmlBuilder.AppendLine("table { border-collapse: collapse; width: 100%; }");
                htmlBuilder.AppendLine("th, td { border: 1px solid black; padding: 8px; text-align: left; }");
                htmlBuilder.AppendLine("th { background-color: #f2f2f2; }");
                htmlBuilder.AppendLine("</style>");
                htmlBuilder.AppendLine("</head>");
                htmlBuilder.AppendLine("<body>");

                // The organisation details are joined with \r\n and turned into <br> when placed
                // in the cell. The name, ИНН, КПП and FSRAR ID therefore show as four lines in the
                // left cell of the header.
                string inf1 = Организация_Информация.Имя +
                    "\r\nИНН:" + Организация_Информация.ИНН +
                    "\r\nКПП:" + Организация_Информация.КПП +
                    "\r\nFSRAR ID:" + Организация_Информация.FsrarID;

                // This borderless two-cell table puts the sender's details on the left and the
                // addressee on the right.
                htmlBuilder.AppendLine("<table style='border-collapse: collapse; width: 100%; border: none;'>");
                htmlBuilder.AppendLine("<tr>");
                htmlBuilder.AppendLine("<td style='border: none;'>" + inf1.Replace("\r\n", "<br>") + "</td>");
                htmlBuilder.AppendLine("<td style='border: none;'>Министерство промышленности и торговли Российской Федерации</td>");
                htmlBuilder.AppendLine("</tr>");
                htmlBuilder.AppendLine("</table>");

                htmlBuilder.AppendLine("<br/>");
                htmlBuilder.AppendLine("<h2 style='text-align: center;'>ОБЪЯСНИТЕЛЬНАЯ</h2>");
                htmlBuilder.AppendLine("<br/>");

                // The paragraph is fixed text in a verbatim string. It does not depend on which
                // positions or how many were found.
                string paragraph = @"<p style='font-size: 18px;'>Общество в связи с исключением обособленного подразделения из лицензии инициализировало мероприятия по списанию алкогольной и маркируемой продукции в системе ЕГАИС. В результате проведённых мероприятий были обнаружены заблокированные позиции; ниже приведён их список и причины блокировки.</p>";
                htmlBuilder.AppendLine(paragraph);
                
                // Each register section is written only when it has rows, so the letter never
                // holds an empty table for a register with no blocked positions.
                if (заблокированные_1го.Count() > 0)
                {
                    htmlBuilder.AppendLine("<hr/><h3>Заблокированные позиции 1го регистра</h3>");
                    htmlBuilder.AppendLine("<table>");

                    htmlBuilder.AppendLine("<thead>");
                    htmlBuilder.AppendLine("<tr>");
                    htmlBuilder.AppendLine("<th>Имя</th>");
                    htmlBuilder.AppendLine("<th>Количество</th>");
                    htmlBuilder.AppendLine("<th>Единица</th>");
                    htmlBuilder.AppendLine("<th>Алкокод</th>");
                    htmlBuilder.AppendLine("<th>Объем</th>");
                    htmlBuilder.AppendLine("<th>Крепость</th>");
                    htmlBuilder.AppendLine("<th>Код Вида Продукции</th>");
                    // Register-1 rows carry the two certificate columns Справка1 and Справка2,
                    // which the register-2 table leaves out. When editing, keep the order of
                    // header cells and row cells aligned.
                    htmlBuilder.AppendLine("<th>Справка 1</th>");
                    htmlBuilder.AppendLine("<th>Справка 2</th>");
                    htmlBuilder.AppendLine("<th>Комментарий блокировки</th>");
                    htmlBuilder.AppendLine("</tr>");
                    htmlBuilder.AppendLine("</thead>");

                    htmlBuilder.AppendLine("<tbody>");
                    foreach (var item in заблокированные_1го)
                    {
                        htmlBuilder.AppendLine("<tr>");
                        // Values go through default string conversion inside the interpolation, so
                        // numbers such as Количество, Объем and Крепость use the current culture's
                        // formatting.
                        htmlBuilder.AppendLine($"<td>{item.Имя}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Количество}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Единица}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Алкокод}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Объем}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Крепость}</td>");
                        htmlBuilder.AppendLine($"<td>{item.КодВидаПродукции}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Справка1}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Справка2}</td>");
                        htmlBuilder.AppendLine($"<td>{item.КомментарийБлокировки}</td>");
                        htmlBuilder.AppendLine("</tr>");
                    }
                    htmlBuilder.AppendLine("</tbody>");
                    htmlBuilder.AppendLine("</table>");

                    htmlBuilder.AppendLine("<div style='color: red; font-weight: bold;'>");
                    // This count enumerates the filtered query again. It matches the number of
                    // rows written above as long as the data has not changed in between.
                    htmlBuilder.AppendLine($"<p>Количество позиций: {заблокированные_1го.Count()}</p>");
                    htmlBuilder.AppendLine("</div>");


                }
                // The register-2 table has eight columns: the same as register 1 without the two
                // certificate columns.
                if (заблокированные_2го.Count() > 0)
                {
                    htmlBuilder.AppendLine("<hr/><h3>Заблокированные позиции 2го регистра</h3>");
                    htmlBuilder.AppendLine("<table>");
                    htmlBuilder.AppendLine("<thead>");
                    htmlBuilder.AppendLine("<tr>");
                    htmlBuilder.AppendLine("<th>Имя</th>");
                    htmlBuilder.AppendLine("<th>Количество</th>");
                    htmlBuilder.AppendLine("<th>Единица</th>");
                    htmlBuilder.AppendLine("<th>Алкокод</th>");
                    htmlBuilder.AppendLine("<th>Объем</th>");
                    htmlBuilder.AppendLine("<th>Крепость</th>");
                    htmlBuilder.AppendLine("<th>Код Вида Продукции</th>");
                    htmlBuilder.AppendLine("<th>Комментарий блокировки</th>");
                    htmlBuilder.AppendLine("</tr>");
                    htmlBuilder.AppendLine("</thead>");
                    htmlBuilder.AppendLine("<tbody>");
                    foreach (var item in заблокированные_2го)
                    {
                        htmlBuilder.AppendLine("<tr>");
                        htmlBuilder.AppendLine($"<td>{item.Имя}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Количество}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Единица}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Алкокод}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Объем}</td>");
                        htmlBuilder.AppendLine($"<td>{item.Крепость}</td>");
                        htmlBuilder.AppendLine($"<td>{item.КодВидаПродукции}</td>");
                        htmlBuilder.AppendLine($"<td>{item.КомментарийБлокировки}</td>");
                        htmlBuilder.AppendLine("</tr>");
                    }
                    htmlBuilder.AppendLine("</tbody>");
                    htmlBuilder.AppendLine("</table>");
                    htmlBuilder.AppendLine("<div style='color: red; font-weight: bold;'>");
                    htmlBuilder.AppendLine($"<p>Количество позиций: {заблокированные_2го.Count()}</p>");
                    htmlBuilder.AppendLine("</div>");

                }
                // The closing request names the organisation again, taken from
                // Организация_Информация.Имя. It is written whichever of the two sections were
                // emitted.
                htmlBuilder.AppendLine("<p style='font-size: 18px;'>Просим Вас списать данную алкогольную продукцию с остатков организации " + "" + Организация_Информация.Имя + "</p>");
                htmlBuilder.AppendLine("</body>");
                htmlBuilder.AppendLine("</html>");

                // The path is fixed, so every call targets the same file name under the xml_zapros
                // folder of the application's startup directory.
                Kernel.WriteBD($@"{Application.StartupPath}\xml_zapros\Письмо_заблокированные.html", htmlBuilder.ToString());
                // The file is opened with its registered default program, normally a browser. This
                // assumes the write above succeeded and the xml_zapros folder exists. Where no
                // program opens it (Mono), the user is told the file's path.
                try
                {
                    Process.Start($@"{Application.StartupPath}\xml_zapros\Письмо_заблокированные.html");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show($@"Письмо записано, но открыть его нечем: {Application.StartupPath}\xml_zapros\Письмо_заблокированные.html");
                }

            }
            else
            {
                // This branch runs when both filters are empty. No file is written or opened here.
                MessageBox.Show("Нет заблокированных позиций в остатках 1го и 2го регистров!");
            }
        }

        /// <summary>
        /// Lists register-1 positions whose Расхождение1го3го equals Да after the discrepancy pass.
        /// Only "ReplyRests" data is loaded, and the page has one table with no blocking-comment
        /// column.
        /// </summary>
        public static void Письмо_расхождения1го3го()
        {
            Остатки1го ОД = new Остатки1го();
            ОД.Загрузить_из_БД("ReplyRests");
            // This must run before позиции_в_расхождения is enumerated, since its Where reads
            // Расхождение1го3го only at enumeration time.
            ОД.Произвести_определение_расхождения1го3го();
            IEnumerable<Позиция1гоРегистра> позиции_в_расхождения = ОД.позиции_1го_рег.Where(x => x.Расхождение1го3го == Перечисления_ошибок.Позиция_в_расхождении_марок.Да);
            // With no flagged positions, nothing is written and a message box reports this
            // instead.
            if ( позиции_в_расхождения.Count() > 0)
            {
                // The head, styles and organisation header repeat those of Письмо_заблокированные.
                // A layout change has to be made in both methods to keep the two letters alike.
                StringBuilder htmlBuilder = new StringBuilder();
                
                htmlBuilder.AppendLine("<!DOCTYPE html>");
                htmlBuilder.AppendLine("<html lang='ru'>");
                htmlBuilder.AppendLine("<head>");
                htmlBuilder.AppendLine("<meta charset='UTF-8'>");
                htmlBuilder.AppendLine("<meta name='viewport' content='width=device-width, initial-scale=1.0'>");
                htmlBuilder.AppendLine("<title>Письмо в ФСРАР - заблокированные позиции ЕГАИС</title>");
                htmlBuilder.AppendLine("<style>");
                htmlBuilder.AppendLine("table { border-collapse: collapse; width: 100%; }");
                htmlBuilder.AppendLine("th, td { border: 1px solid black; padding: 8px; text-align: left; }");
                htmlBuilder.AppendLine("th { background-color: #f2f2f2; }");
                htmlBuilder.AppendLine("</style>");
                htmlBuilder.AppendLine("</head>");
                htmlBuilder.AppendLine("<body>");

                string inf1 = Организация_Информация.Имя +
                    "\r\nИНН:" + Организация_Информация.ИНН +
                    "\r\nКПП:" + Организация_Информация.КПП +
                    "\r\nFSRAR ID:" + Организация_Информация.FsrarID;

                htmlBuilder.AppendLine("<table style='border-collapse: collapse; width: 100%; border: none;'>");
                htmlBuilder.AppendLine("<tr>");
                htmlBuilder.AppendLine("<td style='border: none;'>" + inf1.Replace("\r\n", "<br>") + "</td>");
                htmlBuilder.AppendLine("<td style='border: none;'>Министерство промышленности и торговли Российской Федерации</td>");
                htmlBuilder.AppendLine("</tr>");
                htmlBuilder.AppendLine("</table>");
                htmlBuilder.AppendLine("<br/>");
                htmlBuilder.AppendLine("<h2 style='text-align: center;'>ОБЪЯСНИТЕЛЬНАЯ</h2>");
                htmlBuilder.AppendLine("<br/>");
                // Unlike the blocked-positions letter, this paragraph describes the problem
                // itself: positive register-1 stock with zero marks on register 3. It also names
                // the write-off error that results.
                string paragraph = @"<p style='font-size: 18px;'>Общество в связи с исключением обособленного подразделения из лицензии инициализировало мероприятия по списанию алкогольной и маркируемой продукции в системе ЕГАИС. По окончанию мероприятий было выявлено следующее: На 1м регистре найдены позиции с расхождением остатков 1го и 3го регистров (на 1м регистре есть положительный остаток, на 3м = 0) – Справки 2 соответствуют формам учета поштучной продукции, а остатки марок на 3м регистре, по данным справкам пустые. При попытке формирования акта списания по «ИНЫМ ПРИЧИНАМ» и по причине «ПОРЧА» получаем ошибку: «Количество указанных марок не соответствует количеству списываемой продукции». Список алкогольной продукции предоставлен ниже: </p>";
                htmlBuilder.AppendLine(paragraph);


                // No section heading comes before this table; it follows the paragraph directly.
                // It has nine columns, ending at Справка 2.
                htmlBuilder.AppendLine("<table>");
                htmlBuilder.AppendLine("<thead>");
                htmlBuilder.AppendLine("<tr>");
                htmlBuilder.AppendLine("<th>Имя</th>");
                htmlBuilder.AppendLine("<th>Количество</th>");
                htmlBuilder.AppendLine("<th>Единица</th>");
                htmlBuilder.AppendLine("<th>Алкокод</th>");
                htmlBuilder.AppendLine("<th>Объем</th>");
                htmlBuilder.AppendLine("<th>Крепость</th>");
                htmlBuilder.AppendLine("<th>Код Вида Продукции</th>");
                htmlBuilder.AppendLine("<th>Справка 1</th>");
                htmlBuilder.AppendLine("<th>Справка 2</th>");
                htmlBuilder.AppendLine("</tr>");
                htmlBuilder.AppendLine("</thead>");
                htmlBuilder.AppendLine("<tbody>");
                foreach (var item in позиции_в_расхождения)
                {
                    htmlBuilder.AppendLine("<tr>");
                    htmlBuilder.AppendLine($"<td>{item.Имя}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Количество}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Единица}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Алкокод}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Объем}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Крепость}</td>");
                    htmlBuilder.AppendLine($"<td>{item.КодВидаПродукции}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Справка1}</td>");
                    htmlBuilder.AppendLine($"<td>{item.Справка2}</td>");
                    htmlBuilder.AppendLine("</tr>");
                }
                htmlBuilder.AppendLine("</tbody>");
                htmlBuilder.AppendLine("</table>");
                htmlBuilder.AppendLine("<div style='color: red; font-weight: bold;'>");
                // The count enumerates the filtered query again. It equals the rows written above
                // if the positions were not changed in between.
                htmlBuilder.AppendLine($"<p>Количество позиций: {позиции_в_расхождения.Count()}</p>");
                htmlBuilder.AppendLine("</div>");

                htmlBuilder.AppendLine("<p style='font-size: 18px;'>Просим Вас списать данную алкогольную продукцию с остатков организации "+""+Организация_Информация.Имя+"</p>");
                htmlBuilder.AppendLine("</body>");
                htmlBuilder.AppendLine("</html>");

                // This file name differs from the blocked-positions letter, so the two letters are
                // written to separate files.
                Kernel.WriteBD($@"{Application.StartupPath}\xml_zapros\Письмо_расхождение1го3.html", htmlBuilder.ToString());
                // The file is opened, or its path reported, in the same way as in
                // Письмо_заблокированные.
                try
                {
                    Process.Start($@"{Application.StartupPath}\xml_zapros\Письмо_расхождение1го3.html");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show($@"Письмо записано, но открыть его нечем: {Application.StartupPath}\xml_zapros\Письмо_расхождение1го3.html");
                }
            }
            else
            {
                MessageBox.Show("Нет позиций с расхождением марок 1го и 3го регистров!");
            }
        }
    }
}
