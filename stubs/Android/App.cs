// Stand-in for Android's C# API (Mono.Android): the screens, intents, toasts, dialogs and location
// that the app calls, run in this process, and the phone (Aparelho) that the host drives them by.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>The phone as the host sees it: its screens, what it showed, its GPS fix and its camera.</summary>
    public static class Aparelho
    {
        public static readonly List<Activity> Telas = new();
        /// <summary>Toasts and intents sent to other apps, as lines for the host to print.</summary>
        public static readonly List<string> Eventos = new();
        public static readonly Dictionary<string, Location> Fixos = new();
        internal static AlertDialog dialogo;
        internal static (Activity chamador, int pedido)? camera;

        public static Activity Topo => Telas.LastOrDefault();
        public static string Dialogo => dialogo == null ? null : dialogo.titulo + " | " + dialogo.mensagem;

        public static void Reiniciar()
        {
            Telas.Clear(); Eventos.Clear(); Fixos.Clear(); dialogo = null; camera = null;
        }

        public static void Abrir(Type tela) => Iniciar(tela, null, -1);

        internal static void Iniciar(Type tela, Activity chamador, int pedido)
        {
            var a = (Activity)Activator.CreateInstance(tela);
            a.chamador = chamador;
            a.pedido = pedido;
            Telas.Add(a);
            a.Criar();
        }

        /// <summary>The view of the top screen with that id name, or null.</summary>
        public static View Vista(string id) => Topo?.FindViewById<View>(Recursos.Id(id));

        /// <summary>The id name and text of each view with an id on the top screen.</summary>
        public static IEnumerable<(string id, string texto)> Vistas() =>
            Topo?.conteudo?.Todas().Where(v => v.nome != null).Select(v => (v.nome, (v as TextView)?.Text ?? "")) ?? [];

        /// <summary>The back key: closes the dialog, else cancels the camera, else finishes the top screen.</summary>
        public static void Voltar()
        {
            if (dialogo != null) dialogo = null;
            else if (camera != null) Fotografar(null);
            else Topo?.Finish();
        }

        /// <summary>The camera's answer: the picture in the "data" extra, or null data when cancelled.</summary>
        public static void Fotografar(Graphics.Bitmap foto)
        {
            var (chamador, pedido) = camera ?? throw new InvalidOperationException("a câmera não foi aberta");
            camera = null;
            Intent data = null;
            if (foto != null) { data = new Intent { Extras = new Bundle() }; data.Extras.valores["data"] = foto; }
            chamador.Resultado(pedido, foto == null ? Result.Canceled : Result.Ok, data);
        }

        /// <summary>Presses the open dialog's button that has this text.</summary>
        public static void Pressionar(string texto)
        {
            var d = dialogo ?? throw new InvalidOperationException("nenhum diálogo aberto");
            var botao = d.botoes[texto];
            dialogo = null;
            botao?.Invoke(d, EventArgs.Empty);
        }
    }

    /// <summary>The app's Resource class, found as Android finds it, through ResourceDesignerAttribute.</summary>
    static class Recursos
    {
        public static Type Classe(string nome) => AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => (a, d: a.GetCustomAttribute<Runtime.ResourceDesignerAttribute>()))
            .Where(x => x.d != null && x.d.IsApplication).Select(x => x.a.GetType(x.d.FullName + "+" + nome)).First();

        public static int Id(string nome) =>
            (int)(Classe("Id").GetField(nome) ?? throw new ArgumentException("id desconhecido: " + nome)).GetValue(null);

        public static string Nome(string classe, int valor) =>
            Classe(classe).GetFields().First(f => (int)f.GetValue(null) == valor).Name;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal View conteudo;
        internal Activity chamador;
        internal int pedido = -1;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void Criar() => OnCreate(null);

        internal void Resultado(int pedido, Result resultado, Intent data) => OnActivityResult(pedido, resultado, data);

        public void SetContentView(int layoutResID) => conteudo = LayoutInflater.FromContext(this).Inflate(layoutResID, null, false);

        public T FindViewById<T>(int id) where T : View => conteudo?.FindViewById<T>(id);

        public void StartActivity(Intent intent) => StartActivityForResult(intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.classe != null) { Aparelho.Iniciar(intent.classe, this, requestCode); return; }
            Aparelho.Eventos.Add(("intent: " + intent.Action + " " + intent.Data).TrimEnd());
            if (intent.Action == Provider.MediaStore.ActionImageCapture && requestCode >= 0) Aparelho.camera = (this, requestCode);
        }

        /// <summary>Takes the screen off; a screen started for a result reports to its caller.</summary>
        public void Finish()
        {
            if (Aparelho.Telas.Remove(this) && pedido >= 0) chamador.Resultado(pedido, Result.Canceled, null);
        }
    }

    public class Dialog
    {
        public void Show() => Aparelho.dialogo = (AlertDialog)this;
    }

    public class AlertDialog : Dialog
    {
        internal string titulo, mensagem;
        internal readonly Dictionary<string, EventHandler> botoes = new();

        public class Builder
        {
            readonly AlertDialog d = new();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { d.titulo = title; return this; }
            public Builder SetMessage(string message) { d.mensagem = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler handler) { d.botoes[text] = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler handler) { d.botoes[text] = handler; return this; }
            public AlertDialog Create() => d;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string LocationService = "location";

        public object GetSystemService(string name) => name == LocationService ? new LocationManager() : null;
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        internal Type classe;

        public Intent() { }
        public Intent(Context packageContext, Type type) { classe = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; }
        public Net.Uri Data { get; }
        public Bundle Extras { get; internal set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> valores = new();
        public object Get(string key) => valores.GetValueOrDefault(key);
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string texto;
        Uri(string texto) { this.texto = texto; }
        public static Uri Parse(string uriString) => new(uriString);
        public override string ToString() => texto;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
    }
}

namespace Android.Locations
{
    public class Location
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>Gives, per provider, the last fix that the host set on the phone.</summary>
    public class LocationManager
    {
        public IList<string> AllProviders => ["passive", "gps", "network"];
        public Location GetLastKnownLocation(string provider) => App.Aparelho.Fixos.GetValueOrDefault(provider);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute(string fullName) : Attribute
    {
        public string FullName => fullName;
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Android fixes up the ids of library resources here; an app alone has none.</summary>
        public static void UpdateIdValues() { }
    }
}
