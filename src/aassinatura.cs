/*
 * Shows the signature pad and, when Enviar is tapped, stores the pad's image in pub.assinado and
 * closes. pub.assinado is cleared on open, so leaving by the back key hands the caller null
 * instead of an image from an earlier signature.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using Xamarin.Controls;

namespace RaldeTra
{
    /// <summary>Takes the customer's signature and hands its image back through pub.assinado.</summary>
    [Activity(Label = "Assinatura", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class aassinatura : Activity
    {
        SignaturePadView assinatura;
        Button btenviar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.aassinatura);
            pub.assinado = null;
            assinatura = FindViewById<SignaturePadView>(Resource.Id.assinatura);
            btenviar = FindViewById<Button>(Resource.Id.btenviar);
            btenviar.Click += Enviar;
        }

        void Enviar(object sender, EventArgs e)
        {
            // GetImage draws whatever strokes exist, so sending an untouched pad still gives a
            // blank image rather than null.
            pub.assinado = assinatura.GetImage();
            Finish();
        }
    }
}
