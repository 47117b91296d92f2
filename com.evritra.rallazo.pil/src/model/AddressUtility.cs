using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using com.evritra.utilities;

namespace com.evritra.rallazo.pil.model
{
    public class AddressUtility
    {
        /// <summary>
        /// Requires both the email pattern and one of the narrower email top-level domains (.com,
        /// .org, .net, .edu).
        /// </summary>
        public static bool ThisEntireStringIsAnEmailAddress(string purportedEmailAddress)
        {
            bool isAnEmailAddress = false;
            isAnEmailAddress = IsAnEmail(purportedEmailAddress) && HasAValidEmailTopLevelDomain(purportedEmailAddress);
            return isAnEmailAddress;
        }

        /// <summary>
        /// Determines whether [the input is] an email.
        /// </summary>
        /// <param name="ocrText">The text line single word.</param>
        /// <returns></returns>
        public static bool IsAnEmail(string ocrText)
        {
            // Lower-casing first means the pattern's A-Z range never matters; a null input throws
            // here.
            ocrText = ocrText.ToLower();
            bool emailFound = false;
            // The cheap '@' before last '.' check runs first so the regex only sees plausible
            // candidates.
            if (ContainsEmailAddressIndicator(ocrText))
            {
                string pattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
                Match result = Regex.Match(ocrText, pattern);
                emailFound = result.Success;
            }
            return emailFound;
        }

        /// <summary>
        /// Determines whether [the input is] a well-formed web address.
        /// </summary>
        /// <param name="ocrText">The text line single word.</param>
        /// <returns>True if [the input is] a well-formed web address.</returns>
        public static bool IsAWellFormedWebAddress(string ocrText)
        {
            ocrText = ocrText.ToLower();
            bool found = false;
            string pattern = @"^((((http|ftp|https):\/\/)(www.)?)|(www.))([\w\-_]+(\.[\w\-_]+)+)([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?$";
            Match result = Regex.Match(ocrText, pattern);
            found = result.Success;
            return found;
        }

        /// <summary>
        /// Determines whether [the input is] a valid can be extended to the fully qualified web address.
        /// </summary>
        /// <param name="ocrText">The text line single word.</param>
        /// <returns>True if [the input is] a valid can be extended to the fully qualified web address.</returns>
        public static bool IsAValidWebAddress(string ocrText)
        {
            ocrText = ocrText.ToLower();
            bool valid = false;
            // Same host and path shape as the well-formed pattern but with no scheme or www prefix
            // required.
            string pattern = @"^([\w\-_]+(\.[\w\-_]+)+)([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?$";
            Match result = Regex.Match(ocrText, pattern);
            valid = result.Success;
            if (valid)
            {
                valid = HasAValidTopLevelDomain(ocrText);
            }
            if (valid)
            {
                // A bare domain is valid only if it is not already well formed, so the two checks
                // never both hold for one string.
                valid = !IsAWellFormedWebAddress(ocrText);
            }
            return valid;
        }

        public static bool HasAValidEmailTopLevelDomain(string webAddress)
        {
            bool isValid = false;
            webAddress = webAddress.ToLower();
            string appendix = "";
            string tldlist = "|.com|.org|.net|.edu|";
            // Only the four characters from the last dot are compared. Example: "a.com" gives
            // "|.com|", found; "a.co" fails the length test; "a.company" reads ".com" and passes.
            int locationOfDot = webAddress.LastIndexOf('.');
            // A dot at index 0 or no dot at all (-1) is rejected.
            if (locationOfDot > 0)
            {
                if (webAddress.Length >= locationOfDot + 4)
                {
                    appendix = webAddress.Substring(locationOfDot, 4);
                    appendix = "|" + appendix + "|";
                    isValid = tldlist.Contains(appendix);
                }
            }
            return isValid;
        }


        public static bool HasAValidTopLevelDomain(string webAddress)
        {
            bool isValid = false;
            webAddress = webAddress.ToLower();
            string appendix = "";
            string tldlist = "|.com|.org|.net|.edu|.gov|.mil|";
            int locationOfDot = webAddress.LastIndexOf('.');
            if (locationOfDot > 0)
            {
                if (webAddress.Length >= locationOfDot + 4)
                {
                    appendix = webAddress.Substring(locationOfDot, 4);
                    appendix = "|" + appendix + "|";
                    isValid = tldlist.Contains(appendix);
                }
            }
            return isValid;
        }

