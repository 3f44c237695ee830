/*
 * Collects a confirmation code twice and, only when both trimmed entries match exactly, stores it
 * in pub.senha and closes. OrderDetailActivity reads the value under request code 1. Clearing
 * pub.senha on open means backing out leaves it empty, and the caller then sends nothing. Two
 * empty entries also match and store an empty value, which the caller ignores the same way.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using Android.Content;

namespace RaldeTra
{
    [Activity(Label = "Informar Senha", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class asenha : Activity
    {
        EditText etSenha, etConf;
        Button btenviar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.asenha);
            pub.senha ="";
            etSenha = FindViewById<EditText>(Resource.Id.etSenha);
            etConf = FindViewById<EditText>(Resource.Id.etConf);
            btenviar = FindViewById<Button>(Resource.Id.btsenha);
            btenviar.Click += Enviar;
        }

        void Enviar(object sender, EventArgs e)
        {
            string senha = "", conf = "";
            try
            {
                senha = etSenha.Text.Trim();
                conf = etConf.Text.Trim();
                // The comparison is case-sensitive. On a mismatch the screen stays open and
                // pub.senha stays empty.
                if (senha.Trim() != conf.Trim()) {
                    Toast.MakeText(this, "Senhas informadas não são Iguais...", ToastLength.Long).Show();
                    Toast.MakeText(this, "Senhas informadas não são Iguais...", ToastLength.Long).Show();
                    return;
                }
                pub.senha = senha;
                Finish();
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "Enviar: " + ex.Message, ToastLength.Long).Show();
                Toast.MakeText(this, "Enviar: " + ex.Message, ToastLength.Long).Show();
            }
        }
    }
}
