/*
 * Keeps a photo print tally in five parallel lists that share one index, so position i in each
 * list describes the same photo spec. Records are appended one at a time or merged from another
 * counter. GetData turns each record into a semicolon-separated text line that includes a line
 * total.
 */
using System.Collections.Generic;

namespace jalvivik.client.commonforms
{
    class PhotoPrintPayCounter
    {
        public List<string> PhotoSpecNameList
        {
            get { return _PhotoSpecNameList; }
            set { _PhotoSpecNameList = value; }
        }
        public List<string> PhotoSpecIdList
        {
            get { return _PhotoSpecIdList; }
            set { _PhotoSpecIdList = value; }
        }
        public List<decimal> OriginalPriceList
        {
            get { return _OriginalPriceList; }
            set { _OriginalPriceList = value; }
        }
        public List<decimal> DiscountPriceList
        {
            get { return _DiscountPriceList; }
            set { _DiscountPriceList = value; }
        }
        public List<int> PrintNumberList
        {
            get { return _PrintNumberList; }
            set { _PrintNumberList = value; }
        }
        /// <summary>
        /// The five lists must stay the same length, because every method indexes them together;
        /// the public setters can replace one list alone and break that.
        /// </summary>
        private List<string> _PhotoSpecNameList = new List<string>();
        private List<string> _PhotoSpecIdList = new List<string>();
        private List<decimal> _OriginalPriceList = new List<decimal>();
        private List<decimal> _DiscountPriceList = new List<decimal>();
        private List<int> _PrintNumberList = new List<int>();

        public PhotoPrintPayCounter()
        {
        }

        /// <summary>
        /// Appends without checking for an existing id, so calling this directly with a known id
        /// creates a second row for it.
        /// </summary>
        public void InsertNewRecorder(string spectId, string specName, decimal originalPrice, decimal discountPrice, int printNumber)
        {
            PhotoSpecIdList.Add(spectId);
            PhotoSpecNameList.Add(specName);
            OriginalPriceList.Add(originalPrice);
            DiscountPriceList.Add(discountPrice);
            PrintNumberList.Add(printNumber);     
             
        }

        /// <summary>
        /// Adds to the stored count rather than replacing it; index must already exist.
        /// </summary>
        public void UpdatePrintNumber(int printNumber, int index)
        {
            PrintNumberList[index] += printNumber;
        }

        /// <summary>
        /// For each incoming record, the first matching id is found by linear search. Example: this
        /// holds A with 2 prints and counter holds A with 3 and B with 1, giving A with 5 and B
        /// appended. A match keeps this counter's name and prices.
        /// </summary>
        public void InsertNewRecorder(PhotoPrintPayCounter counter)
        {
            for (int i = 0; i < counter.PhotoSpecIdList.Count; i++)
            {
                bool existed = false;
                int existIdx = -1;
                for (int j = 0; j < this.PhotoSpecIdList.Count; j++)
                {
                    if (counter.PhotoSpecIdList[i]== this.PhotoSpecIdList[j])
                    {
                        existed = true;
                        existIdx = j;
                        break;
                    }
                }
                if (existed)
                {
                    UpdatePrintNumber(counter.PrintNumberList[i], existIdx);
                }
                else
                {
                    InsertNewRecorder(counter.PhotoSpecIdList[i], counter.PhotoSpecNameList[i], counter.OriginalPriceList[i], counter.DiscountPriceList[i], counter.PrintNumberList[i]);
                }
            }
        }

        public string[]  GetData()
        {
            // Returns null, not an empty array, when nothing is recorded.
            if (PhotoSpecIdList.Count == 0)
                return null;
            string[] detailInfo = new string[PhotoSpecIdList.Count];
            for (int i = 0; i < detailInfo.Length; i++)
            {
                // Fields are name, count, original price, discount price, line total and id. For
                // example, 3 prints at 2.50 give 7.50, and N formatting uses the current culture's
                // separators.
                detailInfo[i] = string.Format("{0};{1};{2:N};{3:N};{4:N};{5}", PhotoSpecNameList[i], PrintNumberList[i], OriginalPriceList[i], DiscountPriceList[i], (PrintNumberList[i]*DiscountPriceList[i]), PhotoSpecIdList[i]);
            }
           
            
            return detailInfo;
        }

       
    }
}