        /// <summary>
        /// Determines whether [the input string] [contains indication of an address]
        /// The presence of these does not definitively indicate that [the input is] an address would be capable 
        /// of producing a well-formed address where there previously was none. 
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static bool ContainsAddressIndicator(string input)
        {
            input = input.ToLower();
            bool contains = false;
            // Any single marker is enough, so even a lone '.' counts as an indicator.
            string addressMarkers = "@|.|http://|https://|www.|ftp://";
            string[] markerArray = addressMarkers.Split('|');
            foreach (string item in markerArray)
            {
                if (input.Contains(item))
                {
                    contains = true;
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// Determines whether [the input string] [contains email address indicator].
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        private static bool ContainsEmailAddressIndicator(string input)
        {
            input = input.ToLower();
            // Both '@' and '.' must be present, unlike ContainsAddressIndicator, which needs only
            // one marker.
            bool contains = true;
            string addressMarkers = "@|.";
            string[] markerArray = addressMarkers.Split('|');
            foreach (string item in markerArray)
            {
                if (!input.Contains(item))
                {
                    contains = false;
                    break;
                }
            }

            if (contains)
            {
                // The '@' should come before the last '.'
                int insertionPointFirst = input.IndexOf('@');
                int insertionPointLast = input.LastIndexOf('.');
                contains = insertionPointFirst < insertionPointLast;
            }

            return contains;
        }

        public static bool IsAnIPAddress(string textLineSingleWord)
        {
            // Despite the name, this is true for any well-formed or valid web address, not only
            // numeric ones.
            textLineSingleWord = textLineSingleWord.ToLower();
            return IsAWellFormedWebAddress(textLineSingleWord) || IsAValidWebAddress(textLineSingleWord);
        }

        /// <summary>
        /// Determines whether [the input is] an address.
        /// </summary>
        /// <param name="ocrText">The text line single word.</param>
        /// <returns>True if [the input is] a valid address (including email).</returns>
        private static bool IsAnAddress(string ocrText)
        {
            ocrText = ocrText.ToLower();
            bool isAddress = false;
            if (ContainsAddressIndicator(ocrText))
            {
                if (IsAnEmail(ocrText) || IsAnIPAddress(ocrText))
                {
                    isAddress = true;
                }
            }
            return isAddress;
        }

        /// <summary>
        /// Returns decimalDigit as a binary string zero-padded to maxLength. Example: 5 with length
        /// 4 gives "0101". The binary digits are padded on the left with zeros.
        /// </summary>
        private static string GetFormattedBinary(int maxLength, int decimalDigit)
        {
            string placeholderString = new string('0', maxLength);
            string Local_FormattedDownBinaryNumber = "{0,20:" + placeholderString + "}";
            // Overwrites the format string built above, so that string is never used.
            Local_FormattedDownBinaryNumber = Convert.ToString(decimalDigit, 2);

            Local_FormattedDownBinaryNumber = Local_FormattedDownBinaryNumber.PadLeft(maxLength, '0');

            return Local_FormattedDownBinaryNumber;

        }

        /// <summary>
        /// Joins the characters in order; an empty array gives an empty string.
        /// </summary>
        public static string ConvertBinaryArrayToString(char[] array)
        {
            string carrier = "";
            foreach (char c in array)
            {
                carrier = carrier + c;
            }
            return carrier;
        }

        /// <summary>
        /// Finds the emails within text line.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>Node list</returns>
        internal static List<object> GroupWordListByAddresses(List<com.evritra.rallazo.pil.nodes.InkWord> wordList, List<int> doubleSinglesList)
        {
            List<object> returnList = new List<object>();
            List<string> validUrls = new List<string>();
            List<string> thrownOutUrls = new List<string>();

            StringBuilder carrier = new StringBuilder();

            // One less than the word count: the number of gaps between adjacent words, each of
            // which can be merged or split.
            int listCount = wordList.Count - 1;
            string formattedAddress = "";

            bool containedWithinSomethingElse = false;

            int bestMaxAddresses = 0;
            // Starting sentinel for the fewest address characters; real totals are expected to be
            // smaller.
            int bestPermutationValue = 32000;
            int charactersAsAddress = 0;
            int permutationCounter = 0;
            int winningPermutation = 0;
            string winningPermutationAsString = "";
            List<int> targetIndices = new List<int>();

            try
            {
                // Do not operate on unnecessary strings
                string wordListAsString = PILUtil.ConcatenateAsString(wordList);
                bool isAnAddress = AddressUtility.ContainsAddressIndicator(wordListAsString);

                if (isAnAddress)
                {
                    // A single word has no gaps to try, so winningPermutationAsString stays empty
                    // and the words are returned unchanged. Every merge pattern of the gaps is
                    // tried (2 to the power listCount), so a list of more than 12 words is also
                    // returned unchanged.
                    if (listCount > 0 && listCount <= 11)
                    {

                        // The number of permutations is equal to 2 raised to the power of the size of 
                        // the list - 1.  
                        int patternMaximum = (int)Math.Pow(2, listCount);
                        int listLength = patternMaximum - 1;
                        int binaryBreakPointCount = Convert.ToString(listLength,2).Length;
                        char[] patternCarrier = new char[binaryBreakPointCount];
                        string permutationPattern = "";

                        int currentStep = 0;
                        // Set the carrier to 0 in each space
                        for (int c = 0; c < patternCarrier.Length; c++)
                        {
                            patternCarrier[c] = '0';
                        }

                        // Loop through the set of all possible permutations of character mergers, adding a 0 or 1 character per index into
                        // a binary permutation pattern and analysing the emergant substrings from it by iterating the necessary permutation
                        // pattern.

                        for (int patternSequenceCounter = 0; patternSequenceCounter <= listLength; patternSequenceCounter++)
                        {
                            currentStep = patternSequenceCounter;

                            // Format the 32 bit integer to a binary pattern of the appropriate length
                            permutationPattern = GetFormattedBinary(binaryBreakPointCount, patternSequenceCounter);

                            // Clear the state variables before beginning a new iteration
                            charactersAsAddress = 0;
                            permutationCounter = 0;

                            // Runs one past the pattern length so the last assembled run is tested
                            // after the final word is appended.
                            for (int i = 0; i <= permutationPattern.Length; i++)
                            {

                                if (i == 0)
                                {
                                    carrier.Append(wordList[0].GetText());
                                }

                                // A 0 indicates a break, setting the word boundaries
                                bool readyToFindAddress = true;
                                if (i < permutationPattern.Length)
                                {
                                    // Digit i describes the gap after word i: '1' merges word i+1
                                    // onto the current run, '0' ends the run here.
                                    readyToFindAddress = permutationPattern[i] == '0';
                                }

                                if (readyToFindAddress == true)
                                {
                                    // Each substring of the address is assembled and tested for fitness,
                                    // acquiring an appropriate pattern if there is a stroll address found.
                                    formattedAddress = carrier.ToString();
                                    bool mightBeAnAddress = AddressUtility.ContainsAddressIndicator(formattedAddress);

                                    if (mightBeAnAddress)
                                    {
                                        if (AddressUtility.IsAnEmail(formattedAddress) ||
                                            AddressUtility.IsAWellFormedWebAddress(formattedAddress))
                                        {
                                            DesktopLogger.WriteLine("Is Either a well formed URL or Email: " + formattedAddress);
                                        }
                                        else if (AddressUtility.IsAValidWebAddress(formattedAddress))
                                        {
                                            DesktopLogger.WriteLine("Is valid URL: " + formattedAddress);
                                        }
                                        else
                                        {
                                            formattedAddress = null;
                                        }

                                        if (formattedAddress != null)
                                        {
                                            bool containsItself = false;
                                            containedWithinSomethingElse = false;
                                            // thrownOutUrls holds addresses accepted in this
                                            // pattern only; it is cleared after each pattern, so a
                                            // string inside a longer one found earlier is skipped.
                                            foreach (string s in thrownOutUrls)
                                            {
                                                if (s.Contains(formattedAddress))
                                                {
                                                    if (s.Length > formattedAddress.Length)
                                                    {
                                                        containsItself = true;
                                                        break;
                                                    }

                                                }
                                            }
                                            if (!containsItself)
                                            {
                                                // validUrls accumulates across all patterns, so an
                                                // address found in any earlier pattern can mark a
                                                // longer candidate as redundant.
                                                foreach (string s in validUrls)
                                                {
                                                    if (formattedAddress.Contains(s))
                                                    {
                                                        if (formattedAddress.Length > s.Length)
                                                        {
                                                            // A bare domain that grows into a well-formed
                                                            // address with a scheme or www is still accepted.
                                                            if (formattedAddress.StartsWith(s) == false && AddressUtility.IsAValidWebAddress(s) &&
                                                                AddressUtility.IsAWellFormedWebAddress(formattedAddress))
                                                            {
                                                                // Valid domain being used as an extension to create well formed address
                                                                DesktopLogger.WriteLine("Extension from valid to Well-formed");
                                                            }
                                                            else if (formattedAddress.StartsWith(s) && AdditionalAddressPortionContainsQueryString(s, formattedAddress))
                                                            {
                                                                // Threw out because the additional portion of address contains query string characters like: %/#&=+~\
                                                                DesktopLogger.WriteLine("Extra portion contains query string characters");
                                                                // The extra text looks like a query or path, so the
                                                                // longer string is neither rejected here nor marked
                                                                // as contained.
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                containedWithinSomethingElse = true;
                                                            }
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (!containsItself && !containedWithinSomethingElse)
                                            {
                                                thrownOutUrls.Add(formattedAddress);
                                                validUrls.Add(formattedAddress);
                                                charactersAsAddress += formattedAddress.Length;
                                                permutationCounter++;
                                            }
                                            else
                                            {
                                                DesktopLogger.WriteLine("This address is thrown out: " + formattedAddress);
                                            }
                                        }
                                    }
                                    carrier.Clear();
                                }

                                if (i < permutationPattern.Length)
                                {
                                    carrier.Append(wordList[i + 1].GetText());
                                }
                            }
                            // Once the emails are gathered as much as possible, we find out which is the greatest
                            // number of addresses gathered
                            if (permutationCounter > 0)
                            {
                                if ((permutationCounter >= bestMaxAddresses))
                                {
                                    // With equal counts a pattern wins on fewer address characters
                                    // or a well-formed last run; on ties the later pattern
                                    // replaces the earlier one.
                                    if (permutationCounter > bestMaxAddresses ||
                                        charactersAsAddress < bestPermutationValue ||
                                        (formattedAddress != null && AddressUtility.IsAWellFormedWebAddress(formattedAddress)))
                                    {
                                        bestMaxAddresses = permutationCounter;
                                        bestPermutationValue = charactersAsAddress;
                                        winningPermutation = currentStep;
                                    }
                                }
                            }
                            carrier.Clear();
                            thrownOutUrls.Clear();
                        }

                        // Final Loop to Assemble Text and Address Node Collection
                        winningPermutationAsString = GetFormattedBinary(binaryBreakPointCount, winningPermutation);
                        DesktopLogger.WriteLine("winningPermutation: " + winningPermutationAsString);
                    }
                }

                int mixedListCount = 0;
                if (string.IsNullOrWhiteSpace(winningPermutationAsString))
                {
                    returnList = new List<object>(wordList);
                }
                else
                {
                    string concatenation = wordList[0].GetText();

                    for (int i = 0; i < winningPermutationAsString.Length; i++)
                    {
                        // Rebuilds the output: a '0' after a '0' emits the single word at i, and a
                        // '0' after '1's emits the merged string built so far.
                        if (winningPermutationAsString[i] == '0')
                        {
                            if (i > 0)
                            {
                                if (winningPermutationAsString[i - 1] == '0')
                                {
                                    mixedListCount = returnList.Count;
                                    // Records the output position of single words whose returnList
                                    // index appears in doubleSinglesList.
                                    if (doubleSinglesList.FindIndex((item) => { return item == mixedListCount; }) >= 0)
                                    {
                                        targetIndices.Add(mixedListCount);
                                    }
                                    returnList.Add(wordList[i]);
                                }
                                else if (!string.IsNullOrWhiteSpace(concatenation))
                                {
                                    returnList.Add(concatenation);
                                }
                            }
                            else
                            {
                                returnList.Add(wordList[0]);
                            }
                            concatenation = "";
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(concatenation))
                            {
                                // Starts a new run with word i, then every '1' appends the next
                                // word.
                                concatenation += wordList[i].GetText();
                            }
                            concatenation += wordList[i + 1].GetText();
                        }
                    }

                    // The last digit decides whether the final word stands alone or closes the
                    // pending merged run.
                    if (winningPermutationAsString[winningPermutationAsString.Length - 1] == '0')
                    {
                        returnList.Add(wordList[winningPermutationAsString.Length]);
                    }
                    else
                    {
                        returnList.Add(concatenation);
                    }
                }

                if (targetIndices.Count > 0)
                {
                    // The caller's list takes the indexes in the regrouped list.
                    doubleSinglesList.Clear();
                    doubleSinglesList.AddRange(targetIndices);
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Unhandled exception in GetAddress: " + e.StackTrace, e);
                returnList = new List<object>(wordList);
            }
            foreach (string item in validUrls)
            {
                DesktopLogger.WriteLine(string.Format("Valid Address Found: {0}", item));
            }
            return returnList;
        }

        private static bool AdditionalAddressPortionContainsQueryString(string address, string purportedAddress)
        {
            bool additionalPortionIsQuery = false;
            if (purportedAddress.StartsWith(address))
            {
                int apos = address.Length;
                string morePortion = purportedAddress.Substring(apos);
                // Any of these characters in the extra text counts as a query portion.
                additionalPortionIsQuery = morePortion.Contains('%') || morePortion.Contains('/') || morePortion.Contains('#') ||
                    morePortion.Contains('&') || morePortion.Contains('=') || morePortion.Contains('+') || morePortion.Contains('~') || morePortion.Contains('\\');
            }
            return additionalPortionIsQuery;
        }
    }
}
