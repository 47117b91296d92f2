/*
 * Holds one search hit: its category, begin and end times, the matched text, and lists of strokes
 * and page numbers. The default constructor starts with zero times, no text, empty lists and the
 * category UNKNOWN. The Type constructor builds on it, and the copy constructor duplicates another
 * result.
 */
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.search
{
    /// <summary>
    /// Search Result Container
    /// Holds search results in the following format.
    /// 
    /// Ink Stroke Begin Time,
    /// Ink Stroke End Time,
    /// Recognized Word,
    /// Ink Stroke list of x and y coordinates,
    /// page number that holds this result 
    /// </summary>
    public class SearchResult
    {
        public enum Type
        {
            INK = 0,
            CALENDAR = 1,
            UNKNOWN = 2
        }

        private long m_beginTime;
        private long m_endTime;
        private string m_recognizedWord;
        private List<Stroke> m_strokeList;
        private List<int> m_pageNumberList;
        private Type m_type = Type.UNKNOWN;

        public SearchResult()
        {
            m_beginTime = 0;
            m_endTime = 0;
            m_recognizedWord = null;
            m_strokeList = new List<Stroke>();
            m_pageNumberList = new List<int>();
            m_type = Type.UNKNOWN;
        }

        /// <summary>
        /// Copies into new lists, so adding to one result's lists leaves the other's alone, though
        /// the Stroke objects themselves are shared; a null list on copyMe makes this throw.
        /// </summary>
        public SearchResult(SearchResult copyMe)
        {
            m_beginTime = copyMe.GetBeginTime();
            m_endTime = copyMe.GetEndTime();
            m_recognizedWord = copyMe.GetReocgnizedWord();
            m_strokeList = new List<Stroke>(copyMe.GetStrokeList());
            m_pageNumberList = new List<int>(copyMe.GetPageNumberList());
            m_type = copyMe.GetType();
        }

        /// <summary>
        /// Chains to the default constructor first, so the lists exist before the category is set.
        /// </summary>
        public SearchResult(Type type)
            : this()
        {
            m_type = type;
        }

        public long GetBeginTime()
        {
            return m_beginTime;
        }

        public void SetBeginTime(long begin)
        {
            this.m_beginTime = begin;
        }

        public long GetEndTime()
        {
            return m_endTime;
        }

        public void SetEndTime(long end)
        {
            this.m_endTime = end;
        }

        public List<int> GetPageNumberList()
        {
            return m_pageNumberList;
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// through here; SetStrokeList does the same.
        /// </summary>
        public void SetPageNumberList(List<int> pageNumList)
        {
            this.m_pageNumberList = pageNumList;
        }

        public string GetReocgnizedWord()
        {
            return m_recognizedWord;
        }

        public void SetRecognizedWord(string RecognizedWord)
        {
            this.m_recognizedWord = RecognizedWord;
        }

        public List<Stroke> GetStrokeList()
        {
            return m_strokeList;
        }

        public void SetStrokeList(List<Stroke> strokeList)
        {
            this.m_strokeList = strokeList;
        }

        /// <summary>
        /// Declared on SearchResult, this hides object.GetType for calls made through a
        /// SearchResult and returns the stored category rather than the runtime type.
        /// </summary>
        public Type GetType()
        {
            return m_type;
        }

        public void SetType(Type type)
        {
            this.m_type = type;
        }
    }
}
