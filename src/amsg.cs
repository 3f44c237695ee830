using Android.App;
using Android.OS;
using Android.Widget;
using System;

namespace RaldeTra
{
    /// <summary>Asks for a text under the title in pub.titulo and hands it back through pub.msg.</summary>
    [Activity(Label = "Informar Texto", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class amsg : Activity
    {
        TextView tvTitulo;
        EditText etMsg;
        Button btenviar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.amsg);
            // Cleared on open so that leaving this screen without sending reads as "no text" to
            // OrderDetailActivity.
            pub.msg = "";
            tvTitulo = FindViewById<TextView>(Resource.Id.tvTitulo);
            tvTitulo.Text = pub.titulo;
            etMsg = FindViewById<EditText>(Resource.Id.etMsg);
            btenviar = FindViewById<Button>(Resource.Id.btenviar);
            btenviar.Click += Enviar;
        }

        void Enviar(object sender, EventArgs e)
        {
            pub.msg = etMsg.Text;
            Finish();
        }
    }
}
