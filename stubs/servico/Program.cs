// Replacement for the company's web service, on loopback: checks each request the app posts by the
// rules the app's requests follow, keeps what it accepts in a folder and prints a line a request.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Servico
{
    public static class Program
    {
        static readonly byte[] assinaturaPng = [137, 80, 78, 71, 13, 10, 26, 10];

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("uso: servico <endereço, como http://127.0.0.1:5080/> <pasta>");
                Environment.Exit(2);
            }
            Iniciar(args[0], args[1]);
            Console.WriteLine("serviço em " + args[0] + ", guardando em " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering at the address on a thread of its own.</summary>
        public static void Iniciar(string endereco, string pasta)
        {
            Directory.CreateDirectory(pasta);
            var ouvinte = new HttpListener();
            ouvinte.Prefixes.Add(endereco);
            ouvinte.Start();
            new Thread(() => { while (true) Atender(ouvinte.GetContext(), pasta); }) { IsBackground = true }.Start();
        }

        static void Atender(HttpListenerContext contexto, string pasta)
        {
            string tipo = contexto.Request.QueryString["tipo"], os = "?", resposta;
            try
            {
                var doc = new XmlDocument();
                try { doc.LoadXml(new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd()); }
                catch (XmlException ex) { throw new Exception("XML inválido: " + ex.Message); }
                string Campo(string nome) => doc.GetElementsByTagName(nome).Item(0)?.InnerText;
                os = Campo("os");
                if (!int.TryParse(os, NumberStyles.None, CultureInfo.InvariantCulture, out int nroos) || nroos <= 0)
                    throw new Exception("os inválida: " + os);
                if (!DateTime.TryParseExact(Campo("hora"), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                    throw new Exception("hora inválida: " + Campo("hora"));
                string nome = tipo switch { "S" => "senha", "A" => "descricao", "F" => "mat", "G" or "P" => "img", _ => throw new Exception("tipo desconhecido: " + tipo) };
                string valor = Campo(nome);
                if (valor == null || (tipo is "S" or "A" && valor.Trim() == "")) throw new Exception(nome + " não informado");
                if (nome == "img")
                {
                    byte[] png;
                    try { png = Convert.FromBase64String(valor); }
                    catch (FormatException) { throw new Exception("img não está em base64"); }
                    if (!png.Take(8).SequenceEqual(assinaturaPng)) throw new Exception("img não é PNG");
                    string arquivo = nroos + "-" + tipo + "-" + DateTime.Now.Ticks + ".png";
                    File.WriteAllBytes(Path.Combine(pasta, arquivo), png);
                    doc.GetElementsByTagName("img").Item(0).InnerText = arquivo;
                }
                File.AppendAllText(Path.Combine(pasta, "os" + nroos + ".txt"), tipo + " " + doc.OuterXml + "\n");
                resposta = "<response><ok>" + tipo + "</ok></response>";
            }
            catch (Exception ex)
            {
                resposta = "<response><erro>" + SecurityElement.Escape(ex.Message) + "</erro></response>";
            }
            Console.WriteLine(tipo + " " + os + " " + resposta);
            byte[] corpo = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.OutputStream.Write(corpo);
            contexto.Response.Close();
        }
    }
}
