/*
 * Runs the app end to end: each test writes an order into a fresh SQLite file, drives
 * Exemplo.Program.Main with scripted phone actions on redirected console input, then checks the
 * printed screens, the database row and what the loopback service replacement kept. The service
 * starts once, in the static constructor, on a port found free. Every test shares its folder, so
 * the files are told apart by order number. Rodar swaps Console.Out only for one run and restores
 * it even when Main throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Graphics;
using Android.Widget;
using SkiaSharp;
using SQLite;
using Xunit;

namespace RaldeTra.Tests
{
    /// <summary>
    /// Each job as a user runs it: the start fed phone actions, with the web service replacement on
    /// loopback; each test has an order number of its own, so that the service's files do not mix.
    /// </summary>
    public class OrderDetailTests
    {
        /// <summary>
        /// One temporary folder per run, holding the databases, photos and the service's files.
        /// </summary>
        static readonly string pasta = Directory.CreateTempSubdirectory("raldetra").FullName;
        /// <summary>
        /// Static field initializers run before the static constructor body, so this address exists
        /// when Iniciar is called.
        /// </summary>
        static readonly string servico = "http://127.0.0.1:" + PortaLivre() + "/";
        string banco;

        static OrderDetailTests() => Servico.Program.Iniciar(servico, pasta);

        static int PortaLivre()
        {
            // Port 0 lets the system choose a free port, which is read back from the endpoint and
            // then released.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        // A new database file holding the order with every column filled.
        void Ordem(int nroos, string senha = "", string materiais = "")
        {
            // Each order gets its own database file, so rows from other tests never meet it.
            banco = Path.Combine(pasta, nroos + ".db");
            using var con = new SQLiteConnection(banco, false);
            con.CreateTable<os>();
            con.Insert(new os
            {
                nroos = nroos, data = new DateTime(2026, 12, 10), nroserie = "SN-4411", senha = senha, cnome = "Maria Souza",
                cender = "Rua das Flores", cnro = "120", ccompl = "ap 3", cbairro = "Centro", ccidade = "Campinas", modelo = "X200",
                condicao = "Ligando", acessorios = "Cabo", servicos = "Troca do rolo", materiais = materiais, motivo = "", obs = "Ligar antes", atendimento = "",
            });
        }

        /// <summary>
        /// A url other than the running service lets a test point at an address where nothing
        /// answers.
        /// </summary>
        string Rodar(int nroos, string acoes, string url = null)
        {
            var saida = new StringWriter();
            var antes = Console.Out;
            Console.SetIn(new StringReader(acoes));
            Console.SetOut(saida);
            // Main reads action lines until the input ends; an empty script still prints the first
            // screen once.
            try { Exemplo.Program.Main([banco, url ?? servico, nroos.ToString()]); }
            finally { Console.SetOut(antes); }
            return saida.ToString();
        }

        /// <summary>
        /// Reads through a new connection, after Main has closed its own.
        /// </summary>
        os Lida(int nroos)
        {
            using var con = new SQLiteConnection(banco, false);
            return con.Find<os>(nroos);
        }

        // What the service kept of the order's requests, one line each.
        static string[] Pedidos(int nroos)
        {
            string arquivo = Path.Combine(pasta, "os" + nroos + ".txt");
            // No file means the service accepted no request for this order.
            return File.Exists(arquivo) ? File.ReadAllLines(arquivo) : [];
        }

        /// <summary>
        /// Single fails if the service kept no image, or more than one, of that kind for the order.
        /// </summary>
        static SKBitmap Imagem(int nroos, string tipo) => SKBitmap.Decode(Directory.GetFiles(pasta, nroos + "-" + tipo + "-*.png").Single());

        [Fact]
        public void AbreAOrdemDoBanco()
        {
            Ordem(7);
            string tela = Rodar(7, "");
            Assert.StartsWith("screen: Detalhes da OS\n", tela);
            foreach (var linha in new[] { "tvNOs: No. OS: 007", "tvNSerie: No. Série: SN-4411", "tvSenha: Senha: ", "tvData: 10/12/2026",
                "tvNome: Maria Souza", "tvEndereco: Rua das Flores, 120 ap 3", "tvBairro: Centro - Campinas", "tvModelo: X200", "tvCond: Ligando",
                "tvAcess: Cabo", "tvServs: Troca do rolo", "tvMats: ", "tvMot: ", "tvObs: Ligar antes" })
                Assert.Contains("  " + linha + "\n", tela);

            // banco still points at order 7's file, so order 8 is missing: the number shows empty
            // and no toast appears.
            tela = Rodar(8, "");
            Assert.Contains("  tvNOs: No. OS:\n", tela);
            Assert.DoesNotContain("toast:", tela);
        }

        [Fact]
        public void ToqueLongoNoEnderecoAbreOMapa()
        {
            Ordem(9);
            string tela = Rodar(9, "longtap tvEndereco\nlongtap tvBairro\n");
            // Splitting and subtracting one counts the occurrences; both long taps must send the
            // same map intent, with the address parts joined by '+'.
            Assert.Equal(2, tela.Split("intent: android.intent.action.VIEW geo:0,0?q=Rua das Flores+120+ap 3+Centro+Campinas\n").Length - 1);
        }

        [Fact]
        public void LinhasDoChat()
        {
            // Kind E rows are expected left-aligned in light blue and R rows right-aligned in
            // light green; a null list must give Count 0.
            var adaptador = new chatrowadapter(new Activity(), [new cchat { Kind = "E", Message = "olá" }, new cchat { Kind = "R", Message = "oi" }]);
            var enviada = adaptador.GetView(0, null, null).FindViewById<TextView>(Resource.Id.tvmsg);
            var recebida = adaptador.GetView(1, null, null).FindViewById<TextView>(Resource.Id.tvmsg);
            Assert.Equal(("olá", Color.LightBlue.ToArgb(), Android.Views.GravityFlags.Left), (enviada.Text, enviada.CurrentTextColor, enviada.Gravity));
            Assert.Equal(("oi", Color.LightGreen.ToArgb(), Android.Views.GravityFlags.Right), (recebida.Text, recebida.CurrentTextColor, recebida.Gravity));
            Assert.Equal(0, new chatrowadapter(new Activity(), null).Count);
        }

        [Fact]
        public void SenhaVaiAoServicoEAoBanco()
        {
            Ordem(10);
            // The '<' checks that the password is escaped in the posted XML but stored as typed.
            string tela = Rodar(10, "tap btsenha\ntype etSenha 43<21\ntype etConf 43<21\ntap btsenha\n");
            // Splitting on "  tvData" and taking the second-to-last piece leaves the text just
            // before the final screen's tvData line, which ends with its tvSenha line.
            Assert.EndsWith("  tvSenha: Senha: 43<21\n", tela.Split("  tvData")[^2]);
            Assert.Equal("43<21", Lida(10).senha);
            Assert.Contains("<senha>43&lt;21</senha>", Pedidos(10).Single());
        }

        [Fact]
        public void SenhaRecusadaNaoMudaOBanco()
        {
            Ordem(11);
            // Three refusals: a mismatched confirmation, a U+0001 character that XML 1.0 cannot
            // carry, which the service rejects, and a free port with no listener. None of them may
            // reach the service's file or the database.
            Assert.Contains("toast: Senhas informadas não são Iguais...", Rodar(11, "tap btsenha\ntype etSenha 11\ntype etConf 12\ntap btsenha\n"));
            Assert.Contains("toast: Resposta Senha: ", Rodar(11, "tap btsenha\ntype etSenha 1\u00012\ntype etConf 1\u00012\ntap btsenha\n"));
            Assert.Contains("toast: Serviço: ", Rodar(11, "tap btsenha\ntype etSenha 5\ntype etConf 5\ntap btsenha\n", "http://127.0.0.1:" + PortaLivre() + "/"));
            Assert.Empty(Pedidos(11));
            Assert.Equal("", Lida(11).senha);
        }

        [Fact]
        public void PedidosLevamOGps()
        {
            Ordem(12);
            // The first request, sent before any fix, carries an empty gps element; after the gps
            // action, the second carries latitude;longitude.
            Rodar(12, "tap btsenha\ntype etSenha 1\ntype etConf 1\ntap btsenha\ngps -23.55 -46.63\ntap btsenha\ntype etSenha 2\ntype etConf 2\ntap btsenha\n");
            Assert.Contains("<gps></gps><senha>1</senha>", Pedidos(12)[0]);
            Assert.Contains("<gps>-23.55;-46.63</gps><senha>2</senha>", Pedidos(12)[1]);
        }

        [Fact]
        public void FotoVaiAoServico()
        {
            Ordem(13);
            string foto = Path.Combine(pasta, "foto.png");
            using (var arquivo = File.Create(foto)) new SKBitmap(40, 30).Encode(arquivo, SKEncodedImageFormat.Png, 100);
            // The first tap is cancelled with back and sends nothing; the second, answered with
            // the photo, sends a single P request.
            string tela = Rodar(13, "tap btfoto\nback\ntap btfoto\nphoto " + foto + "\n");
            Assert.Contains("intent: android.media.action.IMAGE_CAPTURE\n", tela);
            Assert.StartsWith("P ", Pedidos(13).Single());
            using var enviada = Imagem(13, "P");
            // The photo reaches the service at its own 40x30 size.
            Assert.Equal((40, 30), (enviada.Width, enviada.Height));
        }

        [Fact]
        public void MotivoDoNaoAtendimento()
        {
            Ordem(14);
            // Backing out of the text screen leaves pub.msg empty, so nothing is sent and the
            // order stays unfailed.
            Assert.Contains("  tvTitulo: Motivo do Não Atendimento\n", Rodar(14, "tap btfalha\nback\n"));
            Assert.Empty(Pedidos(14));
            Assert.False(Lida(14).falhado);

            // The &, < and > check that the text is escaped for the service and stored raw in the
            // database.
            Assert.Contains("  tvMot: Cliente ausente & portão <fechado>\n", Rodar(14, "tap btfalha\ntype etMsg Cliente ausente & portão <fechado>\ntap btenviar\n"));
            Assert.Contains("<descricao>Cliente ausente &amp; portão &lt;fechado&gt;</descricao>", Pedidos(14).Single());
            var lida = Lida(14);
            Assert.Equal(("Cliente ausente & portão <fechado>", true), (lida.motivo, lida.falhado));
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", lida.atendimento);
        }

        [Fact]
        public void MateriaisSoNoBanco()
        {
            Ordem(15);
            // The apostrophe is expected back unchanged from the database, and no request goes to
            // the service.
            string tela = Rodar(15, "tap btmaterial\ntype etMsg cabo 2'5\ntap btenviar\n");
            Assert.Contains("  tvTitulo: Materiais Utilizados\n", tela);
            Assert.Contains("  tvMats: cabo 2'5\n", tela);
            Assert.Equal("cabo 2'5", Lida(15).materiais);
            Assert.Empty(Pedidos(15));
        }

        [Fact]
        public void FecharExigeSenha()
        {
            Ordem(16);
            // Order 16 has an empty password, so closing must stop before the signature screen.
            string tela = Rodar(16, "tap btfechar\n");
            Assert.Contains("toast: Não pode fechar o atendimento sem senha...", tela);
            Assert.DoesNotContain("screen: Assinatura", tela);
        }

        [Fact]
        public void FecharSemMateriaisPergunta()
        {
            Ordem(17, senha: "1");
            // Button text must match exactly; "Não" stops the close, while the second run's "SIM"
            // opens the signature screen.
            string tela = Rodar(17, "tap btfechar\ndialog Não\n");
            Assert.Contains("dialog: Materiais utilizados não informados... | Deseja fechar o atendimento sem informar os materiais?\n", tela);
            Assert.DoesNotContain("screen: Assinatura", tela);
            Assert.EndsWith("screen: Assinatura\n  assinatura: \n  btenviar: Enviar\n", Rodar(17, "tap btfechar\ndialog SIM\n"));
            Assert.Empty(Pedidos(17));
        }

        [Fact]
        public void FecharEnviaAssinaturaEFechamento()
        {
            Ordem(18, senha: "1", materiais: "cabo & fita");
            // Backing out of the signature leaves pub.assinado null, so nothing is sent and the
            // order is not marked as served.
            Rodar(18, "tap btfechar\nback\n");
            Assert.Empty(Pedidos(18));
            Assert.False(Lida(18).atendido);
            // The three points form one stroke; after sending, the order screen closes too,
            // leaving no screen.
            string tela = Rodar(18, "tap btfechar\nsign assinatura 10,10 100,80 200,20\ntap btenviar\n");
            Assert.EndsWith("screen: (none)\n", tela);
            var pedidos = Pedidos(18);
            // The signature (G) is expected before the closing request (F).
            Assert.Equal(["G", "F"], pedidos.Select(p => p[..1]));
            Assert.Contains("<mat>cabo &amp; fita</mat>", pedidos[1]);
            using var assinatura = Imagem(18, "G");
            // 333x145 is half of the stub pad's 666x290 (integer halves), so the signature reaches
            // the service scaled down.
            Assert.Equal((333, 145), (assinatura.Width, assinatura.Height));
            Assert.True(Lida(18).atendido);
            Assert.NotEqual("", Lida(18).atendimento);
        }
    }
}
