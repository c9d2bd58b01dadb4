/*
 * Describes one link between a Sumo variable and an OPC tag: IO direction, types, units, scaling,
 * offset, a comment and an error text. The DisplayName attributes supply captions to UI components
 * that read property descriptors. CsvColumnHeader builds the matching comma-separated header line.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace Sumo.Plugins.OpcUa
{
    sealed class VariableMapping
    {
        [DisplayName("IO Type")]
        public int IOType { get; set; }

        [DisplayName("Sumo Variable")]
        public string SumoName { get; set; }

        [DisplayName("Sumo Type")]
        public int SumoType { get; set; }

        [DisplayName("Sumo Unit")]
        public string SumoUnit { get; set; }

        [DisplayName("OPC Tag")]
        public string OpcTag { get; set; }

        [DisplayName("OPC Type")]
        public int OpcType { get; set; }

        [DisplayName("Opc Unit")]
        public string OpcUnit { get; set; }

        /// <summary>
        /// Has no DisplayName, so such components show the property name itself.
        /// </summary>
        public bool IsArray { get; set; }

        [DisplayName("Scaling")]
        public double Scaling { get; set; }

        [DisplayName("Offset")]
        public double Offset { get; set; }

        [DisplayName("Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Left out of the CSV header below.
        /// </summary>
        public string Error { get; set; }

        public static string CsvColumnHeader()
        {
            StringBuilder sb = new StringBuilder();
            // The header begins with an extra IO column before IOType, giving twelve names with no
            // trailing comma.
            sb.Append("IO,");
            sb.Append("IOType");
            sb.Append(",");
            sb.Append("SumoName");
            sb.Append(",");
            sb.Append("SumoType");
            sb.Append(",");
            sb.Append("SumoUnit");
            sb.Append(",");
            sb.Append("OpcTag");
            sb.Append(",");
            sb.Append("OpcType");
            sb.Append(",");
            sb.Append("OpcUnit");
            sb.Append(",");
            sb.Append("IsArray");
            sb.Append(",");
            sb.Append("Scaling");
            sb.Append(",");
            sb.Append("Offset");
            sb.Append(",");
            sb.Append("Comment");

            return sb.ToString();
        }
    }
}
