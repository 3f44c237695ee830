/*
 * Shows one service order loaded through pub.RetornarOS and runs the field actions on it: a
 * confirmation code, a failed-visit reason, materials, a photo and the closing signature. Each
 * action opens another screen with StartActivityForResult, and OnActivityResult picks the next
 * step by request code and reads the entered value from shared pub fields. Steps that report to
 * the server build a small <request> XML with the order number, a timestamp and the last known GPS
 * fix, and send it through pub. Only when the reply parses without an <erro> element is the change
 * written to the local os table and to los. Closing runs PedirFechamento, then the signature
 * screen, then TratarAssinatura, then EnviarFechamento, which finishes the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using SQLite;
using System.Xml;
using Android.Content.PM;
using System.IO;
using Android.Graphics;
using Android.Locations;
using System.Security;

namespace RaldeTra
{
    [Activity(Label = "Detalhes da OS", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OrderDetailActivity : Activity
    {
        Button btsenha;
        Button btfalha;
        Button btmaterial;
        Button btfechar;
        Button btfoto;
        TextView tvNOs;
        TextView tvNSerie;
        TextView tvSenha;
        TextView tvData;
        TextView tvNome;
        TextView tvEndereco;
        TextView tvBairro;
        TextView tvModelo;
        TextView tvCond;
        TextView tvAcess;
        TextView tvServs;
        TextView tvMats;
        TextView tvMot;
        TextView tvObs;

        /// <summary>
        /// Order shown on this screen, loaded once in OnCreate. When it is null, OnActivityResult
        /// and PedirFechamento do nothing and the address long-click handlers are never attached,
        /// so EnderLongClick can read it without a check.
        /// </summary>
        os los;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // SetContentView must run before the FindViewById calls below, because they search
            // this layout and return null without it.
            SetContentView(Resource.Layout.aos);
            // Any exception while finding or filling views is caught and shown as a toast, for
            // example Trim on a null field of los. The screen stays open with whatever was filled
            // before the failure.
            try
            {
                //PEGA OS COMPONENTES PARA MANIPULAÇÃO
                btsenha = FindViewById<Button>(Resource.Id.btsenha);
                // The buttons are wired before the order is loaded, so they respond even when los
                // ends up null. Their results then stop at the los check in OnActivityResult.
                btsenha.Click += PedirSenha;
                btfalha = FindViewById<Button>(Resource.Id.btfalha);
                btfalha.Click += MotivoNaoAtendimento;
                btmaterial = FindViewById<Button>(Resource.Id.btmaterial);
                btmaterial.Click += MateriaisUsados;
                btfechar = FindViewById<Button>(Resource.Id.btfechar);
                btfechar.Click += PedirFechamento;
                btfoto = FindViewById<Button>(Resource.Id.btfoto);
                btfoto.Click += TirarFoto;

                tvNOs = FindViewById<TextView>(Resource.Id.tvNOs);
                tvNSerie = FindViewById<TextView>(Resource.Id.tvNSerie);
                tvSenha = FindViewById<TextView>(Resource.Id.tvSenha);
                tvData = FindViewById<TextView>(Resource.Id.tvData);
                tvNome = FindViewById<TextView>(Resource.Id.tvNome);
                tvEndereco = FindViewById<TextView>(Resource.Id.tvEndereco);
                tvBairro = FindViewById<TextView>(Resource.Id.tvBairro);
                tvModelo = FindViewById<TextView>(Resource.Id.tvModelo);
                tvCond = FindViewById<TextView>(Resource.Id.tvCond);
                tvAcess = FindViewById<TextView>(Resource.Id.tvAcess);
                tvServs = FindViewById<TextView>(Resource.Id.tvServs);
                tvMats = FindViewById<TextView>(Resource.Id.tvMats);
                tvMot = FindViewById<TextView>(Resource.Id.tvMot);
                tvObs = FindViewById<TextView>(Resource.Id.tvObs);

                // pub.ossel selects the order. When the result is null, every text view keeps its
                // layout text and the address handlers are not attached.
                los = pub.RetornarOS(pub.ossel, this);
                if (los != null)
                {
                    // The "000" format pads to at least three digits: 7 becomes "007", while 1234
                    // stays "1234".
                    tvNOs.Text = "No. OS: " + pub.ossel.ToString("000");
                    tvNSerie.Text = "No. Série: " + los.nroserie.Trim();
                    tvSenha.Text = "Senha: " + los.senha.Trim();
                    tvData.Text = los.data.ToString("dd/MM/yyyy");
                    tvNome.Text = los.cnome.Trim();
                    tvEndereco.Text = los.cender.Trim() + ", " + los.cnro.Trim() + " " + los.ccompl.Trim();
                    tvBairro.Text = los.cbairro.Trim() + " - " + los.ccidade.Trim();
                    tvModelo.Text = los.modelo.Trim();
                    tvCond.Text = los.condicao.Trim();
                    tvAcess.Text = los.acessorios.Trim();
                    tvServs.Text = los.servicos.Trim();
                    tvMats.Text = los.materiais.Trim();
                    tvMot.Text = los.motivo.Trim();
                    tvObs.Text = los.obs.Trim();

                    // Long-pressing either address line opens a map search. It is attached only
                    // inside the null check because EnderLongClick reads los.
                    tvEndereco.LongClick += EnderLongClick;
                    tvBairro.LongClick += EnderLongClick;
                }
            }
            catch (Exception ex)
            {
                // Each message is shown twice. Android queues toasts, so the same text stays up
                // for two long durations in a row; the same pattern repeats throughout the file.
                Toast.MakeText(this, "OS: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "OS: " + ex.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Request codes: 1 confirmation code, 2 failed-visit reason, 3 materials, 4 signature, 5
        /// photo. Codes 1 to 4 read their result from pub fields, not from the Intent, so
        /// resultCode is never checked. Without an order there is nothing to send.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (los == null) return;
            if (requestCode == 1)
            {
                // asenha clears pub.senha when it opens and sets it only after both entries match.
                // An empty value here therefore means no code was confirmed, and nothing is sent.
                if (pub.senha.Trim() == "") return;
                EnviarSenha();
            }
            if (requestCode == 2)
            {
                // An empty pub.msg stops before any server or database call, the same rule applied
                // to materials below.
                if (pub.msg.Trim() == "") return;
                EnviarMotivo();
            }
            if (requestCode == 3)
            {
                if (pub.msg.Trim() == "") return;
                // Materials go only to the local database here. They reach the server later,
                // inside the closing request built by EnviarFechamento.
                SalvarMateriais();
            }
            if (requestCode == 4)
            {
                // TratarAssinatura sends the signature and closes the order only if that step
                // succeeds.
                TratarAssinatura();
            }
            if (requestCode == 5)
            {
                // When no output file is requested, the camera returns a thumbnail Bitmap in the
                // "data" extra. On cancel, data is null, the null-conditional chain yields null,
                // and ProcessarFoto does nothing.
                pub.foto = (Bitmap)data?.Extras?.Get("data");
                ProcessarFoto();
            }
        }

        void EnderLongClick(object sender, EventArgs e) {
            // Builds a geo: URI whose q parameter joins street, number, complement, district and
            // city with '+'. For example, with an empty complement it becomes
            // geo:0,0?q=Street+10++Centro+City, and any installed app that handles geo URIs can
            // open it.
            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse ("geo:0,0?q=" + los.cender.Trim() + "+" +  los.cnro.Trim() + "+" + los.ccompl.Trim() + "+" + los.cbairro.Trim() + "+" + los.ccidade.Trim());
            Intent aMapIntent = new Intent(Intent.ActionView, gmmIntentUri);
            StartActivity (aMapIntent);
        }

        void TirarFoto(object sender, EventArgs e)
        {
            // Clears any earlier photo before the camera opens. OnActivityResult then assigns the
            // new result, which is null on cancel.
            pub.foto = null;
            Intent cameraIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            StartActivityForResult(cameraIntent, 5);
        }

        /// <summary>
        /// Encodes pub.foto as PNG in Base64 and posts it with order number, time and GPS under
        /// code "P". Unlike the other senders, it uses pub.PostServico and reads the reply from
        /// pub.retornopost. Nothing is written locally, the activity stays open, and errors only
        /// raise toasts.
        /// </summary>
        void ProcessarFoto()
        {
            String img = "";

            try
            {
                if (pub.foto != null)
                {
                    MemoryStream stream = new MemoryStream();
                    // PNG is lossless, so the quality argument 100 has no effect. The bytes are
                    // read out with ToArray before the stream is disposed.
                    pub.foto.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    byte[] fim = stream.ToArray();
                    stream.Dispose();
                    img = Convert.ToBase64String(fim);
                    String xml = "<request>";
                    xml += "<os>" + los.nroos.ToString().Trim() + "</os>";
                    // The timestamp uses the device clock as a two-digit day and month, a
                    // four-digit year and 24-hour time with seconds.
                    xml += "<hora>" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</hora>";
                    var location = getLastKnownLocation();
                    if (location != null)
                    {
                        // Latitude and longitude are joined with ';' and formatted with the device
                        // culture, so the decimal separator may be a comma.
                        xml += "<gps>" + location.Latitude.ToString() + ";" + location.Longitude.ToString() + "</gps>";
                    }
                    else
                    {
                        // Without any known fix, the gps element is still sent, just empty.
                        xml += "<gps></gps>";
                    }
                    xml += "<img>" + img + "</img>";
                    xml += "</request>";
                    pub.PostServico("P", xml, this);
                    xml = pub.retornopost;
                    // An empty reply ends here with no message. A reply that is not XML lands in
                    // the inner catch.
                    if (xml.Trim() == "") return;
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.LoadXml(xml);
                        // Any <erro> element anywhere in the reply counts as a rejection, and the
                        // text of its first occurrence is shown.
                        if (doc.GetElementsByTagName("erro").Count > 0)
                        {
                            Toast.MakeText(this, "Foto: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                            Toast.MakeText(this, "Foto: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(this, "Foto: " + ex.Message, ToastLength.Long).Show();
                        Toast.MakeText(this, "Foto: " + ex.Message, ToastLength.Long).Show();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Foto: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Foto: " + ex.Message, ToastLength.Long).Show();
            }
        }

        //PEGANDO E SALVANDO A SENHA
        void PedirSenha(object sender, EventArgs e)
        {
            // asenha leaves its result in pub.senha, and request code 1 routes it to EnviarSenha.
            Intent it = new Intent(this, typeof(asenha));
            StartActivityForResult(it, 1);
        }

        //PEGANDO E SALVANDO O MOTIVO DA FALHA
        void MotivoNaoAtendimento(object sender, EventArgs e)
        {
            // pub.titulo is set before amsg starts. The failed-visit reason and the materials
            // share that screen and are told apart only by request codes 2 and 3.
            pub.titulo = "Motivo do Não Atendimento";
            Intent it = new Intent(this, typeof(amsg));
            StartActivityForResult(it, 2);
        }

        //PEGANDO E SALVANDO OS MATERIAIS
        void MateriaisUsados(object sender, EventArgs e)
        {
            pub.titulo = "Materiais Utilizados";
            Intent it = new Intent(this, typeof(amsg));
            StartActivityForResult(it, 3);
        }

        //TESTA SE PODE FECHAR A O.S.
        void PedirFechamento(object sender, EventArgs e)
        {
            // Closing needs a loaded order and a saved confirmation code. los.senha is filled only
            // after EnviarSenha succeeded on both the server and the database.
            if (los == null) return;
            if (los.senha.Trim() == "")
            {
                Toast.MakeText(this, "Não pode fechar o atendimento sem senha...", ToastLength.Long).Show();
                Toast.MakeText(this, "Não pode fechar o atendimento sem senha...", ToastLength.Long).Show();
                return;
            }
            // Missing materials only trigger a prompt. The dialog is asynchronous, so the method
            // returns at once; Yes later opens the signature screen, and No just dismisses.
            if (los.materiais.Trim() == "")
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle("Materiais utilizados não informados...");
                alert.SetMessage("Deseja fechar o atendimento sem informar os materiais?");
                alert.SetNegativeButton("Não", (senderAlert, args) =>
                {
                    return;
                });
                alert.SetPositiveButton("SIM", (senderAlert, args) =>
                {
                    LerAssinatura();
                });
                Dialog dialog = alert.Create();
                dialog.Show();
                return;
            }
            LerAssinatura();
        }

        //ENVIA SENHA PARA WEBSERVICE E SALVA NO BANCO LOCAL
        void EnviarSenha()
        {
            // Sends the confirmation code under code S. The reply must be non-empty and free of
            // <erro> before the local os row and los are updated, so a code the server rejects is
            // never stored locally.
            var xml = "<request>";
            xml += "<os>" + los.nroos.ToString().Trim() + "</os>";
            xml += "<hora>" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</hora>";
            var location = getLastKnownLocation();
            if (location != null)
            {
                xml += "<gps>" + location.Latitude.ToString() + ";" + location.Longitude.ToString() + "</gps>";
            }
            else
            {
                xml += "<gps></gps>";
            }
            // SecurityElement.Escape replaces XML special characters so the request stays
            // well-formed; for example, a<b&c becomes a&lt;b&amp;c.
            xml += "<senha>" + SecurityElement.Escape(pub.senha.Trim()) + "</senha>";
            xml += "</request>";
            xml = pub.AcessarServico("S", xml, this);
            if (xml.Trim() == "") return;
            System.Xml.XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                if (doc.GetElementsByTagName("erro").Count > 0)
                {
                    Toast.MakeText(this, "Resposta Senha: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    Toast.MakeText(this, "Resposta Senha: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    return;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Resposta Senha: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Resposta Senha: " + ex.Message, ToastLength.Long).Show();
                return;
            }
            // Single quotes are doubled for the SQL string literal, so d'agua is written as
            // 'd''agua'.
            xml = "UPDATE os SET senha = '" + pub.senha.Trim().Replace("'", "''") + "' WHERE (nroos = " + los.nroos.ToString() + ");";
            // On failure, pub.resultado is shown as the error text, and los and the label stay
            // unchanged.
            if (!pub.ExecutarCMD(xml, this))
            {
                Toast.MakeText(this, "Gravando Senha: " + pub.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, "Gravando Senha: " + pub.resultado, ToastLength.Long).Show();
                return;
            }
            // los and the label change only after both the server and the local update succeed.
            // PedirFechamento later reads los.senha from here.
            los.senha = pub.senha.Trim();
            tvSenha.Text = "Senha: " + pub.senha.Trim();
        }

        //ENVIA MOTIVO DE FALHA PARA WEBSERVICE E SALVA NO BANCO LOCAL
        void EnviarMotivo()
        {
            // Follows the same sequence as EnviarSenha under code A. Locally it also sets falhado
            // and records the current time in atendimento, but the screen stays open.
            var xml = "<request>";
            xml += "<os>" + los.nroos.ToString().Trim() + "</os>";
            xml += "<hora>" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</hora>";
            var location = getLastKnownLocation();
            if (location != null)
            {
                xml += "<gps>" + location.Latitude.ToString() + ";" + location.Longitude.ToString() + "</gps>";
            }
            else
            {
                xml += "<gps></gps>";
            }
            xml += "<descricao>" + SecurityElement.Escape(pub.msg.Trim()) + "</descricao>";
            xml += "</request>";
            xml = pub.AcessarServico("A", xml, this);
            if (xml.Trim() == "") return;
            System.Xml.XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                if (doc.GetElementsByTagName("erro").Count > 0)
                {
                    Toast.MakeText(this, "Resposta Motivo: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    Toast.MakeText(this, "Resposta Motivo: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    return;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Resposta Motivo: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Resposta Motivo: " + ex.Message, ToastLength.Long).Show();
                return;
            }
            xml = "UPDATE os SET motivo = '" + pub.msg.Trim().Replace("'", "''") + "', falhado = true, atendimento = '" + DateTime.Now.ToString ("dd/MM/yyyy HH:mm:ss") + "'  WHERE (nroos = " + los.nroos.ToString() + ");";
            if (!pub.ExecutarCMD(xml, this))
            {
                Toast.MakeText(this, "Gravando Motivo: " + pub.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, "Gravando Motivo: " + pub.resultado, ToastLength.Long).Show();
                return;
            }
            los.motivo = pub.msg.Trim();
            los.falhado = true;
            los.atendimento = DateTime.Now.ToString ("dd/MM/yyyy HH:mm:ss");
            tvMot.Text = pub.msg.Trim();
        }

        //ENVIA FECHAMENTO PARA WEBSERVICE E SALVA NO BANCO LOCAL
        void EnviarFechamento()
        {
            // The closing request carries the materials already saved in los, escaped, under code
            // F. The signature was sent separately by TratarAssinatura just before.
            var xml = "<request>";
            xml += "<os>" + los.nroos.ToString().Trim() + "</os>";
            xml += "<hora>" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</hora>";
            var location = getLastKnownLocation();
            if (location != null)
            {
                xml += "<gps>" + location.Latitude.ToString() + ";" + location.Longitude.ToString() + "</gps>";
            }
            else
            {
                xml += "<gps></gps>";
            }
            xml += "<mat>" + SecurityElement.Escape(los.materiais.Trim()) + "</mat>";
            xml += "</request>";
            xml = pub.AcessarServico("F", xml, this);
            if (xml.Trim() == "") return;
            System.Xml.XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                if (doc.GetElementsByTagName("erro").Count > 0)
                {
                    Toast.MakeText(this, "Resposta Fechamento: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    Toast.MakeText(this, "Resposta Fechamento: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                    return;
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Resposta Fechamento: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Resposta Fechamento: " + ex.Message, ToastLength.Long).Show();
                return;
            }
            // Locally the order becomes atendido with the closing time. Finish then leaves the
            // screen; any failure before this point keeps the activity open.
            xml = "UPDATE os SET atendido = true, atendimento = '" + DateTime.Now.ToString ("dd/MM/yyyy HH:mm:ss") + "' WHERE (nroos = " + los.nroos.ToString() + ");";
            if (!pub.ExecutarCMD(xml, this))
            {
                Toast.MakeText(this, "Gravando Fechamento: " + pub.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, "Gravando Fechamento: " + pub.resultado, ToastLength.Long).Show();
                return;
            }
            los.atendido = true;
            los.atendimento = DateTime.Now.ToString ("dd/MM/yyyy HH:mm:ss");
            Finish();
        }

        //SALVAR MATERIAIS NO BANCO DE DADOS, APENAS
        void SalvarMateriais()
        {
            // Writes only to the local os row, with the same quote doubling as the other updates.
            // There is no server call here.
            var xml = "UPDATE os SET materiais = '" + pub.msg.Trim().Replace("'", "''") + "' WHERE (nroos = " + los.nroos.ToString() + ");";
            if (!pub.ExecutarCMD(xml, this))
            {
                Toast.MakeText(this, "Gravando Materiais: " + pub.resultado, ToastLength.Long).Show();
                Toast.MakeText(this, "Gravando Materiais: " + pub.resultado, ToastLength.Long).Show();
                return;
            }
            los.materiais = pub.msg.Trim();
            tvMats.Text = pub.msg.Trim();
        }

        //ABRE A TELA DE ASSINATURA
        void LerAssinatura()
        {
            // aassinatura leaves the drawing in pub.assinado, and request code 4 passes it to
            // TratarAssinatura.
            Intent it = new Intent(this, typeof(aassinatura));
            StartActivityForResult(it, 4);
        }

        //CONVERTE OS DADOS DA ASSINATURA NO FORMATO BASE64 E ENVIA PARA O WEBSERVICE
        void TratarAssinatura()
        {
            String img = "";
            Bitmap newassinado;

            try
            {
                if (pub.assinado != null)
                {
                    MemoryStream stream = new MemoryStream();
                    // The signature is scaled with filtering to exactly 333 by 145 pixels,
                    // whatever its drawn size, before PNG and Base64 encoding.
                    newassinado = Bitmap.CreateScaledBitmap(pub.assinado, 333, 145, true);
                    newassinado.Compress(Bitmap.CompressFormat.Png, 100, stream);
                    byte[] fim = stream.ToArray();
                    stream.Dispose();
                    img = Convert.ToBase64String(fim);
                    String xml = "<request>";
                    xml += "<os>" + los.nroos.ToString().Trim() + "</os>";
                    xml += "<hora>" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "</hora>";
                    var location = getLastKnownLocation();
                    if (location != null) {
                        xml += "<gps>" + location.Latitude.ToString() + ";" + location.Longitude.ToString() + "</gps>";
                    } else {
                        xml += "<gps></gps>";
                    }
                    xml += "<img>" + img + "</img>";
                    xml += "</request>";
                    // Sent under code G. EnviarFechamento at the end runs only when this reply is
                    // non-empty and has no <erro>, because every other path returns first.
                    xml = pub.AcessarServico("G", xml, this);
                    if (xml.Trim() == "") return;
                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.LoadXml(xml);
                        if (doc.GetElementsByTagName("erro").Count > 0)
                        {
                            Toast.MakeText(this, "Assinatura: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                            Toast.MakeText(this, "Assinatura: " + doc.GetElementsByTagName("erro").Item(0).InnerText.ToString().Trim(), ToastLength.Long).Show();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Toast.MakeText(this, "Assinatura: " + ex.Message, ToastLength.Long).Show();
                        Toast.MakeText(this, "Assinatura: " + ex.Message, ToastLength.Long).Show();
                        return;
                    }
                }
                else
                {
                    // The signature screen clears pub.assinado when it opens, so null here means
                    // it was closed without signing, and the order is not closed.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as in scaling or encoding, also stops before the order
                // is closed.
                Toast.MakeText(this, "Tratar Ass.: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Tratar Ass.: " + ex.Message, ToastLength.Long).Show();
                return;
            }
            EnviarFechamento();
        }

        /// <summary>
        /// Asks every provider, enabled or not, for its cached fix and keeps the first non-null one
        /// in list order, not the newest or most accurate. With providers gps, network and passive
        /// where gps has no fix, the network fix is returned. Returns null when no provider has a
        /// fix; no new fix is requested.
        /// </summary>
        Android.Locations.Location getLastKnownLocation()
        {
            int i = 0;
            Android.Locations.LocationManager localicao = (Android.Locations.LocationManager)this.GetSystemService(Context.LocationService);
            IList<string> providers = localicao.AllProviders;
            Android.Locations.Location firstLocation = null;
            for (i = 0; i < providers.Count; i++) {
                var l = localicao.GetLastKnownLocation(providers[i]);
                if (l != null && firstLocation == null) {
                    firstLocation = l;
                }
            }
            return firstLocation;
        }
    }
}
