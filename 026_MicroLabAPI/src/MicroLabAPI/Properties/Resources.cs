// Placeholder pictures of the module: the original image resources are not in the
// repository, so each one is drawn here (a coloured tile with the family's letter).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace MicroLabAPI.Properties
{
    /// <summary>
    /// Pictures and icons of the module (tree, map and status images), drawn once and kept.
    /// </summary>
    internal static class Resources
    {
        private static readonly Dictionary<string, Bitmap> Cache = new Dictionary<string, Bitmap>();
        private static Icon _BluLiteTreeView;

        private static Bitmap Get(string name, Color color, int width, int height, string letter)
        {
            lock (Cache)
            {
                Bitmap bitmap;
                if (!Cache.TryGetValue(name, out bitmap))
                {
                    bitmap = new Bitmap(width, height);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(color);
                        if (letter.Length > 0)
                        {
                            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6, height / 2), GraphicsUnit.Pixel))
                                g.DrawString(letter, font, Brushes.Black, 1, 1);
                        }
                    }
                    Cache[name] = bitmap;
                }
                return bitmap;
            }
        }

        internal static Bitmap BackgroundAlarm
        {
            get { return Get("BackgroundAlarm", Color.LightCoral, 64, 64, ""); }
        }

        internal static Bitmap BackgroundIdle
        {
            get { return Get("BackgroundIdle", Color.LightGray, 64, 64, ""); }
        }

        internal static Bitmap BackgroundRun
        {
            get { return Get("BackgroundRun", Color.LightGreen, 64, 64, ""); }
        }

        internal static Bitmap BluLiteTree
        {
            get { return Get("BluLiteTree", Color.SteelBlue, 16, 16, "B"); }
        }

        internal static Bitmap BluLite_map_new
        {
            get { return Get("BluLite_map_new", Color.SteelBlue, 48, 48, "B"); }
        }

        internal static Bitmap BluLite_map_new_dis
        {
            get { return Get("BluLite_map_new_dis", Color.Gray, 48, 48, "B"); }
        }

        internal static Bitmap EC6xxOffline
        {
            get { return Get("EC6xxOffline", Color.Gray, 48, 48, "E"); }
        }

        internal static Bitmap EC6xxOnline
        {
            get { return Get("EC6xxOnline", Color.SeaGreen, 48, 48, "E"); }
        }

        internal static Bitmap MicroAir
        {
            get { return Get("MicroAir", Color.DeepSkyBlue, 48, 48, "A"); }
        }

        internal static Bitmap MicroAir_dis
        {
            get { return Get("MicroAir_dis", Color.Gray, 48, 48, "A"); }
        }

        internal static Bitmap MicroAir_tree
        {
            get { return Get("MicroAir_tree", Color.DeepSkyBlue, 16, 16, "A"); }
        }

        internal static Bitmap MicroLiteTree
        {
            get { return Get("MicroLiteTree", Color.Orange, 16, 16, "L"); }
        }

        internal static Bitmap MicroLite_map_new
        {
            get { return Get("MicroLite_map_new", Color.Orange, 48, 48, "L"); }
        }

        internal static Bitmap MicroLite_map_new_dis
        {
            get { return Get("MicroLite_map_new_dis", Color.Gray, 48, 48, "L"); }
        }

        internal static Bitmap MicrologTree
        {
            get { return Get("MicrologTree", Color.RoyalBlue, 16, 16, "M"); }
        }

        internal static Bitmap Microlog_map_new
        {
            get { return Get("Microlog_map_new", Color.RoyalBlue, 48, 48, "M"); }
        }

        internal static Bitmap Microlog_map_new_dis
        {
            get { return Get("Microlog_map_new_dis", Color.Gray, 48, 48, "M"); }
        }

        internal static Bitmap empty_device_back
        {
            get { return Get("empty_device_back", Color.White, 64, 64, ""); }
        }

        internal static Bitmap status_battery_1_map
        {
            get { return Get("status_battery_1_map", Color.Red, 16, 8, ""); }
        }

        internal static Bitmap status_battery_2_map
        {
            get { return Get("status_battery_2_map", Color.Gold, 16, 8, ""); }
        }

        internal static Bitmap status_map_wait
        {
            get { return Get("status_map_wait", Color.Silver, 16, 16, ""); }
        }

        /// <summary>
        /// 16x16 icon of the Bluetooth loggers in the tree (a one-image .ico built in memory).
        /// </summary>
        internal static Icon BluLiteTreeView
        {
            get
            {
                if (_BluLiteTreeView == null)
                {
                    const int size = 16;
                    byte[] ico = new byte[6 + 16 + 40 + size * size * 4 + size * 4];
                    using (BinaryWriter w = new BinaryWriter(new MemoryStream(ico)))
                    {
                        w.Write((short)0); w.Write((short)1); w.Write((short)1);
                        w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
                        w.Write((short)1); w.Write((short)32); w.Write(ico.Length - 22); w.Write(22);
                        w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
                        w.Write(0); w.Write(size * size * 4 + size * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                        Color color = Color.SteelBlue;
                        for (int i = 0; i < size * size; i++)
                        {
                            w.Write(color.B); w.Write(color.G); w.Write(color.R); w.Write((byte)255);
                        }
                    }
                    _BluLiteTreeView = new Icon(new MemoryStream(ico));
                }
                return _BluLiteTreeView;
            }
        }
    }
}
