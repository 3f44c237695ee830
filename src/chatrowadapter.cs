/*
 * Renders a list of cchat messages, one fchat row each. Rows whose Kind is "E" get light blue,
 * left-aligned text, and any other Kind, including null, gets light green, right-aligned text.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace RaldeTra
{
    public class cchat
    {
        public string Kind { get; set; }
        public string Message { get; set; }
    }

    public class chatrowadapter : BaseAdapter<cchat>
    {
        private readonly IList<cchat> _items;

        private readonly Context _context;

        public chatrowadapter(Context context,IList<cchat> items) {
            _items = items;
            _context = context;
        }

        /// <summary>
        /// The id is just the position, so ids shift when items are inserted or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Reuses convertView when given and inflates fchat only otherwise. Color and gravity are
        /// set on both branches, so a recycled row never keeps the style of a previous message.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];
            var view = convertView;

            if (view == null)
            {
                LayoutInflater inflater = LayoutInflater.FromContext(_context);
                view = inflater.Inflate(Resource.Layout.fchat, parent, false);
            }
            view.FindViewById<TextView>(Resource.Id.tvmsg).Text = item.Message;
            if (item.Kind == "E") {
                view.FindViewById<TextView>(Resource.Id.tvmsg).SetTextColor(Color.LightBlue);
                view.FindViewById<TextView>(Resource.Id.tvmsg).Gravity = GravityFlags.Left;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.tvmsg).SetTextColor(Color.LightGreen);
                view.FindViewById<TextView>(Resource.Id.tvmsg).Gravity = GravityFlags.Right;
            }
            return view;
        }

        public override int Count
        {
            get {
                // If reading the count throws, for example on a null list, the message is logged
                // and the list shows as empty.
                try
                {
                    return _items.Count;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return 0;
                }
            }
        }

        public override cchat this[int position]
        {
            get { return _items[position]; }
        }
    }
}
