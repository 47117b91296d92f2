/*
 * Searches a page's text for a phrase and reports the ink words where each match begins. Search
 * walks every NodeLayout on the page. For each one, GetWordsInParagraph builds a character range
 * per word, the paragraph text is scanned case-insensitively for each start of the phrase,
 * FindMatches maps each start to the words whose ranges contain it, and AssembleResults turns
 * those into SearchResult entries. The helpers share data only through the instance fields, so
 * they must run in this order.
 */
using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.search
{
    /// <summary>
    /// Mini Search Engine
    /// This class performs a search within a paragraph. 
    /// Take in the search phrase and a page document.
    /// FInds all paragraphs within the page document then 
    /// searches for matches within all the paragraphs.
    /// Assembles a list of search results of type SearchResult.
    /// </summary>
    public class ParaWordSearch
    {
        private List<WordRange> m_wordData; // holds a list of WordRange
        private List<InkWord> m_wordsInPara;
        /// <summary>
        /// Every start position of the phrase in the current paragraph's text, overlapping matches
        /// included.
        /// </summary>
        private List<int> m_indexMatchChar; // holds phrase index matches
        /// <summary>
        /// Word indices of the matches; a word holding several match starts appears several times.
        /// </summary>
        private List<int> m_indexMatchWord; // holds word index matches
        private List<SearchResult> m_searchResultList; // final result
        /// <summary>
        /// End position of the last range assigned; AssignWordRange reads it to place the next word
        /// and then overwrites it.
        /// </summary>
        private int m_latestIndex;

        public ParaWordSearch()
        {
        }

        /// <summary>
        /// Returns null when the phrase is null or empty, the page is null, the page has no nodes,
        /// or none of its nodes is a NodeLayout; otherwise it returns a new list, empty if nothing
        /// matched.
        /// </summary>
        public List<SearchResult> Search(string searchPhrase, Page searchPage)
        {
            if (searchPhrase == null ||
                searchPhrase.Length == 0 ||
                searchPage == null)
            {
                return null;
            }
            List<Node> pageList = searchPage.GetNodeList();
            if (pageList == null ||
                pageList.Count == 0)
            {
                return null;
            }
            m_wordData = new List<WordRange>();
            m_wordsInPara = new List<InkWord>();
            m_indexMatchChar = new List<int>();
            m_indexMatchWord = new List<int>();
            m_searchResultList = new List<SearchResult>();

            List<NodeLayout> paragraphList = new List<NodeLayout>();
            foreach (Node n in pageList)
            {
                if (n is NodeLayout)
                {
                    paragraphList.Add((NodeLayout)n);
                }
            }
            if (paragraphList.Count == 0)
            {
                return null;
            }

            if (searchPhrase != null &&
                searchPhrase.Length != 0 &&
                paragraphList != null &&
                paragraphList.Count != 0)
            {

                // Newlines become single spaces in both the phrase and the paragraph text, because
                // the word ranges assume one separator character between English words.
                searchPhrase = searchPhrase.Trim();
                searchPhrase = searchPhrase.Replace(Environment.NewLine, " ");

                for (int i = 0; i < paragraphList.Count; i++)
                {
                    string paraString = paragraphList[i].GetText().Trim();
                    paraString = paraString.Replace(Environment.NewLine, " ");
                    paraString = paraString.Trim();
                    m_wordsInPara = paragraphList[i].GetWords();

                    // Builds m_wordData from m_wordsInPara; these ranges must line up with
                    // paraString for a match to land on the right word.
                    GetWordsInParagraph();

                    int searchPhraseIndex;

                    // Both sides are lowercased, so matching ignores case. The search restarts one
                    // character after each hit, so overlapping matches count: "aa" in "aaa" gives
                    // starts 0 and 1.
                    searchPhraseIndex = paraString.ToLower().IndexOf(searchPhrase.ToLower());

                    while (searchPhraseIndex >= 0)
                    {
                        m_indexMatchChar.Add(searchPhraseIndex);
                        searchPhraseIndex = paraString.ToLower().IndexOf(searchPhrase.ToLower(), searchPhraseIndex + 1);
                    }
                    // Example: the paragraph "hello world" gives the ranges hello 0..4 and world
                    // 6..10; the phrase "wor" starts at 6, inside word 1, so one result with word
                    // 1's timestamp is added.
                    FindMatches();
                    AssembleResults(searchPhrase);
                    // Clearing keeps one paragraph's ranges and matches out of the next;
                    // m_latestIndex is reset only when the next paragraph's first word is handled
                    // as English or zh_CN.
                    m_wordData.Clear();
                    m_wordsInPara.Clear();
                    m_indexMatchChar.Clear();
                    m_indexMatchWord.Clear();
                }
            }
            return m_searchResultList;
        }

        // Assembling the WordRange information
        // assigns a direct index number to the word
        // assigns the beginning of the range to the word
        // assigns the end of the range to the word
        private void GetWordsInParagraph()
        {
            // Each word is passed with its predecessor, which decides the gap before it; the first
            // word gets null.
            for (int i = 0; i < m_wordsInPara.Count; i++)
            {
                if (i == 0)
                {
                    WordRange wordRange = new WordRange();
                    wordRange = AssignWordRange(i, null, m_wordsInPara[0], m_latestIndex);
                    if (wordRange != null)
                    {
                        m_wordData.Add(wordRange);
                    }
                }
                else if (i > 0)
                {
                    WordRange wordRange = new WordRange();
                    wordRange = AssignWordRange(i, m_wordsInPara[i - 1], m_wordsInPara[i], m_latestIndex);
                    if (wordRange != null)
                    {
                        m_wordData.Add(wordRange);
                    }
                }
            }
        }

        /// <summary>
        /// Computes one word's character range from its language and the previous word's, starting
        /// from m_latestIndex and storing the new end back into it. English words (en_US, en_GB)
        /// span their text length, and zh_CN words take a single position. Any other language
        /// combination returns a WordRange with a null label and index, begin and end all 0, and
        /// leaves m_latestIndex unchanged.
        /// </summary>
        private WordRange AssignWordRange(int wordIndex, InkWord prevInkWord, InkWord curInkWord, int countfromLoc)
        {
            WordRange wr = new WordRange();

            if (wordIndex == 0)
            {
                if (curInkWord.GetLanguage() == RecoLanguage.zh_CN)
                {
                    int begin = 0;
                    int end = 0;
                    string s = curInkWord.GetText();
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
                else if ((curInkWord.GetLanguage() == RecoLanguage.en_GB) ||
                         (curInkWord.GetLanguage() == RecoLanguage.en_US))
                {
                    int begin = 0;
                    int end = 0;
                    string s = curInkWord.GetText();
                    // A leading English word covers 0 to its length minus 1: "hello" gives 0..4.
                    end = (s.Length - 1);
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
            }
            else if (wordIndex > 0)
            {
                if (prevInkWord.GetLanguage() == RecoLanguage.zh_CN &&
                    curInkWord.GetLanguage() == RecoLanguage.zh_CN)
                {
                    // Chinese after Chinese takes the next position with no separator: a previous
                    // end of 3 gives 4..4.
                    int begin = m_latestIndex + 1;
                    int end = begin;
                    string s = curInkWord.GetText();
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
                else if (prevInkWord.GetLanguage() == RecoLanguage.zh_CN &&
                    (curInkWord.GetLanguage() == RecoLanguage.en_GB ||
                     curInkWord.GetLanguage() == RecoLanguage.en_US))
                {
                    // Chinese then English skips one separator: a previous end of 4 and the word
                    // "ok" give 6..7.
                    int begin = m_latestIndex + 2;
                    string s = curInkWord.GetText();
                    int end = (begin + s.Length) - 1;
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
                else if ((prevInkWord.GetLanguage() == RecoLanguage.en_GB ||
                          prevInkWord.GetLanguage() == RecoLanguage.en_US) &&
                         curInkWord.GetLanguage() == RecoLanguage.zh_CN)
                {
                    // English then Chinese skips one separator and takes a single position: a
                    // previous end of 4 gives 6..6.
                    int begin = m_latestIndex + 2;
                    string s = curInkWord.GetText();
                    int end = begin;
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
                else if ((prevInkWord.GetLanguage() == RecoLanguage.en_GB ||
                          prevInkWord.GetLanguage() == RecoLanguage.en_US) &&
                         (curInkWord.GetLanguage() == RecoLanguage.en_GB ||
                          curInkWord.GetLanguage() == RecoLanguage.en_US))
                {
                    // English then English: a previous end of 4 and the word "world" give 6..10,
                    // leaving position 5 for the space.
                    int begin = m_latestIndex + 2;
                    string s = curInkWord.GetText();
                    int end = (begin + s.Length) - 1;
                    wr.SetIndex(wordIndex);
                    wr.SetStringLabel(s);
                    wr.SetBeginRange(begin);
                    wr.SetEndRange(end);
                    m_latestIndex = end;
                    return wr;
                }
            }
            return wr;
        }

        // counts the number of words matched in the group of words
        private void FindMatches()
        {
            if (m_indexMatchChar == null ||
                m_indexMatchChar.Count == 0)
            {
                return;
            }
            // Each range that encloses a match start adds its word index, and a start on a
            // separator, such as 5 in "hello world", adds nothing. Only the start is tested, so a
            // phrase spanning two words counts for the first word only.
            for (int i = 0; i < m_indexMatchChar.Count; i++)
            {
                for (int j = 0; j < m_wordData.Count; j++)
                {
                    if (m_indexMatchChar[i] >= m_wordData[j].GetBeginRange() &&
                        m_indexMatchChar[i] <= m_wordData[j].GetEndRange())
                    {
                        m_indexMatchWord.Add(m_wordData[j].GetIndex());
                    }
                }
            }
        }

        // makes the actual search results
        private void AssembleResults(string searchPhrase)
        {
            // Each collected index becomes one INK SearchResult, so a word matched twice gives two
            // results. The result holds the searched phrase, not the word's own text, and its
            // begin and end times are both the word's timestamp.
            List<int> wordMatches = new List<int>();
            if (m_indexMatchWord != null &&
                m_indexMatchWord.Count != 0)
            {
                for (int i = 0; i < m_indexMatchWord.Count; i++)
                {
                    wordMatches.Add(m_indexMatchWord[i]);
                }
            }
            for (int i = 0; i < wordMatches.Count; i++)
            {
                SearchResult result = new SearchResult(SearchResult.Type.INK);
                int j = wordMatches[i];
                long beginTimeFromWord = m_wordsInPara[j].GetTimeStamp();
                long endTimeFromWord = beginTimeFromWord;
                result.SetRecognizedWord(searchPhrase);
                result.SetBeginTime(beginTimeFromWord);
                result.SetEndTime(endTimeFromWord);
                m_searchResultList.Add(result);
            }
        }
    }
}
