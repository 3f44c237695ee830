// The start: opens OrderDetailActivity on the stand-in for Android and plays the phone's part,
// one action a line from standard input, printing what the phone shows after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Locations;
using Android.Views;
using Android.Widget;
using RaldeTra;
using SkiaSharp;
using Xamarin.Controls;

namespace Exemplo
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The three arguments are the database file, the service address and the order number;
            // any other count ends the process with code 2.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("uso: example <arquivo do banco> <endereço do serviço> <número da OS>");
                Environment.Exit(2);
            }
            // Set before any screen opens, because pub opens the database at pub.banco and posts
            // to pub.url; a non-numeric order number throws here, outside the loop's catch.
            pub.banco = args[0];
            pub.url = args[1];
            pub.ossel = int.Parse(args[2]);
            // Clears screens, events, GPS fixes, the dialog and any pending camera left over when
            // Main runs more than once in one process.
            Aparelho.Reiniciar();
            Aparelho.Abrir(typeof(OrderDetailActivity));
            Mostrar();
            string linha;
            // Stops when input ends or when the last screen has finished and Topo is null, so
            // lines after that are never read.
            while (Aparelho.Topo != null && (linha = Console.ReadLine()) != null)
            {
                if (linha.Trim() == "") continue;
                try
                {
                    // The limit of three parts keeps spaces in the last one; for example, "type
                    // etMsg cabo 2'5" gives "type", "etMsg" and "cabo 2'5".
                    Executar(linha.Trim().Split(' ', 3));
                }
                catch (Exception ex)
                {
                    // A failed action prints its message and the loop goes on, still showing the
                    // screen.
                    Console.WriteLine("erro: " + ex.Message);
                }
                Mostrar();
            }
        }

        static void Executar(string[] p)
        {
            // Looks the id up on the top screen at each use; a missing id throws and is reported
            // by the loop.
            View Vista() => Aparelho.Vista(p[1]) ?? throw new ArgumentException("nenhuma vista " + p[1] + " na tela");
            switch (p[0])
            {
                case "tap": Vista().PerformClick(); break;
                case "longtap": Vista().PerformLongClick(); break;
                case "type": ((TextView)Vista()).Text = p.ElementAtOrDefault(2) ?? ""; break;
                case "back": Aparelho.Voltar(); break;
                // The button text is rejoined, so a label with spaces can be pressed.
                case "dialog": Aparelho.Pressionar(string.Join(" ", p.Skip(1))); break;
                case "photo": Aparelho.Fotografar(BitmapFactory.DecodeFile(p[1]) ?? throw new FileNotFoundException("imagem ilegível: " + p[1])); break;
                // p[2] holds x,y pairs separated by spaces; "10,10 100,80" becomes one stroke of
                // two points.
                case "sign":
                    ((SignaturePadView)Vista()).Tracar(p[2].Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(xy => xy.Split(',')).Select(xy => new SKPoint((float)Numero(xy[0]), (float)Numero(xy[1]))).ToArray());
                    break;
                case "gps": Aparelho.Fixos["gps"] = new Location("gps") { Latitude = Numero(p[1]), Longitude = Numero(p[2]) }; break;
                default: throw new ArgumentException("ação desconhecida: " + p[0]);
            }
        }

        /// <summary>
        /// Invariant culture, so "-23.55" parses with a dot on any machine.
        /// </summary>
        static double Numero(string texto) => double.Parse(texto, CultureInfo.InvariantCulture);

        static void Mostrar()
        {
            // Events are printed once and then dropped.
            Aparelho.Eventos.ForEach(Console.WriteLine);
            Aparelho.Eventos.Clear();
            if (Aparelho.Dialogo != null) Console.WriteLine("dialog: " + Aparelho.Dialogo);
            var topo = Aparelho.Topo;
            // The screen name is the Label of the top class's Activity attribute; First throws if
            // the class has none.
            Console.WriteLine("screen: " + (topo == null ? "(none)" : topo.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().First().Label));
            foreach (var (id, texto) in Aparelho.Vistas()) Console.WriteLine("  " + id + ": " + texto);
        }
    }
}
