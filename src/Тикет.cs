/*
 * Reads EGAIS ticket XML by local element names, so namespaces are ignored. Элементы returns
 * matching descendants in document order. On XML that does not parse it returns an empty list, so
 * the public methods then give false or "" instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Egais_Master
{
    /// <summary>
    /// Квитанция ЕГАИС (Ticket): признак, RegID и текст результата.
    /// </summary>
    public static class Тикет
    {
        private static IEnumerable<XElement> Элементы(string xml, params string[] имена)
        {
            try
            {
                return XDocument.Parse(xml).Descendants().Where(x => имена.Contains(x.Name.LocalName)).ToList();
            }
            catch
            {
                return new List<XElement>();
            }
        }

        public static bool XML_является_тикетом(string xml)
        {
            return Элементы(xml, "Ticket").Any();
        }

        public static string Получить_RegID_тикета(string xml)
        {
            return Элементы(xml, "RegID").FirstOrDefault()?.Value.Trim() ?? "";
        }

        public static string Получить_текст_тикета(string xml)
        {
            // Joins the trimmed Comments and OperationComment texts in document order and drops
            // blank ones. For example, " ok " and "" give "ok".
            return string.Join(" ", Элементы(xml, "Comments", "OperationComment").Select(x => x.Value.Trim()).Where(x => x != ""));
        }
    }
}
