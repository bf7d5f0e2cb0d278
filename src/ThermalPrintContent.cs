using System.Collections.Generic;
namespace PrintKOT
{
    /// <summary>
    /// Print content arranged as lines, each holding styled text runs.
    /// </summary>
    public class ThermalPrintContent:PrintingDetail
    {
        public List<List<Text>> Lines { get; set; }
        public ThermalPrintContent()
        {

        }
    }
}
