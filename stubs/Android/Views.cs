// Stand-in for Android's C# API (Mono.Android): views, built from the layouts that the app embeds,
// and the widgets and adapter that it uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Views
{
    public enum GravityFlags { Left = 3, Right = 5 }

    public class View
    {
        internal string nome;
        internal readonly List<View> filhos = new();

        public int Id { get; set; }
        public event EventHandler Click, LongClick;

        public T FindViewById<T>(int id) where T : View =>
            Id == id ? (T)this : filhos.Select(f => f.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }

        public bool PerformLongClick() { LongClick?.Invoke(this, EventArgs.Empty); return LongClick != null; }

        internal IEnumerable<View> Todas() => filhos.SelectMany(f => f.Todas()).Prepend(this);
    }

    public class ViewGroup : View { }

    /// <summary>Builds a layout's views from its XML, embedded in the app's assembly.</summary>
    public class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public static LayoutInflater FromContext(Context context) => new();

        /// <summary>
        /// root and attachToRoot are ignored in this stub, so the view is never added to a parent;
        /// Android adds it to root when attachToRoot is true and root is given.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var assembly = Recursos.Classe("Layout").Assembly;
            string arquivo = ".layout." + Recursos.Nome("Layout", resource) + ".xml";
            using var xml = assembly.GetManifestResourceStream(assembly.GetManifestResourceNames().First(n => n.EndsWith(arquivo)));
            return Construir(XElement.Load(xml));
        }

        static View Construir(XElement e)
        {
            // An element naming no known class becomes a plain ViewGroup in this stub, whereas
            // Android's inflater throws.
            var tipo = typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View).Assembly.GetType(e.Name.LocalName) ?? typeof(ViewGroup);
            var v = (View)Activator.CreateInstance(tipo);
            var id = (string)e.Attribute(android + "id");
            if (id != null) { v.nome = id[(id.IndexOf('/') + 1)..]; v.Id = Recursos.Id(v.nome); }
            if (v is Widget.TextView t) t.Text = (string)e.Attribute(android + "text") ?? "";
            v.filhos.AddRange(e.Elements().Select(Construir));
            return v;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";
        public GravityFlags Gravity { get; set; }
        public int CurrentTextColor { get; private set; }
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public enum ToastLength { Long = 1 }

    /// <summary>A shown toast is recorded for the host to print.</summary>
    public class Toast
    {
        string texto;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new() { texto = text };
        /// <summary>
        /// In this stub, Show only records the text for the host to print and ignores the duration;
        /// Android displays the toast on screen.
        /// </summary>
        public void Show() => Aparelho.Eventos.Add("toast: " + texto);
    }

    public abstract class BaseAdapter<T>
    {
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public abstract int Count { get; }
        public abstract T this[int position] { get; }
    }
}
