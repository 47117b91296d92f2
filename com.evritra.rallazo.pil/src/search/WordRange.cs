namespace com.evritra.rallazo.pil.search
{
    /// <summary>
    /// Holds a range for a word based on the sum of 
    /// the letters in a phrase.  The sifrom two is 
    /// initialized to zero, and incremented upward based on 
    /// a letter count for words that come after in an ordered setof
    /// ink words in a paragraph
    /// </summary>
    internal class WordRange
    {
        private string m_stringLabel;
        private int m_beginRange;
        private int m_endRange;
        private int m_index;

        public WordRange()
        {
            m_stringLabel = null;
            m_beginRange = 0;
            m_endRange = 0;
            m_index = 0;
        }

        public string GetStringLabel()
        {
            return m_stringLabel;
        }

        public int GetBeginRange()
        {
            return m_beginRange;
        }

        public int GetEndRange()
        {
            return m_endRange;
        }

        public int GetIndex()
        {
            return m_index;
        }

        public void SetStringLabel(string s)
        {
            this.m_stringLabel = s;
        }

        public void SetBeginRange(int begin)
        {
            this.m_beginRange = begin;
        }

        public void SetEndRange(int end)
        {
            this.m_endRange = end;
        }

        public void SetIndex(int wordIndex)
        {
            m_index = wordIndex;
        }
    }
}
