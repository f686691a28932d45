/*
 * Plain data holder for one item of equipment: descriptive text fields kept as strings, an X/Y
 * position, block and panel sizes, filter names, and inbound and outbound connector lists with
 * their distances. It has no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace BELDAVIO
{
    /// <summary>
    /// Класс для обработки оборудования из таблиц
    /// </summary>
    public class GalririoItemCoordinates
    {
        public string Type { get; set; }
        /// <summary>
        /// Counter and Quantity are strings, so any arithmetic on them needs parsing by the caller.
        /// </summary>
        public string Counter { get; set; }
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
        public string Power { get; set; }
        public string IP { get; set; }
        public string Location { get; set; }
        public string Note { get; set; }
        public string Rack { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public List<string> Filters { get; set; }
        public double BlockWidth { get; set; }
        public double PanelWidth { get; set; }
        public double DistanceBetweenConnectors { get; set; }
        /// <summary>
        /// The list properties start null, and nothing here keeps each connector list the same
        /// length as its distance list.
        /// </summary>
        public List<string> ConnectorsIn { get; set; }
        public List<string> ConnectorsOut { get; set; }
        public List<double> ConnectorsInDistances { get; set; }
        public List<double> ConnectorsOutDistances { get; set; }
        public double BlockHeight { get; set; }
        public string FeatherNote { get; set; }
    }
}
