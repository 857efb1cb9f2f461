/*
 * Tests one polling pass of Главная against small HTTP servers that answer the opt/out listing
 * with a chosen body. A listing that is not XML must not stop the pass, and a listed reply that
 * cannot be read must leave its request waiting for a later pass. УТМ_со_списком returns the
 * address of such a server, and each test puts it into Data.Путь_до_утм before calling
 * Среда.Опрос.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Egais_Master.Tests
{
    public class Опрос_tests
    {
        /// <summary>
        /// УТМ, что на opt/out отвечает списком (адрес УТМ - на месте {0}), а на прочее - пустым
        /// ответом; адрес для Data.Путь_до_утм.
        /// </summary>
        private static string УТМ_со_списком(string список)
        {
            // Port 0 lets the OS pick a free port. The listener is stopped right away so that
            // HttpListener can bind that same port.
            TcpListener свободный = new TcpListener(IPAddress.Loopback, 0);
            свободный.Start();
            string адрес = "http://localhost:" + ((IPEndPoint)свободный.LocalEndpoint).Port + "/";
            свободный.Stop();
            HttpListener сервер = new HttpListener();
            сервер.Prefixes.Add(адрес);
            сервер.Start();
            // The delegate is set to null first so the lambda can pass itself back to
            // BeginGetContext.
            AsyncCallback ответить = null;
            ответить = r =>
            {
                HttpListenerContext c = сервер.EndGetContext(r);
                // The server re-arms before it answers, so every later request, such as the fetch
                // of each listed url, is also served.
                сервер.BeginGetContext(ответить, null);
                // string.Format puts this server's own address into {0}. Listed urls therefore
                // point back here and get an empty body.
                byte[] b = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath == "/opt/out" ? string.Format(список, адрес) : "");
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            };
            сервер.BeginGetContext(ответить, null);
            return адрес;
        }

        [Fact]
        public void Список_не_XML_проход_кончается_и_опрос_идет_дальше()
        {
            Среда.Старт();
            Data.Путь_до_утм = УТМ_со_списком("<html><body>Ошибка 500<br></body></html>");
            Среда.Опрос();
        }

        [Fact]
        public void Ответ_не_получен_запрос_ждет_следующего_прохода()
        {
            Среда.Старт();
            Среда.Запросить_остатки();
            string остатки = Kernel.Прочитать_документ("ReplyRests");
            Kernel.OUT_UTM_BD("xml_zapros/QueryRests_v2.xml", "opt/in/QueryRests_v2", "ReplyRests");
            // This is the key of the single request that OUT_UTM_BD stored in Out just above.
            string ключ = Среда.Строки("SELECT key FROM Out")[0][0];
            string утм = Data.Путь_до_утм;
            // The first url carries the pending request's key as replyId, but its body comes back
            // empty. After this pass Out must still hold the request and ReplyRests must keep the
            // first answer.
            Data.Путь_до_утм = УТМ_со_списком("<A><url replyId=\"" + ключ + "\">{0}opt/out/ReplyRests_v2/1</url><url>{0}opt/out/ReplyRests_v2/2</url><ver>2</ver></A>");
            Среда.Опрос();
            Assert.Single(Среда.Строки("SELECT key FROM Out"));
            Assert.Equal(остатки, Kernel.Прочитать_документ("ReplyRests"));

            // With the original УТМ address restored, the next pass gets a real reply and the
            // request leaves Out.
            Data.Путь_до_утм = утм;
            Среда.Опрос();
            Assert.Empty(Среда.Строки("SELECT key FROM Out"));
        }
    }
}
