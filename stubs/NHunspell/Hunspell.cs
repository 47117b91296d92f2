// Stand-in for NHunspell's Hunspell class (the NHunspell library is not served on NuGet for this
// target). Only the members WRITEit calls; the spelling work is handed on to WeCantSpell.Hunspell,
// which reads the same .aff/.dic dictionary files.
using System.Collections.Generic;
using System.Linq;
using WeCantSpell.Hunspell;

namespace NHunspell
{
    public class Hunspell
    {
        private readonly WordList _wordList;

        /// <summary>Loads the dictionary from its affix file and its word file.</summary>
        public Hunspell(string affFile, string dictFile)
        {
            _wordList = WordList.CreateFromFiles(dictFile, affFile);
        }

        /// <summary>True when the word is spelled correctly.</summary>
        public bool Spell(string word)
        {
            return _wordList.Check(word);
        }

        /// <summary>Suggestions for a misspelt word, best first.</summary>
        public List<string> Suggest(string word)
        {
            return _wordList.Suggest(word).ToList();
        }

        /// <summary>The root of a correctly spelled word ("runs" gives "run"); none for a misspelt one.</summary>
        public List<string> Stem(string word)
        {
            List<string> stems = new List<string>();
            SpellCheckResult result = _wordList.CheckDetails(word);
            if (result.Correct && !string.IsNullOrEmpty(result.Root))
            {
                stems.Add(result.Root);
            }
            return stems;
        }

        /// <summary>Adds a word to the dictionary in memory (the files are not changed).</summary>
        public bool Add(string word)
        {
            return _wordList.Add(word);
        }
    }
}
