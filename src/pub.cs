using System;
using System.Net.Http;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using SQLite;

namespace RaldeTra
{
    /// <summary>
    /// State shared by the screens, which hand their results back through these fields, and the
    /// services they call: the phone's SQLite database and the company's web service.
    /// </summary>
    public static class pub
    {
        public static int ossel;
        public static string senha = "", msg = "", titulo = "", resultado = "", retornopost = "";
        public static Bitmap foto, assinado;
        // The database file and the web service's address, set by the start.
        public static string banco, url;

        // Dates are kept as text, so that an order written with sqlite3 reads back.
        static SQLiteConnection Abrir()
        {
            var con = new SQLiteConnection(banco, false);
            con.CreateTable<os>();
            return con;
        }

        public static os RetornarOS(int nroos, Context context)
        {
            using (var con = Abrir())
                return con.Find<os>(nroos);
        }

        public static bool ExecutarCMD(string sql, Context context)
        {
            try
            {
                using (var con = Abrir())
                    con.Execute(sql);
                return true;
            }
            catch (Exception ex)
            {
                resultado = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Posts the request's XML to the web service with its kind as query parameter tipo and
        /// returns the reply; when the call fails it shows the failure and returns "".
        /// </summary>
        public static string AcessarServico(string tipo, string xml, Context context)
        {
            try
            {
                using (var cliente = new HttpClient())
                {
                    var resposta = cliente.PostAsync(url + "?tipo=" + Uri.EscapeDataString(tipo), new StringContent(xml, Encoding.UTF8, "text/xml")).Result;
                    resposta.EnsureSuccessStatusCode();
                    return resposta.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(context, "Serviço: " + ex.GetBaseException().Message, ToastLength.Long).Show();
                Toast.MakeText(context, "Serviço: " + ex.GetBaseException().Message, ToastLength.Long).Show();
                return "";
            }
        }

        /// <summary>The same request as AcessarServico, its reply left in retornopost.</summary>
        public static void PostServico(string tipo, string xml, Context context)
        {
            retornopost = AcessarServico(tipo, xml, context);
        }
    }
}
