/*
 * Wraps server replies as a status string plus a payload, and holds a long-polling payload of
 * KOTs, bills and report contents.
 */
using System;
using System.Collections.Generic;

namespace PrintKOT
{
    public class JSONResponse<T>
    {
        public string S { get; set; }
        public T Result { get; set; }
        public bool IsSuccess
        {
            get
            {
                // The comparison ignores case, so "SUCCESS" also counts, and a null S gives false.
                return String.Compare(this.S, "success", true) == 0;
            }
        }
    }

    class LongPollingResponse
    {
        public long TimeStamp { get; set; }
        public List<KOT> KOT { get; set; }
        public List<Bill> Bill { get; set; }
        public List<ThermalPrintContent> ReportContents { get; set; }
    }
}
