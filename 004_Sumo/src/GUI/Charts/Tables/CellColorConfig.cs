/*
 * Maps a number to a color through a list of stops, each a value and a color, and stores that list
 * as text: value and hex color parts alternating, joined by '|'. FromString reads such text back,
 * GetString writes it, and GetColor blends the two stops around a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Tables
{
    class CellColorConfig
    {
        public List<KeyValuePair<double, Color>> Colors { get; private set; } = new List<KeyValuePair<double, Color>>();

        /// <summary>
        /// Parts are read in pairs. An odd count makes parts[i + 1] throw, and that or any
        /// conversion error returns null rather than a partly filled config.
        /// </summary>
        public static CellColorConfig FromString(string str)
        {
            try
            {
                var parts = str.Split('|');
                var res = new CellColorConfig();

                for (int i = 0; i < parts.Length; i += 2)
                {
                    res.Colors.Add(new KeyValuePair<double, Color>(SumoConverter.ToDouble(parts[i]), DConv.HexToColor(parts[i + 1])));
                }

                return res;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetString()
        {
            List<string> res = new List<string>();
            foreach (var item in Colors)
            {
                res.Add(SumoConverter.ToString(item.Key));
                res.Add(DConv.ColorToHex3(item.Value));
            }

            return string.Join("|", res);
        }

        public Color GetColor(double value)
        {
            if (Colors.Count < 1)
                return Color.Black;

            if (value <= Colors[0].Key)
                return Colors[0].Value;

            if (value >= Colors[Colors.Count - 1].Key)
                return Colors[Colors.Count - 1].Value;

            // Keys must be in ascending order, so the search stops at the first stop not below the
            // value. Example: stops 0 and 10 with value 2.5 give up = 1, position 0.25 and a blend
            // step of (int)(0.25 * 255) = 63.
            int up = 1;
            while (Colors[up].Key < value) up++;

            double position = (value - Colors[up - 1].Key) / (Colors[up].Key - Colors[up - 1].Key);

            return DConv.ColorBetween(Colors[up - 1].Value, Colors[up].Value, (int)(position * 255));
        }
    }
}
