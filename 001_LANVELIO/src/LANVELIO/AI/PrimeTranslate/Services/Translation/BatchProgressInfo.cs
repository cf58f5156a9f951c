/*
 * Carries the details of one batch for the translation callback: its running number (starting at
 * 1), the name of the file it came from, and whether it is the final batch sent for that file.
 */
namespace LANVELIO.AI.PrimeTranslate.Services.Translation
{
    /// <summary>
    /// Contains information about the current batch being processed
    /// </summary>
    class BatchProgressInfo
    {
        private bool _lastBatch;
        
        public bool LastBatch
        {
            get { return _lastBatch; }
            set { _lastBatch = value; }
        }
        
        private int _batchNo;
        
        public int BatchNo
        {
            get { return _batchNo; }
            set { _batchNo = value; }
        }
        
        private string _fileName;
        
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
    }
}
