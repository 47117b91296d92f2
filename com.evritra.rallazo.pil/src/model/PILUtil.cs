/*
 * Decides whether handwritten ink is a drawing or writing, and builds the output text from
 * recognized ink words; small data classes for taps, touches and two layout setups follow. Both
 * IsDrawing overloads score at most three InkWord objects against the public threshold fields,
 * then try an ordered set of rules, writing each step to DesktopLogger. The node overload returns
 * at the first rule that fires, while the text-line overload keeps one verdict per line and passes
 * them to GetJurysDecision. GetText joins the words, checks them for addresses through
 * AddressUtility, and hands either the words or an address-grouped list of words and strings to a
 * ConstructText overload, which places spaces by script and letter content.
 */
namespace com.evritra.rallazo.pil.model
{
    using com.evritra.rallazo.pil.nodes;
    using com.evritra.utilities;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

#region PILUtil
    /// <summary>
    /// Holds only static members and keeps no instance state, but the threshold fields at the end
    /// are public, static and writable, and both IsDrawing overloads read them on every call.
    /// </summary>
    public class PILUtil
    {
        /// <summary>
        /// Returns false for exactly the five Chinese, Korean and Japanese values and true for any
        /// other RecoLanguage. ConstructText uses it as its script test: a false result sends a
        /// word down the branch that can join it to the previous word without a space.
        /// </summary>
        public static bool IsLatin(RecoLanguage lang)
        {
            switch (lang)
            {
                case RecoLanguage.zh_CN:
                case RecoLanguage.zh_HK:
                case RecoLanguage.zh_TW:
                case RecoLanguage.ko_KR:
                case RecoLanguage.ja_JP:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Classifies a flat node list as drawing (true) or writing (false). A null list throws
        /// ArgumentNullException, and nodes that are neither StrokeNode nor InkWord are ignored.
        /// Only lists with at most three InkWord nodes are scored; four or more return false
        /// without scoring. Per-word scores fill counters, the counters become ratios over the word
        /// count, and the rules are tried in order, the first match returning.
        /// </summary>
        public static bool IsDrawing(System.Collections.Generic.List<Node> nodelist)
        {
            int strokeCount = 0;
            if (nodelist == null)
            {
                throw new ArgumentNullException();
            }
            System.Collections.Generic.List<InkWord> words = new System.Collections.Generic.List<InkWord>();
            System.Collections.Generic.List<StrokeNode> strokes = new System.Collections.Generic.List<StrokeNode>();
            foreach (Node node in nodelist)
            {
                if (node is StrokeNode)
                {
                    strokeCount++;
                    strokes.Add((StrokeNode)node);
                }
                if (node is InkWord)
                {
                    words.Add((InkWord)node);
                }
            }
            double wordCount = words.Count;
            // With no InkWord nodes wordCount is 0, so every ratio below is 0.0/0.0, which is NaN
            // for doubles. Every comparison with NaN is false, so the method falls through to
            // return false.
            if (wordCount <= 3.0)
            {
                DesktopLogger.WriteLine("Within PIL.IsDrawing.  StrokeCount: " + strokeCount.ToString());
                double lowScoreWords = 0.0;
                double fubarWords = 0.0;
                double terribleWords = 0.0;
                double longWords = 0.0;
                double totalArcLength = 0.0;
                // Stays -1 unless some word counts as long; it is only written to the log.
                double maxArcLength = -1.0;
                bool hasVeryLongWord = false;
                bool hasDrawingWord = false;
                bool isHouse = false;
                bool hasAbnormalWord = false;
                double abnormalWords = 0.0;
                double normalScoreSum = 0.0;
                double abnormalScoreSum = 0.0;
                double resembleScoreSum = 0.0;
                // Word texts are joined with no separator, so the house regex later sees texts
                // "ab" and "cd" as "abcd".
                string allText = "";
                double houseWords = 0.0;
                foreach (InkWord word in words)
                {
                    double arcLength = word.getArcLength();
                    totalArcLength += arcLength;
                    string wordText = word.GetText();
                    allText = allText + wordText;
                    DesktopLogger.WriteLine(string.Format("resembleScore {0}; normalScore {1}; wordText: {2}; arcLength: {3}; totesArcLength: {4}", new object[] { word.GetResemblanceScore(), word.GetNormalizedRecognitionScore(), wordText, arcLength, totalArcLength }));
                    double resembleScore = word.GetResemblanceScore();
                    double normalScore = word.GetNormalizedRecognitionScore();
                    resembleScoreSum += resembleScore;
                    normalScoreSum += normalScore;
                    // Set once any word has a normalized score under .160 and a resemblance under
                    // .5101, and never reset for later words.
                    if (!hasAbnormalWord && normalScore < ABNORMAL_Normal_SCORE_THRESH && resembleScore < SIGNATURE_SCORE_THRESH)
                    {
                        hasAbnormalWord = true;
                    }
                    // House words count only with five or more strokes. A word qualifies through
                    // either pair: resemblance under .61 with normalized score under .2, or
                    // resemblance under .517 with normalized score under .30. Example: resemblance
                    // .55 with normalized .25 fails the first pair (.25 is not under .2) and the
                    // second (.55 is not under .517), so it is not counted.
                    if (strokeCount >= 5)
                    {
                        if (resembleScore < HIGH_RESEMBLE_REQUIRES_FULL_NORMALIZED && normalScore < ABBY_NORMALIZED_SCORE_THRESH)
                        {
                            houseWords += 1.0;
                        }
                        else if (resembleScore < HOUSE_DRAWING_DETERMINE_THRESH && normalScore < NORMALIZED_SCORE_THRESH)
                        {
                            houseWords += 1.0;
                        }
                    }
                    // Every counter below needs resemblance at most .6; a word above that adds
                    // only to the sums, the joined text and the house count.
                    if (resembleScore <= RESEMBLANCE_SCORE_THRESH)
                    {
                        // Needs resemblance under .5105 and five or more strokes; only the
                        // single-word rule reads it.
                        if ((resembleScore < DRAWING_DETERMINE_THRESH) && (strokeCount >= 5))
                        {
                            hasDrawingWord = true;
                        }
                        // The low-score, fubar, terrible and long counters all need a normalized
                        // score under .30 as well.
                        if (normalScore < NORMALIZED_SCORE_THRESH)
                        {
                            // Low-score words need resemblance under .5105 and normalized score
                            // under .29; abnormal words are the subset with normalized score under
                            // .160, and their scores are summed for the logged average. Example:
                            // resemblance .5 with normalized .12 counts as both low-score and
                            // abnormal; resemblance .5 with normalized .2 counts as low-score
                            // only.
                            if (resembleScore < DRAWING_DETERMINE_THRESH && normalScore < REALLY_WHAT_IS_NORMAL_ANYWAY_THRESH)
                            {
                                lowScoreWords += 1.0;
                                if (normalScore < ABNORMAL_Normal_SCORE_THRESH)
                                {
                                    abnormalWords += 1.0;
                                    abnormalScoreSum += normalScore;
                                }
                            }
                            // Fubar needs resemblance at most .37, together with the normalized
                            // bound of the enclosing test, independent of the low-score result.
                            if (resembleScore <= FUBAR_SCORE_THRESH)
                            {
                                fubarWords += 1.0;
                            }
                            // Terrible needs resemblance under .5105 and normalized score under
                            // .1, so every terrible word is also counted as low-score and
                            // abnormal.
                            if (resembleScore < DRAWING_DETERMINE_THRESH && normalScore < TERRIBLY_NORMALIZED_SCORE_THRESH)
                            {
                                terribleWords += 1.0;
                            }
                            // Long words are counted only among words that passed both score
                            // bounds; maxArcLength tracks the largest of them.
                            if (arcLength > 969.0)
                            {
                                longWords += 1.0;
                                if (arcLength > maxArcLength)
                                {
                                    maxArcLength = arcLength;
                                }
                            }
                        }
                        // Outside the normalized test: any word with resemblance at most .6 and
                        // arc length over 4727 sets the flag.
                        if (arcLength > 4727.0)
                        {
                            hasVeryLongWord = true;
                        }
                    }
                }
                // Abnormality is the mean normalized score of abnormal words, 0 when there are
                // none; it, percentNormal and normality are only written to the log.
                double abnormality = 0.0;
                if (abnormalWords > 0.0)
                {
                    abnormality = abnormalScoreSum / abnormalWords;
                }
                // Each ratio divides by the number of words, 1 to 3 here. Example: three words of
                // which two are low-score give lowScoreRatio 0.667.
                double avgResemblance = resembleScoreSum / wordCount;
                double percentNormal = 1.0 - (abnormalWords / wordCount);
                double normality = normalScoreSum / wordCount;
                double lowScoreRatio = lowScoreWords / wordCount;
                double fubarRatio = fubarWords / wordCount;
                double terribleRatio = terribleWords / wordCount;
                double longStrokeIndex = longWords / wordCount;
                // At least half the words must be house words; the 0.499999 cut lets exactly one
                // of two count. With one word this is that word's own house status.
                isHouse = (houseWords / wordCount) > 0.499999;
                // Needs at least 70% fubar words and a total arc over 1066. Example: one fubar
                // word of length 1200 gives ratio 1.0 and true; two words with one fubar give 0.5
                // and false.
                bool longFubar = (fubarRatio >= 0.7) && (totalArcLength > 1066.0);
                DesktopLogger.WriteLine(string.Format("lowScoreWords {0}; fubarScore {1}; terribleScore {2}; LongStrokeIndex {3}; Max Arc Length {4}; ", new object[] { lowScoreWords, fubarRatio, terribleRatio, longStrokeIndex, maxArcLength }));
                DesktopLogger.WriteLine(string.Format("normality: {0}; abnormality: {1}; percentNormal: {2}", normality, abnormality, percentNormal));
                // IsDrawingAHouseOrSuch is evaluated only after the three cheaper tests pass. In
                // this overload a match writes a log line and leaves the outcome to the rules
                // below; the text-line overload sets its verdict to true here.
                if (((avgResemblance < 0.73) && (strokeCount > 6)) && ((totalArcLength > 509.0) && IsDrawingAHouseOrSuch(allText)))
                {
                    DesktopLogger.WriteLine("Sam Must Be Drawing a House Flag {REGEX}.  Avg Resemblty: " + avgResemblance);
                }
                // This test and the next both need more than 14 strokes and at least one abnormal
                // word, and either returns true; the first also requires hasAbnormalWord.
                if ((strokeCount > 14) && (abnormalWords > 0.0))
                {
                    if (hasAbnormalWord)
                    {
                        DesktopLogger.WriteLine("abnormal word Flag");
                        return true;
                    }
                }
                if ((strokeCount > 14) && (abnormalWords > 0.0))
                {
                    DesktopLogger.WriteLine("Sam Must Be Drawing a House Flag");
                    return true;
                }
                // Single-word rule: a single word with arc length over 2551 that is a house word
                // is a drawing.
                if ((words.Count == 1) && (totalArcLength > 2551.0))
                {
                    if (isHouse)
                    {
                        DesktopLogger.WriteLine("House Flag");
                        return true;
                    }
                }
                // Over 1789 a single word is a drawing if hasDrawingWord is set. Otherwise, with
                // fewer than 4 strokes and no word over 4727, it is declared writing at once and
                // every rule below is skipped. hasDrawingWord needs five strokes, so under 4
                // strokes the second test is always reached.
                if ((words.Count == 1) && (totalArcLength > 1789.0))
                {
                    if (hasDrawingWord)
                    {
                        DesktopLogger.WriteLine("Merlot Flag");
                        return true;
                    }
                    if ((strokeCount < 4) && (hasVeryLongWord == false))
                    {
                        DesktopLogger.WriteLine("Saved by the Boston.  Not one of those.");
                        return false;
                    }
                }
                // Short-ink rules: under 3 strokes, a very long word or longFubar marks a drawing;
                // with 3 or 4 strokes and three words, over 80% low-score words or longFubar does.
                // Example: 2 strokes and one fubar word of length 1200 (below the 1789 single-word
                // rule) give longFubar and return true here.
                if (strokeCount < 3)
                {
                    if (hasVeryLongWord || longFubar)
                    {
                        DesktopLogger.WriteLine("Red Flags");
                        return true;
                    }
                }
                else if ((strokeCount < 5) && (wordCount > 2.0))
                {
                    if ((lowScoreRatio > 0.8) || longFubar)
                    {
                        DesktopLogger.WriteLine("High lowScore");
                        return true;
                    }
                }
                // Example: two words, 6 strokes, resemblances .5 and .45, normalized scores .25
                // and .1. Both words are low-score, so lowScoreRatio is 1.0; no earlier rule
                // fires, and this returns true.
                if (((strokeCount > 4) && (wordCount > 1.0)) && (lowScoreRatio > 0.5))
                {
                    DesktopLogger.WriteLine("High Low Score");
                    return true;
                }
                // Needs more than half terrible words and at least two words. The fubar rule next
                // needs at least 0.66, so two fubar words out of three (0.667) qualify.
                if (((terribleRatio > 0.5) && (wordCount > 1.0)))
                {
                    DesktopLogger.WriteLine("terrible Score");
                    return true;
                }
                if (((fubarRatio >= 0.66) && (wordCount > 1.0)))
                {
                    DesktopLogger.WriteLine("fubar Score");
                    return true;
                }
                // The only ratio rule with no word-count floor. Example: one fubar word of length
                // 1000 with 3 strokes passes every earlier rule, and ratios of 1.0 and 1.0 return
                // true here.
                if (((fubarRatio >= 0.45) && (longStrokeIndex >= 0.66)))
                {
                    DesktopLogger.WriteLine("last low Score wif length index");
                    return true;
                }
                return false;
            }
            // Reached when there are more than three InkWord nodes: such input is treated as
            // writing without scoring.
            return false;
        }

        /// <summary>
        /// Text-line variant: gathers words and strokes line by line, and after each line scores
        /// all words gathered so far against the same rules, storing one verdict per line. No rule
        /// returns early; each matching rule overwrites result, so a later rule can set a cleared
        /// verdict back to true. A null or empty list returns false; otherwise GetJurysDecision
        /// returns true if any line's verdict is true.
        /// </summary>
        public static bool IsDrawing(System.Collections.Generic.List<TextLine> textlineList)
        {
            // strokeCount and both lists are never reset between lines, so the checks after the
            // third line use strokes from lines one to three.
            int strokeCount = 0;
            bool result = false;

            if(textlineList == null || textlineList.Count <= 0)
            {
                return false;
            }

            System.Collections.Generic.List<bool> bList = new System.Collections.Generic.List<bool>();
            System.Collections.Generic.List<InkWord> definitiveWordList = new System.Collections.Generic.List<InkWord>();
            System.Collections.Generic.List<StrokeNode> definitiveStrokeList = new System.Collections.Generic.List<StrokeNode>();

            foreach(TextLine tl in textlineList)
            {
                // Each line's verdict starts false.
                result = false;
                foreach(InkWord word in tl.getWords())
                {
                    // Null words and strokes are skipped, so they count toward neither the totals
                    // nor the ratios.
                    if(word != null)
                    {
                        definitiveWordList.Add(word);
                    }
                }

                foreach (StrokeNode stroke in tl.GetStrokeNodeList())
                {
                    if (stroke != null)
                    {
                        strokeCount++;
                        definitiveStrokeList.Add(stroke);
                    }
                }

                // Counts every word gathered so far, not only this line's words. Past three
                // words this line's verdict is writing and no rule is tried, as the node overload
                // does for more than three words; earlier lines keep their own verdicts.
                double wordCount = definitiveWordList.Count;
                if (wordCount > 3.0)
                {
                    result = false;
                    bList.Add(result);
                    continue;
                }

                DesktopLogger.WriteLine("Within PIL.IsDrawing.  StrokeCount: " + strokeCount.ToString());
                double lowScoreWords = 0.0;
                double fubarWords = 0.0;
                double terribleWords = 0.0;
                double longWords = 0.0;
                double totalArcLength = 0.0;
                double maxArcLength = -1.0;
                bool hasVeryLongWord = false;
                bool isHouse = false;
                bool hasDrawingWord = false;
                bool hasAbnormalWord = false;
                double abnormalWords = 0.0;
                double normalScoreSum = 0.0;
                double abnormalScoreSum = 0.0;
                double houseWords = 0.0;
                double resembleScoreSum = 0.0;
                string allText = "";
                foreach (InkWord word in definitiveWordList)
                {
                    double arcLength = word.getArcLength();
                    totalArcLength += arcLength;
                    string wordText = word.GetText();
                    allText = allText + wordText;
                    DesktopLogger.WriteLine(string.Format("resembleScore {0}; normalScore {1}; wordText: {2}; arcLength: {3}; totesArcLength: {4}", new object[] { word.GetResemblanceScore(), word.GetNormalizedRecognitionScore(), wordText, arcLength, totalArcLength }));
                    double resembleScore = word.GetResemblanceScore();
                    double normalScore = word.GetNormalizedRecognitionScore();
                    resembleScoreSum += resembleScore;
                    normalScoreSum += normalScore;
                    if (!hasAbnormalWord && normalScore < ABNORMAL_Normal_SCORE_THRESH && resembleScore < SIGNATURE_SCORE_THRESH)
                    {
                        hasAbnormalWord = true;
                    }
                    if (strokeCount >= 5)
                    {
                        if (resembleScore < HIGH_RESEMBLE_REQUIRES_FULL_NORMALIZED && normalScore < ABBY_NORMALIZED_SCORE_THRESH)
                        {
                            houseWords += 1.0;
                        }
                        else if (resembleScore < HOUSE_DRAWING_DETERMINE_THRESH && normalScore < NORMALIZED_SCORE_THRESH)
                        {
                            houseWords += 1.0;
                        }
                    }
                    if (resembleScore <= RESEMBLANCE_SCORE_THRESH)
                    {
                        if ((resembleScore < DRAWING_DETERMINE_THRESH) && (strokeCount >= 5))
                        {
                            hasDrawingWord = true;
                        }
                        if (normalScore < NORMALIZED_SCORE_THRESH)
                        {
                            if (resembleScore < DRAWING_DETERMINE_THRESH && normalScore < REALLY_WHAT_IS_NORMAL_ANYWAY_THRESH)
                            {
                                lowScoreWords += 1.0;
                                if (normalScore < ABNORMAL_Normal_SCORE_THRESH)
                                {
                                    abnormalWords += 1.0;
                                    abnormalScoreSum += normalScore;
                                }
                            }
                            if (resembleScore <= FUBAR_SCORE_THRESH)
                            {
                                fubarWords += 1.0;
                            }
                            if (resembleScore < DRAWING_DETERMINE_THRESH && normalScore < TERRIBLY_NORMALIZED_SCORE_THRESH)
                            {
                                terribleWords += 1.0;
                            }
                            if (arcLength > 969.0)
                            {
                                longWords += 1.0;
                                if (arcLength > maxArcLength)
                                {
                                    maxArcLength = arcLength;
                                }
                            }
                        }
                        if (arcLength > 4727.0)
                        {
                            hasVeryLongWord = true;
                        }
                    }
                }
                double abnormality = 0.0;
                if (abnormalWords > 0.0)
                {
                    abnormality = abnormalScoreSum / abnormalWords;
                }
                // wordCount is the running total across lines, 1 to 3 by this point.
                double avgResemblance = resembleScoreSum / wordCount;
                double percentNormal = 1.0 - (abnormalWords / wordCount);
                double normality = normalScoreSum / wordCount;
                double lowScoreRatio = lowScoreWords / wordCount;
                double fubarRatio = fubarWords / wordCount;
                double terribleRatio = terribleWords / wordCount;
                double longStrokeIndex = longWords / wordCount;
                isHouse = (houseWords / wordCount) > 0.499999;
                bool longFubar = (fubarRatio >= 0.7) && (totalArcLength > 1066.0);
                DesktopLogger.WriteLine(string.Format("lowScoreWords {0}; fubarScore {1}; terribleScore {2}; LongStrokeIndex {3}; Max Arc Length {4}; ", new object[] { lowScoreWords, fubarRatio, terribleRatio, longStrokeIndex, maxArcLength }));
                DesktopLogger.WriteLine(string.Format("normality: {0}; abnormality: {1}; percentNormal: {2}", normality, abnormality, percentNormal));
                if (((avgResemblance < 0.73) && (strokeCount > 6)) && ((totalArcLength > 509.0) && IsDrawingAHouseOrSuch(allText)))
                {
                    DesktopLogger.WriteLine("Sam Must Be Drawing a House Flag {REGEX}.  Avg Resemblty: " + avgResemblance);
                    // A regex match sets the verdict here, where the node overload only logs it.
                    result = true;
                }
                if ((strokeCount > 14) && (abnormalWords > 0.0))
                {
                    if (hasAbnormalWord)
                    {
                        DesktopLogger.WriteLine("abnormal word Flag");
                        result = true;
                    }
                }
                if ((strokeCount > 14) && (abnormalWords > 0.0))
                {
                    DesktopLogger.WriteLine("Sam Must Be Drawing a House Flag");
                    result = true;
                }
                // The single-word rules use the word total of all lines so far, so they stop
                // applying once a second word has been gathered.
                if ((definitiveWordList.Count == 1) && (totalArcLength > 2551.0))
                {
                    if (isHouse)
                    {
                        DesktopLogger.WriteLine("House Flag");
                        result = true;
                    }
                }
                if ((definitiveWordList.Count == 1) && (totalArcLength > 1789.0))
                {
                    if (hasDrawingWord)
                    {
                        DesktopLogger.WriteLine("Merlot Flag");
                        result = true;
                    }
                    else if ((strokeCount < 4) && (hasVeryLongWord == false))
                    {
                        DesktopLogger.WriteLine("Saved by the Boston.  Not one of those.");
                        // Clears any verdict set above, but later rules in this pass can still set
                        // it to true, for example under 3 strokes with longFubar.
                        result = false;
                    }
                }

                if (strokeCount < 3)
                {
                    if (hasVeryLongWord || longFubar)
                    {
                        DesktopLogger.WriteLine("Red Flags");
                        result = true;
                    }
                }
                else if ((strokeCount < 5) && (wordCount > 2.0))
                {
                    if ((lowScoreRatio > 0.8) || longFubar)
                    {
                        DesktopLogger.WriteLine("High lowScore");
                        result = true;
                    }
                }
                if (((strokeCount > 4) && (wordCount > 1.0)) && (lowScoreRatio > 0.5))
                {
                    DesktopLogger.WriteLine("High Low Score");
                    result = true;
                }
                if (((terribleRatio > 0.5) && (wordCount > 1.0)))
                {
                    DesktopLogger.WriteLine("terrible Score");
                    result = true;
                }
                if (((fubarRatio >= 0.66) && (wordCount > 1.0)))
                {
                    DesktopLogger.WriteLine("fubar Score");
                    result = true;
                }
                if (((fubarRatio >= 0.45) && (longStrokeIndex >= 0.66)))
                {
                    DesktopLogger.WriteLine("last low Score wif length index");
                    result = true;
                }

                // One entry is added per line on both paths, so bList ends with as many entries as
                // textlineList.
                bList.Add(result);

            } // End of For Each Text Line

            bool verdict = GetJurysDecision(bList);

            return verdict;
        }

        /// <summary>
        /// Guilty!  True gets returned;
        /// </summary>
        /// <param name="verdicts"></param>
        /// <returns></returns>
        private static bool GetJurysDecision(List<bool> verdicts)
        {
            // A null or empty list means no line was judged, which reads as writing.
            if(verdicts == null || verdicts.Count <= 0)
            {
                return false;
            }

            // Counts the entries that are true.
            int falseCount = 0;

            foreach(bool b in verdicts)
            {
                if(b == true)
                {
                    falseCount++;
                }
            }

            // One line judged a drawing makes the whole a drawing.
            if(falseCount > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the final text for a list of recognized words. wordlist must not be null
        /// (ArgumentNullException); a null doubleSinglesList is replaced by an empty one, so the
        /// index lookups in ConstructText never see null. With an address indicator, the joined
        /// text is returned unchanged if it is an IP address while the browser address bar has
        /// focus, or a single email address. Otherwise AddressUtility regroups the words into a
        /// mixed list of InkWord and string entries before joining. Without an indicator the words
        /// are joined directly.
        /// </summary>
        public static string GetText(List<InkWord> wordlist, bool browserAddressBarHasFocus, List<int> doubleSinglesList)
        {
            string text = "";
            if (wordlist == null)
            {
                throw new ArgumentNullException();
            }
            if (doubleSinglesList == null)
            {
                doubleSinglesList = new List<int>();
            }
            // Words are joined with no separator for the address tests; texts "ab" and "cd" become
            // "abcd".
            string strWordlist = ConcatenateAsString(wordlist);
            bool addysHere = AddressUtility.ContainsAddressIndicator(strWordlist);
            // Words glued into an email count as one address unless one of several words already
            // is a whole email address by itself (then the others are words of their own).
            bool isItJustAnEmail = AddressUtility.ThisEntireStringIsAnEmailAddress(strWordlist)
                && (wordlist.Count == 1 || !wordlist.Exists(w => w.GetText() != null && AddressUtility.ThisEntireStringIsAnEmailAddress(w.GetText())));
            if (addysHere)
            {
                // The following, because if they're using the IPAddr bar, 3 periods means an IP not an ellipses
                if (browserAddressBarHasFocus && AddressUtility.IsAnIPAddress(strWordlist))
                {
                    // Both unchanged-return cases keep the no-separator join, so an address split
                    // over several words comes out with no spaces inserted.
                    text = strWordlist;
                } 
                else if (isItJustAnEmail)
                {                    
                    text = strWordlist;
                }
                else 
                {
                    // ConstructText then applies the doubleSinglesList indexes to positions in the
                    // grouped list.
                    List<object> processedWordList = AddressUtility.GroupWordListByAddresses(wordlist, doubleSinglesList);
                    text = ConstructText(processedWordList, doubleSinglesList);
                }                
            }
            else
            {
                text = ConstructText(wordlist, doubleSinglesList);                
            }
            return text;
        }

        /// <summary>
        /// Appends each word's GetText() result in list order with no separator; a null text adds
        /// nothing, and an empty list gives the empty string.
        /// </summary>
        public static string ConcatenateAsString(List<InkWord> wordlist)
        {
            StringBuilder sb = new StringBuilder();
            foreach(InkWord word in wordlist)
            {
                sb.Append(word.GetText());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins InkWord texts into one string. A word containing an ASCII letter, digit, hyphen or
        /// '|' is followed by a space; other words, such as punctuation or text ContainsLetter does
        /// not match, are appended with none. A non-Latin word with such a character gets the
        /// trailing space only if the previous word is Latin or has such characters itself. Example
        /// for Latin words "hello", ",", "world": "hello ,world ".
        /// </summary>
        private static string ConstructText(List<InkWord> wordlist, List<int> doubleSinglesList)
        {
            string text = "";
            string concatWordsDebug = "(";
            
            for(int i = 0; i < wordlist.Count; i++)
            {
                InkWord word = wordlist[i];
                string newWordText = word.GetText();
                // Entries whose index is in doubleSinglesList lose their last two characters and
                // get a double quote appended; text of two characters or fewer becomes a lone
                // double quote. Example: "abcd" becomes ab followed by a double quote.
                if (doubleSinglesList.FindIndex(item => item == i) >= 0)
                {
                    string newWordSansCount = "";

                    if (newWordText.Length > 2)
                    {
                        newWordSansCount = newWordText.Substring(0, newWordText.Length - 2);
                    }

                    newWordText = newWordSansCount + "\"";
                }

                // Only written to the log line at the end.
                concatWordsDebug = concatWordsDebug + newWordText + ")::(";

                // The first word has no predecessor, so only its own content decides the trailing
                // space, whatever its language.
                if (i == 0 && newWordText != null)
                {
                    if (!ContainsLetter(newWordText))
                    {
                        text += newWordText;
                    }
                    else
                    {
                        text = text + newWordText + " ";
                    }
                }
                else if (i > 0 && newWordText != null)
                {
                    // The previous list entry, read back as an InkWord through Node; only its
                    // language and text are used.
                    Node priorNode = wordlist[i -1] as Node;

                    InkWord priorWord = (InkWord)priorNode;
                    
                    /*  There are more chars in names with apostrophes or accents than what
                       * IsLetter covers, so just use the language as an indicator of current
                       * script.
                       */

                    if (IsLatin(word.GetLanguage()))
                    {
                        // Latin words: only the word's own content decides the trailing space.
                        if (!ContainsLetter(newWordText))
                        {
                            text += newWordText;
                        }
                        else
                        {
                            text = text + newWordText + " ";
                        }
                    }
                    else  //word is a hanzi
                    {
                        // Non-Latin word with a matching character: a space follows only after a
                        // Latin or matching previous word; otherwise the word is appended
                        // directly.
                        if (ContainsLetter(newWordText))
                        {
                            if (IsLatin(priorWord.GetLanguage()) || 
                                ContainsLetter(priorWord.GetText()))
                            {
                                text = text + newWordText + " ";
                            }
                            else
                            {
                                if (!ContainsLetter(priorWord.GetText()))
                                {
                                    text += newWordText;
                                }
                                else
                                {
                                    text += newWordText;
                                }
                            }
                        }
                        else
                        {
                            // Non-Latin words with no matching character, such as CJK text, are
                            // appended without a space, so consecutive ones run together.
                            text += newWordText;
                        }
                    }
                }
            }
            concatWordsDebug += ")";

            DesktopLogger.WriteLine("Here is the list of words sent to ConstructText: " + concatWordsDebug);            

            return text;
        }

        /// <summary>
        /// Same joining rules for the address-grouped list, whose entries are InkWord objects or
        /// strings. String entries always take the non-Latin branch since they carry no language. A
        /// string previous entry counts like a Latin one, so a matching entry after it gets a
        /// trailing space. No log line is written here.
        /// </summary>
        private static string ConstructText(List<object> wordlist, List<int> doubleSinglesList)
        {
            string text = "";
            // word and priorWord start as empty InkWord objects and keep the last InkWord
            // assigned; a string entry does not refresh them.
            InkWord word = new InkWord();
            InkWord priorWord = new InkWord();

            string newWordText = "";
            bool isObjectString = false;
            for (int i = 0; i < wordlist.Count; i++)
            {
                isObjectString = false;
                newWordText = "";

                // The type test is exact, so an entry of any other runtime type, including a
                // subclass of InkWord, leaves newWordText empty and adds nothing unless its index
                // is in doubleSinglesList.
                if (wordlist[i].GetType().Equals(typeof(InkWord)))
                {
                    word = (InkWord)wordlist[i];
                    newWordText = word.GetText();
                }
                else if (wordlist[i].GetType().Equals(typeof(string)))
                {
                    isObjectString = true;
                    newWordText = (String)wordlist[i];
                }

                // Double-single indexes rewrite the entry's own text, read above.
                if (doubleSinglesList.FindIndex(item => item == i) >= 0)
                {
                    string newWordSansCount = "";

                    if (newWordText.Length > 2)
                    {
                        newWordSansCount = newWordText.Substring(0, newWordText.Length - 2);
                    }

                    newWordText = newWordSansCount + "\"";
                }

                if (i == 0 && newWordText != null)
                {
                    if (!ContainsLetter(newWordText))
                    {
                        text += newWordText;
                    }
                    else
                    {
                        text = text + newWordText + " ";
                    }
                }
                else if (i > 0 && newWordText != null)
                {
                    bool isPriorWordAString = false;
                    string lastWordText = "";

                    if (wordlist[i-1].GetType().Equals(typeof(InkWord)))
                    {
                        priorWord = (InkWord)wordlist[i - 1];
                        lastWordText = priorWord.GetText();
                    }
                    else if (wordlist[i - 1].GetType().Equals(typeof(string)))
                    {
                        isPriorWordAString = true;
                        lastWordText = (String)wordlist[i - 1];
                    }


                    /*  There are more chars in names with apostrophes or accents than what
                     * IsLetter covers, so just use the language as an indicator of current
                     * script.
                     */


                    if (!isObjectString && IsLatin(word.GetLanguage()))
                    {
                        // Reached only for InkWord entries in a Latin language; string entries
                        // take the branch below.
                        if (!ContainsLetter(newWordText))
                        {
                            text += newWordText;
                        }
                        else
                        {
                            text = text + newWordText + " ";
                        }                        
                    }
                    else  //word is a hanzi
                    {
                        if (ContainsLetter(newWordText))
                        {
                            // When the previous entry is a string, the short-circuit skips
                            // priorWord, which may still hold an older InkWord or the empty one
                            // made at the start.
                            if (isPriorWordAString || IsLatin(priorWord.GetLanguage()) ||
                                ContainsLetter(priorWord.GetText()))
                            {
                                text = text + newWordText + " ";
                            }
                            else
                            {
                                // lastWordText holds the previous entry's text whether it was an
                                // InkWord or a string; here the word is appended directly.
                                if (!ContainsLetter(lastWordText))
                                {
                                    text += newWordText;
                                }
                                else
                                {
                                    text += newWordText;
                                }
                            }
                        }
                        else
                        {
                            text += newWordText;
                        }
                    }
                }
            }

            return text;
        }


        /// <summary>
        /// True when any character is an ASCII letter, digit, hyphen or '|'; the empty string gives
        /// false. Each character is tested with its own regex match.
        /// </summary>
        private static bool ContainsLetter(string input)
        {
            foreach (char c in input) 
            { 
                if(IsNumberLetterOrHyphen(c)) {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// True if the string holds at least one regex word character: Unicode letters, digits and
        /// connector punctuation such as the underscore, so CJK text matches here though
        /// ContainsLetter rejects it.
        /// </summary>
        internal static bool IsLetterString(string input)
        {
            return Regex.IsMatch(input, @"\w");
        }

        /// <summary>
        /// After lowercasing, matches if the text holds any whitespace, an 'e' (so also 'E') or a
        /// '|', since the bar is literal inside the brackets. Example: "tree" matches and "box"
        /// does not.
        /// </summary>
        internal static bool IsDrawingAHouseOrSuch(string houseText)
        {
            return Regex.IsMatch(houseText.ToLower(),
                                 @"[\s|e]");

        }

        /// <summary>
        /// Case-insensitive test of one character against the ASCII letters.
        /// </summary>
        private static bool IsLetter(char c)
        {
            return Regex.IsMatch(c.ToString(), "[a-z]", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The class covers a to z in either case through IgnoreCase, 0 to 9, a literal '|', and a
        /// literal '-' because it ends the class.
        /// </summary>
        private static bool IsNumberLetterOrHyphen(char c)
        {
            return Regex.IsMatch(c.ToString(), "[a-z|0-9|-]", RegexOptions.IgnoreCase);
        }

        #region AlgoShte Constants

        /// <summary>
        /// Thresholds for the per-word tests in both IsDrawing overloads, compared against
        /// resemblance and normalized recognition scores. Being writable statics, a change affects
        /// every later call in the process. Resemblance limits in rising order are .37, .5101,
        /// .5105, .517, .6 and .61; normalized limits are .1, .160, .2, .29 and .30.
        /// </summary>
        public static double HIGH_RESEMBLE_REQUIRES_FULL_NORMALIZED = .61;


        /// <summary>
        /// Inclusive upper bound on resemblance for every counter in the scoring loop.
        /// </summary>
        public static double RESEMBLANCE_SCORE_THRESH = .6;
        public static double HOUSE_DRAWING_DETERMINE_THRESH = .517;
        /// <summary>
        /// Strict resemblance bound for the low-score, terrible and drawing-word tests.
        /// </summary>
        public static double DRAWING_DETERMINE_THRESH = .5105;

        /// <summary>
        /// Used only for the abnormal-word flag.
        /// </summary>
        public static double SIGNATURE_SCORE_THRESH = .5101;

        /// <summary>
        /// Inclusive resemblance bound for fubar words.
        /// </summary>
        public static double FUBAR_SCORE_THRESH = .37;
        /// <summary>
        /// Strict normalized bound shared by the low-score, fubar, terrible and long counters and
        /// by the second house test.
        /// </summary>
        public static double NORMALIZED_SCORE_THRESH = .30;
        public static double REALLY_WHAT_IS_NORMAL_ANYWAY_THRESH = .29;
        public static double ABBY_NORMALIZED_SCORE_THRESH = .2;
        /// <summary>
        /// Used both by the abnormal counter and by the abnormal-word flag.
        /// </summary>
        public static double ABNORMAL_Normal_SCORE_THRESH = .160;
        public static double TERRIBLY_NORMALIZED_SCORE_THRESH = .1;

        #endregion AlgoShte Constants
    }
#endregion
#region TapData
}

#pragma warning disable 1591

namespace com.evritra.rallazo.pil.model
{
    using System;
    using System.Windows;

    /// <summary>
    /// Value holder for a recognized tap: finger count, repeat count, location, input source,
    /// pen-button state, and failure reasons for single and multiple taps. Only code in the same
    /// assembly can create or fill one, since the constructor and every setter are internal.
    /// </summary>
    public class TapData
    {
        /// <summary>
        /// Starts with zero counts, the default Point at (0,0), a finger source, the pen button up
        /// and both failure reasons Unset.
        /// </summary>
        internal TapData()
        {
            _TapDegree = 0;
            _TapCount = 0;
            _Location = default(Point);
            _SourceType = MotionEvent.SourceType.Finger;
            _PenButtonPressed = false;
            _FailureReasonTap = TapData.TapFailure.Unset;
            _FailureReasonMultiTap = TapData.TapFailure.Unset;
        }

        public override string ToString()
        {
            // A two-finger double tap reads "2-finger tap, 2 times at location " followed by the
            // Point text, the source name and the pen flag as True or False.
            return _TapDegree + "-finger tap, " + _TapCount + " times at location " + _Location + " from source " + _SourceType + " with pen button = " + _PenButtonPressed;
        }

        public int TapCount
        {
            get
            {
                return _TapCount;
            }
            internal set
            {
                _TapCount = value;
            }
        }

        public int TapDegree
        {
            get
            {
                return _TapDegree;
            }
            internal set
            {
                _TapDegree = value;
            }
        }

        public Point Location
        {
            get
            {
                return _Location;
            }
            internal set
            {
                _Location = value;
            }
        }

        public TapData.TapFailure FailureReasonTap
        {
            get
            {
                return _FailureReasonTap;
            }
            internal set
            {
                _FailureReasonTap = value;
            }
        }

        public TapData.TapFailure FailureReasonMultiTap
        {
            get
            {
                return _FailureReasonMultiTap;
            }
            internal set
            {
                _FailureReasonMultiTap = value;
            }
        }

        public MotionEvent.SourceType SourceType
        {
            get
            {
                return _SourceType;
            }
            internal set
            {
                _SourceType = value;
            }
        }

        public bool PenButtonPressed
        {
            get
            {
                return _PenButtonPressed;
            }
            internal set
            {
                _PenButtonPressed = value;
            }
        }

        private int _TapCount;

        private int _TapDegree;

        private Point _Location;

        private TapData.TapFailure _FailureReasonTap;

        private TapData.TapFailure _FailureReasonMultiTap;

        private MotionEvent.SourceType _SourceType;

        private bool _PenButtonPressed;

        /// <summary>
        /// Underlying values run 0 to 5 in declaration order. Each upper-case member aliases an
        /// earlier one with the same value, so SUCCESS and Success compare equal, and Enum.ToString
        /// may print either name.
        /// </summary>
        public enum TapFailure
        {
            Unset,
            Success,
            Time,
            Movement,
            StillTouching,
            FirstTime,
            // Judged while another pointer of the touch is still down.
            INVALID_NUMBER_OF_FINGERS = StillTouching,
            SUCCESS = Success,
            DELAY_TOO_LONG = Time,
            MOVEMENT_LENGTH_TOO_LONG = Movement,
            FIRST_TAP = FirstTime
        }
    }

#pragma warning restore 1591

#endregion
#region TouchData

    /// <summary>
    /// This data class encapsulates location, timestamp, and contact id.
    /// 
    /// The constructor sets the IsValid member to true.  Getters will throw exceptions if one accesses
    /// member data of an object that is not valid.
    /// </summary>
    public class TouchData
    {
        /// <summary>
        /// Is this a valid TouchData object.
        /// </summary>
        public bool IsValid
        {
            // There is no setter; the flag is set only in the constructor.
            get
            {
                return this._IsValid;
            }
        }

        /// <summary>
        /// Getter will throw an exception if IsValid is false.  This is to reinforce the usage and
        /// reasoning about data within an algorithm - rather than be sloppy with setting values,
        /// rather than letting things auto-wire to zero value, like System.Windows.Point does by default.
        ///  
        /// TouchData object should not be changed as it would change the history of events.  If the
        /// point's values were available for public modification, the entire history of a gesture would
        /// no longer necessarily reflect accurate information based on timestamps, and contactIDs.  It is
        /// therefore advised to create new TouchData objects and push them onto whatever Stack, or
        /// Queue the algorithm depends upon rather than modify.
        /// 
        /// </summary>
        public Point Point
        {
            get
            {
                if (this._IsValid == false)
                {
                    throw new InvalidOperationException("Has not been initialized yet");
                }
                else
                {
                    // The cast unwraps the nullable, which the constructor fills.
                    return (Point)this._Point;
                }
            }
        }

        /// <summary>
        /// Getter will throw an exception if IsValid is false.  This is to reinforce the usage and
        /// reasoning about data within an algorithm - rather than be sloppy with setting values,
        /// rather than letting things auto-wire to zero value, like System.Windows.Point does by default.
        /// 
        /// TouchData object should not be changed as it would change the history of events.  If the
        /// point's values were available for public modification, the entire history of a gesture would
        /// no longer necessarily reflect accurate information based on timestamps, and contactIDs.  It is
        /// therefore advised to create new TouchData objects and push them onto whatever Stack, or
        /// Queue the algorithm depends upon rather than modify.
        ///        
        /// </summary>
        public int ContactID
        {
            get
            {
                if (this._IsValid == false)
                {
                    throw new InvalidOperationException("Has not been initialized yet");
                }
                else
                {
                    return (int)this._ContactID;
                }
            }
        }

        /// <summary>
        /// Getter will throw an exception if IsValid is false.  This is to reinforce the usage and
        /// reasoning about data within an algorithm - rather than be sloppy with setting values,
        /// rather than letting things auto-wire to zero value, like System.Windows.Point does by default.
        ///  
        /// TouchData object should not be changed as it would change the history of events.  If the
        /// point's values were available for public modification, the entire history of a gesture would
        /// no longer necessarily reflect accurate information based on timestamps, and contactIDs.  It is
        /// therefore advised to create new TouchData objects and push them onto whatever Stack, or
        /// Queue the algorithm depends upon rather than modify.
        ///        
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                if (this._IsValid == false)
                {
                    throw new InvalidOperationException("Has not been initialized yet");
                }
                else
                {
                    return (DateTime)this._Timestamp;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p"></param>
        /// <param name="id"></param>
        public TouchData(Point p, int id)
        {
            // DateTime.Now gives the local wall-clock time when the object is built, not when the
            // touch happened; objects built within one clock tick can share a timestamp.
            this._Timestamp = DateTime.Now;
            this._Point = new Point?(p);
            this._ContactID = new int?(id);
            // Set after all three values are stored.
            this._IsValid = true;
        }

        /// <summary>
        /// Boolean flag whether this TouchData is currently holding valid data.
        /// </summary>
        private bool _IsValid;

        /// <summary>
        /// Empty nullable point object.  It's explicit in code who value in the data - accidentally
        /// using a member variable accidentally initialized to zero is a quick way to have unstable
        /// algorithms like DrawingRecognition.
        /// </summary>
        private Nullable<Point> _Point;

        /// <summary>
        /// Empty nullable int contactID.  It's explicit in code which value contained in the data - 
        /// accidentally using a member variable accidentally initialized to zero is a quick way to have
        /// unstable algorithms like DrawingRecognition.
        /// </summary>
        private Nullable<int> _ContactID;

        /// <summary>
        /// Empty nullable datetime.  It's explicit in code which value contained in the data - 
        /// accidentally using a member variable accidentally initialized to zero is a quick way to have
        /// unstable algorithms like DrawingRecognition.
        /// </summary>
        private DateTime _Timestamp;

    }

#pragma warning restore 1591   

#endregion
#region WASingleParaLayout

}

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Layout paired with WASingleParaLayoutAnalysis; the constructor passes itself to the
    /// analysis, so each layout gets its own analysis object.
    /// </summary>
    public class WASingleParaLayout : BaseLayout
    {
        public WASingleParaLayout()
        {
            this.m_baseLayoutAnalysis = new WASingleParaLayoutAnalysis(this);
        }
    }
}

namespace com.evritra.rallazo.pil.model
{
    using System;

    public class WASingleParaLayoutAnalysis : BaseLayoutAnalysis
    {
        public WASingleParaLayoutAnalysis(BaseLayout baselayout) : base(baselayout)
        {
            // Sets both bounds to 100 times the page constants and turns off automatic height and
            // the horizon check, overriding whatever the base constructor set.
            this.m_paraCheckBoundHeight = PageConstants.DEFAULT_W_HEIGHT * 100.0;
            this.m_paraCheckBoundWidth = PageConstants.W_DX_MAX * 100.0;
            this.m_paraCheckBoundHeightAuto = false;
            this.m_paraCheckHorizon = false;
        }
    }
}


#endregion

namespace com.evritra.rallazo.pil.model {
    public class WALayout : BaseLayout {
        public WALayout() {
            this.m_baseLayoutAnalysis = new WALayoutAnalysis(this);
        }
    }
}


namespace com.evritra.rallazo.pil.model {
    using System;

    /// <summary>
    /// Differs from the single-paragraph analysis only in widening the check width to 100 times
    /// W_DX_MAX; height, auto-height and horizon settings stay as the base constructor leaves them.
    /// </summary>
    public class WALayoutAnalysis : BaseLayoutAnalysis {
        public WALayoutAnalysis(BaseLayout baselayout) : base(baselayout) {
            this.m_paraCheckBoundWidth = PageConstants.W_DX_MAX * 100.0;
        }
    }
}
