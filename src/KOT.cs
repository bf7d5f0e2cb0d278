/*
 * Holds the data for printing a kitchen order ticket. It adds order, table, server, guest count
 * and item details to the printer settings inherited from PrintingDetail.
 */
using System;
using System.Collections.Generic;

namespace PrintKOT
{
    public class KOT:PrintingDetail
    {

        public int OrderId { get; set; }
        public bool HideOrderId { get; set; }
        public string TableNumber { get; set; }
        public bool HideTableNumber { get; set; }
        /// <summary>
        /// Keyed by string, so each key appears at most once, and the order in which entries are
        /// enumerated is not guaranteed.
        /// </summary>
        public Dictionary<string, string> Items { get; set; }
        public string DisplayTimeStamp { get; set; }
        public bool HideDisplayTimeStamp { get; set; }
        /// <summary>
        /// Marks whether the ticket adds items or cancels them.
        /// </summary>
        public Enums.KOTType Type { get; set; }
        public bool HideKOTType { get; set; }
        public string Source { get; set; }
        public bool IsOnlineOrder { get; set; }
        public string Server { get; set; }
        public bool HideServer { get; set; }
        public string Comment { get; set; }

        public int PAX { get; set; }
        public bool HidePAX { get; set; }
        public int SetId { get; set; }
        public int OrderSourcePosition { get; set; }
        public int SetIdPosition { get; set; }
        public int GapInBetween { get; set; }

        public string RName { get; set; }
    }
}
